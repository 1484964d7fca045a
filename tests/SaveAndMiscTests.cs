/*
 * Tests drive the save and load FSM actions after Scene.New starts each test, then read the save
 * files back through Serialisation. Each test seeds files or the build config, enters an action,
 * and checks the action's FSM variables, the files at GameState.SaveGameFilePath and
 * SteamManager.SteamCloudSaveFilePath, or both. Other tests check that Steam-only scripts stay
 * idle when Steam fails to start or the build is NONSTEAM. The last two check per-frame logging
 * and the leaderboard timeout.
 */
using System.IO;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using WelneNo;
using Xunit;

public class SaveAndMiscTests
{
    /// <summary>
    /// Builds a SavedData with known progress and score, so a test can write exact values to either
    /// save path.
    /// </summary>
    private static SavedData Saved(int progress, int score)
    {
        SavedData sd = new SavedData();
        sd.setProgress(progress);
        sd.setScoreAbsolute(score);
        return sd;
    }

    /// <summary>
    /// Reduces whatever file sits at path to a (progress, score) pair, so one Assert.Equal checks
    /// both values.
    /// </summary>
    private static (int, int) Read(string path)
    {
        SavedData sd = Serialisation.LoadDataFromDisk(path);
        return (sd.getProgress(), sd.getScore());
    }

    [Fact]
    public void LoadFromSteamCloud_TakesTheCloudFileOverTheLocalOne()
    {
        Scene.New(Scene.State());
        // Both files exist with different values: local (2, 50) and cloud (3, 1200). The asserts
        // expect the cloud pair to win everywhere, including the rewritten local file and the
        // in-memory saved data.
        Serialisation.SaveDataToDisk(Saved(2, 50), GameState.SaveGameFilePath, false);
        Serialisation.SaveDataToDisk(Saved(3, 1200), SteamManager.SteamCloudSaveFilePath, false);
        LoadDataFromSteamCloud load = new LoadDataFromSteamCloud { LevelProgress = 0, Score = 0 };
        Scene.Enter(load);

        Assert.True(load.Finished);
        Assert.Equal((3, 1200), (load.LevelProgress.Value, load.Score.Value));
        Assert.Equal((3, 1200), Read(GameState.SaveGameFilePath));
        Assert.Equal(1200, GameState.getCurrentSavedData().getScore());
    }

    [Fact]
    public void LoadFromSteamCloud_WithoutACloudFileKeepsTheLocalOne_OrStartsNew()
    {
        Scene.New(Scene.State());
        Serialisation.SaveDataToDisk(Saved(2, 50), GameState.SaveGameFilePath, false);
        // The variables start at 9 so the assert proves they were overwritten from the local file.
        LoadDataFromSteamCloud load = new LoadDataFromSteamCloud { LevelProgress = 9, Score = 9 };
        Scene.Enter(load);
        Assert.Equal((2, 50), (load.LevelProgress.Value, load.Score.Value));

        // With neither file present the action falls back to progress 0 and score 0, and still
        // creates no cloud file.
        File.Delete(GameState.SaveGameFilePath);
        Scene.Enter(load);
        Assert.Equal((0, 0), (load.LevelProgress.Value, load.Score.Value));
        Assert.False(File.Exists(SteamManager.SteamCloudSaveFilePath));
    }

    [Fact]
    public void SaveToSteamCloud_WritesTheLocalAndTheCloudFile()
    {
        Scene.New(Scene.State());
        SaveDataToSteamCloud save = new SaveDataToSteamCloud { LevelProgress = 4, Score = 700 };
        Scene.Enter(save);

        Assert.True(save.Finished);
        Assert.Equal((4, 700), Read(GameState.SaveGameFilePath));
        Assert.Equal((4, 700), Read(SteamManager.SteamCloudSaveFilePath));
    }

    [Fact]
    public void SaveToDisk_WritesTheLocalFile()
    {
        Scene.New(Scene.State());
        GameState.BuildConfig = GameState.eBuildConfig.NONSTEAM;
        SaveDataToDisk save = new SaveDataToDisk { LevelProgress = 5, Score = 80 };
        Scene.Enter(save);

        Assert.Equal((5, 80), (save.LevelProgress.Value, save.Score.Value));
        Assert.Equal((5, 80), Read(GameState.SaveGameFilePath));
        Assert.False(File.Exists(SteamManager.SteamCloudSaveFilePath));
    }

