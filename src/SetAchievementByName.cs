/*
 * Unlocks or clears one Steam achievement by name from a PlayMaker state, commits it with
 * StoreStats and finishes within the same OnEnter. The callbacks registered on entry only log or
 * inspect results for this app's game ID when Steam answers later.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Steamworks;

using WelneNo;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

[ActionCategory((ActionCategory)44)]
[Tooltip("Updates user's Steam Achievements.")]
public class SetAchievementByName : FsmStateAction
{


    public FsmString AchievementName;
    private CGameID _gameID;
    private bool _requestedStats;
    private bool _statsValid;

    [Tooltip("Tick this box if you want to lock the achievement, rather than unlock it.")]
    public bool ResetThisAchievement;

    #region Steam
    protected Callback<UserStatsReceived_t> _userStatsReceived;
    protected Callback<UserStatsStored_t> _userStatsStored;
    protected Callback<UserAchievementStored_t> _userAchievementStored;
    #endregion


    public override void OnEnter()
    {
        if (GameState.GetBuildConfig() != GameState.eBuildConfig.STEAM)
        {
            Finish();
            return;
        }

        if (!SteamManager.Initialized)
        {
            Finish();
            return;
        }
        // The game ID is kept so the callbacks can pass over results for other apps; both
        // callbacks are created again on each entry.
        _gameID = new CGameID(SteamUtils.GetAppID());
        _userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        _userAchievementStored = Callback<UserAchievementStored_t>.Create(OnUserAchievementStored);

        _requestedStats = false;
        _statsValid = false;

        // When ResetThisAchievement is ticked the achievement is cleared instead of set; the name
        // is taken from AchievementName as it stands.
        if (ResetThisAchievement)
        {
            SteamUserStats.ClearAchievement(AchievementName.Value);
            Debug.Log("Achievement " + AchievementName.Value + " has been reset.");
        }
        else
            SteamUserStats.SetAchievement(AchievementName.Value);

        // One StoreStats call commits the change, and Finish follows at once without waiting for
        // Steam's answer.
        SteamUserStats.StoreStats();

        Finish();
    }//end OnEnter()


    private void OnUserAchievementStored(UserAchievementStored_t callback)
    {
        if (((CGameID)callback.m_nGameID) == _gameID)
        {
            // A max progress of zero marks a full unlock; otherwise the event reports progress,
            // for example (3,10) for three of ten steps.
            if (callback.m_nMaxProgress == 0)
            {
                Debug.Log("Achievement '" + callback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Debug.Log("Achievement '" + callback.m_rgchAchievementName + "' progress callback, (" + callback.m_nCurProgress + "," + callback.m_nMaxProgress + ")");
            }
        }
    }
    private void OnUserStatsStored(UserStatsStored_t callback)
    {
        if (((CGameID)callback.m_nGameID) == _gameID)
        {
            // An OK result needs no action here; the invalid-parameter case builds a
            // received-stats record with an OK result and this game ID.
            if (callback.m_eResult == EResult.k_EResultOK)
            {

            }
            else if (callback.m_eResult == EResult.k_EResultInvalidParam)
            {
                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
                UserStatsReceived_t pCallback = new UserStatsReceived_t();
                pCallback.m_eResult = EResult.k_EResultOK;
                pCallback.m_nGameID = (ulong)_gameID;
            }
        }
    }
}//end class SetAchievementByName
