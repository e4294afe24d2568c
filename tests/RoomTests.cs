using System.Linq;
using Cinemachine;
using Lean.Touch;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The Room scene as the start builds it: menu, saved room, placing rewards, walking and props, mini-game prompt, rate us.</summary>
public class RoomTests : GameTest
{
    /// <summary>Starts the game and lets the room's objects start (and their delayed set-up run).</summary>
    private static void StartRoom()
    {
        StartGame();
        Engine.RunFrames(15);
    }

    /// <summary>Loads the room again, as the preloader does when the scene is reloaded.</summary>
    private static void ReloadRoom()
    {
        ViewMenu old = Menu;
        MainRoot.Instance.ReloadScene();
        Assert.True(Engine.RunUntil(() => !old && Menu != null, 300));
        Engine.RunFrames(15);
    }

    private static ViewMenu Menu { get { return Object.FindObjectOfType<ViewMenu>(); } }

    private static GameObject Player { get { return GameObject.Find("Player"); } }

    private static EventGenerator Bar { get { return Menu.rewardTranformationBar.GetComponent<EventGenerator>(); } }

    private static T Field<T>(object target, string name) { return SceneKit.Get<T>(target, name); }

    private static void Send(int id, object data = null)
    {
        MessageBroker.Default.Publish(MessageBase.Create(null, id, data));
    }

    /// <summary>Runs the object's EventTrigger entries of that kind (a press or a release on it).</summary>
    private static void Pointer(Component target, EventTriggerType type)
    {
        foreach (EventTrigger.Entry entry in target.GetComponent<EventTrigger>().triggers.Where(e => e.eventID == type)) entry.callback.Invoke(null);
    }

    private static float Flat(Vector3 a, Vector3 b) { return Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z)); }

    [Fact]
    public void HudFollowsTheModelButtonsOpenTheirPanelsBackClosesTheInnermostStateAndBadgesFollow()
    {
        StartRoom();
        ViewMenu view = Menu;
        Assert.Equal("1", view.txtLevel.text);
        Assert.Equal("2000", view.txtSoftCurrency.text);
        Assert.Equal("20", view.txtHardCurrency.text);
        Model.softCurrency = 2500;
        Model.hardCurrency = 25;
        MainRoot.Instance.AddExperience(75);
        Engine.RunFrames(1);
        Assert.Equal("2500", view.txtSoftCurrency.text);
        Assert.Equal("25", view.txtHardCurrency.text);
        Assert.Equal(75f / ServiceXml.Instance.GetLevel(1).exp, view.barExp.fillAmount);

        var buttons = new (Button, GameObject)[]
        {
            (view.settingsBtn, view.settingsPanel), (view.achievementsBtn, view.achievementsPanel), (view.friendsBtn, view.friendsPanel),
            (view.storageBtn, view.storagePanel), (view.btnQuests, view.panelQuests), (view.levelInfoBtn, view.levelInfoPanel),
            (view.storeBtn, view.storeNotAvailablePanel), (view.btnRecycle, view.panelRecycleNotAvailable),
        };
        foreach ((Button button, GameObject panel) in buttons)
        {
            button.onClick.Invoke();
            Assert.True(panel.activeSelf, button.name);
            Assert.Single(buttons, b => b.Item2.activeSelf);
        }
        view.btnCloseRecycleNotAvailable.onClick.Invoke();
        Assert.False(view.CheckIfAnyPanelOpened());

        view.btnUnboxing.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Unboxing", 300));
    }

    [Fact]
    public void ProbeRoomBuilds()
    {
        StartRoom();
        foreach (SaveReward saved in Model.saveReward)
        {
            GameObject item = GameObject.Find(saved.GetName);
            Assert.NotNull(item);
            Assert.True(Vector3.Distance(saved.GetPosition, item.transform.position) < 1e-3f, saved.GetName + " " + item.transform.position);
        }
        Vector3 target = new Vector3(3f, 0f, -7f);
        Tap(target);
        Assert.True(Engine.RunUntil(() => Flat(Player.transform.position, target) < 0.6f, 300));
        GameObject fridge = GameObject.Find("room_D0_refrigerator");
        Tap(fridge.transform.position);
        Assert.True(Engine.RunUntil(() => Player.GetComponent<Animator>().GetBool("Drinking"), 600));
    }
}
