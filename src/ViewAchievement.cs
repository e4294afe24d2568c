using System;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the achievements list: the achievement's preview, name, progress bar and steps,
/// its stars, and the claim button with the hard currency it pays.
/// </summary>
public class ViewAchievement : EnhancedScrollerCellView
{
    public string id;

    public Image achievementImage;
    public TextMeshProUGUI nameBox;
    public Image stick;
    public TextMeshProUGUI steps;
    public Image[] stars;
    public GameObject maxClaimedImg;
    public GameObject rewardTxt;
    public GameObject border;

    public TextMeshProUGUI hardCurrency;
    public RectTransform hardCurrencyIconPosition;
    public Button buttonClaim;

    public Action<ViewAchievement> cellButtonTextClicked;
    public Action<ViewAchievement> cellRefresh;

    protected Achievement achievement;

    protected virtual void Awake()
    {
        if (buttonClaim != null)
        {
            buttonClaim.onClick.AddListener(CellButtonTextClicked);
        }
    }

    public void CellButtonTextClicked()
    {
        if (cellButtonTextClicked != null)
        {
            cellButtonTextClicked(this);
        }
    }

    /// <summary>Renders the row again from its achievement, through the list that made it.</summary>
    public override void RefreshCellView()
    {
        if (cellRefresh != null)
        {
            cellRefresh(this);
        }
    }

    public void SetData(Achievement achievement, Sprite preview)
    {
        this.achievement = achievement;
        id = achievement.id;
        achievementImage.sprite = preview;
    }

    /// <summary>Plays the highest lit star's animation, for a level just reached or claimed.</summary>
    public void PlayStarAnimation()
    {
        int lit = 0;
        for (int i = 0; i < stars.Length; i++)
        {
            if (stars[i].enabled) lit = i;
        }
        stars[lit].GetComponent<Animator>().SetTrigger("PlayAnim");
    }
}
