/*
 * Remembers which mini-game a room game-interaction message named and shows a notification for it.
 * PlayGameInteraction then publishes the matching slots or bubble-up message, unless the view menu
 * reports an open panel. gameName is cleared when a known game is played or the player cancels, so
 * a second press does nothing until another message arrives.
 */
using Lean.Touch;
using UnityEngine;
using UniRx;
using System;

public class GameInteraction : MonoBehaviour
{
    private string gameName;
    [SerializeField]
    private GameObject notificationGame;

    private void OnEnable()
    {
        MessageBroker.Default
            .Receive<MessageBase>()
            .Where(msg => msg.id == (int)ServiceShareData.MSG_ROOM_GAME_INTERACT)
            .Subscribe(a =>
            {
                notificationGame.SetActive(true);
                // The payload is turned into text with ToString, so its text must match a case
                // label below exactly.
                gameName = a.data.ToString();
                Debug.Log("Log");
            })
            .AddTo(this);
    }

    public void PlayGameInteraction()
    {
        switch (gameName)
        {
            case "Slots":
                // Cleared before the panel check, so the name is used up even when an open panel
                // blocks the launch.
                gameName = string.Empty;
                if(!GameObject.FindGameObjectWithTag("View").GetComponent<ViewMenu>().CheckIfAnyPanelOpened())
                {
                    MessageBroker.Default.Publish(MessageBase.Create(this, (int)ServiceShareData.MSG_ROOM_SLOTS_INTERACT));
                }
                break;
            case "BubbleUp":
                gameName = string.Empty;
                if (!GameObject.FindGameObjectWithTag("View").GetComponent<ViewMenu>().CheckIfAnyPanelOpened())
                {
                    MessageBroker.Default.Publish(MessageBase.Create(this, (int)ServiceShareData.MSG_ROOM_BUBBLE_UP_INTERACT));
                }
                break;
            default:
                break;
        }
    }

    public void CancelGameInteraction()
    {
        gameName = string.Empty;
    }
}
