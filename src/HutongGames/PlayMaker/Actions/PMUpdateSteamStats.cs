using HutongGames.PlayMaker;
using Steamworks;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// FSM action that asks Steam for the user's stats once, then on every update unlocks
    /// kill-count achievements from totalEnemiesCount and writes the three stats back whenever an
    /// unlock has flagged a store.
    /// </summary>
    [ActionCategory(ActionCategory.Steam)]
    [Tooltip("Updates user's stats on Steam.")]
    public class PMUpdateSteamStats : FsmStateAction
    {

        public FsmOwnerDefault gameObject;
        public FsmInt bestScore;
        public FsmInt totalEnemiesCount;

        private CGameID _gameID;
        private bool _requestedStats;
        private bool _statsValid;


        public bool _storeStats;
        private float _sampleStat1;
        private float _sampleStat2;
        private float _sampleStat3;

        public float _pst_sampleStat1;
        public float _pst_sampleStat2;
        public float _pst_sampleStat3;


        /// <summary>
        /// Kept as fields so each registration lives as long as this action does.
        /// </summary>
        protected Callback<UserStatsReceived_t> _userStatsReceived;
        protected Callback<UserStatsStored_t> _userStatsStored;
        protected Callback<UserAchievementStored_t> _userAchievementStored;
        

        /// <summary>
        /// Array order is the order achievements are evaluated and loaded. The display strings are
        /// only defaults until OnUserStatsReceived overwrites them with Steam's own name and
        /// description.
        /// </summary>
        private SAL_Achievement[] achievements = new SAL_Achievement[] {
            new SAL_Achievement(Achievements.SAL_ACH_001, "Welcome to Arc Light", "Play your first game of Super Arc Light"),
            new SAL_Achievement(Achievements.SAL_ACH_002, "Precision Shoot", "Get 100 Kills (total)"),
            new SAL_Achievement(Achievements.SAL_ACH_003, "Sharpshooter", "Get 250 kills (total)"),
            new SAL_Achievement(Achievements.SAL_ACH_004, "Protector", "Get 1000 kills (total)"),
            new SAL_Achievement(Achievements.SAL_ACH_005, "Vector Destroyer", "Get 10,000 kills (total)"),
            new SAL_Achievement(Achievements.SAL_ACH_006, "Keep it Simple", "Survive for 2 minutes without using a power up"),
            new SAL_Achievement(Achievements.SAL_ACH_007, "Key to the Arc", "Survived until the music key change"),
            new SAL_Achievement(Achievements.SAL_ACH_008, "Multiplied!", "Unlock the first Multiplied weapon"),
            new SAL_Achievement(Achievements.SAL_ACH_009, "Spinning Death", "Unlock the Spiral Shoot"),
            new SAL_Achievement(Achievements.SAL_ACH_010, "Weapon Master", "Unlock every weapon")
        };
        
        /// <summary>
        /// Local cache of one achievement. Once stats have arrived, m_bAchieved mirrors Steam's
        /// state and stops the achievement from being evaluated again.
        /// </summary>
        private class SAL_Achievement
        {
            public Achievements m_eAchievementID;
            public string m_strName;
            public string m_strDescription;
            public bool m_bAchieved;

            /// <summary>
            /// Creates an Steam Achievement
            /// </summary>
            /// <param name="achievementID">The "API Name Progress Stat" used to uniquely identify the achievement.</param>
            /// <param name="name">The "Display Name" that will be shown to players in game and on the Steam Community.</param>
            /// <param name="desc">The "Description" that will be shown to players in game and on the Steam Community.</param>
            public SAL_Achievement(Achievements achievementID, string name, string desc)
            {
                m_eAchievementID = achievementID;
                m_strName = name;
                m_strDescription = desc;
                m_bAchieved = false;
            }
        }

        // Defining our achievements
        private enum Achievements
        {
/// <summary>
/// Member names are sent to Steam verbatim through ToString() as API names, so renaming one changes
/// which achievement is set, read or cleared.
/// </summary>
SAL_ACH_001,
SAL_ACH_002,
SAL_ACH_003,
SAL_ACH_004,
SAL_ACH_005,
SAL_ACH_006,
SAL_ACH_007,
SAL_ACH_008,
SAL_ACH_009,
SAL_ACH_010,
}


        public override void Reset()
        {
            gameObject = null;
            bestScore = 0;
            totalEnemiesCount = 0;
        }

        /// <summary>
        /// When Steam is not initialized this returns before any callback is registered, and
        /// OnUpdate returns early too, so the action does nothing.
        /// </summary>
        public override void OnEnter()
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            // Used to drop callbacks that belong to another game ID.
            _gameID = new CGameID(SteamUtils.GetAppID());

            _userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            _userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            _userAchievementStored = Callback<UserAchievementStored_t>.Create(OnUserAchievementStored);

            // These need to be reset to get the stats upon an Assembly reload in the Editor.
            _requestedStats = false;
            _statsValid = false;
        }

        public override void OnUpdate()
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            // Retried on each update until RequestCurrentStats returns true. After that no new
            // request is made, even if the received callback reports a failure.
            if (!_requestedStats)
            {
                // Is Steam Loaded? if no, can't get stats, done
                if (!SteamManager.Initialized)
                {
                    _requestedStats = true;
                    return;
                }

                // If yes, request our stats
                bool bSuccess = SteamUserStats.RequestCurrentStats();

                // This function should only return false if we weren't logged in, and we already checked that.
                // But handle it being false again anyway, just ask again later.
                _requestedStats = bSuccess;
            }

            // Until Steam's copy has arrived, every m_bAchieved is still the constructor's false.
            // Evaluating or storing now could act on values that have not been loaded.
            if (!_statsValid)
            {
                return;
            }

            // Evaluate achievements
            foreach (SAL_Achievement achievement in achievements)
            {
                // Skipping achieved entries means SetAchievement is called at most once per
                // achievement per load.
                if (achievement.m_bAchieved)
                    continue;

                switch (achievement.m_eAchievementID)
                {
                    case Achievements.SAL_ACH_001:
                    // Thresholds are inclusive. For example, a count of 250 unlocks every kill
                    // achievement whose threshold is 250 or lower in the same pass. The first game
                    // counts whatever its kills, so its threshold is 0.
                    if(totalEnemiesCount.Value>=0){
						unlockAchievement(achievement);
						break;
					} break;
                    case Achievements.SAL_ACH_002:
                    if(totalEnemiesCount.Value>=100){
						unlockAchievement(achievement);
						break;
					} break;
                    case Achievements.SAL_ACH_003:
                    if(totalEnemiesCount.Value>=250){
						unlockAchievement(achievement);
						break;
					} break;
                    case Achievements.SAL_ACH_004:
                    if(totalEnemiesCount.Value>=1000){
						unlockAchievement(achievement);
						break;
					} break;
                    case Achievements.SAL_ACH_005:
                    if(totalEnemiesCount.Value>=10000){
						unlockAchievement(achievement);
						break;
					} break;
                    case Achievements.SAL_ACH_006:
                    break;
                    case Achievements.SAL_ACH_007:
                    break;
                    case Achievements.SAL_ACH_008:
                    break;
                    case Achievements.SAL_ACH_009:
                    break;
                    case Achievements.SAL_ACH_010:
                    break;
                }
            }

            //Store stats in the Steam database if necessary
            if (_storeStats)
            {
                // use SetStat on any stats that changed

                SteamUserStats.SetStat("stat_1", _pst_sampleStat1);
                SteamUserStats.SetStat("stat_2", _pst_sampleStat2);
                SteamUserStats.SetStat("stat_3", _pst_sampleStat3);

                // These stats will be stored later
                bool bSuccess = SteamUserStats.StoreStats();
                // A false return leaves _storeStats set so the next update retries. The real
                // outcome of a store arrives later in OnUserStatsStored.
                _storeStats = !bSuccess;
            }

        }

        //-----------------------------------------------------------------------------
        // Purpose: Unlock this achievement
        //-----------------------------------------------------------------------------
        private void unlockAchievement(SAL_Achievement achievement)
        {
            // From here on the evaluation loop skips this achievement. The unlock only reaches
            // Steam's servers when StoreStats runs in OnUpdate.
            achievement.m_bAchieved = true;

            // mark it down
            SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());

            // Store stats end of frame
            _storeStats = true;
        }

        //-----------------------------------------------------------------------------

        #region custom callbacks

        //-----------------------------------------------------------------------------
        // Purpose: We have stats data from Steam. It is authoritative, so update
        //			our data with those results now.

        /// <summary>
        /// Raised when Steam send all the data we sent to it.
        /// </summary>
        private void OnUserStatsReceived(UserStatsReceived_t callback)
        {
            if (!SteamManager.Initialized)
            {
                return;
            }

            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)_gameID == callback.m_nGameID)
            {
                // Only an OK result opens the gate in OnUpdate. A failure leaves _statsValid
                // false, and with no new request the action stays idle.
                if (EResult.k_EResultOK == callback.m_eResult)
                {
                    Debug.Log("Received stats and achievements from Steam\n");

                    _statsValid = true;

                    // load achievements
                    foreach (SAL_Achievement ach in achievements)
                    {
                        // Steam's achieved state is written straight into the cached flag,
                        // overwriting anything set locally.
                        bool ret = SteamUserStats.GetAchievement(ach.m_eAchievementID.ToString(), out ach.m_bAchieved);
                        if (ret)
                        {
                            ach.m_strName = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "name");
                            ach.m_strDescription = SteamUserStats.GetAchievementDisplayAttribute(ach.m_eAchievementID.ToString(), "desc");
                        }
                        else
                        {
                            Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
                        }
                    }

                    // load stats
					SteamUserStats.GetStat("stat_1", out _pst_sampleStat1);
					// These stat names must match the SetStat calls in OnUpdate, so values loaded
					// here are written back unchanged unless something edits the _pst_ fields.
					SteamUserStats.GetStat("stat_2", out _pst_sampleStat2);
					SteamUserStats.GetStat("stat_3", out _pst_sampleStat3);
                }
                else
                {
                    Debug.Log("RequestStats - failed, " + callback.m_eResult);
                }
            }
        }

        //-----------------------------------------------------------------------------
        // Purpose: Our stats data was stored!
        //-----------------------------------------------------------------------------
        private void OnUserStatsStored(UserStatsStored_t callback)
        {
            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)_gameID == callback.m_nGameID)
            {
                if (EResult.k_EResultOK == callback.m_eResult)
                {
                    Debug.Log("StoreStats - success");
                }
                else if (EResult.k_EResultInvalidParam == callback.m_eResult)
                {
                    // One or more stats we set broke a constraint. They've been reverted,
                    // and we should re-iterate the values now to keep in sync.
                    Debug.Log("StoreStats - some failed to validate");
                    // Fake up a callback here so that we re-load the values.
                    UserStatsReceived_t callbackreceive = new UserStatsReceived_t();
                    // Reuses the normal load path, so every achievement flag and stat is re-read
                    // from Steam's reverted values.
                    callbackreceive.m_eResult = EResult.k_EResultOK;
                    callbackreceive.m_nGameID = (ulong)_gameID;
                    OnUserStatsReceived(callbackreceive);
                }
                else
                {
                    Debug.Log("StoreStats - failed, " + callback.m_eResult);
                }
            }
        }


        //-----------------------------------------------------------------------------
        // Purpose: An achievement was stored
        //-----------------------------------------------------------------------------
        private void OnUserAchievementStored(UserAchievementStored_t callback)
        {
            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)_gameID == callback.m_nGameID)
            {
                // A max progress of zero means a full unlock. Any other value is only a progress
                // notification.
                if (0 == callback.m_nMaxProgress)
                {
                    Debug.Log("Achievement '" + callback.m_rgchAchievementName + "' unlocked!");
                }
                else
                {
                    Debug.Log("Achievement '" + callback.m_rgchAchievementName + "' progress callback, (" + callback.m_nCurProgress + "," + callback.m_nMaxProgress + ")");
                }
            }
        }

        #endregion
    }
}
