using System;
using System.Globalization;
using System.IO;

namespace WelneNo
{
    /// <summary>
    /// Reads and writes save files: a plain text file with the level progress on its first line and
    /// the score on its second.
    /// </summary>
    public static class Serialisation
    {
        /// <summary>
        /// Writes the save file, creating its folder. With keepBackup the file it replaces is kept
        /// beside it as .bak.
        /// </summary>
        public static void SaveDataToDisk(SavedData sd, string path, bool keepBackup)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (keepBackup && File.Exists(path))
                File.Copy(path, path + ".bak", true);
            File.WriteAllLines(path, new[] { sd.getProgress().ToString(CultureInfo.InvariantCulture), sd.getScore().ToString(CultureInfo.InvariantCulture) });
        }

        /// <summary>
        /// Writes the save file into the Steam Cloud folder; false when the write fails.
        /// </summary>
        public static bool SaveDataToSteamCloud(SavedData sd, string path, bool keepBackup)
        {
            try
            {
                SaveDataToDisk(sd, path, keepBackup);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// The Steam Cloud file's data, with newLocalSaveFileCreated true so that the caller writes
        /// it over the local file; where there is no cloud file, new data and false.
        /// </summary>
        public static SavedData LoadDataFromSteamCloud(string path, out bool newLocalSaveFileCreated)
        {
            newLocalSaveFileCreated = File.Exists(path);
            return LoadDataFromDisk(path);
        }

        /// <summary>
        /// The saved data, or new data where there is no file.
        /// </summary>
        public static SavedData LoadDataFromDisk(string path)
        {
            SavedData sd = new SavedData();
            if (!File.Exists(path))
                return sd;
            string[] lines = File.ReadAllLines(path);
            sd.setProgress(int.Parse(lines[0], CultureInfo.InvariantCulture));
            sd.setScoreAbsolute(int.Parse(lines[1], CultureInfo.InvariantCulture));
            return sd;
        }
    }
}
