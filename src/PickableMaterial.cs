/*
 * Asset pairing a label text with arrays of preview textures and materials.
 */
using UnityEngine;

public class PickableMaterial : ScriptableObject {

    public string text;
    public Texture2D[] preview;
    public Material[] material;
	
}
