/*
 * Drives Steam achievements and leaderboards through Steamworks callbacks. OnEnable registers the
 * callbacks. Update then requests the user's stats once, and after OnUserStatsReceived marks them
 * valid it unlocks each achievement whose local flag CheckCheevos has raised, retrying StoreStats
 * until it succeeds. Leaderboard uploads go through uploadqueue and the static uploadstate, which
 * steps each record through four stages: find its time board, upload its time, find its score
 * board, upload its score. Each Steam call result starts the next stage. GetLeaderBoards uses the
 * same find callback to download the top global entries into a level's record lists, packing the
 * level and board kind into the static LBIndex.
 */
using System;
using System.Collections.Generic;
using NowherePatrol.Entities;
using Steamworks;

namespace NowherePatrol
{
    // Token: 0x0200000A RID: 10
    public class SteamStatsAndAchievements
    {
        // Token: 0x0400002C RID: 44
        private CGameID m_GameID;

        // Token: 0x0400002E RID: 46
        private bool m_bRequestedStats;

        // Token: 0x0400002F RID: 47
        private bool m_bStatsValid;

        // Token: 0x04000030 RID: 48
        private bool m_bStoreStats;

        // Token: 0x04000031 RID: 49
        private float m_ulTickCountGameStart;

        // Token: 0x04000032 RID: 50
        private double m_flGameDurationSeconds;

        // Token: 0x04000033 RID: 51
        private bool aGameBeat;

        // Token: 0x04000034 RID: 52
        private bool aParScore;

        // Token: 0x04000035 RID: 53
        private bool aParScoreAll;

        // Token: 0x04000036 RID: 54
        private bool aParTime;

        // Token: 0x04000037 RID: 55
        private bool aParTimeAll;

        // Token: 0x04000038 RID: 56
        private bool aBonus;

        // Token: 0x04000039 RID: 57
        private bool aBonusAll;

        // Token: 0x0400003A RID: 58
        private bool aPerfect;

        // Token: 0x0400003B RID: 59
        private bool aPerfectAll;

        // Token: 0x0400003C RID: 60
        private bool aSRank;

        // Token: 0x0400003D RID: 61
        private bool aMurky;

        // Token: 0x04000044 RID: 68
        protected Callback<UserStatsReceived_t> m_UserStatsReceived;

        // Token: 0x04000045 RID: 69
        protected Callback<UserStatsStored_t> m_UserStatsStored;

        // Token: 0x04000046 RID: 70
        protected Callback<UserAchievementStored_t> m_UserAchievementStored;

        // Token: 0x0400004D RID: 77
        private SteamStatsAndAchievements.Achievement_t[] m_Achievements = new SteamStatsAndAchievements.Achievement_t[]
        {
            new SteamStatsAndAchievements.Achievement_t(SteamStatsAndAchievements.Achievement.ACH_BEAT_GAME, "Case Closed", ""),
            new SteamStatsAndAchievements.Achievement_t(SteamStatsAndAchievements.Achievement.ACH_PAR_SCORE, "Case Closed", ""),
            new SteamStatsAndAchievements.Achievement_t(SteamStatsAndAchievements.Achievement.ACH_PAR_SCORE_ALL, "Case Closed", ""),
            new SteamStatsAndAchievements.Achievement_t(SteamStatsAndAchievements.Achievement.ACH_PAR_TIME, "Case Closed", ""),
            new SteamStatsAndAchievements.Achievement_t(SteamStatsAndAchievements.Achievement.ACH_PAR_TIME_ALL, "Case Closed", ""),
            new SteamStatsAndAchievements.Achievement_t(SteamStatsAndAchievements.Achievement.ACH_BONUS, "Case Closed", ""),
            new SteamStatsAndAchievements.Achievement_t(SteamStatsAndAchievements.Achievement.ACH_BONUS_ALL, "Case Closed", ""),
            new SteamStatsAndAchievements.Achievement_t(SteamStatsAndAchievements.Achievement.ACH_PERFECT, "", ""),
            new SteamStatsAndAchievements.Achievement_t(SteamStatsAndAchievements.Achievement.ACH_PERFECT_ALL, "", ""),
            new SteamStatsAndAchievements.Achievement_t(SteamStatsAndAchievements.Achievement.ACH_SRANK, "", ""),
            new SteamStatsAndAchievements.Achievement_t(SteamStatsAndAchievements.Achievement.ACH_MURKY, "", "")
        };

