using UnityEngine;

/// <summary>
/// The room camera; ServiceShareData.Camera holds the current one.
/// </summary>
public class CameraBehaviour : MonoBehaviour
{
}
