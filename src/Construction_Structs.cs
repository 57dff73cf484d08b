/*
 * Declares an inventory category enum and a struct for one hole in a wall, holding its rectangle,
 * id, window item and centre.
 */
using UnityEngine;

public enum InventoryType {
    Undefined,
    Furniture,
    Ornament,
    Lamp
}

public struct sWallHole {
    public Rect hole;
    public int id;
    public InventoryItem window;
    public Vector3 center;
}
