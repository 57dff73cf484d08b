/*
 * Enables enableMe when the player's character controller enters this trigger. If requireKey is
 * set and itemInteractor reports no key, it instead starts a single fade of the keyText label: in
 * over one second, held four, then out over one. OnGUI draws that label centred on screen while
 * showText is true, tinted by color.
 */
using UnityEngine;
using System.Collections;

public class TriggerEnable : MonoBehaviour {
    public MonoBehaviour enableMe;

    private Collider whoEnables;

    public bool requireKey;
    public ItemInteract itemInteractor;

    private bool hasShownWarning = false;

    /// <summary>
    /// Starts fully transparent, so the label is drawn but invisible until a fade begins.
    /// </summary>
    private Color color;

    public GUIStyle style;
    public string keyText;
    public float keyTextDuration;

    private bool showText = true;

    void OnTriggerEnter(Collider other) {
        // The player's collider is looked up on the first trigger entry and reused afterwards.
        if(whoEnables == null) {
            whoEnables = FindObjectOfType<CharacterController>().GetComponent<Collider>();
        }
		if (other == whoEnables) {
            // Without the key the behaviour stays disabled; only the first refused entry starts
            // the fade, and later ones return silently.
            if (requireKey && !itemInteractor.hasKey) {
                if(!hasShownWarning) {
                    hasShownWarning = true;
                    Debug.Log("This Door Requires A Key!");
                    StartCoroutine(TurnOffText());
                }
                return;
            }
			enableMe.enabled = true;	
		}
	}

    IEnumerator TurnOffText() {
        color = Color.white;
        color.a = 0;
        float t = 0;
        while(t < 1f) {
            color.a = t;
            t += Time.deltaTime;
            yield return null;
        }
        color.a = 1;
        yield return new WaitForSeconds(4f);
        // t keeps counting from the first loop, so alpha falls from 1 to 0 as t runs from 1 to 2.
        while(t < 2f) {
            color.a = 2 - t;
            t += Time.deltaTime;
            yield return null;
        }
        color.a = 0;
        // After the fade, OnGUI stops drawing the label for good.
        showText = false;
    }

    void OnGUI() {
        if(showText) {
            GUI.color = color;
            GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
            GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label(keyText, style);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }
    }
}
