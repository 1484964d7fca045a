using UnityEngine;


using HutongGames.PlayMaker;
using Steamworks;

/// <summary>
/// Fetches the player's own entry from the "High Score" leaderboard. It raises the PlayMaker global
/// "Best Score" when the leaderboard value is higher and never lowers it.
/// </summary>
public class DownloadLBHighScore : MonoBehaviour {

	/// <summary>
	/// Call results are kept in fields so their handlers stay registered until the results arrive.
	/// </summary>
	private CallResult<LeaderboardFindResult_t> m_callResultFindLeaderboard;
	private CallResult<LeaderboardScoresDownloaded_t> m_callResultDownloadScore;
	
	private SteamLeaderboard_t m_CurrentLeaderboard;
    private CSteamID[] users;


    private LeaderboardEntry_t UserLBEntry;
    /// <summary>
    /// The stages run in order: find the leaderboard, download this player's score, then apply the
    /// entry. The flag is cleared as the find is sent, so one find waits for its answer at a time;
    /// OnFindLeaderboard sets it again when the lookup fails.
    /// </summary>
    private bool b_shouldConnectToLeaderboard = true;
    private bool b_shouldDownloadScore = false;
    private bool b_gotLBEntry = false;


	// Use this for initialization
	void Start () {
        // Only the local user is requested, so entry 0 of the download belongs to this player.
        users = new CSteamID[1];
        users[0] = SteamUser.GetSteamID();
        m_callResultFindLeaderboard = CallResult<LeaderboardFindResult_t>.Create();
		m_callResultDownloadScore = CallResult<LeaderboardScoresDownloaded_t>.Create();
    }//end Start()


    // Update is called once per frame
    void Update() {

        if (!SteamManager.Initialized)
            return;

        //Try to connect to the leaderboard. If we can't, OnFindLeaderboard sets the connection
        //bool again and we carry on. This way, if it's called when we don't have a Steam connection,
        //it fails discreetly.
        if (b_shouldConnectToLeaderboard)
        { b_shouldConnectToLeaderboard = false; FindLeaderboard("High Score"); }

        // DownloadScores returns false until a leaderboard handle is set. In that case the flag
        // stays set and the download is tried again next frame.
        if (b_shouldDownloadScore && DownloadScores())
        { b_shouldDownloadScore = false; }

        // b_gotLBEntry is never cleared, so this comparison runs every frame after the first
        // download.
        if (b_gotLBEntry)
        {

            // Only a higher leaderboard score is copied. Example: leaderboard 1200 and local 900
            // makes the local value 1200; leaderboard 800 leaves 900 alone.
            if (UserLBEntry.m_nScore > PlayMakerGlobals.Instance.Variables.FindFsmInt("Best Score").Value)
            {
                Debug.LogWarning("Warning: going to commit downloaded score to pmg!!!!!!!");
                PlayMakerGlobals.Instance.Variables.FindFsmInt("Best Score").Value = UserLBEntry.m_nScore;

                if (UserLBEntry.m_nScore == PlayMakerGlobals.Instance.Variables.FindFsmInt("Best Score").Value)
                    Debug.Log("Local best score succesfully synced to leaderboard high score.");
            }

            if (UserLBEntry.m_nScore == PlayMakerGlobals.Instance.Variables.FindFsmInt("Best Score").Value)
                Debug.Log("Local best score and leaderboard score already synced.");
        }//end if (b_gotLBEntry)
    }//end Update()

    // LEADERBOARDS
    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------
    public void FindLeaderboard(string leaderboardName)
    {
        SteamAPICall_t hSteamAPICall = SteamUserStats.FindLeaderboard(leaderboardName);
        m_callResultFindLeaderboard.Set(hSteamAPICall, OnFindLeaderboard);
    }
    public void OnFindLeaderboard(LeaderboardFindResult_t pResult, bool bIOFailure)
    {
        // m_bLeaderboardFound is a byte flag where 0 means not found. On failure the connect flag
        // stays true, so Update asks again.
        if (pResult.m_bLeaderboardFound == 0 || bIOFailure)
        { 
            b_shouldConnectToLeaderboard = true;
            return;
        }
        
        m_CurrentLeaderboard = pResult.m_hSteamLeaderboard;
        Debug.Log("OnFindLeaderboard success: managed to assign handle to leaderboard " + m_CurrentLeaderboard.ToString() + ".");
            
        //Leaderboard connected.
        b_shouldConnectToLeaderboard = false;
        b_shouldDownloadScore = true;

    }//end OnFindLeaderboard()


    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------
    public bool DownloadScores()
    {
        // A zero handle means no leaderboard has been found yet.
        if (m_CurrentLeaderboard.m_SteamLeaderboard == 0)
        {
            Debug.Log("DownloadScore() failed.");//No leaderboard has been found; need to find it/connect to it.
            return false;
        }

        // The count of 1 matches the length of the users array.
        SteamAPICall_t hSteamAPICall = SteamUserStats.DownloadLeaderboardEntriesForUsers(m_CurrentLeaderboard, users, 1);
        m_callResultDownloadScore.Set(hSteamAPICall, OnDownloadScore);
        return true;
    }//end DownloadScore()

    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------
    public void OnDownloadScore(LeaderboardScoresDownloaded_t pResult, bool bIOFailure)
    {
        if (!bIOFailure)
        {
            // Reads the single requested entry without fetching any details (null array, length
            // 0).
            SteamUserStats.GetDownloadedLeaderboardEntry(pResult.m_hSteamLeaderboardEntries, 0, out UserLBEntry, null, 0);
            b_gotLBEntry = true;
            Debug.Log("Retrieved leaderboard score: " + UserLBEntry.m_nScore);
        }
        else
        {
            // On an IO failure the download is retried on the next frame.
            b_shouldDownloadScore = true;
            Debug.LogWarning("Failed to retrieve leaderboard score for user.");
        }
    }//end OnDownloadScore
}//end class DownloadLBHighScore
