using UnityEngine;

public class Furniture : ScriptableObject {
	public string text; //Name
	public Texture2D[] preview; //The preview image
	public GameObject[] prefab; //The actual model
	public Mounting mounting;

	public enum Mounting {
		Floor,
		Wall,
		Ceiling
	}
}
