/*
 * Lists the kinds of construction piece: floor, wall and ceiling, with an undefined default.
 */
using UnityEngine;

public enum ConstructionType {
    Undefinded,
    Floor,
    Wall,
    Ceiling
}
