/*
 * Animates local scale from startScale to endScale, using a curve evaluated on seconds since Start
 * as the blend factor.
 */
using UnityEngine;

public class Shrinkage : MonoBehaviour {
    public Vector3 startScale;
    public Vector3 endScale;
    public AnimationCurve lerp;
    public bool startScaleFromInitial = true;
    private float startTime;

    // Use this for initialization
    void Start() {
        if(startScaleFromInitial) {
            startScale = transform.localScale;
        }
        startTime = Time.time;
    }

    // Update is called once per frame
    void Update() {
        // Vector3.Lerp clamps the curve value to 0..1, so the scale holds at endScale once the
        // curve reaches 1.
        transform.localScale = Vector3.Lerp(startScale, endScale, lerp.Evaluate(Time.time - startTime));
    }
}