    [Fact]
    public void EachBuildConfig_LeavesTheOthersActionsAlone()
    {
        Scene.New(Scene.State());
        // Under the starting build config the plain disk action is expected to write no local
        // file, the reverse of the NONSTEAM case in the test above.
        Scene.Enter(new SaveDataToDisk { LevelProgress = 5, Score = 80 });
        Assert.False(File.Exists(GameState.SaveGameFilePath));

        GameState.BuildConfig = GameState.eBuildConfig.NONSTEAM;
        SaveDataToSteamCloud save = new SaveDataToSteamCloud { LevelProgress = 4, Score = 700 };
        Scene.Enter(save);
        LoadDataFromSteamCloud load = new LoadDataFromSteamCloud { LevelProgress = 9, Score = 9 };
        Scene.Enter(load);
        Scene.Enter(new SetAchievementByName { AchievementName = new FsmString { Value = "SAL_ACH_001" } });
        // Under NONSTEAM the Steam actions still report Finished, but no data directory appears,
        // the load keeps its score of 9, SAL_ACH_001 stays unset and the reset leaves SU_ACH_000
        // held.
        new GameObject("Reset").AddComponent<ResetAllAchievements>().resetAllAchievements();

        Assert.True(save.Finished && load.Finished);
        Assert.False(Directory.Exists(Application.persistentDataPath));
        Assert.Equal(9, load.Score.Value);
        Steamworks.SteamUserStats.GetAchievement("SAL_ACH_001", out bool set);
        Steamworks.SteamUserStats.GetAchievement("SU_ACH_000", out bool kept);
        Assert.False(set);
        Assert.True(kept);
    }

    [Fact]
    public void SteamNotRunning_TheScriptsWaitQuietly()
    {
        // Passing null instead of a Scene.State makes Steam initialisation fail, as the log assert
        // confirms. The best score is seeded at 900 so the test can check it is left alone.
        Scene.New(null, bestScore: 900);
        Assert.False(SteamManager.Initialized);
        Assert.Contains("SteamAPI.Init() failed", Scene.Log);
        LeaderBoardManagerNative board = new GameObject("LeaderBoard").AddComponent<LeaderBoardManagerNative>();
        board.statusText = Scene.WithText("Status");
        board.LeaderBoardContent = new GameObject("Content");
        new GameObject("Sync").AddComponent<DownloadLBHighScore>();
        new GameObject("UserName").AddComponent<GetUserNameTest>();
        SAL_StatsAndAchievements stats = new GameObject("Stats").AddComponent<SAL_StatsAndAchievements>();
        stats._storeStats = true;
        LoadDataFromSteamCloud load = new LoadDataFromSteamCloud { LevelProgress = 0, Score = 0 };
        Scene.Enter(load);
        SaveDataToSteamCloud save = new SaveDataToSteamCloud { LevelProgress = 4, Score = 700 };
        Scene.Enter(save);
        new GameObject("Reset").AddComponent<ResetAllAchievements>().resetAllAchievements();

        // Each assert below checks that a Steam-dependent script did nothing: no leaderboard rows,
        // an unchanged best score, no stats callback and no reset message.
        Assert.Contains("SAL_LeaderboardManager error: no SteamManager instance found.", Scene.Log);
        Assert.Equal(0, board.LeaderBoardContent.transform.childCount);
        Assert.Equal(900, Scene.BestScore);
        Assert.DoesNotContain("Received stats", Scene.Log);
        Assert.DoesNotContain("reset!", Scene.Log);
        // The save and load states still finish: only the local file is written and read.
        Assert.True(load.Finished && save.Finished);
        Assert.Equal((4, 700), Read(GameState.SaveGameFilePath));
        Assert.False(File.Exists(SteamManager.SteamCloudSaveFilePath));
        Scene.Enter(load);
        Assert.Equal((4, 700), (load.LevelProgress.Value, load.Score.Value));
    }

    [Fact]
    public void UserName_IsLoggedEveryFrame()
    {
        Scene.New(Scene.State());
        new GameObject("UserName").AddComponent<GetUserNameTest>();
        Scene.Run(3);
        // One "Me" line per frame over three frames; carriage returns are stripped so the
        // comparison holds under either line ending.
        Assert.Equal("Me\nMe\nMe\n", Scene.Log.Replace("\r", ""));
    }

    [Fact]
    public void Timeout_IsDoneOnceItsTimeHasRun()
    {
        Scene.New(Scene.State());
        SteamLBTimeout timeout = new GameObject("Timeout").AddComponent<SteamLBTimeout>();
        // done is set to true first, so the next assert shows that starting the coroutine clears
        // it at once.
        timeout.done = true;
        timeout.StartCoroutine(timeout.timeoutFunction(0.5f));
        Assert.False(timeout.done);
        // With a 0.5 second timeout the test expects done to stay false after four frames and
        // become true after the fifth.
        Scene.Run(4);
        Assert.False(timeout.done);
        Scene.Run(1);
        Assert.True(timeout.done);
    }
}
