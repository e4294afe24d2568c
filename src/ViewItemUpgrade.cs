/*
 * Drives one upgrade row: its name, icon, level, price and description, plus the buy button, lock
 * image and disabled-arrow image. Three flags decide what shows: isMaximumLevel, isAvailable and
 * isAbleToBuy. isAbleToBuy compares the stored price with mainModel.softCurrency. UpdateAbility
 * refreshes the text and then calls IsAbleToBuy. SetAvailabilityStatus, FacebookSignIn and
 * RegularButton switch availability, and IsAbleToBuy only touches the buttons while the row is
 * available.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ViewItemUpgrade : MonoBehaviour
{
    [HideInInspector]       public  string               itemName;
                            public  Image                imgUpgrade;
                            public  TextMeshProUGUI      txtUpgradeName;
                            public  TextMeshProUGUI      txtUpgradeLevel;
                            public  TextMeshProUGUI      txtUpgradePrice;
                            public  TextMeshProUGUI      txtUpgradeDesc;
                            public  TextMeshProUGUI      txtUnlockLevel;
                            public  Button               btnUpgrade;
                            public  Image                lockIMG;
                            public  Image                disabledArrowIMG;
                            public  GameObject           notification;
                            public  Sprite               facebookLogo;
    [SerializeField]        private Sprite               buttonOff;
    [SerializeField]        private Sprite               buttonOn;
                            private int                  price;
                            
                            private bool                 isMaximumLevel;
                            private bool                 isAvailable                    = true;
                            private bool                 isAbleToBuy                    = true;                            

    public void Initialize(string name, int level, bool isMaximum, int price, float value, string preview)
    {
        string format = string.Empty;
        
        // Keeps only the first character upper-case, so "SPEED" becomes "Speed" before it goes to
        // ToUpperLetterSpace.
        for (int i = 0; i < name.Length; i++)
        {
            format += i == 0 ? name[i].ToString().ToUpper() : name[i].ToString().ToLower();
        }

        txtUpgradeName.text = format.ToUpperLetterSpace();
        imgUpgrade.sprite = ServiceSprites.Instance.GetUpgradeSprite(preview);
    }

    public void UpdateAbility(int level, bool isMaximum, int price, float value, string additionalText = "", string sign = "")
    {

        // While isAbleToBuy is false, this returns without refreshing anything. Only IsAbleToBuy
        // or SetAvailabilityStatus(true) can set the flag true again.
        if (!isAbleToBuy)
        {
            return;
        }

        isMaximumLevel = isMaximum;
        
        txtUpgradeLevel.text = level.ToString();
        // Level 0 is shown as a dash.
        if (level == 0)
        {
            txtUpgradeLevel.text = "-";
        }
        txtUpgradePrice.text = isMaximum ? "MAX" : "<sprite=0>" + price.ToString();

        this.price = price;
        
        if (isMaximum)
        {
            Debug.Log("MAX");
            disabledArrowIMG.gameObject.SetActive(true);
            btnUpgrade.gameObject.SetActive(false);
        }
        // Builds the description from sign, value and suffix; "+", 5 and "%" give "+5%".
        txtUpgradeDesc.text = sign + value + additionalText;
        IsAbleToBuy();
    }

    /// <summary>
    /// Does nothing while the row is unavailable, so a locked or sign-in row keeps its current
    /// buttons and flag.
    /// </summary>
    public void IsAbleToBuy()
    {
        if (isAvailable)
        {
            if (!isMaximumLevel)
            {
                // With softCurrency 90 and price 100 the flag becomes false, but the button still
                // shows.
                isAbleToBuy = MainRoot.Instance.mainModel.softCurrency >= price;
                btnUpgrade.gameObject.SetActive(true);
                lockIMG.gameObject.SetActive(false);  
                disabledArrowIMG.gameObject.SetActive(false);
            }
            else
            {
                btnUpgrade.gameObject.SetActive(false);
                lockIMG.gameObject.SetActive(false);  
                disabledArrowIMG.gameObject.SetActive(true);
                
                isAbleToBuy = false;
            }
        }
    }
    
    public void SetAvailabilityStatus(bool status, string text = null)
    {
        // A maxed row is never switched to locked. text is used only when status is false.
        if (isMaximumLevel)
        {
            return;
        }
        
        isAvailable = status;
        if (!status)
        {
            txtUnlockLevel.text = text;
            lockIMG.gameObject.SetActive(true);  
            disabledArrowIMG.gameObject.SetActive(true);
            
            // Locking puts a dash in the price and hides the description. Unlocking brings the
            // description back but leaves the dash until SetPrice or UpdateAbility rewrites the
            // price.
            txtUpgradePrice.text = "-";
            txtUpgradeDesc.gameObject.SetActive(false);
        }
        else
        {
            btnUpgrade.gameObject.SetActive(true);
            lockIMG.gameObject.SetActive(false);  
            disabledArrowIMG.gameObject.SetActive(false);           
            isAbleToBuy = MainRoot.Instance.mainModel.softCurrency >= price;
            txtUpgradeDesc.gameObject.SetActive(true);
        }
    }

    public void FacebookSignIn(string text)
    {
        // Making the row unavailable stops IsAbleToBuy from changing it while the sign-in prompt
        // is shown.
        isAvailable = false;      
        btnUpgrade.image.sprite = facebookLogo;
        txtUpgradePrice.gameObject.SetActive(false);           
        txtUpgradeDesc.text = text;
    }

    public void RegularButton()
    {
        // Undoes FacebookSignIn and restores the normal button, but leaves isAbleToBuy unchanged.
        isAvailable = true;
        txtUpgradePrice.gameObject.SetActive(true);                           
        btnUpgrade.image.sprite = buttonOn;
        btnUpgrade.gameObject.SetActive(true);
        lockIMG.gameObject.SetActive(false);
        disabledArrowIMG.gameObject.SetActive(false);
    }

    public void ToggleNotificaton(bool state)
    {
        notification.SetActive(state);
    }

    /// <summary>
    /// Changes only the displayed price; IsAbleToBuy still uses the price last stored by
    /// UpdateAbility.
    /// </summary>
    public void SetPrice(int price)
    {
        txtUpgradePrice.text = "<sprite=0>" + price.ToString();
    }
}
