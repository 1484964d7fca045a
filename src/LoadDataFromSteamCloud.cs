using HutongGames.PlayMaker;
using System.Linq;

using WelneNo;

/// <summary>
/// Loads data (score etc.) from the SteamCloud directory.
/// </summary>
[Tooltip("Loads a save file from Steam Cloud directory and transfers data into Fsm variables.")]
public class LoadDataFromSteamCloud : PausableFSMStateAction
{

    [Tooltip("Player's level progress.")]
    public FsmInt LevelProgress;

    [Tooltip("Player's score.")]
    public FsmInt Score;

    [Tooltip("Subtitles enabled / disabled.")]
    public FsmBool SubtitlesEnabled;
    
    
    /// <summary>
    /// Only Steam builds load from the cloud; other builds finish at once. While Steam is not
    /// initialized the cloud file is passed over and the local file is loaded.
    /// </summary>
    public override void _OnEnter()
    {
        if (GameState.GetBuildConfig() != GameState.eBuildConfig.STEAM)
        {
            Finish();
            return;
        }
        //check that we have a file in the Steam Cloud directory; if there is one, overwrite the local file 
        //with the steam file.
        bool newLocalSaveFileCreated = false;
        SavedData sd;
        // When the cloud load reports that it created a new local save, that data is written to
        // the save path first, so the disk read below picks it up.
        if (SteamManager.Initialized)
        {
            sd = Serialisation.LoadDataFromSteamCloud(SteamManager.SteamCloudSaveFilePath, out newLocalSaveFileCreated);
            if (newLocalSaveFileCreated)
                Serialisation.SaveDataToDisk(sd, GameState.SaveGameFilePath, false);
        }
        
        //get the current progress from the local file.
        sd = Serialisation.LoadDataFromDisk(GameState.SaveGameFilePath);
        GameState.setCurrentSavedData(sd);
        LevelProgress.Value = sd.getProgress();
        Score.Value = sd.getScore();
        Finish();
    }//end OnEnter()
}//end class LoadDataFromSteamCloud
