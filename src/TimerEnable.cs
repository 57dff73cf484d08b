/*
 * After delay seconds, makes this object's rigidbody non-kinematic and wakes it so physics takes
 * over, optionally posting a RockFall sound event.
 */
using UnityEngine;
using System.Collections;

public class TimerEnable : MonoBehaviour {
    public bool soundAlso;
    static float delayer = 1f;
    /// <summary>
    /// Defaults to delayer plus 1, i.e. 2 seconds, unless set in the Inspector.
    /// </summary>
    public float delay = delayer + 1f;
    // Use this for initialization
    void Start() {
        StartCoroutine (Enable());
    }
	
	IEnumerator Enable () {
        yield return new WaitForSeconds(delay);
        this.rigidbody.isKinematic = false;
        this.rigidbody.WakeUp();
        if (soundAlso) {
            Fabric.EventManager.Instance.PostEvent("RockFall", gameObject);
        }
	}
}
