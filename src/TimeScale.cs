/*
 * Lets the player change game speed: PageUp and PageDown raise or lower Time.timeScale while held,
 * End resets it to 1, and an on-screen slider sets it between 0.5 and 5.
 */
using UnityEngine;

public class TimeScale : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        if (Input.GetKey(KeyCode.PageUp)) {
            Time.timeScale += Time.deltaTime;	
        }
        if (Input.GetKey(KeyCode.PageDown)) {
			Time.timeScale -= Time.deltaTime;	
        }
        if (Input.GetKey(KeyCode.End)) {
			Time.timeScale = 1f;	
        }
        // Keeps the keys from pushing the speed below 0.5.
        if (Time.timeScale < 0.5f) {
            Time.timeScale = 0.5f;
        }
	}

	void OnGUI () {
		Time.timeScale = GUI.HorizontalSlider(new Rect(5, 5, Screen.width - 10, 25), Time.timeScale, 0.5f, 5f);
	}

}
