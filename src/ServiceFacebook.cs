using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Facebook.Unity;

/// <summary>
/// Persistent singleton over the Facebook SDK: login state and token for GameSparks, app events,
/// invites, and the names and pictures of the player and the friends.
/// </summary>
public class ServiceFacebook : MonoBehaviour
{
    public static ServiceFacebook Instance { get; private set; }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
            FB.Init(FB.ActivateApp);
        }
    }

    public bool IsLoggedIn()
    {
        return FB.IsLoggedIn;
    }

    /// <summary>
    /// A successful login is linked to GameSparks, which sets fbOK once the friends are loaded.
    /// MSG_FACEBOOK_LOGGEDIN is published either way, so the settings slider shows the real state.
    /// </summary>
    public void Login()
    {
        FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, result =>
        {
            if (FB.IsLoggedIn)
            {
                ServiceGameSparks.Instance.ConnectFacebookToGS(FBToken());
            }
            MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FACEBOOK_LOGGEDIN));
        });
    }

    public void LogOut()
    {
        FB.LogOut();
        MessageBroker.Default.Publish(MessageBase.Create(this, ServiceShareData.MSG_FACEBOOK_LOGOUT));
    }

    /// <summary>
    /// Valid only while logged in.
    /// </summary>
    public string FBToken()
    {
        return AccessToken.CurrentAccessToken.TokenString;
    }

    public string UserID()
    {
        return AccessToken.CurrentAccessToken.UserId;
    }

    public void LogLevelUp(int level)
    {
        FB.LogAppEvent(AppEventName.AchievedLevel, null,
            new Dictionary<string, object> { { AppEventParameterName.Level, level.ToString() } });
    }

    /// <summary>
    /// Only a sent invite is counted in the analytics.
    /// </summary>
    public void InviteFriends()
    {
        FB.AppRequest("Come and play with me!", callback: result =>
        {
            if (!result.Cancelled && string.IsNullOrEmpty(result.Error))
            {
                ServiceGameAnalytics.Instance.LogInviteFriends(result.To.Count());
            }
        });
    }

    public void LoadUserInfo()
    {
        LoadProfile(ServiceGameSparks.Instance.mainUserInfo, "me");
    }

    public void LoadFriendsInfo()
    {
        foreach (UserInfo friend in ServiceGameSparks.Instance.friendsInfo)
        {
            LoadProfile(friend, friend.fbID);
        }
    }

    /// <summary>
    /// Fills first_name, last_name and the picture, which the friends list shows.
    /// </summary>
    void LoadProfile(UserInfo user, string fbId)
    {
        FB.API(fbId + "?fields=first_name,last_name", HttpMethod.GET, result =>
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                user.first_name = result.ResultDictionary["first_name"].ToString();
                user.last_name = result.ResultDictionary["last_name"].ToString();
            }
        });
        FB.API(fbId + "/picture?type=square", HttpMethod.GET, result =>
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                user.OnPictureLoaded(result.Texture);
            }
        });
    }
}
