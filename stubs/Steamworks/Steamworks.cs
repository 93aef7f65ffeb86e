// Local stand-in for Steamworks.NET (Steam sign-in, overlay, stats, achievements, leaderboards).
// Only the members the game calls. Nothing leaves the machine: achievements and leaderboards live
// in memory for the run, and one local user (named after the OS user) owns every entry. Each
// request's result is computed when it is made and handed to its Callback/CallResult on the next
// SteamAPI.RunCallbacks(). SteamAPI.RaiseOverlayActivated lets a test or run raise the overlay callback.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8 }

    public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodAscending = 1, k_ELeaderboardSortMethodDescending = 2 }

    public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNumeric = 1, k_ELeaderboardDisplayTypeTimeMilliSeconds = 3 }

    // Only KeepBest is used: an upload replaces the stored entry only when it is better.
    public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1 }

    public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal = 0 }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t appId) { m_GameID = appId.m_AppId; }
        public static explicit operator ulong(CGameID id) { return id.m_GameID; }
        public override string ToString() { return m_GameID.ToString(); }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong value) { m_SteamID = value; }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
        public override string ToString() { return m_SteamAPICall.ToString(); }
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;
        public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
        public override string ToString() { return m_SteamLeaderboard.ToString(); }
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;
        public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
        public override string ToString() { return m_SteamLeaderboardEntries.ToString(); }
    }

    public struct GameOverlayActivated_t { public byte m_bActive; }

    public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }

    public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct LeaderboardFindResult_t
    {
        public const int k_iCallback = 1;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public const int k_iCallback = 2;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    public struct LeaderboardScoreUploaded_t
    {
        public const int k_iCallback = 3;
        public byte m_bSuccess;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public int m_nScore;
        public byte m_bScoreChanged;
        public int m_nGlobalRankNew;
        public int m_nGlobalRankPrevious;
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nScore;
    }

    /// <summary>A handler for every broadcast result of type T (stats received, overlay ...).</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> registered = new List<Callback<T>>();
        private DispatchDelegate func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> c = new Callback<T> { func = func };
            registered.Add(c);
            return c;
        }

        // Queues value for every registered handler on the next RunCallbacks.
        internal static void post(T value)
        {
            SteamAPI.queue(() => { foreach (Callback<T> c in registered.ToArray()) c.func(value); });
        }
    }

    /// <summary>The handler of one pending request, bound by Set; a new Set replaces the old request.</summary>
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate func;
        private ulong call;

        public static CallResult<T> Create(APIDispatchDelegate func)
        {
            return new CallResult<T> { func = func };
        }

        public void Set(SteamAPICall_t hAPICall)
        {
            if (call != 0) SteamAPI.waiting.Remove(call);
            call = hAPICall.m_SteamAPICall;
            SteamAPI.waiting[call] = result => { call = 0; func((T)result, false); };
        }
    }

    public static class SteamAPI
    {
        internal static bool running;
        private static List<Action> pending = new List<Action>();
        internal static Dictionary<ulong, Action<object>> waiting = new Dictionary<ulong, Action<object>>();
        private static ulong lastCall;

        public static bool Init() { running = true; return true; }

        public static void Shutdown()
        {
            running = false;
            pending.Clear();
            waiting.Clear();
        }

        /// <summary>Delivers what was queued before this call; results queued by handlers wait for the next one.</summary>
        public static void RunCallbacks()
        {
            List<Action> now = pending;
            pending = new List<Action>();
            foreach (Action a in now) a();
        }

        /// <summary>Queues a GameOverlayActivated_t for the next RunCallbacks (the overlay opening or closing).</summary>
        public static void RaiseOverlayActivated(bool active)
        {
            Callback<GameOverlayActivated_t>.post(new GameOverlayActivated_t { m_bActive = (byte)(active ? 1 : 0) });
        }

        internal static void queue(Action a) { pending.Add(a); }

        // A new call handle whose result reaches the CallResult set on it at the next RunCallbacks.
        internal static SteamAPICall_t call(object result)
        {
            ulong id = ++lastCall;
            queue(() =>
            {
                Action<object> deliver;
                if (waiting.TryGetValue(id, out deliver))
                {
                    waiting.Remove(id);
                    deliver(result);
                }
            });
            return new SteamAPICall_t(id);
        }
    }

    public static class SteamUtils
    {
        internal const uint AppID = 1;

        public static AppId_t GetAppID() { return new AppId_t(AppID); }
    }

    public static class SteamFriends
    {
        /// <summary>The only user here is the local one, so every id gets the OS user name.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend) { return Environment.UserName; }
    }

    public static class SteamUserStats
    {
        private class Board
        {
            public string name;
            public ELeaderboardSortMethod sort;
            public List<Entry> entries = new List<Entry>();
        }

        private class Entry
        {
            public CSteamID user;
            public int score;
            public int[] details;
        }

        internal static readonly CSteamID LocalUser = new CSteamID(1);
        private static readonly HashSet<string> achieved = new HashSet<string>();
        private static readonly List<string> unstored = new List<string>();
        private static readonly List<Board> boards = new List<Board>();
        private static readonly List<Entry[]> downloads = new List<Entry[]>();

        private static ulong gameID { get { return (ulong)new CGameID(SteamUtils.GetAppID()); } }

        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.running) return false;
            Callback<UserStatsReceived_t>.post(new UserStatsReceived_t { m_nGameID = gameID, m_eResult = EResult.k_EResultOK });
            return true;
        }

        // Every achievement name is known here; achieved tells whether it was set this run.
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = achieved.Contains(pchName);
            return true;
        }

        // No display texts are registered locally: "name" gives the API name, anything else "".
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return pchKey == "name" ? pchName : "";
        }

        public static bool SetAchievement(string pchName)
        {
            if (achieved.Add(pchName)) unstored.Add(pchName);
            return true;
        }

        /// <summary>Queues UserStatsStored_t, and UserAchievementStored_t for each achievement set since the last store.</summary>
        public static bool StoreStats()
        {
            if (!SteamAPI.running) return false;
            Callback<UserStatsStored_t>.post(new UserStatsStored_t { m_nGameID = gameID, m_eResult = EResult.k_EResultOK });
            foreach (string name in unstored)
                Callback<UserAchievementStored_t>.post(new UserAchievementStored_t { m_nGameID = gameID, m_rgchAchievementName = name });
            unstored.Clear();
            return true;
        }

        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            int i = boards.FindIndex(b => b.name == pchLeaderboardName);
            if (i < 0)
            {
                boards.Add(new Board { name = pchLeaderboardName, sort = eLeaderboardSortMethod });
                i = boards.Count - 1;
            }
            return SteamAPI.call(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)i + 1), m_bLeaderboardFound = 1 });
        }

        private static Board board(SteamLeaderboard_t h)
        {
            return h.m_SteamLeaderboard >= 1 && h.m_SteamLeaderboard <= (ulong)boards.Count ? boards[(int)h.m_SteamLeaderboard - 1] : null;
        }

        // Whether score a ranks above score b on board.
        private static bool better(Board board, int a, int b)
        {
            return board.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? a < b : a > b;
        }

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            Board b = board(hSteamLeaderboard);
            LeaderboardScoreUploaded_t r = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
            if (b != null)
            {
                r.m_bSuccess = 1;
                Entry old = b.entries.Find(e => e.user.m_SteamID == LocalUser.m_SteamID);
                r.m_nGlobalRankPrevious = old == null ? 0 : b.entries.IndexOf(old) + 1;
                // KeepBest: the stored entry stays unless the new score beats it.
                if (old == null || better(b, nScore, old.score))
                {
                    b.entries.Remove(old);
                    int[] details = new int[Math.Max(0, Math.Min(cScoreDetailsCount, pScoreDetails == null ? 0 : pScoreDetails.Length))];
                    if (details.Length > 0) Array.Copy(pScoreDetails, details, details.Length);
                    Entry e = new Entry { user = LocalUser, score = nScore, details = details };
                    // Inserted after entries that rank above or level with it, so the list stays sorted.
                    int at = b.entries.FindIndex(x => better(b, nScore, x.score));
                    b.entries.Insert(at < 0 ? b.entries.Count : at, e);
                    r.m_bScoreChanged = 1;
                }
                r.m_nGlobalRankNew = b.entries.FindIndex(e => e.user.m_SteamID == LocalUser.m_SteamID) + 1;
            }
            return SteamAPI.call(r);
        }

        /// <summary>Global request: the entries whose 1-based rank lies in [nRangeStart, nRangeEnd].</summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            Board b = board(hSteamLeaderboard);
            List<Entry> got = new List<Entry>();
            if (b != null)
                for (int rank = Math.Max(1, nRangeStart); rank <= nRangeEnd && rank <= b.entries.Count; rank++)
                    got.Add(b.entries[rank - 1]);
            downloads.Add(got.ToArray());
            return SteamAPI.call(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboard = hSteamLeaderboard,
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t((ulong)downloads.Count),
                m_cEntryCount = got.Count
            });
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default(LeaderboardEntry_t);
            ulong h = hSteamLeaderboardEntries.m_SteamLeaderboardEntries;
            if (h < 1 || h > (ulong)downloads.Count) return false;
            Entry[] got = downloads[(int)h - 1];
            if (index < 0 || index >= got.Length) return false;
            pLeaderboardEntry.m_steamIDUser = got[index].user;
            pLeaderboardEntry.m_nScore = got[index].score;
            if (pDetails != null)
                Array.Copy(got[index].details, pDetails, Math.Min(got[index].details.Length, Math.Min(cDetailsMax, pDetails.Length)));
            return true;
        }
    }
}