        // Token: 0x04000042 RID: 66
        public static int uploadstate = 0;

        // Token: 0x04000043 RID: 67
        public static LBRecord current = LBRecord.Empty();

        // Token: 0x04000047 RID: 71
        private CallResult<LeaderboardFindResult_t> OnLeaderboardFindResultCallResult;

        // Token: 0x04000049 RID: 73
        private SteamLeaderboard_t m_SteamLeaderboard;

        // Token: 0x0400004A RID: 74
        private SteamLeaderboardEntries_t m_SteamLeaderboardEntries;

        // Token: 0x0400004C RID: 76
        public static int LBIndex = 0;

        // Token: 0x0400004E RID: 78
        private CallResult<LeaderboardScoresDownloaded_t> OnLeaderboardScoresDownloadedCallResult;

        // Token: 0x04000050 RID: 80
        private CallResult<LeaderboardScoreUploaded_t> OnLeaderboardScoreUploadedCallResult;

        // Token: 0x04000052 RID: 82
        public Queue<LBRecord> uploadqueue = new Queue<LBRecord>();

        /// <summary>
        /// Returns before registering anything when Steam is not running, which leaves the call
        /// results null; uploadentry checks for that null and calls this method again later. None
        /// of the handlers below can run until the three stat callbacks and three call results are
        /// registered here.
        /// </summary>
        public void OnEnable()
        {
            if (!Game1.isSteamRunning)
                return;

            // The stat callbacks compare their game ID against this one and ignore callbacks for
            // any other game.
            m_GameID = new CGameID(SteamUtils.GetAppID());
            m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
            m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
            // Clearing both flags makes Update request fresh stats and wait for
            // OnUserStatsReceived before it unlocks anything.
            m_bRequestedStats = false;
            m_bStatsValid = false;
            OnLeaderboardFindResultCallResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
            OnLeaderboardScoresDownloadedCallResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
            OnLeaderboardScoreUploadedCallResult = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
        }

