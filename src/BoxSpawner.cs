using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Delivers the boxes of the unboxing scene. A delivery brings BOXES_AMOUNT_FIRST_HOUSE boxes plus
/// BOXES_AMOUNT_INCREMENT_PER_HOUSE for each house bought, their types weighted by the boxes of
/// the player's level, and is due once the last one is used up: at the first check, after
/// TIME_REFRESH_BOXES seconds, or after a level gained since it came. Until then the cooldown
/// panel counts down the time left.
/// </summary>
public class BoxSpawner : MonoBehaviour
{
    public GameObject cooldownPanel;
    public TextMeshProUGUI txtCooldown;
    public Truck truck;

    /// <summary>
    /// True while the boxes are used up and the next delivery is not yet due.
    /// </summary>
    private bool isCoolingDown;

    private void Update()
    {
        if (!isCoolingDown)
        {
            return;
        }

        long secondsLeft = SecondsLeft();
        if (secondsLeft <= 0)
        {
            CheckBoxes();
        }
        else
        {
            txtCooldown.text = TimeSpan.FromSeconds(secondsLeft).ToString(@"hh\:mm\:ss");
        }
    }

    /// <summary>
    /// Delivers new boxes if the last ones are used up and a delivery is due; shows the cooldown
    /// panel while none is left.
    /// </summary>
    public void CheckBoxes()
    {
        ModelBoxSpawner model = MainRoot.Instance.boxSpawnerModel;
        if (model.boxes.Count == 0 && (model.lastDeliveryTime == 0 || SecondsLeft() <= 0
            || MainRoot.Instance.mainModel.level > model.lastDeliveryLevel))
        {
            Deliver();
        }

        isCoolingDown = model.boxes.Count == 0;
        ShowCooldownPanel();
    }

    public void Save()
    {
        MainRoot.Instance.SaveBoxes();
    }

    /// <summary>
    /// Shows the cooldown panel again after TemporarilyHideCooldownPanel, if it was showing.
    /// </summary>
    public void ShowCooldownPanel()
    {
        cooldownPanel.SetActive(isCoolingDown);
    }

    public void TemporarilyHideCooldownPanel()
    {
        cooldownPanel.SetActive(false);
    }

    private void Deliver()
    {
        ModelBoxSpawner model = MainRoot.Instance.boxSpawnerModel;
        MainModel mainModel = MainRoot.Instance.mainModel;
        Dictionary<string, int> boxWeights = ServiceXml.Instance.GetBoxes(mainModel.level);
        int amount = ServiceShareData.BOXES_AMOUNT_FIRST_HOUSE
            + ServiceShareData.BOXES_AMOUNT_INCREMENT_PER_HOUSE * mainModel.currentNumberHouse;

        for (int i = 0; i < amount; i++)
        {
            model.boxes.Add(boxWeights.From().TakeOne());
        }

        model.lastDeliveryTime = MainRoot.Instance.GetLongTime();
        model.lastDeliveryLevel = mainModel.level;

        truck.Move();
        truck.Open(true);
        Save();
    }

    /// <summary>
    /// Seconds until the refresh time has passed since the last delivery (lastDeliveryTime is in
    /// milliseconds, as GetLongTime gives it).
    /// </summary>
    private long SecondsLeft()
    {
        long passed = (MainRoot.Instance.GetLongTime() - MainRoot.Instance.boxSpawnerModel.lastDeliveryTime) / 1000;
        return ServiceShareData.TIME_REFRESH_BOXES - passed;
    }
}
