// The start: a console host that does the part of Unity and PlayMaker for one job. It builds the
// scene in code, as the Unity scene and the inspector would hold it, runs frames through the
// stand-in's player loop, enters the job's action, and prints what a player would see.
//   dotnet run --project example -- <job> [name=value ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using WelneNo;

// Reads the job name and its name=value inputs, sets the build config and the two PlayMaker
// globals, and creates the SteamManager and a shared status Text before the chosen job is wired
// up. Component jobs are driven by Run, which steps Engine frames, while action jobs go through
// Enter, which calls the action's Enter and then OnUpdate each frame until it finishes. Most jobs
// then print what they left behind, such as table rows, Steam's achievements and stats, or the
// save files. The shared tail prints the status text and the Best Score global, and an unknown job
// prints usage and exits with 1.
string job = args.Length > 0 ? args[0] : "";
// Split stops at two parts, so a=b=c gives ("a", "b=c") and a bare name maps to an empty string; a
// repeated name makes ToDictionary throw.
Dictionary<string, string> inputs = args.Skip(1).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : "");
int frames = Number("frames", 10);

// Enum.Parse is case-sensitive here, so the config input must be exactly STEAM or NONSTEAM, or it
// throws.
GameState.BuildConfig = Enum.Parse<GameState.eBuildConfig>(Text("config", "STEAM"));
// The returned FsmInt is the object stored under that name, so a write through it or through
// FindFsmInt("Best Score") shows in the final print.
FsmInt bestScore = PlayMakerGlobals.Instance.Variables.DeclareFsmInt("Best Score", Number("score", 0));
FsmInt difficulty = PlayMakerGlobals.Instance.Variables.DeclareFsmInt("SESSION_DifficultyMode", Number("difficulty", 2));
// Its Update pumps the queued Steam results, so a result issued by a job arrives only during a
// later Run or Enter frame.
new GameObject("SteamManager").AddComponent<SteamManager>();
// The status Text outlives the switch: the final print reads it for every job, even jobs that
// never receive it.
GameObject status = new GameObject("StatusText");
status.AddComponent<Text>();

