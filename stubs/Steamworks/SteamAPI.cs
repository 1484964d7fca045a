// Stand-in for the Steam client and its servers (not Steam's code). Init reads the server's state
// from a JSON file and keeps it in memory for the run; every answer is worked out from that state.
// Results wait in a queue until RunCallbacks delivers them, in the order they were issued.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>The server's state; null while Steam isn't running.</summary>
        internal static ServerState state;

        private static ulong lastHandle;
        private static readonly List<(ulong call, object result)> queue = new List<(ulong, object)>();
        internal static readonly Dictionary<ulong, Action<object>> pendingCalls = new Dictionary<ulong, Action<object>>();
        internal static readonly List<(Type type, Action<object> handler)> callbacks = new List<(Type, Action<object>)>();

        /// <summary>
        /// Reads the state from STEAM_STANDIN_FILE, else steam_standin.json beside the program;
        /// false, as when Steam isn't running, where there is no such file.
        /// </summary>
        public static bool Init()
        {
            queue.Clear();
            pendingCalls.Clear();
            callbacks.Clear();
            string path = Environment.GetEnvironmentVariable("STEAM_STANDIN_FILE")
                ?? Path.Combine(AppContext.BaseDirectory, "steam_standin.json");
            state = File.Exists(path) ? ServerState.Read(path) : null;
            return state != null;
        }

        /// <summary>Delivers each queued call result to the CallResult that holds its call, and each callback to every Callback of its type.</summary>
        public static void RunCallbacks()
        {
            var due = queue.ToArray();
            queue.Clear();
            foreach (var (call, result) in due)
            {
                if (call != 0)
                {
                    if (pendingCalls.Remove(call, out Action<object> handler))
                        handler(result);
                }
                else
                {
                    foreach (var (type, handler) in callbacks.ToArray())
                        if (type == result.GetType())
                            handler(result);
                }
            }
        }

        internal static ulong NewHandle()
        {
            return ++lastHandle;
        }

        /// <summary>Queues the answer to a new call and returns the call's handle.</summary>
        internal static SteamAPICall_t Answer(object result)
        {
            ulong call = NewHandle();
            queue.Add((call, result));
            return new SteamAPICall_t { m_SteamAPICall = call };
        }

        internal static void Post(object callback)
        {
            queue.Add((0, callback));
        }
    }

    public class CallResult<T>
    {
        private readonly Action<T, bool> func;
        private ulong call;

        public CallResult(Action<T, bool> func = null)
        {
            this.func = func;
        }

        public static CallResult<T> Create(Action<T, bool> func = null)
        {
            return new CallResult<T>(func);
        }

        /// <summary>Waits for this call's result; the call that was pending before is dropped.</summary>
        public void Set(SteamAPICall_t hAPICall, Action<T, bool> func)
        {
            Action<T, bool> handler = func ?? this.func;
            SteamAPI.pendingCalls.Remove(call);
            call = hAPICall.m_SteamAPICall;
            if (call != 0)
                SteamAPI.pendingCalls[call] = result => handler((T)result, false);
        }
    }

    public class Callback<T>
    {
        public static Callback<T> Create(Action<T> func)
        {
            SteamAPI.callbacks.Add((typeof(T), result => func((T)result)));
            return new Callback<T>();
        }
    }

#pragma warning disable CS0649 // the JSON reader sets the fields
    /// <summary>What the Steam servers hold for this app and this user.</summary>
    internal class ServerState
    {
        public uint appId;
        public User user;
        public List<User> users = new List<User>();
        public List<Stat> stats = new List<Stat>();
        public List<Achievement> achievements = new List<Achievement>();
        public List<Leaderboard> leaderboards = new List<Leaderboard>();

        /// <summary>Entries handed out by the leaderboard downloads, by their handle.</summary>
        internal readonly Dictionary<ulong, LeaderboardEntry_t[]> downloads = new Dictionary<ulong, LeaderboardEntry_t[]>();

        internal class User
        {
            public ulong id;
            public string name;
        }

        internal class Stat
        {
            public string name;
            public float value;
            public float? max;
            internal float stored;
        }

        internal class Achievement
        {
            public string name;
            public string displayName;
            public string description;
            public bool achieved;
            internal bool stored;
        }

        internal class Leaderboard
        {
            public string name;
            public List<Entry> entries = new List<Entry>();
        }

        internal class Entry
        {
            public ulong user;
            public int score;
        }

        internal static ServerState Read(string path)
        {
            ServerState read = JsonSerializer.Deserialize<ServerState>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true });
            read.stats.ForEach(stat => stat.stored = stat.value);
            read.achievements.ForEach(achievement => achievement.stored = achievement.achieved);
            return read;
        }
    }
#pragma warning restore CS0649
}
