using System;
using UnityEngine.UI;

/// <summary>
/// The first row of the achievements list: its text button closes the list, its Google button
/// shows the Google Play achievements.
/// </summary>
public class Header : ViewAchievement
{
    public Button textButton;
    public Button googleButton;

    public Action<ViewAchievement> cellGoogleButtonClicked;

    protected override void Awake()
    {
        base.Awake();
        if (textButton != null)
        {
            textButton.onClick.AddListener(CellButtonTextClicked);
        }
        if (googleButton != null)
        {
            googleButton.onClick.AddListener(CellGoogleButtonClicked);
        }
    }

    public void CellGoogleButtonClicked()
    {
        if (cellGoogleButtonClicked != null)
        {
            cellGoogleButtonClicked(this);
        }
    }
}
