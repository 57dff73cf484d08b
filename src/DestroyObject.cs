/*
 * Destroys its own GameObject on any collision or once destroy is set to true.
 */
using UnityEngine;

public class DestroyObject : MonoBehaviour {

	public bool destroy = false;
	
	void Start () {
            
	}	
	
	void OnCollisionEnter(){
		DestroyObject(gameObject);
	}
	
	void Update () {
		if(destroy)
		{
			DestroyObject(gameObject);
			destroy = false;
		}
	}
}