        /// <summary>
        /// Handles the result of every FindOrCreateLeaderboard call, whether it came from
        /// GetLeaderBoards or from the upload chain; uploadstate tells which. When no board was
        /// found the method returns here with uploadstate unchanged, and uploadentry starts no new
        /// record while that value is nonzero.
        /// </summary>
        private void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
        {
            Console.WriteLine("[" + LeaderboardFindResult_t.k_iCallback + " - LeaderboardFindResult] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_bLeaderboardFound);
            if (pCallback.m_bLeaderboardFound == 0)
                return;

            m_SteamLeaderboard = pCallback.m_hSteamLeaderboard;
            // State 0 means no upload is running, so this find came from GetLeaderBoards. It
            // requests global entries from rank 0 to 9, and OnLeaderboardScoresDownloaded then
            // fills the level's lists.
            if (uploadstate == 0)
            {
                SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(m_SteamLeaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, 9);
                OnLeaderboardScoresDownloadedCallResult.Set(handle);
                Console.WriteLine("??");
                Console.WriteLine("SteamUserStats.DownloadLeaderboardEntries(" + m_SteamLeaderboard + ", " + ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal + ", " + 1 + ", " + 5 + ") : " + handle);
            }
            else
            {
                // State 3 means the score board was found. Resetting to 0 before the upload lets
                // OnLeaderboardScoreUploaded start the next queued record. The score is the board
                // value, toSteam turns time, score, character, weapon and the cheevos value into
                // the four detail ints, and KeepBest leaves a better stored score in place.
                if (uploadstate == 3)
                {
                    // current is the record that uploadentry dequeued for this chain.
                    LBRecord record = current;
                    uploadstate = 0;
                    SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(m_SteamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, record.score, LBRecord.toSteam(record.time, record.score, record.character, record.weapon, (int)record.cheevos), 4);
                    OnLeaderboardScoreUploadedCallResult.Set(handle);
                }
                // State 1 means the time board was found. This check runs after the state-3
                // branch, which sets 0, so a single callback never runs both uploads. The value
                // stored is time / 60 * 1000; for example a time of 90 gives 1500, which the board
                // displays as milliseconds. Moving to state 2 makes the upload callback look up
                // the score board next.
                if (uploadstate == 1)
                {
                    LBRecord record = current;
                    uploadstate++;
                    SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(m_SteamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, (int)(record.time / 60f * 1000f), LBRecord.toSteam(record.time, record.score, record.character, record.weapon, (int)record.cheevos), 4);
                    OnLeaderboardScoreUploadedCallResult.Set(handle);
                }
            }
        }

        /// <summary>
        /// Fills one level's global record list from a download started in OnLeaderboardFindResult.
        /// GetLeaderBoards left LBIndex negated, with 12 added for score boards. Math.Abs recovers
        /// the value, and 11 or less means a time board. For example a level 3 score board is
        /// stored as -15, recovers to 15, takes the else branch, and 15 % 12 gives 3. Making
        /// LBIndex non-negative again also lets GetLeaderBoards accept a new request.
        /// </summary>
        private void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
        {
            Console.WriteLine("[" + LeaderboardScoresDownloaded_t.k_iCallback + " - LeaderboardScoresDownloaded] - " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_hSteamLeaderboardEntries + " -- " + pCallback.m_cEntryCount);
            Console.WriteLine("hello?");
            m_SteamLeaderboardEntries = pCallback.m_hSteamLeaderboardEntries;
            LBIndex = Math.Abs(LBIndex);
            if (!bIOFailure)
                Console.WriteLine("hello2?");

            if (LBIndex <= 11)
            {
                Console.WriteLine("hello3?");
                // The list is only filled while it is empty, so a list that already holds entries
                // is left as it is.
                if (Global.LevelList[LBIndex].GlobalRecordTime.Count <= 0)
                {
                    LeaderboardEntry_t previous = default(LeaderboardEntry_t);
                    // Each entry carries four detail ints, which fromSteam reads back with the
                    // flag true to build a time record. The loop stops early when an entry equals
                    // the one before it.
                    for (int i = 0; i < pCallback.m_cEntryCount; i++)
                    {
                        LeaderboardEntry_t entry;
                        int[] details = new int[4];
                        SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, i, out entry, details, 4);
                        if (previous.Equals(entry))
                            break;
                        previous = entry;
                        // The shown name is the persona name looked up from the entry's Steam ID.
                        Global.LevelList[LBIndex].GlobalRecordTime.Add(LBRecord.fromSteam(LBIndex, entry.m_nScore, details, SteamFriends.GetFriendPersonaName(entry.m_steamIDUser), true));
                    }
                }
            }
            else
            {
                Console.WriteLine("hello4?");
                // Values 12 to 23 map back to levels 0 to 11 for the score list.
                LBIndex %= 12;
                if (Global.LevelList[LBIndex].GlobalRecordScore.Count <= 0)
                {
                    LeaderboardEntry_t previous = default(LeaderboardEntry_t);
                    for (int i = 0; i < pCallback.m_cEntryCount; i++)
                    {
                        LeaderboardEntry_t entry;
                        int[] details = new int[4];
                        SteamUserStats.GetDownloadedLeaderboardEntry(m_SteamLeaderboardEntries, i, out entry, details, 4);
                        if (previous.Equals(entry))
                            break;
                        previous = entry;
                        // Same read as the time branch, but fromSteam gets false and builds a
                        // score record.
                        Global.LevelList[LBIndex].GlobalRecordScore.Add(LBRecord.fromSteam(LBIndex, entry.m_nScore, details, SteamFriends.GetFriendPersonaName(entry.m_steamIDUser), false));
                    }
                }
            }
        }