switch (job)
{
    case "LeaderBoardManagerNative":
    {
        GameObject content = new GameObject("Content");
        content.AddComponent<RectTransform>();
        GameObject scrollbar = new GameObject("Scrollbar");
        scrollbar.AddComponent<Scrollbar>();
        LeaderBoardManagerNative board = new GameObject("LeaderBoard").AddComponent<LeaderBoardManagerNative>();
        board.statusText = status;
        board.LeaderBoardContent = content;
        // Each prefab is a separate object built by Row, with the Position, Name and Score
        // children that RowText reads.
        board.LeaderBoardRow = Row("LeaderBoardRow");
        board.LeaderBoardRow_highlight = Row("LeaderBoardRow_highlight");
        board.LeaderBoardRow_Pinned = Row("LeaderBoardRow_Pinned");
        board.verticalScrollBar = scrollbar;
        Run(frames);
        if (inputs.ContainsKey("scrollbar"))
        {
            // Sets the scrollbar value, calls updateVisibleScores directly and runs more frames,
            // so the printed table reflects the new position.
            scrollbar.GetComponent<Scrollbar>().value = float.Parse(Text("scrollbar", "0"));
            board.updateVisibleScores();
            Run(frames);
        }
        PrintRows(content);
        Console.WriteLine("Pinned row: " + RowText(board.LeaderBoardRow_Pinned));
        break;
    }
    case "LeaderboardManager":
    {
        GameObject content = new GameObject("Content");
        content.AddComponent<RectTransform>();
        // The action gets the global FsmInt objects themselves, so a change it makes to HighScore
        // shows as the Best Score global at the end.
        Enter(new LeaderboardManager
        {
            HighScore = bestScore,
            statusText = new FsmGameObject { Value = status },
            LeaderBoardContent = new FsmGameObject { Value = content },
            LeaderBoardRow = new FsmGameObject { Value = Row("LeaderBoardRow") },
            gameDifficulty = difficulty
        });
        PrintRows(content);
        break;
    }
    case "SAL_LeaderboardManager":
    {
        SAL_LeaderboardManager board = new GameObject("LeaderBoard").AddComponent<SAL_LeaderboardManager>();
        // The component gets one frame before its flags are set; the flags are then in place for
        // the following frames.
        Run(1);
        // The connect input defaults to 1 and upload to 0; any value other than exactly "1" counts
        // as false.
        board.shouldConnectToLeaderboard = Text("connect", "1") == "1";
        board.shouldUploadScore = Text("upload", "0") == "1";
        Run(frames);
        Console.WriteLine("Entries downloaded: " + board.m_nLeaderboardEntries + ", upload pending: " + board.shouldUploadScore);
        break;
    }
    case "DownloadLBHighScore":
        new GameObject("HighScore").AddComponent<DownloadLBHighScore>();
        Run(frames);
        break;
    case "SAL_StatsAndAchievements":
    {
        SAL_StatsAndAchievements stats = new GameObject("Stats").AddComponent<SAL_StatsAndAchievements>();
        Run(frames);
        if (inputs.ContainsKey("stat_1"))
        {
            // The stat values are applied only when stat_1 is given; a missing stat_2 or stat_3
            // then defaults to 0.
            stats._pst_sampleStat1 = Number("stat_1", 0);
            stats._pst_sampleStat2 = Number("stat_2", 0);
            stats._pst_sampleStat3 = Number("stat_3", 0);
            stats._storeStats = true;
        }
        if (Text("all", "0") == "1")
            stats.resetAllAchievements();
        if (inputs.ContainsKey("name"))
            stats.resetAchievement(Text("name", null));
        Run(frames);
        // Names("SAL_ACH_", 1, 10) gives SAL_ACH_001 to SAL_ACH_010; the three stat names follow,
        // so PrintSteam also reports their values.
        PrintSteam(Names("SAL_ACH_", 1, 10).Append("stat_1").Append("stat_2").Append("stat_3"));
        break;
    }
    case "PMUpdateSteamStats":
        Enter(new PMUpdateSteamStats { bestScore = bestScore, totalEnemiesCount = Number("kills", 0) });
        PrintSteam(Names("SAL_ACH_", 1, 5));
        break;
    case "PostStats":
        Enter(new PostStats { highScore = bestScore, gameDifficulty = difficulty, statusText = new FsmGameObject { Value = status } });
        PrintSteam(new[] { "PLAYER_BEST_SCORE" });
        break;
    case "SetAchievementByName":
        // With no name input, AchievementName holds null.
        Enter(new SetAchievementByName { AchievementName = new FsmString { Value = Text("name", null) }, ResetThisAchievement = Text("reset", "0") == "1" });
        PrintSteam(new[] { Text("name", "(no name)") });
        break;
    case "ResetAllAchievements":
    {
        ResetAllAchievements reset = new GameObject("Reset").AddComponent<ResetAllAchievements>();
        Run(1);
        if (Text("all", "0") == "1")
            reset.resetAllAchievements();
        else
            reset.resetAchievement(Text("name", null));
        Run(frames);
        // Names("SU_ACH_", 0, 14) gives SU_ACH_000 to SU_ACH_013.
        PrintSteam(Names("SU_ACH_", 0, 14));
        break;
    }
    case "LoadDataFromSteamCloud":
        Enter(new LoadDataFromSteamCloud { LevelProgress = 0, Score = 0 });
        PrintSaveFiles();
        break;
    case "SaveDataToSteamCloud":
        Enter(new SaveDataToSteamCloud { LevelProgress = Number("progress", 0), Score = Number("score", 0) });
        PrintSaveFiles();
        break;
    case "SaveDataToDisk":
        Enter(new SaveDataToDisk { LevelProgress = Number("progress", 0), Score = Number("score", 0) });
        PrintSaveFiles();
        break;
    case "GetUserNameTest":
        new GameObject("UserName").AddComponent<GetUserNameTest>();
        Run(frames);
        break;
    case "SteamLBTimeout":
    {
        SteamLBTimeout timeout = new GameObject("Timeout").AddComponent<SteamLBTimeout>();
        // The coroutine is started by hand; the loop stops after frames frames or as soon as done
        // is set, whichever comes first.
        timeout.StartCoroutine(timeout.timeoutFunction(float.Parse(Text("seconds", "1"))));
        for (int i = 0; i < frames && !timeout.done; i++)
            Engine.RunFrame();
        Console.WriteLine("done: " + timeout.done + " at " + Engine.Time.ToString("0.0") + " s");
        break;
    }
    default:
        Console.WriteLine("Usage: dotnet run --project example -- <job> [name=value ...]; the jobs are listed in README.md.");
        // A nonzero exit code marks the unknown job.
        return 1;
}

