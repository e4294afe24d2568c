using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ServiceGooglePlayGames : MonoBehaviour
{
    private List<AchievementAssociation> achievementsAssociations = new List<AchievementAssociation>();
    private bool associationsListFilled = false;
    public static ServiceGooglePlayGames Instance { get; private set; }

    private void FillAchievementsAssociations ()
    {
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypecardboard", 1, "GPG_ACHIEVEMENT_ID_01_1"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypecardboard", 2, "GPG_ACHIEVEMENT_ID_01_2"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypecardboard", 3, "GPG_ACHIEVEMENT_ID_01_3"));

        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypewood", 1, "GPG_ACHIEVEMENT_ID_02_1"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypewood", 2, "GPG_ACHIEVEMENT_ID_02_2"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypewood", 3, "GPG_ACHIEVEMENT_ID_02_3"));

        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypemetal", 1, "GPG_ACHIEVEMENT_ID_03_1"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypemetal", 2, "GPG_ACHIEVEMENT_ID_03_2"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypemetal", 3, "GPG_ACHIEVEMENT_ID_03_3"));

        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypestone", 1, "GPG_ACHIEVEMENT_ID_04_1"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypestone", 2, "GPG_ACHIEVEMENT_ID_04_2"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypestone", 3, "GPG_ACHIEVEMENT_ID_04_3"));

        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypesilver", 1, "GPG_ACHIEVEMENT_ID_05_1"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypesilver", 2, "GPG_ACHIEVEMENT_ID_05_2"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypesilver", 3, "GPG_ACHIEVEMENT_ID_05_3"));

        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypegold", 1, "GPG_ACHIEVEMENT_ID_06_1"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypegold", 2, "GPG_ACHIEVEMENT_ID_06_2"));
        achievementsAssociations.Add(new AchievementAssociation("achcontaineroftypegold", 3, "GPG_ACHIEVEMENT_ID_06_3"));

        achievementsAssociations.Add(new AchievementAssociation("achupgradeboostrage", 1, "GPG_ACHIEVEMENT_ID_07_1"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradeboostrage", 2, "GPG_ACHIEVEMENT_ID_07_2"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradeboostrage", 3, "GPG_ACHIEVEMENT_ID_07_3"));

        achievementsAssociations.Add(new AchievementAssociation("achupgradeboostdynamite", 1, "GPG_ACHIEVEMENT_ID_08_1"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradeboostdynamite", 2, "GPG_ACHIEVEMENT_ID_08_2"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradeboostdynamite", 3, "GPG_ACHIEVEMENT_ID_08_3"));

        achievementsAssociations.Add(new AchievementAssociation("achupgradeboostjackhammer", 1, "GPG_ACHIEVEMENT_ID_09_1"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradeboostjackhammer", 2, "GPG_ACHIEVEMENT_ID_09_2"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradeboostjackhammer", 3, "GPG_ACHIEVEMENT_ID_09_3"));

        achievementsAssociations.Add(new AchievementAssociation("achupgradeboosthammer", 1, "GPG_ACHIEVEMENT_ID_10_1"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradeboosthammer", 2, "GPG_ACHIEVEMENT_ID_10_2"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradeboosthammer", 3, "GPG_ACHIEVEMENT_ID_10_3"));

        achievementsAssociations.Add(new AchievementAssociation("achupgradetapactive", 1, "GPG_ACHIEVEMENT_ID_11_1"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradetapactive", 2, "GPG_ACHIEVEMENT_ID_11_2"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradetapactive", 3, "GPG_ACHIEVEMENT_ID_11_3"));

        achievementsAssociations.Add(new AchievementAssociation("achupgradehelpergirl", 1, "GPG_ACHIEVEMENT_ID_12_1"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelpergirl", 2, "GPG_ACHIEVEMENT_ID_12_2"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelpergirl", 3, "GPG_ACHIEVEMENT_ID_12_3"));

        achievementsAssociations.Add(new AchievementAssociation("achupgradehelpergrandpa", 1, "GPG_ACHIEVEMENT_ID_13_1"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelpergrandpa", 2, "GPG_ACHIEVEMENT_ID_13_2"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelpergrandpa", 3, "GPG_ACHIEVEMENT_ID_13_3"));

        achievementsAssociations.Add(new AchievementAssociation("achupgradehelpergardener", 1, "GPG_ACHIEVEMENT_ID_14_1"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelpergardener", 2, "GPG_ACHIEVEMENT_ID_14_2"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelpergardener", 3, "GPG_ACHIEVEMENT_ID_14_3"));

        achievementsAssociations.Add(new AchievementAssociation("achupgradehelperunicorn", 1, "GPG_ACHIEVEMENT_ID_15_1"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelperunicorn", 2, "GPG_ACHIEVEMENT_ID_15_2"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelperunicorn", 3, "GPG_ACHIEVEMENT_ID_15_3"));

        achievementsAssociations.Add(new AchievementAssociation("achupgradehelperalien", 1, "GPG_ACHIEVEMENT_ID_16_1"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelperalien", 2, "GPG_ACHIEVEMENT_ID_16_2"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelperalien", 3, "GPG_ACHIEVEMENT_ID_16_3"));

        achievementsAssociations.Add(new AchievementAssociation("achupgradehelperfighter", 1, "GPG_ACHIEVEMENT_ID_17_1"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelperfighter", 2, "GPG_ACHIEVEMENT_ID_17_2"));
        achievementsAssociations.Add(new AchievementAssociation("achupgradehelperfighter", 3, "GPG_ACHIEVEMENT_ID_17_3"));

        achievementsAssociations.Add(new AchievementAssociation("achuseboostrage", 1, "GPG_ACHIEVEMENT_ID_18_1"));
        achievementsAssociations.Add(new AchievementAssociation("achuseboostrage", 2, "GPG_ACHIEVEMENT_ID_18_2"));
        achievementsAssociations.Add(new AchievementAssociation("achuseboostrage", 3, "GPG_ACHIEVEMENT_ID_18_3"));

        achievementsAssociations.Add(new AchievementAssociation("achuseboostdynamite", 1, "GPG_ACHIEVEMENT_ID_19_1"));
        achievementsAssociations.Add(new AchievementAssociation("achuseboostdynamite", 2, "GPG_ACHIEVEMENT_ID_19_2"));
        achievementsAssociations.Add(new AchievementAssociation("achuseboostdynamite", 3, "GPG_ACHIEVEMENT_ID_19_3"));

        achievementsAssociations.Add(new AchievementAssociation("achuseboostjackhammer", 1, "GPG_ACHIEVEMENT_ID_20_1"));
        achievementsAssociations.Add(new AchievementAssociation("achuseboostjackhammer", 2, "GPG_ACHIEVEMENT_ID_20_2"));
        achievementsAssociations.Add(new AchievementAssociation("achuseboostjackhammer", 3, "GPG_ACHIEVEMENT_ID_20_3"));

        achievementsAssociations.Add(new AchievementAssociation("achuseboosthammer", 1, "GPG_ACHIEVEMENT_ID_21_1"));
        achievementsAssociations.Add(new AchievementAssociation("achuseboosthammer", 2, "GPG_ACHIEVEMENT_ID_21_2"));
        achievementsAssociations.Add(new AchievementAssociation("achuseboosthammer", 3, "GPG_ACHIEVEMENT_ID_21_3"));

        achievementsAssociations.Add(new AchievementAssociation("achexperience", 1, "GPG_ACHIEVEMENT_ID_22_1", true));
        achievementsAssociations.Add(new AchievementAssociation("achexperience", 2, "GPG_ACHIEVEMENT_ID_22_2", true));
        achievementsAssociations.Add(new AchievementAssociation("achexperience", 3, "GPG_ACHIEVEMENT_ID_22_3", true));

        achievementsAssociations.Add(new AchievementAssociation("achbubbleupheight", 1, "GPG_ACHIEVEMENT_ID_23_1", true));
        achievementsAssociations.Add(new AchievementAssociation("achbubbleupheight", 2, "GPG_ACHIEVEMENT_ID_23_2", true));
        achievementsAssociations.Add(new AchievementAssociation("achbubbleupheight", 3, "GPG_ACHIEVEMENT_ID_23_3", true));

        achievementsAssociations.Add(new AchievementAssociation("achbubbleupcoins", 1, "GPG_ACHIEVEMENT_ID_24_1"));
        achievementsAssociations.Add(new AchievementAssociation("achbubbleupcoins", 2, "GPG_ACHIEVEMENT_ID_24_2"));
        achievementsAssociations.Add(new AchievementAssociation("achbubbleupcoins", 3, "GPG_ACHIEVEMENT_ID_24_3"));

        achievementsAssociations.Add(new AchievementAssociation("achearncurrency", 1, "GPG_ACHIEVEMENT_ID_25_1", true));
        achievementsAssociations.Add(new AchievementAssociation("achearncurrency", 2, "GPG_ACHIEVEMENT_ID_25_2", true));
        achievementsAssociations.Add(new AchievementAssociation("achearncurrency", 3, "GPG_ACHIEVEMENT_ID_25_3", true));

        achievementsAssociations.Add(new AchievementAssociation("achslotspin", 1, "GPG_ACHIEVEMENT_ID_26_1"));
        achievementsAssociations.Add(new AchievementAssociation("achslotspin", 2, "GPG_ACHIEVEMENT_ID_26_2"));
        achievementsAssociations.Add(new AchievementAssociation("achslotspin", 3, "GPG_ACHIEVEMENT_ID_26_3"));

        achievementsAssociations.Add(new AchievementAssociation("achslotsearn", 1, "GPG_ACHIEVEMENT_ID_27_1", true));
        achievementsAssociations.Add(new AchievementAssociation("achslotsearn", 2, "GPG_ACHIEVEMENT_ID_27_2", true));
        achievementsAssociations.Add(new AchievementAssociation("achslotsearn", 3, "GPG_ACHIEVEMENT_ID_27_3", true));

        achievementsAssociations.Add(new AchievementAssociation("achtapsamount", 1, "GPG_ACHIEVEMENT_ID_28_1", true));
        achievementsAssociations.Add(new AchievementAssociation("achtapsamount", 2, "GPG_ACHIEVEMENT_ID_28_2", true));
        achievementsAssociations.Add(new AchievementAssociation("achtapsamount", 3, "GPG_ACHIEVEMENT_ID_28_3", true));

        achievementsAssociations.Add(new AchievementAssociation("achdamagedone", 1, "GPG_ACHIEVEMENT_ID_29_1", true));
        achievementsAssociations.Add(new AchievementAssociation("achdamagedone", 2, "GPG_ACHIEVEMENT_ID_29_2", true));
        achievementsAssociations.Add(new AchievementAssociation("achdamagedone", 3, "GPG_ACHIEVEMENT_ID_29_3", true));

        achievementsAssociations.Add(new AchievementAssociation("achgirlsclaim", 1, "GPG_ACHIEVEMENT_ID_30_1", true));
        achievementsAssociations.Add(new AchievementAssociation("achgirlsclaim", 2, "GPG_ACHIEVEMENT_ID_30_2", true));
        achievementsAssociations.Add(new AchievementAssociation("achgirlsclaim", 3, "GPG_ACHIEVEMENT_ID_30_3", true));

        achievementsAssociations.Add(new AchievementAssociation("achbestgirlconversation", 1, "GPG_ACHIEVEMENT_ID_31_1"));
        achievementsAssociations.Add(new AchievementAssociation("achbestgirlconversation", 2, "GPG_ACHIEVEMENT_ID_31_2"));
        achievementsAssociations.Add(new AchievementAssociation("achbestgirlconversation", 3, "GPG_ACHIEVEMENT_ID_31_3"));

        achievementsAssociations.Add(new AchievementAssociation("achworstgirlconversation", 1, "GPG_ACHIEVEMENT_ID_32_1"));
        achievementsAssociations.Add(new AchievementAssociation("achworstgirlconversation", 2, "GPG_ACHIEVEMENT_ID_32_2"));
        achievementsAssociations.Add(new AchievementAssociation("achworstgirlconversation", 3, "GPG_ACHIEVEMENT_ID_32_3"));

        achievementsAssociations.Add(new AchievementAssociation("achdaysingame", 1, "GPG_ACHIEVEMENT_ID_33_1", true));
        achievementsAssociations.Add(new AchievementAssociation("achdaysingame", 2, "GPG_ACHIEVEMENT_ID_33_2", true));
        achievementsAssociations.Add(new AchievementAssociation("achdaysingame", 3, "GPG_ACHIEVEMENT_ID_33_3", true));

        achievementsAssociations.Add(new AchievementAssociation("achopendhelpers", 1, "GPG_ACHIEVEMENT_ID_34_1"));
        achievementsAssociations.Add(new AchievementAssociation("achopendhelpers", 2, "GPG_ACHIEVEMENT_ID_34_2"));
        achievementsAssociations.Add(new AchievementAssociation("achopendhelpers", 3, "GPG_ACHIEVEMENT_ID_34_3"));

        achievementsAssociations.Add(new AchievementAssociation("achdaysnotingame", 1, "GPG_ACHIEVEMENT_ID_35_1", true));
        achievementsAssociations.Add(new AchievementAssociation("achdaysnotingame", 2, "GPG_ACHIEVEMENT_ID_35_2", true));
        achievementsAssociations.Add(new AchievementAssociation("achdaysnotingame", 3, "GPG_ACHIEVEMENT_ID_35_3", true));

        achievementsAssociations.Add(new AchievementAssociation("achclaimedcollections", 1, "GPG_ACHIEVEMENT_ID_36_1"));
        achievementsAssociations.Add(new AchievementAssociation("achclaimedcollections", 2, "GPG_ACHIEVEMENT_ID_36_2"));
        achievementsAssociations.Add(new AchievementAssociation("achclaimedcollections", 3, "GPG_ACHIEVEMENT_ID_36_3"));

        achievementsAssociations.Add(new AchievementAssociation("achpresentfromdron", 1, "GPG_ACHIEVEMENT_ID_37_1"));
        achievementsAssociations.Add(new AchievementAssociation("achpresentfromdron", 2, "GPG_ACHIEVEMENT_ID_37_2"));
        achievementsAssociations.Add(new AchievementAssociation("achpresentfromdron", 3, "GPG_ACHIEVEMENT_ID_37_3"));

        achievementsAssociations.Add(new AchievementAssociation("achquestsdone", 1, "GPG_ACHIEVEMENT_ID_38_1"));
        achievementsAssociations.Add(new AchievementAssociation("achquestsdone", 2, "GPG_ACHIEVEMENT_ID_38_2"));
        achievementsAssociations.Add(new AchievementAssociation("achquestsdone", 3, "GPG_ACHIEVEMENT_ID_38_3"));

        achievementsAssociations.Add(new AchievementAssociation("achrecycleitems", 1, "GPG_ACHIEVEMENT_ID_39_1"));
        achievementsAssociations.Add(new AchievementAssociation("achrecycleitems", 2, "GPG_ACHIEVEMENT_ID_39_2"));
        achievementsAssociations.Add(new AchievementAssociation("achrecycleitems", 3, "GPG_ACHIEVEMENT_ID_39_3"));

        associationsListFilled = true;
    }

    public string GetGoogleAchievementID(string inGameID, int level)
    {
        AchievementAssociation test = achievementsAssociations.Find(x => x.GetInGameID().Equals(inGameID) && x.GetLevel() == level);
        if (test != null) return test.GetGoogleID(); else return null;
    }

    public int GetGoogleAchievementLevel(string googleID)
    {
        AchievementAssociation test = achievementsAssociations.Find(x => x.GetGoogleID().Equals(googleID));
        return test.GetLevel();
    }

    public bool IsNonIncrementalInGoogle(string inGameID)
    {
        AchievementAssociation test = achievementsAssociations.Find(x => x.GetInGameID().Equals(inGameID));
        return test.GetNonIncrementalInGoogle();
    }

    public List<string> GetListOfGoogleAchievementsID(string inGameID)
    {
        List<string> tempList = new List<string>();
        foreach (AchievementAssociation item in achievementsAssociations)
        {
            if (item.GetInGameID().Equals(inGameID)) tempList.Add(item.GetGoogleID());
        }
        return tempList;
    }

    public Achievement GetInGameAchievement(string googleID)
    {
        string temp = achievementsAssociations.Find(x => x.GetGoogleID().Equals(googleID)).GetInGameID();
        return MainRoot.Instance.mainModel.achievements.Find(x => x.id.Equals(temp));
    }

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
        }
    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(3.0f);
        FillAchievementsAssociations();
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().RequestIdToken().RequestServerAuthCode(false).Build();
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
        SignIn();
    }

    private void SignIn()
    {
        PlayGamesPlatform.Instance.Authenticate(SignInCallBack, false);
    }

    private void SignInCallBack(bool success)
    {
        if (success)
        {
            if (PlayerPrefs.GetString("GoogleID", string.Empty).Equals(PlayGamesPlatform.Instance.GetUserId()) == false)
            {
                PlayerPrefs.SetString("GoogleID", PlayGamesPlatform.Instance.GetUserId());
            }
            Debug.Log("Service GooglePlayGames signin success");
        }
        else
        {
            Debug.Log("Service GooglePlayGames signin fail");            
        }
    }

    private void UnlockAchievement(string _googleID)
    {
        PlayGamesPlatform.Instance.ReportProgress(_googleID, 100.0f, (bool success) => { });
    }

    /// <summary>
    /// Method for unlocking non incremental achievements.
    /// </summary>
    public void UnlockAchievement(string _inGameID, int _level)
    {
        StartCoroutine(UnlockAchievementEnum(_inGameID, _level));
    }

    private IEnumerator UnlockAchievementEnum(string _inGameID, int _level)
    {
        yield return new WaitWhile(() => associationsListFilled == false);
        string googleID = GetGoogleAchievementID(_inGameID, _level);
        if (googleID != null) UnlockAchievement(googleID);
    }

    public void IncrementAchievement(string _inGameID, int _stepsToIncrement)
    {
        List<string> googleIDList = GetListOfGoogleAchievementsID(_inGameID);
        foreach (string item in googleIDList)
        {
            PlayGamesPlatform.Instance.IncrementAchievement(item, _stepsToIncrement, (bool success) => { });
        }
    }

    public void ShowAchievementsUI()
    {
        if (PlayGamesPlatform.Instance.localUser.authenticated)
        {
            PlayGamesPlatform.Instance.ShowAchievementsUI();
        }
        else
        {
            Debug.Log("Service GooglePlayGames not logged in");
        }
    }

    public string AccessToken()
    {
        return PlayGamesPlatform.Instance.GetIdToken();
    }

    public string Code()
    {
        return PlayGamesPlatform.Instance.GetServerAuthCode();
    }

    public bool IsLoggedIn()
    {
        return PlayGamesPlatform.Instance.IsAuthenticated();
    }

    public string DisplayName()
    {
        return PlayGamesPlatform.Instance.GetUserDisplayName();
    }
}
