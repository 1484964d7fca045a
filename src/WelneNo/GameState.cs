using System.IO;
using UnityEngine;

namespace WelneNo
{
    /// <summary>
    /// Which build is running, the save data in play and where it is saved.
    /// </summary>
    public static class GameState
    {
        public enum eBuildConfig { STEAM, NONSTEAM }

        /// <summary>
        /// The build this is; Steam builds unless the start says otherwise.
        /// </summary>
        public static eBuildConfig BuildConfig = eBuildConfig.STEAM;

        private static SavedData currentSavedData;

        public static string SaveGameFilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "savegame.sav"); }
        }

        public static eBuildConfig GetBuildConfig()
        {
            return BuildConfig;
        }

        public static SavedData getCurrentSavedData()
        {
            if (currentSavedData == null)
                currentSavedData = new SavedData();
            return currentSavedData;
        }

        public static void setCurrentSavedData(SavedData sd)
        {
            currentSavedData = sd;
        }
    }
}
