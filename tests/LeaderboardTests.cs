using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LeaderboardTests
{
    /// <summary>
    /// AddComponent runs Awake and OnEnable before any field below is set; Start waits for the
    /// first frame, by which time the fields are in place.
    /// </summary>
    private static LeaderBoardManagerNative NativeBoard()
    {
        LeaderBoardManagerNative board = new GameObject("LeaderBoard").AddComponent<LeaderBoardManagerNative>();
        board.statusText = Scene.WithText("Status");
        board.LeaderBoardContent = new GameObject("Content");
        board.LeaderBoardContent.AddComponent<RectTransform>();
        board.LeaderBoardRow = Scene.Row("LeaderBoardRow");
        board.LeaderBoardRow_highlight = Scene.Row("LeaderBoardRow_highlight");
        board.LeaderBoardRow_Pinned = Scene.Row("LeaderBoardRow_Pinned");
        board.verticalScrollBar = new GameObject("Scrollbar");
        board.verticalScrollBar.AddComponent<Scrollbar>();
        return board;
    }

    /// <summary>
    /// Children in child order, each read through its Position, Name and Score texts.
    /// </summary>
    private static string[] Rows(GameObject content)
    {
        return Enumerable.Range(0, content.transform.childCount).Select(i => Scene.RowText(content.transform.GetChild(i))).ToArray();
    }

    /// <summary>
    /// Binds to the globals that Scene.New declares, so it must come after Scene.New; the action
    /// sits in no FSM, so the tests call Enter and OnUpdate themselves.
    /// </summary>
    internal static LeaderboardManager Action()
    {
        GameObject content = new GameObject("Content");
        content.AddComponent<RectTransform>();
        return new LeaderboardManager
        {
            HighScore = PlayMakerGlobals.Instance.Variables.FindFsmInt("Best Score"),
            gameDifficulty = PlayMakerGlobals.Instance.Variables.FindFsmInt("SESSION_DifficultyMode"),
            statusText = new FsmGameObject { Value = Scene.WithText("Status") },
            LeaderBoardContent = new FsmGameObject { Value = content },
            LeaderBoardRow = new FsmGameObject { Value = Scene.Row("LeaderBoardRow") }
        };
    }

    [Fact]
    public void NativeBoard_PostsBestScoreAndShowsRanksAroundThePlayer()
    {
        Scene.New(Scene.State(userScore: 650), bestScore: 900);
        LeaderBoardManagerNative board = NativeBoard();
        Scene.Run(5);

        string[] rows = Rows(board.LeaderBoardContent);
        // The 12 others score 1200 down to 100 (P4 900, P5 800), so with the player there are 13
        // entries, all on one page.
        Assert.Equal(13, rows.Length);
        Assert.Equal("1 P1 1200", rows[0]);
        // KeepBest raised 650 to 900; the tie with P4 keeps the earlier entry first.
        Assert.Equal(new[] { "4 P4 900", "5 Me 900", "6 P5 800" }, rows.Skip(3).Take(3));
        // Index 4 holds rank 5, the player's own row, so it is cloned from the highlight prefab
        // and its neighbour from the plain one.
        Assert.Equal("LeaderBoardRow_highlight(Clone)", board.LeaderBoardContent.transform.GetChild(4).gameObject.name);
        Assert.Equal("LeaderBoardRow(Clone)", board.LeaderBoardContent.transform.GetChild(5).gameObject.name);
        Assert.Equal("5 Me 900", Scene.RowText(board.LeaderBoardRow_Pinned.transform));
        // Rows step 32 down per index: index 12 sits at -384, and the content is 13 × 32 = 416
        // high.
        Assert.Equal(-32 * 12, board.LeaderBoardContent.transform.GetChild(12).localPosition.y);
        Assert.Equal(32 * 13, board.LeaderBoardContent.GetComponent<RectTransform>().rect.height);
        Assert.Equal("Score uploaded to Steam Leaderboards.", Scene.TextOf(board.statusText));
    }

    [Fact]
    public void NativeBoard_PagesByRankAtTheScrollbarEnds_ButNotPastTheBoard()
    {
        Scene.New(Scene.State(userScore: 3050, others: 60));
        LeaderBoardManagerNative board = NativeBoard();
        Scene.Run(5);
        Scrollbar scrollbar = board.verticalScrollBar.GetComponent<Scrollbar>();
        // Rank 31 of 61: -20..20 around it, capped to 40 rows.
        Assert.Equal(("11 P11 5000", "50 P49 1200"), (Rows(board.LeaderBoardContent)[0], Rows(board.LeaderBoardContent)[39]));

        // Value 0 is the bottom end: the page runs from rank 30 to the last, 61, which is P60,
        // since the player between P30 and P31 pushes every later Pn down one rank; that leaves 32
        // rows.
        scrollbar.value = 0;
        board.updateVisibleScores();
        Scene.Run(3);
        string[] lower = Rows(board.LeaderBoardContent);
        Assert.Equal(("30 P30 3100", "61 P60 100", 32), (lower[0], lower[31], lower.Length));

        // Value 1 is the top end: rank 10 (P10 5100) to rank 49 (P48 1300), a full 40 rows.
        scrollbar.value = 1;
        board.updateVisibleScores();
        Scene.Run(3);
        string[] higher = Rows(board.LeaderBoardContent);
        Assert.Equal(("10 P10 5100", "49 P48 1300", 40), (higher[0], higher[39], higher.Length));

        // Rank 1 is shown: nothing higher to load.
        Scene.New(Scene.State(userScore: 5000));
        // Against the default 12 others, 5000 is rank 1 of 13, so the shown window already reaches
        // both ends.
        board = NativeBoard();
        Scene.Run(5);
        board.verticalScrollBar.GetComponent<Scrollbar>().value = 1;
        board.updateVisibleScores();
        Assert.Equal(LeaderBoardManagerNative.eOffsetScrollView.offsetScrollViewNone, board.offset);
        // The last rank is shown: nothing lower to load.
        board.verticalScrollBar.GetComponent<Scrollbar>().value = 0;
        board.updateVisibleScores();
        Assert.Equal(LeaderBoardManagerNative.eOffsetScrollView.offsetScrollViewNone, board.offset);
    }

    [Fact]
    public void Action_PostsHighScoreDownloadsAroundThePlayerAndFillsTheContent()
    {
        // 750 beats the board's 650 and falls between P5 at 800 and P6 at 700, hence rank 6.
        Scene.New(Scene.State(userScore: 650), bestScore: 750);
        LeaderboardManager action = Action();
        Scene.Enter(action);

        Assert.Equal("Score uploaded to Steam Leaderboards.", Scene.TextOf(action.statusText.Value));
        // Rank 6 of 13: -4..5 around it is ranks 2..11.
        Assert.Equal(10, action.m_nLeaderboardEntries);
        // There are 100 rows whatever the entry count; RowText joins an empty Position with a
        // space, hence the leading space.
        Assert.Equal(100, action.LeaderBoardContent.Value.transform.childCount);
        Assert.Equal(" username 55000", Scene.RowText(action.LeaderBoardContent.Value.transform.GetChild(0)));
    }

    [Fact]
    public void FlagDrivenBoard_FindsDownloadsAroundThePlayerAndUploads()
    {
        Scene.New(Scene.State(userScore: 650));
        SAL_LeaderboardManager board = new GameObject("LeaderBoard").AddComponent<SAL_LeaderboardManager>();
        // One frame first so Start has run before the flags are raised.
        Scene.Run(1);
        board.shouldConnectToLeaderboard = true;
        board.shouldUploadScore = true;
        Scene.Run(5);

        Assert.False(board.shouldUploadScore);
        Assert.Contains("Score uploaded to leaderboard.", Scene.Log);
        // 2002 put the player at rank 1, so the window -4..5 stops at the top: ranks 1..6.
        Assert.Equal(6, board.m_nLeaderboardEntries);
        Assert.Contains("User: 0Score: 2002", Scene.Log);

        // At the bottom of the board the window stops there too: ranks 9..13.
        Scene.New(Scene.State(userScore: 0));
        board = new GameObject("LeaderBoard").AddComponent<SAL_LeaderboardManager>();
        Scene.Run(1);
        board.shouldConnectToLeaderboard = true;
        Scene.Run(5);
        Assert.Equal(5, board.m_nLeaderboardEntries);
    }

    [Fact]
    public void BestScoreSync_RaisesTheGlobalToTheBoardScore_NeverLowersIt()
    {
        // 100 is below the board's 650, so it is lifted; in the second case 900 is above it and is
        // kept.
        Scene.New(Scene.State(userScore: 650), bestScore: 100);
        new GameObject("Sync").AddComponent<DownloadLBHighScore>();
        Scene.Run(5);
        Assert.Equal(650, Scene.BestScore);

        Scene.New(Scene.State(userScore: 650), bestScore: 900);
        new GameObject("Sync").AddComponent<DownloadLBHighScore>();
        Scene.Run(5);
        Assert.Equal(900, Scene.BestScore);
    }

    [Fact]
    public void BoardNotFound_SaysSoAndShowsNothing()
    {
        // The only board is "Other Board", so "High Score" is not found. Here the action is
        // entered by hand and gets OnUpdate every frame, finished or not, unlike Scene.Enter.
        Scene.New(Scene.State(board: "Other Board"), bestScore: 900);
        LeaderBoardManagerNative native = NativeBoard();
        LeaderboardManager action = Action();
        new GameObject("Sync").AddComponent<DownloadLBHighScore>();
        action.Enter();
        for (int i = 0; i < 5; i++)
        {
            Scene.Run(1);
            action.OnUpdate();
        }

        Assert.Equal("Leaderboard could not be found!", Scene.TextOf(native.statusText));
        Assert.Equal(0, native.LeaderBoardContent.transform.childCount);
        Assert.Equal("Leaderboard could not be found!", Scene.TextOf(action.statusText.Value));
        Assert.Equal(0, action.LeaderBoardContent.Value.transform.childCount);
        // With no board to read, the global keeps the 900 that Scene.New set.
        Assert.Equal(900, Scene.BestScore);
    }
}
