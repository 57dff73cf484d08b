/*
 * Each frame sets the character's forward and sideways top speed from the water's height, so lower
 * water allows faster movement.
 */
using UnityEngine;

public class WaterSlowsUDown : MonoBehaviour {
    public CharacterMotor motor;
    public Transform water;
    public float minSpeed = 1f;
    public float maxSpeed = 2f;
    public float maxHeight = 1.7f;

    void Start() {
    }

    void Update() {
        // Water at y 0 gives factor 1 (speed 2), and y 1.7 or above gives 0 (speed 1); Lerp
        // clamps, so negative y also gives 2.
        motor.movement.maxForwardSpeed = Mathf.Lerp(minSpeed, maxSpeed, (maxHeight - water.position.y) / maxHeight);
        motor.movement.maxSidewaysSpeed = Mathf.Lerp(minSpeed, maxSpeed, (maxHeight - water.position.y) / maxHeight);
    }
}
