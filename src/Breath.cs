/*
 * At start, posts BreathStop and then the configured breath event, both on the object of the first
 * CharacterController found.
 */
using UnityEngine;

public class Breath : MonoBehaviour
{
    public string breath;

    // Use this for initialization
    void Start()
    {
		Fabric.EventManager.Instance.PostEvent("BreathStop", ((CharacterController)FindObjectOfType(typeof(CharacterController))).gameObject);
        Fabric.EventManager.Instance.PostEvent(breath, ((CharacterController)FindObjectOfType(typeof(CharacterController))).gameObject);
    }
}
