/*
 * Copies the FSM's level progress and score into the shared saved data and writes it to the local
 * save file, in non-Steam builds only; other builds finish at once.
 */
using HutongGames.PlayMaker;
using System.Linq;

using WelneNo;

/// <summary>
/// Saves data (score etc.) to disk.
/// </summary>
[Tooltip("Saves data from FSM variables to disk.")]
public class SaveDataToDisk : PausableFSMStateAction
{

    [Tooltip("Player's level progress.")]
    public FsmInt LevelProgress;

    [Tooltip("Player's score.")]
    public FsmInt Score;


    public override void _OnEnter()
    {
        if (GameState.GetBuildConfig() != GameState.eBuildConfig.NONSTEAM)
        {
            Finish();
            return;
        }
        SavedData sd = GameState.getCurrentSavedData();
        sd.setProgress(LevelProgress.Value);
        sd.setScoreAbsolute(Score.Value);
        Serialisation.SaveDataToDisk(sd, GameState.SaveGameFilePath, false);
        // The FSM variables are read back from the saved data, so afterwards they hold what the
        // setters stored.
        LevelProgress.Value = sd.getProgress();
        Score.Value = sd.getScore();
        Finish();
    }//end OnEnter()
}//end class SaveDataToDisk
