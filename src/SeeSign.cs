/*
 * Waits until every object in reqVisObjects is rendered, then swaps the player camera for a copy.
 * The copy rises and backs away while turning toward lookAt. Once it climbs above height 10, it
 * sends signVisible and disables itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeeSign : MonoBehaviour {

    public GameObject lookAt;
    public Camera cam;
    private Camera cinematicCam;
    public List<GameObject> reqVisObjects = new List<GameObject>();

    void Update () {
        // With an empty list this stays true, so the sequence starts on the first frame.
        bool combinedVisible = true;
        for(int i = 0; i < reqVisObjects.Count; i++) {
            if(!reqVisObjects[i].renderer.isVisible) {
                combinedVisible = false;
            }
        }
        if (combinedVisible) {
            if (cinematicCam == null) {
                // The copy is built only once. Its MouseLook is switched off and its AudioListener
                // removed, so it neither follows the mouse nor adds a second listener.
                cinematicCam = Instantiate(cam) as Camera;
                cinematicCam.transform.parent = null;
                AudioListener al = cinematicCam.GetComponent<AudioListener>();
                MouseLook ml = cinematicCam.GetComponent<MouseLook>();
                ml.enabled = false;
                Destroy(al);

                cinematicCam.transform.position = cam.transform.position;
                cinematicCam.transform.rotation = cam.transform.rotation;
                cam.enabled = false;
                cinematicCam.enabled = true;
            }
            // Each frame moves a fixed step of 0.03 up and 0.02 back along the copy's own axes.
            cinematicCam.transform.Translate(new Vector3(0, 0.03f, -0.02f));
            if (cinematicCam.transform.position.y > 10) {
                SendMessage("signVisible", null, SendMessageOptions.DontRequireReceiver);
                // This stops later Updates, so the camera stays where it ended; the look-at step
                // below still runs this frame.
                enabled = false;
            }
            Quaternion look = Quaternion.LookRotation(lookAt.transform.position - cinematicCam.transform.position);
            cinematicCam.transform.rotation = Quaternion.Slerp(cinematicCam.transform.rotation, look, Time.deltaTime * 3f);
        }
    }
}
