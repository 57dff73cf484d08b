/*
 * Moves this object's parent in world space on each physics step along direction, scaled by a
 * speed curve evaluated on seconds since Start.
 */
using UnityEngine;

public class TranslateWall : MonoBehaviour {
    public Vector3 direction = Vector3.zero;
    public AnimationCurve speed;
    float time;
    Transform target;
    // Use this for initialization
    void Start() {
        time = Time.time;
        target = transform.parent;
    }

    public Vector3 velocity {
        get {
            // Inside FixedUpdate, Time.deltaTime is the fixed step, so direction (0,0,1) with a
            // curve value of 1 moves one unit a second.
            return direction * Time.deltaTime * speed.Evaluate(Time.time - time);
        }
    }
	
    void FixedUpdate() {
        target.Translate(velocity, Space.World);
    }
}
