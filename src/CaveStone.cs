/*
 * Drives a rock that is either paired with another transform or waiting to be paired. An unpaired
 * rock runs an input loop. Clicking this rock and then any collider whose name contains "Rock"
 * stores that name in PlayerPrefs under "PairWith" plus this object's name. A paired rock waits
 * delay seconds, then moves itself and its partner toward each other until their renderer centers
 * are within minDistance.
 */
using UnityEngine;
using System.Collections;

public class CaveStone : MonoBehaviour
{
    public Transform other;
    public float delay = 0;
    
    public float speed = 2;
    public float minDistance = 1;

    // Use this for initialization
    void Start()
    {
        // Whether other is set at start decides which of the two coroutines runs; setting it later
        // does not switch modes.
        if (other == null)
        {
            StartCoroutine(PairMe());
        }
        else
        {
            StartCoroutine(Crush());
        }
    }

    private IEnumerator PairMe()
    {
        while (enabled)
        {
            //wait for mouse to be hit
            while (!Input.GetMouseButton(0))
            {
                yield return null;
            }

            //raycast to see if we hit the right object
            RaycastHit rch;
            // Only this object's own collider is tested. A click elsewhere falls through to the
            // release wait below, and the loop starts over.
            if (collider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out rch, float.PositiveInfinity))
            {
                Debug.Log("Raycast " + name, this);
                //we did! 

                //wait for mouse up
                while (Input.GetMouseButton(0))
                {
                    yield return null;
                }

                //wait for second mouse down
                while (!Input.GetMouseButton(0))
                {
                    yield return null;
                }

                //raycast again to see if we found the right rock
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out rch, float.PositiveInfinity))
                    
                {
                    // The second click is tested against every collider. The name is stored only
                    // when it contains "Rock", and a later pairing overwrites the earlier stored
                    // value.
                    if (rch.collider.name.IndexOf("Rock") >= 0)
                    {
						Debug.Log ("Raycast pair: " + rch.collider.name);
                        PlayerPrefs.SetString("PairWith" + name, rch.collider.name);
                    }
                }
            }

            // Waits for the release so that one held press is not read as a fresh click on the
            // next pass.
            while (Input.GetMouseButton(0))
            {
                yield return null;
            }
        }
    }

    private void OnDrawGizmos()
    {
        if (other == null)
        {
        }
        else
        {
            Gizmos.DrawLine(transform.position, other.position);
        }
    }

    /// <summary>
    /// Renderer bounds centers, not transform positions, decide direction and stopping, so child
    /// renderers offset from their pivots still meet.
    /// </summary>
    private IEnumerator Crush()
    {
        yield return new WaitForSeconds(delay);

        Renderer one = transform.GetComponentInChildren<Renderer>();
        Renderer two = other.GetComponentInChildren<Renderer>();

        while (true)
        {
            Vector3 distance = one.bounds.center - two.bounds.center;
            // Each object moves speed units per second along the line between centers, so the gap
            // closes at twice speed. For example, speed 2 at 0.02 s per frame closes 0.08 per
            // frame.
            Vector3 velocity = distance.normalized * speed * Time.deltaTime;
            transform.Translate(-velocity, Space.World);
            other.Translate(velocity, Space.World);

            // The test uses the gap measured before this frame's move, so one more step is applied
            // after the rocks are already within minDistance.
            if (distance.magnitude < minDistance)
            {
                break;
            }
            yield return null;
        }
    }

}
