/*
 * Serializable record holding a name plus three Vector3 values for position, rotation and scale.
 */
using System;
using UnityEngine;

[Serializable]
public class GSSaveReward
{
    public string name;
    public Vector3 transformPos;
    public Vector3 transformRot;
    public Vector3 transformScale;
}
