/*
 * Serializable plain data for box deliveries, box and idle item name lists, a drone step and idle
 * currency.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Toolkit;

[System.Serializable]
public class ModelBoxSpawner
{
    public int lastDeliveryLevel;
    public long lastDeliveryTime;

    public List<string> boxes;
    public int droneCurrentStep;

    public List<string> idleItemsList;

    public int idleCurrency;
}
