/*
 * Watches how close the walls are to the player. Each frame minDist is the distance to the nearest
 * wall found by horizontal casts along +z, -z, +x and -x on wallsLayer. Once the walls reach the
 * player (minDist under its CharacterController's radius) it sends playerDeath("wall") to its own
 * object, once.
 */
using UnityEngine;

public class PlayerScript : MonoBehaviour {
    public LayerMask wallsLayer;
    public float minDist = Mathf.Infinity;
    private bool died = false;

    void Update() {
        minDist = Mathf.Infinity;
        foreach (Vector3 direction in new Vector3[] { Vector3.forward, -Vector3.forward, Vector3.right, -Vector3.right }) {
            RaycastHit hit;
            if (Physics.Raycast(transform.position, direction, out hit, Mathf.Infinity, wallsLayer.value) && hit.distance < minDist) {
                minDist = hit.distance;
            }
        }
        if (!died && minDist < GetComponent<CharacterController>().radius) {
            died = true;
            SendMessage("playerDeath", "wall");
        }
    }
}
