using System;
using UnityEngine;

/// <summary>
/// A camera request (message 1023): the name of the virtual camera to switch to, what to run once
/// the camera has arrived, and, where given, the point the camera is to look from.
/// </summary>
public class CameraData
{
    public string cmName;
    public Action onArrived;
    public bool hasLookPoint;
    public Vector3 lookPoint;

    public CameraData(string cmName) : this(cmName, null)
    {
    }

    public CameraData(string cmName, Action onArrived)
    {
        this.cmName = cmName;
        this.onArrived = onArrived;
    }

    public CameraData(string cmName, Action onArrived, Vector3 lookPoint) : this(cmName, onArrived)
    {
        hasLookPoint = true;
        this.lookPoint = lookPoint;
    }
}
