using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using WelneNo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the engine and PlayMaker do for a test: a fresh scene with SteamManager over a Steam state
/// file, frames, entering an action, and what the scripts logged.
/// </summary>
internal static class Scene
{
    public const ulong Me = 100;
    private static StringWriter log;

    /// <summary>
    /// Steam state: app 7, the user "Me", "P1".."Pn" on "High Score" with 100n, ..., 200, 100 and the
    /// user with userScore (no entry where null), stats with stat_1 capped at 100, SAL_ACH_001..010
    /// locked and SU_ACH_000..013 unlocked.
    /// </summary>
    public static string State(int? userScore = 650, int others = 12, string board = "High Score")
    {
        var entries = Enumerable.Range(1, others).Select(i => new { user = (ulong)i, score = 100 * (others + 1 - i) }).ToList();
        if (userScore != null)
            entries.Add(new { user = Me, score = userScore.Value });
        return JsonSerializer.Serialize(new
        {
            appId = 7,
            user = new { id = Me, name = "Me" },
            users = Enumerable.Range(1, others).Select(i => new { id = (ulong)i, name = "P" + i }),
            stats = new object[]
            {
                new { name = "stat_1", value = 3f, max = 100f }, new { name = "stat_2", value = 0f },
                new { name = "stat_3", value = 0f }, new { name = "PLAYER_BEST_SCORE", value = 0f }
            },
            achievements = Enumerable.Range(1, 10).Select(i => new { name = $"SAL_ACH_{i:000}", displayName = "A" + i, description = "", achieved = false })
                .Concat(Enumerable.Range(0, 14).Select(i => new { name = $"SU_ACH_{i:000}", displayName = "B" + i, description = "", achieved = true })),
            leaderboards = new[] { new { name = board, entries } }
        });
    }

    /// <summary>A fresh scene over this Steam state; with null, Steam isn't running.</summary>
    public static void New(string state, int bestScore = 0, int difficulty = 2)
    {
        Engine.NewScene();
        string path = Path.Combine(Path.GetTempPath(), "steam_standin_test.json");
        File.Delete(path);
        if (state != null)
            File.WriteAllText(path, state);
        Environment.SetEnvironmentVariable("STEAM_STANDIN_FILE", path);
        if (Directory.Exists(Application.persistentDataPath))
            Directory.Delete(Application.persistentDataPath, true);
        GameState.BuildConfig = GameState.eBuildConfig.STEAM;
        GameState.setCurrentSavedData(null);
        PlayMakerGlobals.Instance.Variables.DeclareFsmInt("Best Score", bestScore);
        PlayMakerGlobals.Instance.Variables.DeclareFsmInt("SESSION_DifficultyMode", difficulty);
        log = new StringWriter();
        Console.SetOut(log);
        new GameObject("SteamManager").AddComponent<SteamManager>();
    }

    public static string Log => log.ToString();

    public static int BestScore => PlayMakerGlobals.Instance.Variables.FindFsmInt("Best Score").Value;

    public static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
            Engine.RunFrame();
    }

    /// <summary>Enters the action's state, then each frame OnUpdate until it has finished.</summary>
    public static void Enter(FsmStateAction action, int frames = 5)
    {
        action.Enter();
        for (int i = 0; i < frames; i++)
        {
            Engine.RunFrame();
            if (!action.Finished)
                action.OnUpdate();
        }
    }

    public static GameObject WithText(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.AddComponent<Text>();
        return gameObject;
    }

    public static string TextOf(GameObject gameObject)
    {
        return gameObject.GetComponent<Text>().text;
    }

    /// <summary>A row prefab 30 high with the children Position, Name and Score.</summary>
    public static GameObject Row(string name)
    {
        GameObject row = new GameObject(name);
        row.AddComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 30);
        foreach (string column in new[] { "Position", "Name", "Score" })
            WithText(column).transform.SetParent(row.transform);
        return row;
    }

    /// <summary>A row as "position name score".</summary>
    public static string RowText(Transform row)
    {
        return string.Join(" ", new[] { "Position", "Name", "Score" }.Select(column => TextOf(row.Find(column).gameObject)));
    }
}
