using UnityEngine;
using UnityEngine.UI;

using Steamworks;

using HutongGames.PlayMaker.Actions;


namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory((ActionCategory)44)]
    [Tooltip("Updates user's Steam stats and posts to leaderboards.")]
    public class PostStats : FsmStateAction
    {
        [Tooltip("Put the global for the player's high score here.")]
        public FsmInt highScore;

        public FsmOwnerDefault gameObject;

        public FsmInt gameDifficulty;

        private Text txt;

        private CGameID _gameID;
        protected Callback<UserStatsStored_t> _userStatsStored;
        private bool _storeStats = true;


        /// <summary>
        /// Stats are uploaded only at difficulty 2 and above: each such entry arms one store. The
        /// app ID and the stored-stats callback are set up only in that branch.
        /// </summary>
        public override void OnEnter()
        {
            txt = statusText.Value.GetComponent<Text>();
            _storeStats = gameDifficulty.Value >= 2;
            if (gameDifficulty.Value >= 2)
            {
                if (!SteamManager.Initialized) return;
                _gameID = new CGameID(SteamUtils.GetAppID());
                // The callback is held in a field so it stays registered until the store result
                // arrives in OnUserStatsStored.
                _userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            }
            else
            {//Easy game mode; send a final message, but don't store stats.
                if (txt != null)
                    txt.text = "Easy mode: will not upload stats to steam.";
            }
        }


        /// <summary>
        /// Finish runs after the first update, so StoreStats is tried at most once each time the
        /// state is entered, and only where OnEnter armed _storeStats.
        /// </summary>
        public override void OnUpdate()
        {
            if (!SteamManager.Initialized)
            {
                Finish();
                return;
            }

            if (_storeStats)
            {
                SteamUserStats.SetStat("PLAYER_BEST_SCORE", highScore.Value);
                // Only the StoreStats result decides whether _storeStats stays set. The result of
                // SetStat is not checked.
                bool success = SteamUserStats.StoreStats();
                _storeStats = !success;
            }
            
            Finish();
        }//end OnUpdate()
        //-----------------------------------------------------------------------------------------------------------
        public FsmGameObject statusText;
        //-----------------------------------------------------------------------------------------------------------
        private void OnUserStatsReceived(UserStatsReceived_t callback)
        {
            if (!SteamManager.Initialized) return;
            if (((CGameID)callback.m_nGameID) == _gameID)
            {
                if (callback.m_eResult == EResult.k_EResultOK)
                {
                }
            }
        }
        private void OnUserStatsStored(UserStatsStored_t callback)
        {
            // Results for other app IDs are ignored.
            if (((CGameID)callback.m_nGameID) == _gameID)
            {
                if (callback.m_eResult == EResult.k_EResultOK)
                {
                    if (txt != null)
                        txt.text = "Uploaded stats to Steam.";
                }
                else if (callback.m_eResult == EResult.k_EResultInvalidParam)
                {
                    // On InvalidParam, a made-up OK result for this game is passed to
                    // OnUserStatsReceived.
                    UserStatsReceived_t pCallback = new UserStatsReceived_t();
                    pCallback.m_eResult = EResult.k_EResultOK;
                    pCallback.m_nGameID = (ulong)_gameID;
                    OnUserStatsReceived(pCallback);
                }
                else
                {
                    if (txt != null)
                        txt.text = "PostStatsAndLB: StoreStats - failed ";
                }
            }

        }
    }//end class PostStats
}//end namespace
