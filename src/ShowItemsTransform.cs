/*
 * Stores a position, a rotation and a scale that starts at one.
 */
using UnityEngine;

public class ShowItemsTransform : MonoBehaviour
{
    public Vector3 position;
    public Vector3 rotation;
    public Vector3 scale = Vector3.one;
}
