using HutongGames.PlayMaker;
using System.Linq;
using WelneNo;

using Steamworks;

using UnityEngine;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

/// <summary>
/// Saves data (score etc.) to the SteamCloud directory.
/// </summary>
[Tooltip("Saves data from FSM variables to Steam Cloud local directory.")]
public class SaveDataToSteamCloud : PausableFSMStateAction
{

    [Tooltip("Player's level progress.")]
    public FsmInt LevelProgress;

    [Tooltip("Player's score.")]
    public FsmInt Score;


    public override void OnEnter()
    {
        if (GameState.GetBuildConfig() != GameState.eBuildConfig.STEAM)
        {
            Finish();
            return;
        }

        SavedData sd = GameState.getCurrentSavedData();
        sd.setProgress(LevelProgress.Value);
        sd.setScoreAbsolute(Score.Value);
        // The local file is written before the cloud file, so a failed cloud write still leaves
        // the progress on disk. The failure is only logged, and the action still finishes.
        // Without an initialized Steam only the local file is written.
        Serialisation.SaveDataToDisk(sd, GameState.SaveGameFilePath, false);
        if (SteamManager.Initialized && !Serialisation.SaveDataToSteamCloud(sd, SteamManager.SteamCloudSaveFilePath, false))
            Debug.Log("SteamCloud write failed..");
        
        Finish();
    }//end OnEnter()
}//end class SaveDataToSteamCloud
