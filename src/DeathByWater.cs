/*
 * Sends playerDeath with "drowning" to the player on every frame this object is above
 * maxWaterHeight.
 */
using UnityEngine;

public class DeathByWater : MonoBehaviour {

    public GameObject player;
	public float maxWaterHeight = 1.0f;
	void Update () {
	if(this.transform.position.y > maxWaterHeight){	
		player.SendMessage("playerDeath", "drowning");
		}
	}
}
