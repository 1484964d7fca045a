/*
 * Runs as a PlayMaker state action that, when difficulty allows it, looks up the Steam leaderboard
 * named "High Score", uploads the HighScore variable, downloads a slice of entries around the
 * player and builds UI rows in a scroll view. Control is a frame-driven chain of flags: OnUpdate
 * checks each flag every frame and, for each one set, clears it and issues one Steam request. Each
 * request registers a CallResult whose handler either arms the next flags or re-arms its own flag
 * on failure, so the request repeats on a later frame. OnEnter must run first because it creates
 * the CallResult objects and caches the status Text. The table is filled from a locally generated
 * test array, while the downloaded entries are stored and logged.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Game)]
	[Tooltip("Posts high score to leaderboards.")]


    public class LeaderboardManager : FsmStateAction
    {
        /// <summary>
        /// Read when OnUpdate calls UploadScore, so the value posted is the one current on that
        /// frame.
        /// </summary>
        [Tooltip("Put the highest score global here")]
        public FsmInt HighScore;

        [Tooltip("status text to see LB post status")]
        public FsmGameObject statusText;

        [Tooltip("Scroll view content window in which to put downloaded LB data")]
        public FsmGameObject LeaderBoardContent;

        [Tooltip("Put the LeaderBoardRow prefab here")]
        public FsmGameObject LeaderBoardRow;

        /// <summary>
        /// A value of 2 or more enables all Steam work in OnUpdate; anything lower only writes the
        /// easy-mode status.
        /// </summary>
        [Tooltip("Put the game difficulty global here")]
        public FsmInt gameDifficulty;

        // local
        Text txt;

        //handle for our current leaderboard
        private SteamLeaderboard_t m_CurrentLeaderboard; 

        //easy mode does not get posted

        [Tooltip("Number of leaderboard entries to download")]
        public int m_nLeaderboardEntries;

        //array containing all leaderboard entries
        private LeaderboardEntry_t[] m_leaderboardEntries = new LeaderboardEntry_t[10];

        //call result for leaderboards found, score uploaded and score downloaded events
        private CallResult<LeaderboardFindResult_t> m_callResultFindLeaderboard;
        private CallResult<LeaderboardScoreUploaded_t> m_callResultUploadScore;
        private CallResult<LeaderboardScoresDownloaded_t> m_callResultDownloadScore;

        //conditional bools
        private bool shouldUploadScore, shouldDownloadScores;
        /// <summary>
        /// Starts true so the first eligible OnUpdate sends the lookup; OnFindLeaderboard sets it
        /// again when the lookup fails.
        /// </summary>
        private bool shouldConnectToLeaderboard = true;
        /// <summary>
        /// Set by OnDownloadScore and consumed by OnUpdate on a later frame, which then builds the
        /// table.
        /// </summary>
        private bool downloadedLeaderboardEntries;

        // test objects and arrays
        private testLeaderboardEntry[] testArray = new testLeaderboardEntry[100];


        // Executes when the transition is active.
        public override void OnEnter()
        {
            // Runs before anything else because populateTable reads its rows from testArray; with
            // 100 entries this logs 100 lines each time the state is entered.
            populateTestLeaderBoardEntries();

            //set conditions
            shouldConnectToLeaderboard = true;
            shouldUploadScore = false;

            //initalise steam leaderboard result objects
            m_callResultFindLeaderboard = new CallResult<LeaderboardFindResult_t>();
            m_callResultUploadScore = new CallResult<LeaderboardScoreUploaded_t>();
            m_callResultDownloadScore = new CallResult<LeaderboardScoresDownloaded_t>();
            // statusText must hold a GameObject with a Text component; the callbacks null-check
            // txt, but the easy-mode branch of OnUpdate writes to it directly.
            txt = statusText.Value.GetComponent<Text>();
        }

        // Executes each frame
        public override void OnUpdate()
        {
            if (gameDifficulty.Value >= 2)
            {

                // While Steam is not ready, every flag keeps its value, so the chain resumes on
                // the first frame SteamManager reports it is initialised; until then an error is
                // logged each frame.
                if (SteamManager.Initialized)
                {
                    if (shouldConnectToLeaderboard)
                    {
                        // Cleared before the call so the lookup is sent once, rather than every
                        // frame while its result is pending.
                        shouldConnectToLeaderboard = false; 
                        FindLeaderboard("High Score");
                    }
                    if (shouldUploadScore)
                    {
                        shouldUploadScore = false;
                        // UploadScore also checks for a leaderboard handle; this flag is only set
                        // after OnFindLeaderboard has stored one.
                        UploadScore(HighScore.Value);
                    }

                    if (shouldDownloadScores)
                    {
                        UnityEngine.Debug.Log("downloadedLeaderboardEntries conditional fired.");
                        shouldDownloadScores = false;
                        // DownloadScores negates the first range, so this asks for 4 entries
                        // before the user through 5 after (-4 to 5), which is 10 entries and
                        // matches the 10-slot entry array.
                        DownloadScores(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 4, 5);//get leaderboard data.
                    }

                    if (downloadedLeaderboardEntries == true)
                    {
                        UnityEngine.Debug.Log("downloadedLeaderboardEntries conditional fired.");
                        downloadedLeaderboardEntries = false;
                        // Builds rows from testArray, not from the downloaded
                        // m_leaderboardEntries.
                        populateTable();
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("SAL_LeaderboardManager error: no SteamManager instance found.");

                }
            }

            else
            {
                UnityEngine.Debug.Log("Easy mode: will not upload score to leaderboard.");
                txt.text = "Easy mode: will not upload score to leaderboard.";
            }
        }

        /// <summary>
        /// Instantiates one row per testArray element under LeaderBoardContent and stacks them
        /// downward. It then sets the content height to the sum of the row pitches so the scroll
        /// view can scroll over all of them. Earlier rows are not removed, so each call adds a new
        /// set.
        /// </summary>
        private void populateTable()//use table/list view/datagrid/scroll view
        {
            //spawn j prefabs below the scroll view content parent, resize scroll view

            float LeaderBoardRow_height = 20f;
            float padding = 2f;


            float totalHeight = 0;
            for (int i = 0; i < testArray.Length; i++)
            {
                testLeaderboardEntry ent = testArray[i]; //ent

                //get leaderboard row instance
                GameObject LeaderBoardRow_instance = GameObject.Instantiate(LeaderBoardRow.Value);

                //adjust padding
                LeaderBoardRow_height = 20f;
                padding = 2f;

                RectTransform rowRectTransform = LeaderBoardRow_instance.GetComponent<RectTransform>();

                if (rowRectTransform != null)
                {
                    // The row pitch is the prefab's rect height plus 2; a 20-unit row gives 22.
                    // Without a RectTransform the pitch stays at the 20 set above, with no padding
                    // added.
                    LeaderBoardRow_height = rowRectTransform.rect.height + padding;
                }


                totalHeight += LeaderBoardRow_height;

                LeaderBoardRow_instance.transform.SetParent(LeaderBoardContent.Value.transform); //set parent
                LeaderBoardRow_instance.transform.localScale = Vector3.one;
                // Row i sits i pitches below the top: with a 22-unit pitch, row 1 is at -22 and
                // row 99 at -2178, and 100 rows add up to 2200 units of height.
                LeaderBoardRow_instance.transform.localPosition = new Vector2(0, -LeaderBoardRow_height * i); //offset accordingly 

                GameObject namePrefab = LeaderBoardRow_instance.transform.Find("Name").gameObject;
                if (namePrefab != null)
                {
                    Text lbName = namePrefab.GetComponent<Text>();

                    if (lbName != null)
                    {
                        lbName.text = ent.username;
                    }
                }

                GameObject scorePrefab = LeaderBoardRow_instance.transform.Find("Score").gameObject;

                if (scorePrefab != null)
                {
                    Text lbScore = scorePrefab.transform.GetComponent<Text>();
                    if (lbScore != null)
                    {
                        lbScore.text = ent.highscore.ToString();
                    }
                }
            }

            RectTransform scrollViewRect = LeaderBoardContent.Value.GetComponent<RectTransform>();

            if (scrollViewRect != null)
            {
                scrollViewRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight); // resize scroll view
            }
        }


        /// <summary>
        /// Makes 100 fake entries with ranks 1 to 100 and scores that fall with rank through
        /// integer division: 55000, 27500, 18333, and so on down to 550 for rank 100.
        /// </summary>
        private void populateTestLeaderBoardEntries()
        {
            for (int i = 0; i < testArray.Length; i++)
            {
                testArray[i].username = "username";
                testArray[i].rank = i + 1;
                testArray[i].highscore = 55000 / (i + 1);

                //test
                UnityEngine.Debug.Log("TestLeaderboardEntry " + (i + 1) + " score: " + testArray[i].highscore);
            }
        }

        /// <summary>
        /// Starts an asynchronous download and returns true once it is registered, or false if no
        /// leaderboard handle has been stored yet. rangeBelow is made negative whatever its sign,
        /// so 4 and -4 both mean four entries before the user; the result comes back through
        /// OnDownloadScore.
        /// </summary>
        public bool DownloadScores(ELeaderboardDataRequest requestType, int rangeBelow, int rangeAbove)
        {
            if (m_CurrentLeaderboard.m_SteamLeaderboard == 0)
            {
                UnityEngine.Debug.Log("DownloadScore() failed.");
                return false; //no leaderboard
            }

            //download scores
            SteamAPICall_t hSteamAPICall = SteamUserStats.DownloadLeaderboardEntries(m_CurrentLeaderboard, requestType, -Mathf.Abs(rangeBelow), rangeAbove);

            //register callresult
            m_callResultDownloadScore.Set(hSteamAPICall, OnDownloadScore);

            return true;
        }

        //what to do once downloaded
        public void OnDownloadScore(LeaderboardScoresDownloaded_t pResult, bool bIOFailure)
        {
            // On success, keeps at most 10 entries, the size of m_leaderboardEntries, so a larger
            // reply cannot index past the array. On IO failure the download flag is re-armed, and
            // OnUpdate repeats the request.
            if (!bIOFailure)
            {
                //number of entries we got back
                m_nLeaderboardEntries = Mathf.Min(pResult.m_cEntryCount, 10);

                //iterate over the entries and store them in an array for post processing.
                for (int i = 0; i < m_nLeaderboardEntries; i++)
                {
                    // Passes no details buffer (null, 0), so only the entry's own fields are read.
                    SteamUserStats.GetDownloadedLeaderboardEntry(pResult.m_hSteamLeaderboardEntries, i, out m_leaderboardEntries[i], null, 0);
                    UnityEngine.Debug.Log("User: " + SteamFriends.GetFriendPersonaName(m_leaderboardEntries[i].m_steamIDUser) + "Score: " + m_leaderboardEntries[i].m_nScore);
                }

                shouldDownloadScores = false;
                // Leaves the table build to the next OnUpdate.
                downloadedLeaderboardEntries = true;
            }
            else
            {
                //failure - reconnect and try again!
                shouldDownloadScores = true;
            }

        }

        /// <summary>
        /// Only registers the lookup; the handle is stored later by OnFindLeaderboard.
        /// </summary>
        public void FindLeaderboard(string leaderboardName)
        {
            //find leaderboard
            SteamAPICall_t hSteamAPICall = SteamUserStats.FindLeaderboard(leaderboardName);

            //register call result
            m_callResultFindLeaderboard.Set(hSteamAPICall, OnFindLeaderboard);
        }

        //what to do once leaderboard is found
        public void OnFindLeaderboard(LeaderboardFindResult_t pResult, bool bIOFailure)
        {
            //did we find the requested leaderboard(and didn't flake out?)
            if ((pResult.m_bLeaderboardFound == 0) || (bIOFailure == true))
            {
                //leaderboard didn't load- try connecting again
                UnityEngine.Debug.Log("Leaderboard could not be found!");
                if (txt != null)
                {
                    txt.text = "Leaderboard could not be found!";
                }
                // Re-arms the lookup so OnUpdate retries it on the next frame that Steam is ready.
                shouldConnectToLeaderboard = true;
                return;
            }

            //assign the current leaderboard
            m_CurrentLeaderboard= pResult.m_hSteamLeaderboard;
            UnityEngine.Debug.Log("OnFindLeaderboard success: managed to assign handle to leaderboard "+ m_CurrentLeaderboard.ToString()+".");

            //set conditionals
            shouldConnectToLeaderboard = false;
            // Upload and download are armed together, so OnUpdate sends both on the same frame,
            // upload first.
            shouldUploadScore = true;
            shouldDownloadScores = true;

        }

        /// <summary>
        /// Uses KeepBest, so Steam keeps the higher of the stored and submitted scores; no details
        /// are attached.
        /// </summary>
        public bool UploadScore(int score)
        {
            if (m_CurrentLeaderboard.m_SteamLeaderboard == 0)
            {
                UnityEngine.Debug.Log("UploadScore() failed.");
                return false; // No leaderboard
            }

            //upload
            SteamAPICall_t hSteamAPICall = SteamUserStats.UploadLeaderboardScore(
            m_CurrentLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0);

            //score result
            m_callResultUploadScore.Set(hSteamAPICall, OnUploadScore);

            return true;
        }

        public void OnUploadScore(LeaderboardScoreUploaded_t pResult, bool bIOFailure)
        {
            // Any failure, whether reported or IO, shows the posting message and re-arms the
            // upload, so it is sent again each time a failure comes back.
            if ((pResult.m_bSuccess == 0) || (bIOFailure == true))
            {

                UnityEngine.Debug.Log("Posting to Steam Leaderboards...");
                if (txt != null)
                {
                    txt.text = "Posting to Steam Leaderboards...";
                }

                //set conditionals, try uploads again

                shouldUploadScore = true;

            }
            else if (pResult.m_bSuccess == 1)
            {
                UnityEngine.Debug.Log("Score uploaded to Steam Leaderboards.");
                if (txt != null)
                {
                    txt.text = "Score uploaded to Steam Leaderboards.";
                }
                shouldUploadScore = false;

            }
        }
    }
}
