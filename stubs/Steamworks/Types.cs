// Stand-in for the Steam client and its servers (not Steam's code): the user, friends and utils
// calls, and the handles, results and enums that src/ reads, with just the fields that it reads.
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID { m_SteamID = SteamAPI.state?.user.id ?? 0 };
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamAPI.state?.user.name ?? "";
        }

        /// <summary>The name of the signed-in user or of another user the state holds; empty for anyone else.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            if (SteamAPI.state?.user.id == steamIDFriend.m_SteamID)
                return SteamAPI.state.user.name;
            return SteamAPI.state?.users.Find(u => u.id == steamIDFriend.m_SteamID)?.name ?? "";
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return new AppId_t { m_AppId = SteamAPI.state?.appId ?? 0 };
        }
    }

    public static class Constants
    {
        public const int k_nMatchMakingKeyValuePairSize = 256;
    }

    public struct AppId_t
    {
        public uint m_AppId;
    }

    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(AppId_t nAppID)
        {
            m_GameID = nAppID.m_AppId;
        }

        public static explicit operator ulong(CGameID gameID)
        {
            return gameID.m_GameID;
        }

        public static explicit operator CGameID(ulong value)
        {
            return new CGameID { m_GameID = value };
        }

        public static bool operator ==(CGameID x, CGameID y)
        {
            return x.m_GameID == y.m_GameID;
        }

        public static bool operator !=(CGameID x, CGameID y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is CGameID id && id == this;
        }

        public override int GetHashCode()
        {
            return m_GameID.GetHashCode();
        }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
    }

    public struct SteamLeaderboard_t
    {
        /// <summary>0 means no leaderboard.</summary>
        public ulong m_SteamLeaderboard;

        public override string ToString()
        {
            return m_SteamLeaderboard.ToString();
        }
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
        public int m_cDetails;
    }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoreUploaded_t
    {
        public byte m_bSuccess;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal,
        k_ELeaderboardDataRequestGlobalAroundUser
    }

    public enum ELeaderboardUploadScoreMethod
    {
        /// <summary>
        /// KeepBest is 0 here, while in Steamworks it is 1, after
        /// k_ELeaderboardUploadScoreMethodNone, so the value differs wherever it is cast to or from
        /// an int.
        /// </summary>
        k_ELeaderboardUploadScoreMethodKeepBest
    }

    public enum EResult
    {
        k_EResultOK = 1,
        /// <summary>
        /// This member gets 2 here, the value Steamworks gives k_EResultFail; in Steamworks
        /// k_EResultInvalidParam is 8.
        /// </summary>
        k_EResultInvalidParam
    }
}
