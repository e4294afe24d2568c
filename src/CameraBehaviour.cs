using UnityEngine;

/// <summary>
/// The room camera; ServiceShareData.Camera holds the current one. cameraPos and cameraRot keep its
/// pose across a mini-game, for the room to take it up again.
/// </summary>
public class CameraBehaviour : MonoBehaviour
{
    public static Vector3 cameraPos;
    public static Quaternion cameraRot;
}
