// Stand-in for the Steam client and its servers (not Steam's code): stats, achievements and
// leaderboards, answered from the state that SteamAPI.Init read. Before Init has succeeded every
// call answers as Steam does when it isn't running: false, empty, handle 0, nothing queued.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    /// <summary>
    /// Answers stats, achievement and leaderboard calls from SteamAPI's in-memory state, queuing
    /// results through SteamAPI; downloads are kept by their entries handle for
    /// GetDownloadedLeaderboardEntry to read.
    /// </summary>
    public static class SteamUserStats
    {
        private static ServerState State => SteamAPI.state;

        public static bool RequestCurrentStats()
        {
            if (State == null)
                return false;
            SteamAPI.Post(new UserStatsReceived_t { m_nGameID = State.appId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            ServerState.Stat stat = FindStat(pchName);
            pData = stat?.value ?? 0;
            return stat != null;
        }

        public static bool SetStat(string pchName, float fData)
        {
            ServerState.Stat stat = FindStat(pchName);
            if (stat != null)
                stat.value = fData;
            return stat != null;
        }

        public static bool SetStat(string pchName, int nData)
        {
            return SetStat(pchName, (float)nData);
        }

        /// <summary>
        /// Keeps the stats that were set and the achievements that were changed. A stat above its
        /// max is put back to its stored value and the store answers InvalidParam.
        /// </summary>
        public static bool StoreStats()
        {
            if (State == null)
                return false;
            EResult result = EResult.k_EResultOK;
            foreach (ServerState.Stat stat in State.stats)
            {
                if (stat.value > stat.max)
                {
                    stat.value = stat.stored;
                    result = EResult.k_EResultInvalidParam;
                }
                stat.stored = stat.value;
            }
            SteamAPI.Post(new UserStatsStored_t { m_nGameID = State.appId, m_eResult = result });
            foreach (ServerState.Achievement achievement in State.achievements)
            {
                if (achievement.achieved && !achievement.stored)
                    SteamAPI.Post(new UserAchievementStored_t { m_nGameID = State.appId, m_rgchAchievementName = achievement.name });
                achievement.stored = achievement.achieved;
            }
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            ServerState.Achievement achievement = FindAchievement(pchName);
            pbAchieved = achievement?.achieved ?? false;
            return achievement != null;
        }

        public static bool SetAchievement(string pchName)
        {
            return MarkAchievement(pchName, true);
        }

        public static bool ClearAchievement(string pchName)
        {
            return MarkAchievement(pchName, false);
        }

        /// <summary>The achievement's "name" or "desc"; empty for anything else.</summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            ServerState.Achievement achievement = FindAchievement(pchName);
            if (achievement == null)
                return "";
            // Steam also answers the key "hidden"; this stub gives an empty string for it.
            return pchKey == "name" ? achievement.displayName : pchKey == "desc" ? achievement.description : "";
        }

        private static ServerState.Stat FindStat(string name)
        {
            return State?.stats.Find(s => s.name == name);
        }

        private static ServerState.Achievement FindAchievement(string name)
        {
            return State?.achievements.Find(a => a.name == name);
        }

        private static bool MarkAchievement(string name, bool achieved)
        {
            ServerState.Achievement achievement = FindAchievement(name);
            if (achievement != null)
                achievement.achieved = achieved;
            return achievement != null;
        }

        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            if (State == null)
                return new SteamAPICall_t();
            int index = State.leaderboards.FindIndex(b => b.name == pchLeaderboardName);
            return SteamAPI.Answer(new LeaderboardFindResult_t
            {
                m_hSteamLeaderboard = new SteamLeaderboard_t { m_SteamLeaderboard = (ulong)(index + 1) },
                m_bLeaderboardFound = (byte)(index >= 0 ? 1 : 0)
            });
        }

        /// <summary>The user's entry keeps the better of its score and this one; a user with no entry gets one.</summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            if (State == null)
                return new SteamAPICall_t();
            // The upload method is ignored here, so the better score is kept even for ForceUpdate,
            // which in Steam replaces the score. The answer also sets only m_bSuccess, unlike
            // Steam's, which also reports the score, whether it changed, and the ranks.
            ServerState.Leaderboard board = Board(hSteamLeaderboard);
            ServerState.Entry entry = board?.entries.Find(e => e.user == State.user.id);
            if (board != null && entry == null)
                board.entries.Add(new ServerState.Entry { user = State.user.id, score = nScore });
            else if (entry != null && nScore > entry.score)
                entry.score = nScore;
            return SteamAPI.Answer(new LeaderboardScoreUploaded_t { m_bSuccess = (byte)(board != null ? 1 : 0) });
        }

        /// <summary>
        /// Global takes the ranks nRangeStart..nRangeEnd; GlobalAroundUser the ranks that far from
        /// the user's own, and nothing where the user has no entry. Both stop at the board's ends.
        /// </summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            if (State == null)
                return new SteamAPICall_t();
            List<LeaderboardEntry_t> ranked = Ranked(hSteamLeaderboard);
            // Any request other than GlobalAroundUser is answered as Global in this stub, so
            // Friends gives a rank range rather than the friends' entries, as Steam returns.
            if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
            {
                int own = ranked.FindIndex(e => e.m_steamIDUser.m_SteamID == State.user.id) + 1;
                nRangeStart = own == 0 ? 1 : own + nRangeStart;
                nRangeEnd = own == 0 ? 0 : own + nRangeEnd;
            }
            return Download(hSteamLeaderboard, ranked.Where(e => e.m_nGlobalRank >= nRangeStart && e.m_nGlobalRank <= nRangeEnd));
        }

        public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
        {
            if (State == null)
                return new SteamAPICall_t();
            IEnumerable<CSteamID> users = prgUsers.Take(cUsers);
            return Download(hSteamLeaderboard, Ranked(hSteamLeaderboard).Where(e => users.Contains(e.m_steamIDUser)));
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = new LeaderboardEntry_t();
            LeaderboardEntry_t[] entries = null;
            if (State?.downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries) != true || index < 0 || index >= entries.Length)
                return false;
            pLeaderboardEntry = entries[index];
            return true;
        }

        public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard)
        {
            return Board(hSteamLeaderboard)?.entries.Count ?? 0;
        }

        private static ServerState.Leaderboard Board(SteamLeaderboard_t handle)
        {
            int index = (int)handle.m_SteamLeaderboard - 1;
            return State != null && index >= 0 && index < State.leaderboards.Count ? State.leaderboards[index] : null;
        }

        /// <summary>The board's entries by rank: from 1, highest score first, a tie keeping the earlier entry first.</summary>
        private static List<LeaderboardEntry_t> Ranked(SteamLeaderboard_t handle)
        {
            IEnumerable<ServerState.Entry> entries = Board(handle)?.entries ?? new List<ServerState.Entry>();
            return entries.OrderByDescending(e => e.score).Select((e, i) => new LeaderboardEntry_t
            {
                m_steamIDUser = new CSteamID { m_SteamID = e.user },
                m_nGlobalRank = i + 1,
                m_nScore = e.score
            }).ToList();
        }

        private static SteamAPICall_t Download(SteamLeaderboard_t handle, IEnumerable<LeaderboardEntry_t> entries)
        {
            ulong entriesHandle = SteamAPI.NewHandle();
            LeaderboardEntry_t[] downloaded = State.downloads[entriesHandle] = entries.ToArray();
            return SteamAPI.Answer(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboard = handle,
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = entriesHandle },
                m_cEntryCount = downloaded.Length
            });
        }
    }
}
