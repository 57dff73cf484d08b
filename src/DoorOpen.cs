/*
 * On scene start, swings the door by rotate degrees about axis while sliding the player from its
 * start point to playerTarget, then hands levelToLoadName to LoadLevel.Now.
 */
using UnityEngine;
using System.Collections;

public class DoorOpen : MonoBehaviour {
	CharacterController player;
	public Transform playerTarget;
	public string levelToLoadName;
	public float rotateSpeed = 120f;
	public float rotate = 90f;
	public Vector3 axis = Vector3.forward;
	void Start(){
		player = FindObjectOfType(typeof(CharacterController)) as CharacterController;
		StartCoroutine(Rotate());

		Fabric.EventManager.Instance.PostEvent("SceneChange", FindObjectOfType<CharacterController>().gameObject);
	}
	
	IEnumerator Rotate(){
		float r = rotate;
		Vector3 p = player.transform.position;

		while(r > 0)
		{
			float rot = rotateSpeed*Time.deltaTime;

			// Clamps the last step so the door ends at exactly rotate degrees.
			if(rot > r)
			{
				rot = r;
				r = 0;
			}
			else 
				r -= rot;

			transform.Rotate(axis, rot, Space.Self);
			// The player's progress matches the door's: with rotate 90, speed 120 and a 0.25 s
			// frame, the door turns 30°, leaving r = 60 and moving the player 1/3 of the way.
			player.transform.position = Vector3.Lerp(p, playerTarget.position, 1- r/rotate);

			yield return null;
		}
		LoadScene();
	}
	
	void LoadScene(){
		LoadLevel.Now(levelToLoadName);
	}
}
