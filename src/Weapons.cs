using System;
using UnityEngine;

/// <summary>
/// On the weapon animations of the player's animator: tells the player when a weapon animation has
/// been left, so that he may move again.
/// </summary>
public class Weapons : MonoBehaviour
{
    public static event Action onWeaponAnimationExit;

    public void OnWeaponAnimationExit()
    {
        if (onWeaponAnimationExit != null)
        {
            onWeaponAnimationExit();
        }
    }
}
