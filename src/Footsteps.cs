/*
 * Adds up the distance moved each frame and posts a footstep event, the water variant when isWater
 * is set, each time the total passes stepLength.
 */
using UnityEngine;

public class Footsteps : MonoBehaviour
{
	public bool isWater;
    public float stepLength = 1f;

    private Vector3 lastPosition;
    private float stepped;

	// Use this for initialization
    void Start()
    {
        lastPosition = transform.position;
        stepped = 0;
    }
	
	// Update is called once per frame
	void Update ()
    {
        Vector3 distance = transform.position - lastPosition;
        stepped += distance.magnitude;
        if (stepped > stepLength)
        {
            // Any exception from posting is swallowed, so step counting carries on.
            try
            {
				Fabric.EventManager.Instance.PostEvent(isWater ? "FootstepWater" : "Footstep", gameObject);
            }
            catch
            {
            }
            // Subtracting keeps the leftover: stepLength 1 with 1.3 travelled posts once and keeps
            // 0.3. At most one event posts per frame.
            stepped -= stepLength;
        }
        lastPosition = transform.position;
	}
}
