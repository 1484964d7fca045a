/*
 * Runs as a MonoBehaviour that looks up the Steam leaderboard named "High Score", uploads the
 * player's best score read from PlayMaker globals, downloads entries around the player and shows
 * them as rows in a scroll view, highlighting and pinning the player's own row. Start copies the
 * globals once and creates the CallResult objects. Update then drives a flag chain: each set flag
 * sends one Steam request, and each CallResult handler arms the next flag or re-arms its own on
 * failure. OnDownloadScore fills the entry array, records the first and last entries, rebuilds the
 * table at once and enables infinite scrolling. updateVisibleScores uses those edge entries to
 * request another window of global ranks when the scrollbar reaches either end, and the offset
 * field tells the rebuild how to shift the content.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardManagerNative : MonoBehaviour
{

    [Tooltip("status text to see LB post status")]
    public GameObject statusText;

    [Tooltip("Scroll view content window in which to put downloaded LB data")]
    public GameObject LeaderBoardContent;

    [Tooltip("Put the LeaderBoardRow prefab here")]
    public GameObject LeaderBoardRow;

    [Tooltip("Put the selected / highlighted LeaderBoardRow prefab here")]
    public GameObject LeaderBoardRow_highlight;

    [Tooltip("Put the pinned entry here (the fixed one at the bottom of the view)")]
    public GameObject LeaderBoardRow_Pinned;

    [Tooltip("The vertical scrollbar of the leaderboard")]
    public GameObject verticalScrollBar;

    // local
    Text txt;

    // player highscore
    private int HighScore;

    // game difficulty
    private int gameDifficulty;


 /////////////////////////////////////// ACTUAL LB STUFF BEGINS ////////////////////////////////////

    //handle for our current leaderboard
    private SteamLeaderboard_t m_CurrentLeaderboard;

    //easy mode does not get posted

    [Tooltip("Number of leaderboard entries to download")]
    public int m_nLeaderboardEntries;
    /// <summary>
    /// Number of filled slots in m_TESTleaderboardEntries after TESTDownloadLeaderboardEntries
    /// subtracts the out-of-range indexes.
    /// </summary>
    public int m_nTESTLeaderboardEntries;

    //array containing all leaderboard entries
    private testLeaderboardEntry[] m_TESTleaderboardEntries;
    /// <summary>
    /// Sized to pageSize in Start; OnDownloadScore caps the stored count to the same size.
    /// </summary>
    private LeaderboardEntry_t[] m_leaderboardEntries;

    //array containing all possible leaderboards
    private testLeaderboardEntry[] testArray;

    //infinite downloading
    private LeaderboardEntry_t maxDisplayedRank, minDisplayedRank;


    //test entries
    private int pageSize = 40;
    /// <summary>
    /// Set from the first and last slots of m_TESTleaderboardEntries by
    /// TESTDownloadLeaderboardEntries.
    /// </summary>
    private testLeaderboardEntry TESTmaxDisplayRank, TESTminDisplayRank;


    //call result for leaderboards found, score uploaded and score downloaded events
    private CallResult<LeaderboardFindResult_t> m_callResultFindLeaderboard;
    private CallResult<LeaderboardScoreUploaded_t> m_callResultUploadScore;
    private CallResult<LeaderboardScoresDownloaded_t> m_callResultDownloadScore;

    //conditional bools
    private bool shouldUploadScore, shouldDownloadScores;
    private bool shouldConnectToLeaderboard = true;
    private bool downloadedLeaderboardEntries;
    /// <summary>
    /// Becomes true after the first successful download, so updateVisibleScores does nothing until
    /// entries and the edge ranks exist; nothing in this class sets it back to false.
    /// </summary>
    public bool allowInfiniteScroll;

    /// <summary>
    /// One-shot instruction for the next populateTable: FromTop places the content five rows up,
    /// FromBottom moves it five rows down, and populateTable resets it to None after use.
    /// </summary>
    public eOffsetScrollView offset = eOffsetScrollView.offsetScrollViewNone;
    public enum eOffsetScrollView { offsetScrollViewNone, offsetScrollViewFromTop, offsetScrollViewFromBottom };




 /////////////////////////////////////// ACTUAL LB STUFF ENDS ////////////////////////////////////


    private int currentLowestTableIndex;
    private int currentHighestTableIndex;


    // Use this for initialization
    public void Start()
    {
        // HardCode ROWS
        m_TESTleaderboardEntries = new testLeaderboardEntry[pageSize];
        // Both pages hold pageSize (40) slots; the live request spans -20 to 20 (41 entries), and
        // OnDownloadScore keeps the first 40.
        m_leaderboardEntries = new LeaderboardEntry_t[pageSize];
        testArray = new testLeaderboardEntry[100];

        // testArray must already exist when this runs, so the allocation above has to come first.
        populateTestLeaderBoardEntries();


        // Hook onto pm globals
        HighScore = PlayMakerGlobals.Instance.Variables.FindFsmInt("Best Score").Value;
        // The values are copied once here, so changes to these globals after Start are neither
        // uploaded nor checked.
        gameDifficulty = PlayMakerGlobals.Instance.Variables.FindFsmInt("SESSION_DifficultyMode").Value;
        UnityEngine.Debug.Log("High score from PM globals:" + HighScore);
        UnityEngine.Debug.Log("Difficulty level from PM globals:" + gameDifficulty);

        //initalise steam leaderboard result objects
        m_callResultFindLeaderboard = new CallResult<LeaderboardFindResult_t>();
        m_callResultUploadScore = new CallResult<LeaderboardScoreUploaded_t>();
        m_callResultDownloadScore = new CallResult<LeaderboardScoresDownloaded_t>();


        //setup inital conditions
        shouldConnectToLeaderboard = true;
        shouldUploadScore = false;

        //leaderboard status text
        txt = statusText.GetComponent<Text>();


    }



    // Update is called once per frame
    //need to synchronise self-elected call for findleaderaboard, score uploaded, score downloaded calls
    public void Update()
    {
        // A difficulty below 2 skips all Steam work and rewrites the status text every frame.
        if (gameDifficulty >= 2)
        {
            // The flags keep their values while Steam is not ready, so the chain resumes once
            // SteamManager is initialised.
            if (SteamManager.Initialized)
            {
                if (shouldConnectToLeaderboard)
                {
                    // Cleared before the request so the lookup is sent once rather than every
                    // frame.
                    shouldConnectToLeaderboard = false;
                    FindLeaderboard("High Score");
                }
                if (shouldUploadScore)
                {
                    shouldUploadScore = false;
                    // Uploads the score copied in Start.
                    UploadScore(HighScore);
                }
                if (shouldDownloadScores)
                {
                    UnityEngine.Debug.Log("downloadedLeaderboardEntries conditional fired.");
                    // The following request asks for 20 entries before and 20 after the player;
                    // the ranges are passed to Steam unchanged here.
                    shouldDownloadScores = false;

                    //live steam leaderboards
                    DownloadScores(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser,-20, 20);//get leaderboard data.
                }

                if (downloadedLeaderboardEntries == true)
                {
                    UnityEngine.Debug.Log("downloadedLeaderboardEntries conditional fired.");

                    // Only clears the flag; the table has already been built inside
                    // OnDownloadScore.
                    downloadedLeaderboardEntries = false;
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
    /// Rebuilds the content from the first m_nLeaderboardEntries entries. It destroys the old rows,
    /// instantiates and stacks one row per entry, sets the content height to the sum of the
    /// pitches, and applies any pending offset to the content position.
    /// </summary>
    private void populateTable()//use table/list view/datagrid/scroll view
    {
        //spawn j prefabs below the scroll view content parent, resize scroll view

        float LeaderBoardRow_height = 20f;
        float padding = 2f;

        //kill all children first
        for (int i = 0; i < LeaderBoardContent.transform.childCount; i++)
        {
            // Unity defers Destroy to the end of the frame, so childCount does not change during
            // this loop and every old child is reached.
            Destroy(LeaderBoardContent.transform.GetChild(i).gameObject);
        }

        float totalHeight = 0;
        for (int i = 0; i < m_nLeaderboardEntries; i++)
        {
            LeaderboardEntry_t ent = m_leaderboardEntries[i];

            GameObject LeaderBoardRow_instance;

            //get leaderboard row instance
            if (ent.m_steamIDUser.m_SteamID == SteamUser.GetSteamID().m_SteamID)  //steam ID matches our own
            {
                // The player's own entry, matched by Steam ID, uses the highlight prefab and is
                // also copied into the pinned row. If the player is not on this page, the pinned
                // row keeps its earlier text.
                LeaderBoardRow_instance = GameObject.Instantiate(LeaderBoardRow_highlight);


                //setup the pinned entry
                LeaderBoardRow_Pinned.transform.Find("Position").gameObject.GetComponent<Text>().text = ent.m_nGlobalRank.ToString();
                LeaderBoardRow_Pinned.transform.Find("Name").gameObject.GetComponent<Text>().text = SteamFriends.GetFriendPersonaName(ent.m_steamIDUser);
                LeaderBoardRow_Pinned.transform.Find("Score").gameObject.GetComponent<Text>().text = ent.m_nScore.ToString();
            }
            else //ordinary row
            {
                LeaderBoardRow_instance = GameObject.Instantiate(LeaderBoardRow);
            }



            if (LeaderBoardRow_instance != null)
            {
                RectTransform rowRectTransform = LeaderBoardRow_instance.GetComponent<RectTransform>();

                if (rowRectTransform != null)
                {
                    // The pitch is the prefab height plus 2 and carries over between iterations,
                    // so a row without a RectTransform reuses the previous pitch (20 for the first
                    // row).
                    LeaderBoardRow_height = rowRectTransform.rect.height + padding;
                }


                totalHeight += LeaderBoardRow_height;

                LeaderBoardRow_instance.transform.SetParent(LeaderBoardContent.transform); //set parent
                LeaderBoardRow_instance.transform.localScale = Vector3.one;
                // Row i sits at -pitch * i from the top of the content; with 22-unit rows, 40
                // entries span 880 units and the last row sits at -858.
                LeaderBoardRow_instance.transform.localPosition = new Vector2(0, -LeaderBoardRow_height * i); //offset accordingly 


                GameObject positionPrefab = LeaderBoardRow_instance.transform.Find("Position").gameObject;
                if (positionPrefab != null) { 
                    Text lbRank = positionPrefab.GetComponent<Text>();

                    if (lbRank != null)
                    {
                        lbRank.text = ent.m_nGlobalRank.ToString();
                    }
                }

                GameObject namePrefab = LeaderBoardRow_instance.transform.Find("Name").gameObject;
                if (namePrefab != null)
                {
                    Text lbName = namePrefab.GetComponent<Text>();

                    if (lbName != null)
                    {
                        // Names come from SteamFriends.GetFriendPersonaName for each entry's Steam
                        // ID, not from the leaderboard data.
                        lbName.text = SteamFriends.GetFriendPersonaName(ent.m_steamIDUser);
                    }
                }

                GameObject scorePrefab = LeaderBoardRow_instance.transform.Find("Score").gameObject;

                if (scorePrefab != null)
                {
                    Text lbScore = scorePrefab.transform.GetComponent<Text>();
                    if (lbScore != null)
                    {
                        lbScore.text = ent.m_nScore.ToString();
                    }
                }

            }
            
        }
        RectTransform scrollViewRect = LeaderBoardContent.GetComponent<RectTransform>();

        if (scrollViewRect != null)
        {
            scrollViewRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight); // resize scroll view

            if (offset == eOffsetScrollView.offsetScrollViewFromTop) // reposition scrollview so that new elements are off screen
            {
               // Adds padding on top of a pitch that already includes it: for 20-unit rows, (22 +
               // 2) * 5 = 120, set as an absolute position after an upward load.
               scrollViewRect.anchoredPosition = new Vector2(0, (LeaderBoardRow_height + padding) * 5);
            }

            if (offset == eOffsetScrollView.offsetScrollViewFromBottom)
            {
                // Moves the content down by the same amount, 120 units for 20-unit rows, measured
                // from its current position rather than set absolutely.
                scrollViewRect.anchoredPosition = new Vector2(0, scrollViewRect.anchoredPosition.y - (LeaderBoardRow_height + padding) * 5);
            }
            
            // Reset so that a later rebuild, such as the next download, does not shift the content
            // again.
            offset = eOffsetScrollView.offsetScrollViewNone;
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    private void populateTestLeaderBoardEntries()
    {
        for (int i = 0; i < testArray.Length; i++)
        {
            // Makes 100 fake entries: user0 to user99, positions 1 to 100, and scores of 55000
            // divided by the position. Index 49 (position 50, score 1100) gets a different
            // username.
            testArray[i].username = "user" + i;
            testArray[i].position = i + 1;
            testArray[i].highscore = 55000 / (i + 1);

            if (i == 49)
            {
                testArray[i].username = "demo.player";
            }
        }
    }

    //download data from testArrays
    private void TESTDownloadLeaderboardEntries(int centre, ELeaderboardDataRequest requestType, int below, int above)
    {
        //number of entries we got back
        m_nTESTLeaderboardEntries = Mathf.Min(above - below+1, pageSize);

        // Copies a window of testArray, starting at centre + below, into m_TESTleaderboardEntries.
        // The requested size above - below + 1 is capped to pageSize, and indexes outside
        // testArray are skipped and counted. Example: centre 5, below -20, above 20 asks for 41,
        // capped to 40, covering indexes -15 to 24; 15 are skipped and 25 entries are stored.
        int testLbIncr = 0;
        int lbCounter = 0;

        for (int i = 0; i < m_nTESTLeaderboardEntries; i++)
        {
            int currentIndex = centre + below + i;

            if (currentIndex < 0 || currentIndex >= testArray.Length)
            {
                lbCounter++;
                continue;
            }
            else
            {
                m_TESTleaderboardEntries[testLbIncr].username = testArray[(currentIndex)].username;
                m_TESTleaderboardEntries[testLbIncr].highscore = testArray[(currentIndex)].highscore;
                m_TESTleaderboardEntries[testLbIncr].position = testArray[(currentIndex)].position;
                testLbIncr++;


            }

        }

        //number of cells with empty data
        m_nTESTLeaderboardEntries -= lbCounter;

        //get references to displayed entries
         TESTmaxDisplayRank = m_TESTleaderboardEntries[0];
        // indexable from top -> bottom
        TESTminDisplayRank = m_TESTleaderboardEntries[m_TESTleaderboardEntries.Length-1];
        // -1 from size because indexes start from 0
    }

    //live steam leaderboard code

    public bool DownloadScores(ELeaderboardDataRequest requestType, int rangeBelow, int rangeAbove)
    {
        // Returns false with no request until OnFindLeaderboard has stored a handle. The ranges go
        // to Steam unchanged, so with the Global request type they are absolute ranks.
        if (m_CurrentLeaderboard.m_SteamLeaderboard == 0)
        {
            UnityEngine.Debug.Log("DownloadScore() failed.");
            return false; //no leaderboard
        }

        //download scores
        SteamAPICall_t hSteamAPICall = SteamUserStats.DownloadLeaderboardEntries(m_CurrentLeaderboard, requestType, rangeBelow, rangeAbove);

        //register callresult
        m_callResultDownloadScore.Set(hSteamAPICall, OnDownloadScore);

        return true;
    }

    //what to do once downloaded
    public void OnDownloadScore(LeaderboardScoresDownloaded_t pResult, bool bIOFailure)
    {
        // On IO failure the flag is re-armed, and Update then sends its around-user request, not
        // the scroll window that failed.
        if (!bIOFailure)
        {
            //number of entries we got back
            m_nLeaderboardEntries = Mathf.Min(pResult.m_cEntryCount, pageSize);

            //iterate over the entries and store them in an array for post processing.
            for (int i = 0; i < m_nLeaderboardEntries; i++)
            {
                // The first and last stored entries are also read into maxDisplayedRank and
                // minDisplayedRank, which updateVisibleScores treats as the top and bottom ranks
                // on screen.
                if(i == 0)
                {
                    SteamUserStats.GetDownloadedLeaderboardEntry(pResult.m_hSteamLeaderboardEntries, i, out maxDisplayedRank, null, 0);
                }
                if (i == m_nLeaderboardEntries -1)
                {
                    SteamUserStats.GetDownloadedLeaderboardEntry(pResult.m_hSteamLeaderboardEntries, i, out minDisplayedRank, null, 0);
                }
                SteamUserStats.GetDownloadedLeaderboardEntry(pResult.m_hSteamLeaderboardEntries, i, out m_leaderboardEntries[i], null, 0);
                UnityEngine.Debug.Log("User: " + SteamFriends.GetFriendPersonaName(m_leaderboardEntries[i].m_steamIDUser) + "Score: " + m_leaderboardEntries[i].m_nScore);
            }

            shouldDownloadScores = false;
            downloadedLeaderboardEntries = true;
            // Rebuilds the table inside the callback, applying any offset that updateVisibleScores
            // set before the request.
            populateTable();
            allowInfiniteScroll = true;
        }
        else
        {
            //failure - reconnect and try again!
            shouldDownloadScores = true;
        }

    }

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
            // Re-arms the lookup so Update retries it on a later frame.
            shouldConnectToLeaderboard = true;
            return;
        }

        //assign the current leaderboard
        m_CurrentLeaderboard = pResult.m_hSteamLeaderboard;
        UnityEngine.Debug.Log("OnFindLeaderboard success: managed to assign handle to leaderboard " + m_CurrentLeaderboard.ToString() + ".");

        //set conditionals
        shouldConnectToLeaderboard = false;
        // Upload and download are armed together, so Update sends both on the same frame.
        shouldUploadScore = true;
        shouldDownloadScores = true;

    }

    /// <summary>
    /// KeepBest makes Steam keep the higher of the stored and submitted scores.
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
        // Any failure shows the posting message and re-arms the upload for the next Update.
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


    /// <summary>
    /// Loads another window of global ranks when the scrollbar sits exactly at an end: value 1 is
    /// the top and 0 the bottom. Each window spans 20 ranks either side of the edge entry; for
    /// example, a top rank of 41 requests ranks 21 to 61. Any position between the ends resets
    /// offset.
    /// </summary>
    public void updateVisibleScores()
    {
        if (allowInfiniteScroll)
        {
            Scrollbar scrollBar = verticalScrollBar.GetComponent<Scrollbar>();

            if (scrollBar != null)
            {
                if (scrollBar.value == 1)// going towards 1st highest entries
                {
                    // No upward load once rank 1 is already the first displayed entry.
                    bool valid = maxDisplayedRank.m_nGlobalRank != 1; //start of db

                    if (valid) 
                    {
                        //user has scrolled up, new element should off screen so user is unaware data is re-downloaded
                        Debug.Log(testArray.Length);
                        Debug.Log(TESTminDisplayRank.position);

                        // Set before the request so the rebuild in OnDownloadScore applies the
                        // shift.
                        offset = eOffsetScrollView.offsetScrollViewFromTop;
                        Debug.Log("Pulling in higher data...");
                        DownloadScores(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, maxDisplayedRank.m_nGlobalRank -20, maxDisplayedRank.m_nGlobalRank + 20);
                    }
                }
                else if (scrollBar.value == 0) // going towards lowest entries
                {
                    // Stops downward loads once the last displayed rank equals the board's entry
                    // count, meaning the final rank is already shown.
                    bool valid = minDisplayedRank.m_nGlobalRank != SteamUserStats.GetLeaderboardEntryCount(m_CurrentLeaderboard); // end of db 

                    if (valid)
                    {
                        //user has scrolled down, new element should off screen so user is unaware data is re-downloaded
                        Debug.Log(testArray.Length);
                        Debug.Log(TESTminDisplayRank.position);

                        offset = eOffsetScrollView.offsetScrollViewFromBottom;
                        Debug.Log("Pulling in lower data...");
                        // For example, a bottom rank of 60 requests ranks 40 to 80 (41 ranks), of
                        // which OnDownloadScore keeps 40.
                        DownloadScores(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, minDisplayedRank.m_nGlobalRank - 20, minDisplayedRank.m_nGlobalRank + 20);
                    }
                }
                else
                { //prevent duplication
                    offset = eOffsetScrollView.offsetScrollViewNone;
                }
            }


            
        }
        
    
    }
}
