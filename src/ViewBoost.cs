/*
 * A serializable holder that groups a boost's name with its button, cooldown image and cooldown
 * text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
[Serializable]
public class  ViewBoost
{
    public  string              boostName;
    public  Button              btnBoost;
    public  Image               imgCooldown;
    public  TextMeshProUGUI     txtCooldown;
}
