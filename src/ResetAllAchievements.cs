/*
 * Clears Steam achievements for the current user: either a fixed set of fourteen, or one
 * achievement named by the caller. Each method then commits the change with StoreStats. Both
 * public methods return without effect outside Steam builds or while Steam is not initialized.
 * Start and Update do nothing.
 */
using UnityEngine;
using Steamworks;

using WelneNo;

public class ResetAllAchievements : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }



    // Update is called once per frame
    void Update()
    {
    }


    public void resetAllAchievements()
    {
        if (GameState.GetBuildConfig() != GameState.eBuildConfig.STEAM)
            return;

        if (!SteamManager.Initialized) return;
		// Each clear only changes the local stat state; nothing is sent until the single
		// StoreStats call below commits all of them together.
		SteamUserStats.ClearAchievement( "SU_ACH_000" );
		SteamUserStats.ClearAchievement( "SU_ACH_001" );
		SteamUserStats.ClearAchievement( "SU_ACH_002" );
		SteamUserStats.ClearAchievement( "SU_ACH_003" ); 
		SteamUserStats.ClearAchievement( "SU_ACH_004" ); 
		SteamUserStats.ClearAchievement( "SU_ACH_005" ); 
		SteamUserStats.ClearAchievement( "SU_ACH_006" ); 
		SteamUserStats.ClearAchievement( "SU_ACH_007" ); 
		SteamUserStats.ClearAchievement( "SU_ACH_008" ); 
		SteamUserStats.ClearAchievement( "SU_ACH_009" ); 
		SteamUserStats.ClearAchievement( "SU_ACH_010" ); 
		SteamUserStats.ClearAchievement( "SU_ACH_011" );
		SteamUserStats.ClearAchievement( "SU_ACH_012" );
        SteamUserStats.ClearAchievement( "SU_ACH_013" );
		SteamUserStats.StoreStats();

        Debug.LogWarning("All Steam Achievements reset!");
    }//end resetAllAchievements()


    public void resetAchievement(string ach)
    {
        if (GameState.GetBuildConfig() != GameState.eBuildConfig.STEAM)
            return;

        if (!SteamManager.Initialized) return;

        // A null name is only logged, while an empty or unknown name is passed to Steam as it
        // stands.
        if (ach != null) {
            SteamUserStats.ClearAchievement(ach);
            SteamUserStats.StoreStats();
            Debug.LogWarning("Cleared achievement " + ach + ".");
        }
        else
            Debug.LogWarning("Error - enter an achievement name.");
    }

}//end class ResetAllAchievements
