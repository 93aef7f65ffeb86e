/*
 * Keeps per-level progress and leaderboard data. LevelRecord is a value snapshot of one record;
 * its constructors copy an existing record and override some fields, and its Rank property
 * combines time and score ratios. CalculateRank is the score-based rank that leaderboard entries
 * use. Level holds a level's bounds, per-character cheevo flags and a list of LBRecord entries.
 * From that list it caches the best rank, highest score and lowest time, and recomputes them when
 * the list's count changes.
 */
using NowherePatrol.Engine;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace NowherePatrol.Entities
{
    public struct LevelRecord
    {
        public int Cheevos;
        public bool BonusBeat, PerfectCombo;
        public int Time;
        public int BestTime, WorstTime;
        public int Score;
        public int BestScore;

        public int Wins;
        public int Plays;

        public bool CheevoBonus
        {
            get
            {
                return EntityScripts.hasflag(Cheevos, (int)Cheevo.Bonus);
            }
        }
        public bool CheevoCombo
        {
            get
            {
                return EntityScripts.hasflag(Cheevos, (int)Cheevo.Perfect);
            }
        }
        public bool CheevoTime
        {
            get
            {
                return EntityScripts.hasflag(Cheevos, (int)Cheevo.Time);
            }
        }
        public bool CheevoScore
        {
            get
            {
                return EntityScripts.hasflag(Cheevos, (int)Cheevo.Score);
            }
        }
        public int AbsTime
        {
            get
            {
                return Math.Abs(Time);
            }
        }
        public int AbsScore
        {
            get
            {
                return Math.Abs(Score);
            }
        }
        public static string TimeString(int t)
        {
            float time = t;
            // t is divided by 60 for seconds. For t = 3750 (62.5 s) this gives minutes 1, seconds
            // "02" and hundredths 50, which is passed through Global.addZero.
            decimal decimalnum = Math.Floor((decimal)(float)time / 60 % 60);
            string FirstString = decimalnum.ToString(); string FirstTE = "";
            // Adds one zero for seconds 0 to 9 and none from 10.
            for (int i = 2 - FirstString.ToString().Length; i-- > 0;) FirstTE += "0";
            return Math.Floor((decimal)(float)time / 60 / 60) + "'" + FirstTE + FirstString + "''" + Global.addZero(2, (int)Math.Floor(time / 60 % 1 * 100)) + "[/]";
        }
        /// <summary>
        /// Record specific 
        /// </summary>
        public LevelRecord(LevelRecord record, int Cheevos)
        {
            // Assigning this copies every field of record, and then only the chosen fields are
            // overwritten.
            this = record;
            this.Cheevos = Cheevos;
        }

        /// <summary>
        /// Time specific
        /// </summary>
        public LevelRecord(LevelRecord record, int Time, int Wins, int Plays, int Score)
        {
            this = record;
            this.Time = Math.Abs(Time);
            this.Wins = Wins;
            this.Plays = Plays;
            this.Score = Math.Abs(Score);
        }

        /// <summary>
        /// Time, Score, and Limited Cheevo specific
        /// </summary>
        public LevelRecord(LevelRecord record, int Time, int Wins, int Plays, int Score, bool BonusBeat, bool PerfectCombo)
        {
            this = record;
            this.Time = Math.Abs(Time);
            this.Wins = Wins;
            this.Plays = Plays;
            this.Score = Math.Abs(Score);
            this.BonusBeat = BonusBeat;
            this.PerfectCombo = PerfectCombo;
        }

        /// <summary>
        /// The sign of the raw values carries two flags: a negative Time sets BonusBeat and a
        /// negative Score sets PerfectCombo. Both values are stored as absolute values.
        /// </summary>
        public LevelRecord(int Time, int BestTime, int WorstTime, int Wins, int Plays, int Score, int BestScore, int Cheevos)
        {
            this.Time = Math.Abs(Time);
            this.BestTime = BestTime;
            this.WorstTime = WorstTime;
            this.Wins = Wins;
            this.Plays = Plays;
            this.Score = Math.Abs(Score);
            this.BestScore = BestScore;
            this.Cheevos = Cheevos;
            BonusBeat = Time < 0;
            PerfectCombo = Score < 0;
        }


        /// <summary>
        /// The score ratio is capped at 0.8181818. A perfect combo adds 0.0909, or 0.1818 on level
        /// 11, and a bonus beat adds 0.0909. The result is 0 if either score is 0. Example: 500 of
        /// 1000 with a perfect combo gives 0.409 + 0.091 = 0.5.
        /// </summary>
        public static float CalculateRank(int Time, int WorstTime, int BestTime, int Score, int BestScore, int level, bool PerfectCombo = false, bool BonusBeat = false)
        {
            return (Score != 0 && BestScore != 0) ? FP.clamp((float)Score / (float)BestScore * 0.8181818f, 0, 0.8181818f) + (PerfectCombo ? level == 11 ? 0.18181819f : 0.09090909f : 0) + (BonusBeat ? 0.09090909f : 0) : 0;
        }
        public float UnclampedRank
        {
            get
            {
                // Adds 0.1 for each flag on top of the clamped Rank, so the result can exceed 1.
                return Rank + (PerfectCombo ? 0.1f : 0) + (BonusBeat ? 0.1f : 0);
            }
        }
        /// <summary>
        /// The time ratio runs from 0 at worst to 1 at best and is divided by (2 - score ratio)^2.
        /// Example: time 60 with worst 120 and best 30 gives 0.667, and a 50% score turns that into
        /// 0.296. Any zero input, or equal best and worst times, gives 0.
        /// </summary>
        public float Rank
        {
            get
            {
                // The divisions are done in floating point, so the time ratio and the score ratio
                // keep their fractions before clamping.
                return FP.clamp((Time != 0 && Score != 0 && BestScore != 0 && BestTime != 0 && BestTime != WorstTime) ? FP.clamp((float)(Time - WorstTime) / (float)(BestTime - WorstTime), 0, 1) / (float)Math.Pow(1 - FP.clamp((float)Score / (float)BestScore, 0, 1) + 1, 2) : 0, 0, 1);
            }
        }
    }
    /// <summary>
    /// Cheevos holds one flag set per character. The Cheevo property reads and writes the entry at
    /// Global.CharacterIndex.
    /// </summary>
    public class Level
    {
        public string Tag, Name, SubTitle, InitRoom;
        public int level;
        public int plays;
        public int wins;
        public int BestTime;
        public int BestScore;
        public int WorstTime;
        public Cheevo[] Cheevos = new Cheevo[3];
        public Cheevo Cheevo
        {
            get
            {
                return Cheevos[Global.CharacterIndex];
            }
            set
            {
                Cheevos[Global.CharacterIndex] = value;
            }
        }
        public bool CheevoBonus
        {
            get
            {
                return EntityScripts.hasflag((int)this.Cheevo, (int)Cheevo.Bonus);
            }
        }
        public bool CheevoCombo
        {
            get
            {
                return EntityScripts.hasflag((int)this.Cheevo, (int)Cheevo.Perfect);
            }
        }
        public bool CheevoTime
        {
            get
            {
                return EntityScripts.hasflag((int)this.Cheevo, (int)Cheevo.Time);
            }
        }
        public bool CheevoScore
        {
            get
            {
                return EntityScripts.hasflag((int)this.Cheevo, (int)Cheevo.Score);
            }
        }
        /// <summary>
        /// Checks indexes 2, 1 and 0 and fails at the first one missing the flag, so Cheevos must
        /// have at least three entries.
        /// </summary>
        public bool CheevoBonusAll
        {
            get
            {
                int i = 3;
                while (i-- > 0)
                    if (!EntityScripts.hasflag((int)Cheevos[i], (int)Cheevo.Bonus))
                        return false;
                return true;
            }
        }
        public bool CheevoComboAll
        {
            get
            {
                int i = 3;
                while (i-- > 0)
                    if (!EntityScripts.hasflag((int)Cheevos[i], (int)Cheevo.Perfect))
                        return false;
                return true;
            }
        }
        public bool CheevoTimeAll
        {
            get
            {
                int i = 3;
                while (i-- > 0)
                    if (!EntityScripts.hasflag((int)Cheevos[i], (int)Cheevo.Time))
                        return false;
                return true;
            }
        }
        public bool CheevoScoreAll
        {
            get
            {
                int i = 3;
                while (i-- > 0)
                    if (!EntityScripts.hasflag((int)Cheevos[i], (int)Cheevo.Score))
                        return false;
                return true;
            }
        }
        /// <summary>
        /// Checks temp entries 1 to 8 against a rank of 1/5.5 (about 0.1818). Returns true when
        /// fewer than three entries reach it.
        /// </summary>
        public static bool BadEnd()
        {
            int Perfects = 0;

            for (int i = 1; i < 9; i++)
            {
                if (temp[i].GetRank(i) >= 1 / 5.5f)
                {
                    Perfects++;
                }
            }
            return Perfects < 3;
        }
        /// <summary>
        /// Compares scores in ascending order and reverses only when Ascending is true. With the
        /// default, the highest score ends up last.
        /// </summary>
        public static void SortScore(List<LBRecord> Record, bool Ascending = false)
        {
            Record.Sort(delegate (LBRecord a, LBRecord b)
            {
                return a.score.CompareTo(b.score);
            });
            if(Ascending)Record.Reverse();
        }
        /// <summary>
        /// Reverses by default, so after an ascending compare the lowest time ends up last.
        /// </summary>
        public static void SortTime(List<LBRecord> Record, bool Ascending = true)
        {
            Record.Sort(delegate (LBRecord a, LBRecord b)
            {
                return a.time.CompareTo(b.time);
            });
            if (Ascending) Record.Reverse();
        }
        /// <summary>
        /// The cache refreshes only when Record.Count differs from the last refreshed count. An
        /// empty list matches the initial 0 and returns 0 without sorting. Replacing an entry
        /// without changing the count keeps the old values.
        /// </summary>
        public float Rank
        {
            get
            {
                if (lastcheck == Record.Count)
                    return rank;
                else
                {
                    UpdateAll();
                    return rank;
                }
            }
        }
        /// <summary>
        /// Sorts Record in place three times, so reading Rank, Score or Time reorders the public
        /// list and leaves it in time order. After each sort, the last element gives the highest
        /// rank, the highest score and then the lowest time. Last() throws on an empty list.
        /// </summary>
        private void UpdateAll()
        {
            Record.Sort(delegate (LBRecord a, LBRecord b)
            {
                // Each entry is ranked against this level's bounds using that entry's own cheevo
                // flags.
                return LevelRecord.CalculateRank(a.time, WorstTime, BestTime, a.score, BestScore, level, a.cheevos.HasFlag(Cheevo.Perfect), a.cheevos.HasFlag(Cheevo.Bonus)).CompareTo(LevelRecord.CalculateRank(b.time, WorstTime, BestTime, b.score, BestScore, level, b.cheevos.HasFlag(Cheevo.Perfect), b.cheevos.HasFlag(Cheevo.Bonus)));
            });
            lastcheck = Record.Count;
            LBRecord wtf = Record.Last();
            rank = LevelRecord.CalculateRank(wtf.time, WorstTime, BestTime, wtf.score, BestScore, level, wtf.cheevos.HasFlag(Cheevo.Perfect), wtf.cheevos.HasFlag(Cheevo.Bonus));
            SortScore(Record);
            score = Record.Last().score;
            SortTime(Record);
            time = Record.Last().time;
            lastcheck = Record.Count;
        }
        public int Score
        {
            get
            {
                if (lastcheck == Record.Count)
                    return score;
                else
                {
                    UpdateAll();
                    return score;
                }
            }
        }
        public int Time
        {
            get
            {
                if (lastcheck == Record.Count)
                    return time;
                else
                {
                    UpdateAll();
                    return time;
                }
            }
        }
        /// <summary>
        /// Only Record feeds the cached rank, score and time.
        /// </summary>
        public List<LBRecord> Record = new List<LBRecord>(12);
        public List<LBRecord> GlobalRecordScore = new List<LBRecord>(12);
        public List<LBRecord> GlobalRecordTime = new List<LBRecord>(12);
        
        private int lastcheck = 0;
        private float rank = 0;
        private int score = 0, time = 0;
        
        public Level(string Tag, string Name, string SubTitle, string InitRoom)
        {
            this.Tag = Tag;
            this.Name = Name;
            this.SubTitle = SubTitle;
            this.InitRoom = InitRoom;
            wins = plays = 0;
            Cheevos = new Cheevo[3];
            BestTime = 0;
            WorstTime = 0;
            BestScore = 0;
        }
        public Level(string Tag, string Name, string SubTitle, string InitRoom, LevelRecord[] Records)
        {
            this.Tag = Tag;
            this.Name = Name;
            this.SubTitle = SubTitle;
            this.InitRoom = InitRoom;
            wins = plays = 0;
            Cheevos = new Cheevo[3];
            BestTime = 0;
            WorstTime = 0;
            BestScore = 0;
        }
        /// <summary>
        /// A null cheevos argument is replaced by a new three-entry array, which the All properties
        /// then index.
        /// </summary>
        public void Load(int wins = 0, int plays = 0, int besttime = 0, int worsttime = 0, int bestscore = 0, Cheevo[] cheevos = null)
        {
            this.wins = wins;
            this.plays = plays;
            if (cheevos == null) cheevos = new Cheevo[3];
            this.Cheevos = cheevos;
            this.BestTime = besttime;
            this.WorstTime = worsttime;
            this.BestScore = bestscore;
        }
        /// <summary>
        /// Shared by all levels, and BadEnd reads entries 1 to 8.
        /// </summary>
        static public LBRecord[] temp = new LBRecord[12];
    }
}
