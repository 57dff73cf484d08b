/*
 * Turns on the assigned behaviour delay seconds after Start, five by default.
 */
using UnityEngine;

public class TimedMonoEnable : MonoBehaviour {
    public MonoBehaviour enable;
    public float delay = 5.0f;

    void Start() {
        Invoke("Enable", delay);
    }

    void Enable() {
        enable.enabled = true;
    }
}
