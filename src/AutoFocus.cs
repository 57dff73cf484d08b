/*
 * Each frame casts an unbounded ray along cam's forward axis and sets dof's focal length to the
 * hit distance. A miss leaves the focal length unchanged.
 */
using UnityEngine;

public class AutoFocus : MonoBehaviour
{
    public DepthOfFieldScatter dof;
    public Transform cam;

    // Update is called once per frame
    void Update()
    {
        RaycastHit hit;
        if (Physics.Raycast(cam.position, cam.forward, out hit, float.PositiveInfinity))
        {
            dof.focalLength = hit.distance;
        }
    }
}
