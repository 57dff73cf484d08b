/*
 * Each frame, enables the blur while the player's minDist is below blurStart, with a size that
 * grows as minDist shrinks, and disables it otherwise.
 */
using UnityEngine;

public class BlurBeforeDeath : MonoBehaviour {

    public Blur theBlur;
    
    public PlayerScript player;
    public float blurStart = 2;

	// Update is called once per frame
	void Update ()
    {
        if (player.minDist < blurStart)
        {
            theBlur.enabled = true;
            // Example: blurStart 2 and minDist 0.5 give t = 0.75, so blurSize is 3.75. A minDist
            // of 0 or less reaches the clamped maximum of 5.
            theBlur.blurSize = Mathf.Lerp(0, 5, (blurStart - player.minDist) / blurStart);
        }
        else
        {
            theBlur.enabled = false;
        }
	}
}
