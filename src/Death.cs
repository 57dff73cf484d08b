/*
 * Plays the player's death and revival as a light fade driven by one curve. playerDeath, reached
 * by SendMessage, posts sound events and runs the curve forward for its last key's time, then sets
 * Died in PlayerPrefs and reloads the current level. Start runs the curve backwards four times
 * slower and clears the flag.
 */
using UnityEngine;

using Fabric;

using System.Collections;

public class Death : MonoBehaviour {

	public Light source;
	public AnimationCurve intensity;
	private bool dying = false;

	private void playerDeath(string reason){
		if(dying) return;
		dying = true;
		GameObject player = FindObjectOfType<CharacterController>().gameObject;

		Fabric.EventManager.Instance.PostEvent("SceneChange", player);

		StartCoroutine(DeathEnum());

		// Breathing events are skipped when the cause is "wall".
		if(reason != "wall"){
			Fabric.EventManager.Instance.PostEvent("BreathStop", player);
			Fabric.EventManager.Instance.PostEvent("BreathHyper", player);
		}

	}

	IEnumerator DeathEnum(){
		// The fade length comes from the curve's last key; a last key at 2 s gives a 2 s fade.
		float duration = intensity.keys[intensity.keys.Length-1].time;
		float time = 0;

		while(time < duration){
			source.intensity = intensity.Evaluate(time);
			time += Time.deltaTime;
			yield return null;
		}
		 
		PlayerPrefs.SetInt("Died", 1);
		Application.LoadLevel(Application.loadedLevel);
	}

	IEnumerator Revive(){
		float duration = intensity.keys[intensity.keys.Length-1].time;
		float time = 0;

		while(time < duration){
			source.intensity = intensity.Evaluate(duration-time);
			// Quarter-speed clock, so a 2 s curve takes 8 s to play back in reverse.
			time += Time.deltaTime*0.25f;
			yield return null;
		}

		source.intensity = 0;
		PlayerPrefs.SetInt("Died", 0);
	}

	void Start(){
		StartCoroutine(Revive());
	}

}
