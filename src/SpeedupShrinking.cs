/*
 * Scales every TranslateWall under root by a speed stored in player prefs, then doubles the stored
 * value so the next Start uses twice the speed. Reset puts the stored speed back to 1.
 */
using UnityEngine;

public class SpeedupShrinking : MonoBehaviour {
    public Transform root;
    private TranslateWall[] translators;
    private float speed = 1;
    public bool reset = false;

	void Start () {
        // With no saved value the default of 1 is used, so successive runs give speeds of 1, 2, 4
        // and so on.
        speed = PlayerPrefs.GetFloat("ShrinkSpeed", speed);
        translators = root.GetComponentsInChildren<TranslateWall>();
        foreach (TranslateWall tw in translators) {
            tw.direction *= speed;
        }
        Increase();
	}

    public static void Reset() {
        PlayerPrefs.SetFloat("ShrinkSpeed", 1);
    }

    public static void Increase() {
        float val = PlayerPrefs.GetFloat("ShrinkSpeed", 1);
        PlayerPrefs.SetFloat("ShrinkSpeed", val * 2);
    }

    void OnDrawGizmosSelected() {
        // Editor hook: ticking reset while selected sets the stored speed back to 1.
        if (reset) {
            reset = false;
            Reset();
        }
    }
}
