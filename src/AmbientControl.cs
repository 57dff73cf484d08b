/*
 * Posts the event named by ambient once at start, attached to the scene's CharacterController
 * object when one exists, otherwise to this object.
 */
using UnityEngine;

public class AmbientControl : MonoBehaviour
{
	public string ambient;
	
	void Start ()
	{
		GameObject target = FindObjectOfType (typeof (CharacterController)) == null ? null : (FindObjectOfType (typeof (CharacterController)) as CharacterController).gameObject;
		// The first CharacterController that FindObjectOfType returns supplies the target.
		Fabric.EventManager.Instance.PostEvent (ambient, target == null ? gameObject : target);
	}
}
