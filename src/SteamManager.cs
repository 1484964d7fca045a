using System.IO;
using Steamworks;
using UnityEngine;

/// <summary>
/// Starts Steam when the scene loads and pumps its callbacks every frame, which is what delivers
/// the call results and callbacks that the other scripts wait for. Add it before them.
/// </summary>
public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get; private set; }

    /// <summary>
    /// The save file in the folder that Steam Cloud keeps in sync.
    /// </summary>
    public static string SteamCloudSaveFilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "SteamCloud", "savegame.sav"); }
    }

    private void Awake()
    {
        Initialized = SteamAPI.Init();
        if (!Initialized)
            Debug.Log("SteamManager: SteamAPI.Init() failed. Is Steam running?");
    }

    private void Update()
    {
        if (Initialized)
            SteamAPI.RunCallbacks();
    }
}
