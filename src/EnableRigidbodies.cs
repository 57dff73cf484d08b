/*
 * Releases the rigidbodies under root one at a time, in random order and after random delays, then
 * disables itself.
 */
using UnityEngine;
using System.Collections.Generic;

using Fabric;

public class EnableRigidbodies : MonoBehaviour {

	public GameObject root;

	public Vector2 randomDelayRange = new Vector2(0.15f, 0.3f);
	private float time;

	List<Rigidbody> rb = new List<Rigidbody>();

	public bool addSound = false;

	void Start(){
		rb.AddRange(root.GetComponentsInChildren<Rigidbody>());
		time = Time.time;
	}

	void Update () {
		if(time < Time.time)
		{
			// Each body is taken out of the list once released, so none is picked twice.
			int rand = (Random.Range(0, rb.Count) % rb.Count);
			Rigidbody source = rb[rand];
			rb.RemoveAt(rand);

			EventManager.Instance.PostEvent("Tile", source.gameObject);

			source.name = "Not Kinematic";
			source.isKinematic = false;

			// Applies a force of one unit upward at a random point on the unit sphere around the
			// world origin.
			source.AddForceAtPosition(Vector3.up, Random.onUnitSphere);

			if(rb.Count == 0)
				enabled = false;

			time = Time.time + Random.Range(randomDelayRange.x, randomDelayRange.y);
		}
	}
}
