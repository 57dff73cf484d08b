/*
 * Holds the integer id sent with error and move reports; -1 means unset.
 */
using UnityEngine;

public class ObjectIDHolder : MonoBehaviour
{
    public int id = -1;
}