        /// <summary>
        /// Continues the upload chain after each score upload, whether or not it succeeded. State 2
        /// means the time was just uploaded, so it looks up the score board for the level in
        /// Global.CurrentLBIndex, which uploadentry set. State 0 means the score upload just
        /// finished, so it starts the next queued record if there is one.
        /// </summary>
        private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
        {
            Console.WriteLine("[" + LeaderboardScoreUploaded_t.k_iCallback + " - LeaderboardScoreUploaded] - " + pCallback.m_bSuccess + " -- " + pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_nScore + " -- " + pCallback.m_bScoreChanged + " -- " + pCallback.m_nGlobalRankNew + " -- " + pCallback.m_nGlobalRankPrevious);
            if (uploadstate == 2)
            {
                // time is fixed to false here, so the board name ends in " score", and the board
                // sorts descending with numeric display; level 0 uses the name "total".
                bool time = false;
                // The state becomes 3 before the find result arrives, and that value routes the
                // result to the score-upload branch.
                uploadstate++;
                SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard(
                    (Global.CurrentLBIndex == 0 ? "total" : Global.LevelList[Global.CurrentLBIndex].SubTitle) + (time ? " time" : " score"),
                    time ? ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending : ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending,
                    time ? ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds : ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
                OnLeaderboardFindResultCallResult.Set(handle);
            }
            if (uploadstate == 0 && uploadqueue.Count > 0)
            {
                uploadentry();
            }
        }

        /// <summary>
        /// Meant to be called every frame. It does nothing until OnUserStatsReceived has marked the
        /// stats valid. From then on it turns raised local flags into Steam unlocks and keeps
        /// retrying StoreStats.
        /// </summary>
        public void Update()
        {
            if (!Game1.isSteamRunning)
                return;

            if (!m_bRequestedStats)
            {
                if (!Game1.isSteamRunning)
                {
                    m_bRequestedStats = true;
                    return;
                }
                // RequestCurrentStats returns false when the request could not be sent, which
                // leaves m_bRequestedStats false so the next frame tries again.
                m_bRequestedStats = SteamUserStats.RequestCurrentStats();
            }

            // The m_bAchieved values only reflect Steam once OnUserStatsReceived has read them, so
            // unlocking waits until then.
            if (!m_bStatsValid)
                return;

            // Achievements already held are skipped. Each remaining one is unlocked when its
            // matching flag, raised by CheckCheevos, is true.
            foreach (Achievement_t achievement in m_Achievements)
            {
                if (achievement.m_bAchieved)
                    continue;

                switch (achievement.m_eAchievementID)
                {
                    case Achievement.ACH_BEAT_GAME:
                        if (aGameBeat)
                            UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_PAR_SCORE:
                        if (aParScore)
                            UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_PAR_SCORE_ALL:
                        if (aParScoreAll)
                            UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_PAR_TIME:
                        if (aParTime)
                            UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_PAR_TIME_ALL:
                        if (aParTimeAll)
                            UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_BONUS:
                        if (aBonus)
                            UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_BONUS_ALL:
                        if (aBonusAll)
                            UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_PERFECT:
                        if (aPerfect)
                            UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_PERFECT_ALL:
                        if (aPerfectAll)
                            UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_SRANK:
                        if (aSRank)
                            UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_MURKY:
                        if (aMurky)
                            UnlockAchievement(achievement);
                        break;
                }
            }

            // When StoreStats returns false the flag stays set, so the store is tried again next
            // frame.
            if (m_bStoreStats)
            {
                m_bStoreStats = !SteamUserStats.StoreStats();
            }
        }

        /// <summary>
        /// Raises the local achievement flags from current progress; Update later turns them into
        /// Steam unlocks. Each flag is only tested while it is false, so once raised it stays
        /// raised for this object. Every flag that is raised also sets m_bStoreStats.
        /// </summary>
        public void CheckCheevos()
        {
            if (!Game1.isSteamRunning)
                return;

            // Reaching level index 12 counts as beating the game; reaching it with character index
            // 2 also raises aMurky.
            if (!aGameBeat && Global.CurrentLevelIndex == 12)
            {
                aGameBeat = true;
                m_bStoreStats = true;
            }
            if (!aMurky && Global.CurrentLevelIndex == 12 && Global.CharacterIndex == 2)
            {
                aMurky = true;
                m_bStoreStats = true;
            }

            // Raised when any one of the three characters has the Score cheevo on every level from
            // 1 to Length - 2, which skips the first and last entries. With 14 levels that means
            // levels 1 to 12.
            if (!aParScore)
            {
                for (int character = 0; character < 3; character++)
                {
                    bool all = true;
                    for (int level = 1; level < Global.LevelList.Length - 1; level++)
                    {
                        if (!Global.LevelList[level].Cheevos[character].HasFlag(Cheevo.Score))
                        {
                            all = false;
                            break;
                        }
                    }
                    if (all)
                    {
                        aParScore = true;
                        m_bStoreStats = true;
                        break;
                    }
                }
            }

            // Needs all three characters to have the Score cheevo on every level in the same
            // range. The inner break ends a character's scan at its first miss, and the outer
            // break stops as soon as any character fails.
            if (!aParScoreAll)
            {
                bool all = true;
                for (int character = 0; character < 3; character++)
                {
                    for (int level = 1; level < Global.LevelList.Length - 1; level++)
                    {
                        if (!Global.LevelList[level].Cheevos[character].HasFlag(Cheevo.Score))
                        {
                            all = false;
                            break;
                        }
                    }
                    if (!all)
                        break;
                }
                if (all)
                {
                    aParScoreAll = true;
                    m_bStoreStats = true;
                }
            }

            // Same rule as aParScore, using the Time cheevo.
            if (!aParTime)
            {
                for (int character = 0; character < 3; character++)
                {
                    bool all = true;
                    for (int level = 1; level < Global.LevelList.Length - 1; level++)
                    {
                        if (!Global.LevelList[level].Cheevos[character].HasFlag(Cheevo.Time))
                        {
                            all = false;
                            break;
                        }
                    }
                    if (all)
                    {
                        aParTime = true;
                        m_bStoreStats = true;
                        break;
                    }
                }
            }

            // Same rule as aParScoreAll, using the Time cheevo.
            if (!aParTimeAll)
            {
                bool all = true;
                for (int character = 0; character < 3; character++)
                {
                    for (int level = 1; level < Global.LevelList.Length - 1; level++)
                    {
                        if (!Global.LevelList[level].Cheevos[character].HasFlag(Cheevo.Time))
                        {
                            all = false;
                            break;
                        }
                    }
                    if (!all)
                        break;
                }
                if (all)
                {
                    aParTimeAll = true;
                    m_bStoreStats = true;
                }
            }

            // The bonus range ends one level earlier, at Length - 3, so with 14 levels it covers
            // levels 1 to 11.
            if (!aBonus)
            {
                for (int character = 0; character < 3; character++)
                {
                    bool all = true;
                    for (int level = 1; level < Global.LevelList.Length - 2; level++)
                    {
                        if (!Global.LevelList[level].Cheevos[character].HasFlag(Cheevo.Bonus))
                        {
                            all = false;
                            break;
                        }
                    }
                    if (all)
                    {
                        aBonus = true;
                        m_bStoreStats = true;
                        break;
                    }
                }
            }

            // All three characters need the Bonus cheevo on levels 1 to Length - 3.
            if (!aBonusAll)
            {
                bool all = true;
                for (int character = 0; character < 3; character++)
                {
                    for (int level = 1; level < Global.LevelList.Length - 2; level++)
                    {
                        if (!Global.LevelList[level].Cheevos[character].HasFlag(Cheevo.Bonus))
                        {
                            all = false;
                            break;
                        }
                    }
                    if (!all)
                        break;
                }
                if (all)
                {
                    aBonusAll = true;
                    m_bStoreStats = true;
                }
            }

            // Same rule as aParScore, using the Perfect cheevo.
            if (!aPerfect)
            {
                for (int character = 0; character < 3; character++)
                {
                    bool all = true;
                    for (int level = 1; level < Global.LevelList.Length - 1; level++)
                    {
                        if (!Global.LevelList[level].Cheevos[character].HasFlag(Cheevo.Perfect))
                        {
                            all = false;
                            break;
                        }
                    }
                    if (all)
                    {
                        aPerfect = true;
                        m_bStoreStats = true;
                        break;
                    }
                }
            }

            // Same rule as aParScoreAll, using the Perfect cheevo.
            if (!aPerfectAll)
            {
                bool all = true;
                for (int character = 0; character < 3; character++)
                {
                    for (int level = 1; level < Global.LevelList.Length - 1; level++)
                    {
                        if (!Global.LevelList[level].Cheevos[character].HasFlag(Cheevo.Perfect))
                        {
                            all = false;
                            break;
                        }
                    }
                    if (!all)
                        break;
                }
                if (all)
                {
                    aPerfectAll = true;
                    m_bStoreStats = true;
                }
            }

            // Raised when every level from 1 to Length - 2 has a Rank of at least 1.
            if (!aSRank)
            {
                for (int character = 0; character < 3; character++)
                {
                    bool all = true;
                    for (int level = 1; level < Global.LevelList.Length - 1; level++)
                    {
                        if (Global.LevelList[level].Rank < 1f)
                        {
                            all = false;
                            break;
                        }
                    }
                    if (all)
                    {
                        aSRank = true;
                        m_bStoreStats = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts sending the next record in uploadqueue, so callers enqueue a record first. If
        /// Steam is not running, the call results still cannot be created, or the queue is empty,
        /// the method changes nothing.
        /// </summary>
        public void uploadentry()
        {
            if (!Game1.isSteamRunning)
                return;
            // Registers the callbacks on first use if OnEnable has not run yet or returned early.
            if (OnLeaderboardFindResultCallResult == null)
                OnEnable();
            if (OnLeaderboardFindResultCallResult == null)
                return;
            if (uploadqueue.Count == 0)
                return;

            // A record queued while another is sending stays queued until that one is done.
            if (uploadstate == 0)
            {
                // State 1 marks the time-board lookup as in flight; the find callback then uses
                // that state to upload the time.
                uploadstate = 1;
                current = uploadqueue.Dequeue();
                // OnLeaderboardScoreUploaded reads this value to find the score board for the same
                // level.
                Global.CurrentLBIndex = current.level;
                // The chain always starts with the time board; the score board follows from the
                // upload callback.
                bool time = true;
                SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard(
                    (current.level == 0 ? "total" : Global.LevelList[current.level].SubTitle) + (time ? " time" : " score"),
                    time ? ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending : ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending,
                    time ? ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds : ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
                OnLeaderboardFindResultCallResult.Set(handle);
            }
        }

        /// <summary>
        /// Requests the top global entries of one board for display. It returns at once while
        /// LBIndex is negative, which it is between a request and its download callback, so only
        /// one download runs at a time.
        /// </summary>
        public void GetLeaderBoards(int index, bool time)
        {
            if (!Game1.isSteamRunning || LBIndex < 0 || index < 0)
                return;

            LBIndex = index;
            SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard(
                (LBIndex == 0 ? "total" : Global.LevelList[LBIndex].SubTitle) + (time ? " time" : " score"),
                time ? ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending : ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending,
                time ? ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeMilliSeconds : ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
            OnLeaderboardFindResultCallResult.Set(handle);
            // Packs the board kind into LBIndex: score boards add 12, and the result is negated to
            // mark a request as pending. For example index 5 gives -5 for the time board and -17
            // for the score board. Index 0 with time stays 0, so that request does not block a
            // later one.
            LBIndex += time ? 0 : 12;
            LBIndex *= -1;
        }

        /// <summary>
        /// Achievement_t is a class, so setting m_bAchieved here changes the array element itself,
        /// and Update skips it afterwards. The name sent to Steam is the enum member's name, such
        /// as ACH_BONUS.
        /// </summary>
        private void UnlockAchievement(Achievement_t achievement)
        {
            achievement.m_bAchieved = true;
            SteamUserStats.SetAchievement(achievement.m_eAchievementID.ToString());
            m_bStoreStats = true;
        }

        /// <summary>
        /// Runs when Steam delivers the user's stats, and OnUserStatsStored also calls it directly.
        /// Callbacks for another game ID are ignored.
        /// </summary>
        private void OnUserStatsReceived(UserStatsReceived_t pCallback)
        {
            if (!Game1.isSteamRunning)
                return;
            if ((ulong)m_GameID != pCallback.m_nGameID)
                return;

            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Console.WriteLine("Received stats and achievements from Steam\n");
                // From this point on Update starts unlocking achievements.
                m_bStatsValid = true;
                foreach (Achievement_t achievement in m_Achievements)
                {
                    // Overwrites m_bAchieved with the state Steam holds. When the lookup succeeds,
                    // it also replaces the array's names and descriptions with Steam's display
                    // attributes.
                    bool found = SteamUserStats.GetAchievement(achievement.m_eAchievementID.ToString(), out achievement.m_bAchieved);
                    if (found)
                    {
                        achievement.m_strName = SteamUserStats.GetAchievementDisplayAttribute(achievement.m_eAchievementID.ToString(), "name");
                        achievement.m_strDescription = SteamUserStats.GetAchievementDisplayAttribute(achievement.m_eAchievementID.ToString(), "desc");
                        Console.WriteLine("{0} : {2}\n{1}\n", achievement.m_strName, achievement.m_strDescription, achievement.m_bAchieved);
                    }
                    else
                    {
                        Console.WriteLine("SteamUserStats.GetAchievement failed for Achievement " + achievement.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
                    }
                }
            }
            else
            {
                Console.WriteLine("RequestStats - failed, " + pCallback.m_eResult);
            }
        }

        /// <summary>
        /// Receives the outcome of a StoreStats call made in Update.
        /// </summary>
        private void OnUserStatsStored(UserStatsStored_t pCallback)
        {
            if ((ulong)m_GameID != pCallback.m_nGameID)
                return;

            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Console.WriteLine("StoreStats - success");
            }
            else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                // An invalid-parameter result means some values were rejected, so a built OK
                // callback re-runs OnUserStatsReceived to read the achieved states back from
                // Steam.
                Console.WriteLine("StoreStats - some failed to validate");
                UserStatsReceived_t callback = default(UserStatsReceived_t);
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)m_GameID;
                OnUserStatsReceived(callback);
            }
            else
            {
                Console.WriteLine("StoreStats - failed, " + pCallback.m_eResult);
            }
        }

        /// <summary>
        /// Only logs the event: a zero max progress means a plain unlock, and any other value
        /// reports progress toward the achievement.
        /// </summary>
        private void OnAchievementStored(UserAchievementStored_t pCallback)
        {
            if ((ulong)m_GameID != pCallback.m_nGameID)
                return;

            if (0 == pCallback.m_nMaxProgress)
            {
                Console.WriteLine("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            }
            else
            {
                Console.WriteLine("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }

        // Token: 0x0200000E RID: 14
        private enum Achievement : int
        {
            // Token: 0x0400006A RID: 106
            ACH_BEAT_GAME,

            // Token: 0x0400006B RID: 107
            ACH_PAR_SCORE,

            // Token: 0x0400006C RID: 108
            ACH_PAR_SCORE_ALL,

            // Token: 0x0400006D RID: 109
            ACH_PAR_TIME,

            // Token: 0x0400006E RID: 110
            ACH_PAR_TIME_ALL,

            // Token: 0x0400006F RID: 111
            ACH_BONUS,

            // Token: 0x04000070 RID: 112
            ACH_BONUS_ALL,

            // Token: 0x04000071 RID: 113
            ACH_PERFECT,

            // Token: 0x04000072 RID: 114
            ACH_PERFECT_ALL,

            // Token: 0x04000073 RID: 115
            ACH_SRANK,

            // Token: 0x04000074 RID: 116
            ACH_MURKY
        }

        // Token: 0x0200000F RID: 15
        private class Achievement_t
        {
            // Token: 0x04000075 RID: 117
            public SteamStatsAndAchievements.Achievement m_eAchievementID;

            // Token: 0x04000076 RID: 118
            public string m_strName;

            // Token: 0x04000077 RID: 119
            public string m_strDescription;

            // Token: 0x04000078 RID: 120
            public bool m_bAchieved;

            // Token: 0x06000046 RID: 70 RVA: 0x00002C61 File Offset: 0x00000E61
            public Achievement_t(SteamStatsAndAchievements.Achievement achievementID, string name, string desc)
            {
                // Every entry starts as not achieved until OnUserStatsReceived reads its real
                // state.
                this.m_eAchievementID = achievementID;
                this.m_strName = name;
                this.m_strDescription = desc;
                this.m_bAchieved = false;
            }
        }
    }
}
