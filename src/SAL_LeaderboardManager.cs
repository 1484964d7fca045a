using Steamworks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Driven by public flags polled in Update. shouldConnectToLeaderboard looks up "High Score" and,
/// on success, triggers a download. shouldUploadScore uploads a score.
/// </summary>
public class SAL_LeaderboardManager : MonoBehaviour {

    //Steam Leaderboard
    SteamLeaderboard_t m_CurrentLeaderboard;
    public int m_nLeaderboardEntries = 0;
    /// <summary>
    /// Fixed capacity of 10. m_nLeaderboardEntries tells how many leading slots hold data from the
    /// last download.
    /// </summary>
    LeaderboardEntry_t[] m_leaderboardEntries = new LeaderboardEntry_t[10];

    //Steam callbacks
    public CallResult<LeaderboardFindResult_t> m_callResultFindLeaderboard;
    public CallResult<LeaderboardScoreUploaded_t> m_callResultUploadScore;
    public CallResult<LeaderboardScoresDownloaded_t> m_callResultDownloadScore;

    //Drive flow sequence conditions
    public bool shouldConnectToLeaderboard;
    public bool shouldUploadScore;
    public bool shouldDownloadScores;
    public bool downloadedLeaderboardEntries;

    void Start()
    {
        //Initialising conditions to false
        shouldConnectToLeaderboard = false;
        shouldUploadScore = false;

        //Initialising Callbacks
        m_callResultFindLeaderboard = new CallResult<LeaderboardFindResult_t>(null);
        m_callResultUploadScore = new CallResult<LeaderboardScoreUploaded_t>(null);
        m_callResultDownloadScore = new CallResult<LeaderboardScoresDownloaded_t>(null);

    }

    void Update()
    {
        //Wait for Steam initialisation
        if (SteamManager.Initialized)
        {
            //Upload conditions
            if (shouldConnectToLeaderboard)
            {
                // The flag is cleared as the lookup is sent, so one lookup waits for its answer at
                // a time. OnFindLeaderboard sets it again if the lookup fails.
                shouldConnectToLeaderboard = false;
                FindLeaderboard("High Score");
            }

            if (shouldUploadScore)
            {
                // The flag is cleared once an upload is sent; OnUploadScore sets it again if the
                // upload fails. While no leaderboard handle exists, UploadScore returns false
                // without a request, so the flag stays set and uploads wait for the lookup.
                shouldUploadScore = !UploadScore(2002);
            }

            //Download conditions
            if(shouldDownloadScores)
            {
                DownloadScores();
                // Cleared at once, so each setting of the flag sends one request. A false return
                // from DownloadScores is not retried.
                shouldDownloadScores = false;
            }

            //If we reached this point it means we've downloaded the leaderboard entries
            if(downloadedLeaderboardEntries)
            {
                // Entry 0 is the top of the requested window, up to four ranks above the user.
                Debug.Log("User: " + m_leaderboardEntries[0].m_cDetails + "Score: " + m_leaderboardEntries[0].m_nScore);
                downloadedLeaderboardEntries = false;
            }

        }else
        {
            Debug.Log("SAL_LeaderboardManager error: no SteamManager instance found.");
        }
    }

	/// <summary>
	/// Retrieves the leaderboard object from the Steam server database. To change leaderboards, call FindLeaderboard() again with the new leaderboard name.
	/// </summary>
	/// <param name="leaderboardName">Name of the leaderboard.</param>
    public void FindLeaderboard(string leaderboardName)
    {
		SteamAPICall_t hSteamAPICall = SteamUserStats.FindLeaderboard(leaderboardName);
        m_callResultFindLeaderboard.Set(hSteamAPICall, this.OnFindLeaderboard);
    }
	/// <summary>
	/// Raises the find leaderboard event. This method is called when the callback CallResult retrieves the asynchronous call.
	/// </summary>
    public void OnFindLeaderboard(LeaderboardFindResult_t pResult, bool bIOFailure)
    {
        // A failed lookup sets the flag again so Update retries it.
        if (pResult.m_bLeaderboardFound == 0 || bIOFailure)
        {
            Debug.Log("Leaderboard could not be found!");
            shouldConnectToLeaderboard = true;
            return;
        }

        //Here we know everything is set, so we can assign the instance variable
        m_CurrentLeaderboard = pResult.m_hSteamLeaderboard;

        Debug.Log("OnFindLeaderboard success: managed to assign handle to leaderboard " + m_CurrentLeaderboard.ToString() + ".");

        shouldConnectToLeaderboard = false;

        //Downloads the leaderboard entries required to update the LeaderboardUI.
        shouldDownloadScores = true;
    }

