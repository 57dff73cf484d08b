/*
 * The player's item interaction: whether the player carries a key.
 */
using UnityEngine;

public class ItemInteract : MonoBehaviour {
    public bool hasKey;
}
