/*
 * Draws a strip of seven level badges and the experience text. Start subscribes to message 1047 to
 * redraw the badges and to changes in the model's exp to redraw the text. It then builds a table
 * of unlock sprites keyed by the level that grants them, and draws both once. Each badge shows its
 * level number and a locked, unlocked or current frame. Every fifth level gets the rare surface
 * sprite, and a badge shows up to two unlock icons.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PresenterLevelInfo : MonoBehaviour {
    public TextMeshProUGUI txtExp;
    private Color rareColor = new Color (250f / 255f, 84f / 255f, 38f / 255f);
    private Color currentColor = new Color (248f / 255f, 242f / 255f, 47f / 255f);
    private Color unlockedColor = new Color (137f / 255f, 199f / 255f, 62f / 255f);
    private Color lockedColor = new Color (58f / 255f, 164f / 255f, 214f / 255f);
    private Color lockedRareColor = new Color (
        (float) 0 / 255.0f,
        (float) 114f / 255.0f,
        (float) 187f / 255.0f
    );

    public Sprite lockedSprite;
    public Sprite unlockedSprite;
    public Sprite currentSprite;
    public Sprite commonSprite;
    public Sprite rareSprite;

    public LevelItem[] levelItems;
    public Sprite[] unlockSprites;
    Dictionary<Sprite, int> unlocks;

    void Start () {
        // update items
        MessageBroker.Default.Receive<MessageBase> ()
            .Where (msg => msg.id == 1047)
            .Subscribe (msg => {
                UpdateLevelItems ();
            })
            .AddTo (this);
        // update ui
        MainRoot.Instance.mainModel
            .ObserveEveryValueChanged (m => m.exp)
            .Subscribe (_ => {
                UpdateUI ();
            })
            .AddTo (this);
        // Maps each unlock sprite to the level that awards it. Levels 1 and 3 each have two
        // sprites, which fill both icon slots. unlockSprites needs at least 14 entries, and a
        // sprite repeated as a key would make the dictionary initializer throw.
        unlocks = new Dictionary<Sprite, int> () {
            { unlockSprites[6], 1 },
            { unlockSprites[7], 3 },
            { unlockSprites[8], 8 },
            { unlockSprites[9], 14 },
            { unlockSprites[11], 30 },
            { unlockSprites[10], 20 },
            { unlockSprites[2], 1 },
            { unlockSprites[3], 12 },
            { unlockSprites[4], 5 },
            { unlockSprites[5], 18 },
            { unlockSprites[12], 3 },
            { unlockSprites[13], 6 }
        };
        UpdateUI ();
        UpdateLevelItems ();
    }

    private void UpdateLevelItems () {
        int startLevel = 1;
        // The window starts one level below the player and is clamped so it never runs past the
        // last level. With 30 levels: at level 10 it shows 9–15, at level 27 it shows 24–30
        // (because 30 − 6 = 24), and at level 1 it shows 1–7.
        if (MainRoot.Instance.mainModel.level > ServiceXml.Instance.GetLevelCount () - 6) {
            startLevel = ServiceXml.Instance.GetLevelCount () - 6;
        } else if (MainRoot.Instance.mainModel.level > 1) {
            startLevel = MainRoot.Instance.mainModel.level - 1;
        }
        // levelItems must hold at least seven slots, one for each level in the window.
        for (int i = startLevel; i < startLevel + 7; i++) {
            UpdateLeveItem (i, i - startLevel);
        }
    }

    private void UpdateLeveItem (int level, int index) {
        levelItems[index].levelTxt.text = level.ToString ();
        // The same slots are reused for different levels on every redraw, so every field is reset
        // here before the level's state is applied.
        levelItems[index].item2.gameObject.SetActive (false);
        levelItems[index].item3.gameObject.SetActive (false);
        // Set default for not unlocked
        levelItems[index].item1.sprite = commonSprite;
        levelItems[index].level.sprite = lockedSprite;
        // An alpha of 0.65 fades the icons of levels the player has not reached; reached levels
        // are set back to opaque white below.
        levelItems[index].item1.color = new Color (1f, 1f, 1f, 0.65f);
        levelItems[index].item2.color = new Color (1f, 1f, 1f, 0.65f);
        levelItems[index].item3.color = new Color (1f, 1f, 1f, 0.65f);
        // unlocked
        if (level <= MainRoot.Instance.mainModel.level) {
            levelItems[index].item1.color = Color.white;
            levelItems[index].item2.color = Color.white;
            levelItems[index].item3.color = Color.white;
            levelItems[index].level.sprite = unlockedSprite;
        }
        // current
        if (level == MainRoot.Instance.mainModel.level) {
            levelItems[index].level.sprite = currentSprite;
        }
        // rare surface check
        if (level % 5 == 0) {
            levelItems[index].item1.sprite = rareSprite;
        }
        int iImage = 0;
        foreach (var item in unlocks.Keys) {
            if (unlocks[item] == level) {
                // The first matching sprite goes to item2 and any later match to item3, so a third
                // match would replace the second. Which sprite counts as first follows the
                // dictionary's enumeration order.
                if (iImage++ == 0) {
                    levelItems[index].item2.gameObject.SetActive (true);
                    levelItems[index].item2.sprite = item;
                } else {
                    levelItems[index].item3.gameObject.SetActive (true);
                    levelItems[index].item3.sprite = item;
                }
            }
        }
    }

    private void UpdateUI () {
        // Shows the player's exp over the exp value ServiceXml gives for the current level, for
        // example "40/100xp".
        txtExp.text = MainRoot.Instance.mainModel.exp + "/" + ServiceXml.Instance.GetLevel (MainRoot.Instance.mainModel.level).exp + "xp";
    }
}
