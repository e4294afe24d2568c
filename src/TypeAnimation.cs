/*
 * Holds a string that groups this object's point with others sharing it.
 */
using UnityEngine;

public class TypeAnimation : MonoBehaviour
{
    public string typeAnimation;
}