	/// <summary>
	/// Uploads a score to the leaderboard if the call is successful.
	/// </summary>
	/// <returns><c>true</c>, if score was uploaded, <c>false</c> otherwise.</returns>
	/// <param name="score">Score.</param>
    public bool UploadScore(int score)
    {
        //If the leaderboard has not been initialised, display error 
        if (m_CurrentLeaderboard.m_SteamLeaderboard == 0)
        {
            Debug.Log("UploadScore() failed.");
            return false;
        }

        //We request Steam server to upload our score, relying on the returned token to retrieve the
        //OnUploadScore delegate.
        SteamAPICall_t hSteamAPICall = SteamUserStats.UploadLeaderboardScore(m_CurrentLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0);
        // KeepBest leaves the stored score in place when the new one is not better.
        m_callResultUploadScore.Set(hSteamAPICall, this.OnUploadScore);
        return true;
    }

	/// <summary>
	/// Raises the upload score event.
	/// </summary>
    public void OnUploadScore(LeaderboardScoreUploaded_t pResult, bool bIOFailure)
    {
        if(pResult.m_bSuccess == 0 || bIOFailure)
        {
            Debug.Log("Score could not be uploaded to Steam..!");
            //If the score has not been uploaded successfully, try again.
            shouldUploadScore = true;
        }else
        {
            Debug.Log("Score uploaded to leaderboard.");
            shouldUploadScore = false;
        }
    }



    /// <summary>
	/// Download scores from the Steam Leaderboard to update the local social data.
    /// In this case, we retrieve the entries around the current user's entry
	/// (4 above and 5 below).
    /// Returns true if the call is successful.
    /// </summary>
    public bool DownloadScores()
    {
        //If the leaderboard has not been initialised, display error 
        if (m_CurrentLeaderboard.m_SteamLeaderboard == 0)
        {
            Debug.Log("DownloadScore() failed.");
            return false;
        }

        //We request Steam server to download our score, relying on the returned token 
        //to retrieve the OnDownloadScore delegate.
		SteamAPICall_t hSteamAPICall = SteamUserStats.DownloadLeaderboardEntries(
			m_CurrentLeaderboard, 
			ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 
			-4, 
			5);

        // The range -4..5 around the user spans at most 10 rows (4 above, the user, 5 below),
        // which matches the array size.
        m_callResultDownloadScore.Set(hSteamAPICall, this.OnDownloadScore);

        return true;
    }

	/// <summary>
	/// Raises the download score event. Populates our LeaderboardEntry_t data structure
	/// with the downloaded leaderboard entries.
	/// </summary>
    public void OnDownloadScore(LeaderboardScoresDownloaded_t pResult, bool bIOFailure)
    {
        // On an IO failure the previous entries and count are left as they were.
        if (!bIOFailure)
        {
            //Log how many entries we found in the leaderboard
            m_nLeaderboardEntries = Mathf.Min(pResult.m_cEntryCount,10);

            //For each of the entries found populate data structure
            for (int index = 0; index < m_nLeaderboardEntries; index++)
            {
                // Each entry is written in place into its slot. No details buffer is requested,
                // hence null and 0.
                SteamUserStats.GetDownloadedLeaderboardEntry(pResult.m_hSteamLeaderboardEntries, index, out m_leaderboardEntries[index], null, 0);
            }

            downloadedLeaderboardEntries = true;
        }else
        {
            downloadedLeaderboardEntries = false;
        }
    }
    

}
