/*
 * Tests exercise the Steam stats and achievement scripts and read the results back through
 * SteamUserStats and the Scene log. Helpers read one achievement or stat, collect names from
 * UserAchievementStored_t callbacks, and build numbered achievement names. Components are driven
 * by running frames, and FSM actions by entering them. The PostStats and easy-mode tests read the
 * PlayMaker globals "Best Score" and "SESSION_DifficultyMode".
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Steamworks;
using UnityEngine;
using WelneNo;
using Xunit;

public class StatsTests
{
    private static bool Achieved(string name)
    {
        // Fails the test when Steam does not report the achievement at all, so an unknown name
        // cannot pass as merely locked.
        Assert.True(SteamUserStats.GetAchievement(name, out bool achieved), name + " is not held");
        return achieved;
    }

    private static float Stat(string name)
    {
        SteamUserStats.GetStat(name, out float value);
        return value;
    }

    /// <summary>The achievements that Steam reports stored as unlocked from now on.</summary>
    private static List<string> StoredUnlocks()
    {
        // The list starts empty and fills later, one name per stored-achievement callback, so
        // tests create it before entering the action they watch.
        List<string> names = new List<string>();
        Callback<UserAchievementStored_t>.Create(stored => names.Add(stored.m_rgchAchievementName));
        return names;
    }

    private static string[] Names(string prefix, int first, int count)
    {
        // Zero-pads each index to three digits: Names("SAL_ACH_", 1, 10) gives SAL_ACH_001 through
        // SAL_ACH_010.
        return Enumerable.Range(first, count).Select(i => prefix + i.ToString("000")).ToArray();
    }

    [Fact]
    public void StatsComponent_LoadsStoresAndResetsAchievements()
    {
        Scene.New(Scene.State());
        SteamUserStats.SetAchievement("SAL_ACH_004");
        SteamUserStats.SetAchievement("SAL_ACH_007");
        SAL_StatsAndAchievements stats = new GameObject("Stats").AddComponent<SAL_StatsAndAchievements>();
        // After three frames the component is expected to hold Steam's stat_1 value of 3.
        Scene.Run(3);
        Assert.Equal(3, stats._pst_sampleStat1);

        // Setting _storeStats makes the component write its fields to Steam on a later frame; two
        // frames on, stat_2 reads 42.
        stats._pst_sampleStat2 = 42;
        stats._storeStats = true;
        Scene.Run(2);
        Assert.Equal(42, Stat("stat_2"));
        Assert.Contains("StoreStats - success", Scene.Log);

        // Resetting one achievement is expected to leave _storeStats set, so the change gets
        // stored, while SAL_ACH_007 stays unlocked.
        stats.resetAchievement("SAL_ACH_004");
        Assert.True(stats._storeStats);
        Assert.False(Achieved("SAL_ACH_004"));
        Assert.True(Achieved("SAL_ACH_007"));
        stats.resetAllAchievements();
        Assert.DoesNotContain(Names("SAL_ACH_", 1, 10), Achieved);
    }

    [Fact]
    public void StatsComponent_UnknownResetNameStoresNothing_AndARejectedStoreReloadsSteamsValues()
    {
        Scene.New(Scene.State());
        SAL_StatsAndAchievements stats = new GameObject("Stats").AddComponent<SAL_StatsAndAchievements>();
        Scene.Run(3);
        // An unknown name must not set _storeStats, so nothing is stored for it.
        stats.resetAchievement("SAL_ACH_999");
        Assert.False(stats._storeStats);

        // Steam rejects 500 for stat_1 and keeps 3, and the component reloads that 3 into its own
        // field.
        stats._pst_sampleStat1 = 500;
        stats._storeStats = true;
        Scene.Run(2);
        Assert.Contains("StoreStats - some failed to validate", Scene.Log);
        Assert.Equal(3, Stat("stat_1"));
        Assert.Equal(3, stats._pst_sampleStat1);
    }

    [Theory]
    [InlineData(99, new[] { "SAL_ACH_001" })]
    [InlineData(100, new[] { "SAL_ACH_001", "SAL_ACH_002" })]
    [InlineData(250, new[] { "SAL_ACH_001", "SAL_ACH_002", "SAL_ACH_003" })]
    public void KillCount_UnlocksAndStoresTheAchievementsItReaches(int kills, string[] unlocked)
    {
        Scene.New(Scene.State());
        List<string> stored = StoredUnlocks();
        // The cases pin the boundaries: 99 kills unlocks only SAL_ACH_001, 100 adds SAL_ACH_002
        // and 250 adds SAL_ACH_003. Each unlock must also reach the stored callback, in the same
        // order.
        Scene.Enter(new PMUpdateSteamStats { bestScore = 0, totalEnemiesCount = kills });

        Assert.Equal(unlocked, Names("SAL_ACH_", 1, 10).Where(Achieved));
        Assert.Equal(unlocked, stored);
    }

    private static PostStats Post()
    {
        // FindFsmInt returns the global variables themselves, so a later change to "Best Score" is
        // seen on the next entry, as the second half of the next test shows.
        return new PostStats
        {
            highScore = PlayMakerGlobals.Instance.Variables.FindFsmInt("Best Score"),
            gameDifficulty = PlayMakerGlobals.Instance.Variables.FindFsmInt("SESSION_DifficultyMode"),
            statusText = new FsmGameObject { Value = Scene.WithText("Status") }
        };
    }

    [Fact]
    public void PostStats_StoresTheBestScoreOnEveryEntry()
    {
        Scene.New(Scene.State(), bestScore: 300);
        PostStats post = Post();
        Scene.Enter(post);
        Assert.Equal(300, Stat("PLAYER_BEST_SCORE"));
        Assert.Equal("Uploaded stats to Steam.", Scene.TextOf(post.statusText.Value));

        PlayMakerGlobals.Instance.Variables.FindFsmInt("Best Score").Value = 450;
        Scene.Enter(post);
        Assert.Equal(450, Stat("PLAYER_BEST_SCORE"));
    }

    [Fact]
    public void EasyMode_PostsNothing()
    {
        // Difficulty 0 is easy mode. Nonzero user and best scores are present, and the asserts
        // show that none of them reach Steam.
        Scene.New(Scene.State(userScore: 650), bestScore: 900, difficulty: 0);
        PostStats post = Post();
        Scene.Enter(post);
        Assert.Equal(0, Stat("PLAYER_BEST_SCORE"));
        Assert.Equal("Easy mode: will not upload stats to steam.", Scene.TextOf(post.statusText.Value));

        LeaderBoardManagerNative board = new GameObject("LeaderBoard").AddComponent<LeaderBoardManagerNative>();
        board.statusText = Scene.WithText("Status");
        // The leaderboard action writes the same easy-mode message to its own status text and to
        // the board's, and never starts a leaderboard lookup.
        LeaderboardManager action = LeaderboardTests.Action();
        Scene.Enter(action, 3);
        Assert.Equal("Easy mode: will not upload score to leaderboard.", Scene.TextOf(board.statusText));
        Assert.Equal("Easy mode: will not upload score to leaderboard.", Scene.TextOf(action.statusText.Value));
        Assert.DoesNotContain("OnFindLeaderboard", Scene.Log);
    }

    [Fact]
    public void SetAchievementByName_SetsOrClearsThatOne()
    {
        Scene.New(Scene.State());
        List<string> stored = StoredUnlocks();
        SetAchievementByName set = new SetAchievementByName { AchievementName = new FsmString { Value = "SAL_ACH_005" } };
        Scene.Enter(set);
        Assert.True(set.Finished);
        Assert.True(Achieved("SAL_ACH_005"));
        Assert.Equal(new[] { "SAL_ACH_005" }, stored);

        // Resetting SU_ACH_002 clears it without any stored callback, so stored still holds only
        // SAL_ACH_005.
        Scene.Enter(new SetAchievementByName { AchievementName = new FsmString { Value = "SU_ACH_002" }, ResetThisAchievement = true });
        Assert.False(Achieved("SU_ACH_002"));
        Assert.Equal(new[] { "SAL_ACH_005" }, stored);
    }

    [Fact]
    public void ResetAllAchievements_ClearsAllOrOne_AndWarnsOnANullName()
    {
        Scene.New(Scene.State());
        ResetAllAchievements reset = new GameObject("Reset").AddComponent<ResetAllAchievements>();
        // A null name only logs an error; every achievement from SU_ACH_000 to SU_ACH_013, held
        // from the start, stays set.
        reset.resetAchievement(null);
        Assert.Contains("Error - enter an achievement name.", Scene.Log);
        Assert.All(Names("SU_ACH_", 0, 14), name => Assert.True(Achieved(name)));

        reset.resetAchievement("SU_ACH_004");
        // Exactly SU_ACH_004 is cleared, and the other thirteen stay held.
        Assert.Equal(Names("SU_ACH_", 0, 14).Except(new[] { "SU_ACH_004" }), Names("SU_ACH_", 0, 14).Where(Achieved));

        reset.resetAllAchievements();
        Assert.DoesNotContain(Names("SU_ACH_", 0, 14), Achieved);
        Assert.Contains("All Steam Achievements reset!", Scene.Log);
    }

    [Fact]
    public void UnknownOrNullAchievementNames_ChangeNothing()
    {
        Scene.New(Scene.State());
        // An unknown name and an FsmString with no value both leave every achievement as it was.
        Scene.Enter(new SetAchievementByName { AchievementName = new FsmString { Value = "NO_SUCH_ACH" } });
        Scene.Enter(new SetAchievementByName { AchievementName = new FsmString() });
        new GameObject("Reset").AddComponent<ResetAllAchievements>().resetAchievement("NO_SUCH_ACH");

        Assert.DoesNotContain(Names("SAL_ACH_", 1, 10), Achieved);
        Assert.All(Names("SU_ACH_", 0, 14), name => Assert.True(Achieved(name)));
    }
}
