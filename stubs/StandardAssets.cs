/*
 * Stand-ins for the Standard Assets scripts that the project's scripts name (not available here):
 * the image effects Blur and DepthOfFieldScatter, MouseLook and CharacterMotor. Data members only,
 * as their callers use them; nothing is drawn or moved.
 */
using System;
using UnityEngine;

public class Blur : MonoBehaviour
{
    public float blurSize;
}

public class DepthOfFieldScatter : MonoBehaviour
{
    public float focalLength;
}

public class MouseLook : MonoBehaviour { }

public class CharacterMotor : MonoBehaviour
{
    public CharacterMotorMovement movement = new CharacterMotorMovement();
}

[Serializable]
public class CharacterMotorMovement
{
    public float maxForwardSpeed;
    public float maxSidewaysSpeed;
}
