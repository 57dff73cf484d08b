/*
 * Loads a level by name.
 */
using UnityEngine;

public static class LoadLevel {
    public static void Now(string levelName) {
        Application.LoadLevel(levelName);
    }
}