Console.WriteLine("Status text: " + status.GetComponent<Text>().text);
Console.WriteLine("Best Score global: " + bestScore.Value);
return 0;

string Text(string name, string fallback)
{
    return inputs.TryGetValue(name, out string value) ? value : fallback;
}

int Number(string name, int fallback)
{
    // The fallback also goes through int.Parse, so a missing name gives the fallback, while a name
    // that is present but holds no number throws FormatException.
    return int.Parse(Text(name, fallback.ToString()));
}

void Run(int count)
{
    for (int i = 0; i < count; i++)
        Engine.RunFrame();
}

// Enters the action's state, then a frame and OnUpdate each frame until it has finished.
void Enter(FsmStateAction action)
{
    // Enter clears Finished before OnEnter, so an action that finishes inside OnEnter never gets
    // an OnUpdate.
    action.Enter();
    // All frames always run, even after the action finishes; only the OnUpdate calls stop.
    for (int i = 0; i < frames; i++)
    {
        Engine.RunFrame();
        if (!action.Finished)
            action.OnUpdate();
    }
    // Prints every public FsmInt field through reflection; a field left null prints with an empty
    // value because of the ?. operator.
    foreach (var field in action.GetType().GetFields().Where(f => f.FieldType == typeof(FsmInt)))
        Console.WriteLine("Fsm " + field.Name + ": " + ((FsmInt)field.GetValue(action))?.Value);
}

// A row prefab: a RectTransform 30 units high and the children Position, Name and Score.
GameObject Row(string name)
{
    GameObject row = new GameObject(name);
    row.AddComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 30);
    foreach (string column in new[] { "Position", "Name", "Score" })
    {
        GameObject cell = new GameObject(column);
        cell.AddComponent<Text>();
        // Parenting keeps the cells as named children, so RowText can find them with
        // transform.Find.
        cell.transform.SetParent(row.transform);
    }
    return row;
}

string RowText(GameObject row)
{
    // Every row must have all three cells: Find gives null for a missing child, and .gameObject
    // then throws.
    return string.Join(" | ", new[] { "Position", "Name", "Score" }.Select(column => row.transform.Find(column).gameObject.GetComponent<Text>().text));
}

void PrintRows(GameObject content)
{
    Console.WriteLine("Table (" + content.transform.childCount + " rows, content height " + content.GetComponent<RectTransform>().rect.height + "):");
    for (int i = 0; i < content.transform.childCount; i++)
    {
        GameObject row = content.transform.GetChild(i).gameObject;
        // StartsWith is used rather than equality, so a name with a suffix, such as Unity's
        // "(Clone)", still gets the > mark.
        Console.WriteLine((row.name.StartsWith("LeaderBoardRow_highlight") ? "> " : "  ") + RowText(row));
    }
}

IEnumerable<string> Names(string prefix, int first, int count)
{
    // Range takes a count rather than an end, and each number is padded to three digits, so (1,
    // 10) gives 001 to 010.
    return Enumerable.Range(first, count).Select(i => prefix + i.ToString("000"));
}

void PrintSteam(IEnumerable<string> names)
{
    Console.WriteLine("Steam holds:");
    foreach (string name in names)
    {
        // A name is tried as an achievement first and then as a stat, so a name held as both
        // prints only as an achievement.
        if (SteamUserStats.GetAchievement(name, out bool achieved))
            Console.WriteLine("  " + name + ": " + (achieved ? "unlocked" : "locked"));
        else if (SteamUserStats.GetStat(name, out float value))
            Console.WriteLine("  " + name + ": " + value);
        else
            Console.WriteLine("  " + name + ": not held");
    }
}

void PrintSaveFiles()
{
    Console.WriteLine("Save files in " + Application.persistentDataPath + ":");
    // Without the folder, only the heading prints. Each file prints on one line, with its lines
    // joined by spaces, so a save file shows as progress then score.
    if (Directory.Exists(Application.persistentDataPath))
        foreach (string file in Directory.GetFiles(Application.persistentDataPath, "*", SearchOption.AllDirectories))
            Console.WriteLine("  " + Path.GetRelativePath(Application.persistentDataPath, file) + ": " + string.Join(" ", File.ReadAllLines(file)));
}
