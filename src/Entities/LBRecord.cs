/*
 * Holds one leaderboard entry and converts it to and from a four-integer Steam payload. toSteam
 * packs the cheevo flags, character and weapon as two digits, score and time, and fromSteam reads
 * the same layout back. GetRank scores the entry against one level's bounds.
 */
namespace NowherePatrol.Entities
{
    public struct LBRecord
    {
        public string name;
        public int level;
        public int character;
        public int weapon;
        public int time;
        public int score;
        public Cheevo cheevos;
        public static LBRecord Empty()
        {
            return new LBRecord(0, 0, 0, 0, 0, Cheevo.NONE, "");
        }
        public bool CheevoBonus
        {
            get
            {
                return EntityScripts.hasflag((int)cheevos, (int)Cheevo.Bonus);
            }
        }
        public bool CheevoCombo
        {
            get
            {
                return EntityScripts.hasflag((int)cheevos, (int)Cheevo.Perfect);
            }
        }
        public bool CheevoTime
        {
            get
            {
                return EntityScripts.hasflag((int)cheevos, (int)Cheevo.Time);
            }
        }
        public bool CheevoScore
        {
            get
            {
                return EntityScripts.hasflag((int)cheevos, (int)Cheevo.Score);
            }
        }
        /// <summary>
        /// The parameter, not the record's own level field, picks the Global.LevelList entry whose
        /// time and score bounds are used.
        /// </summary>
        public float GetRank(int level)
        {
            Level l = Global.LevelList[level];
            return LevelRecord.CalculateRank(time, l.WorstTime, l.BestTime, score, l.BestScore, level, cheevos.HasFlag(Cheevo.Perfect), cheevos.HasFlag(Cheevo.Bonus));
        }
        public LBRecord(int level, int character, int weapon, int time, int score, Cheevo cheevos, string name = "")
        {
            this.level = level;
            this.character = character;
            this.weapon = weapon;
            this.time = time;
            this.score = score;
            this.cheevos = cheevos;
            this.name = name;
        }
        /// <summary>
        /// data must hold at least four entries, and both branches decode the same layout. data[1]
        /// splits into tens and units, so 23 gives character 2 and weapon 3.
        /// </summary>
        public static LBRecord fromSteam(int level, int num, int[] data, string name, bool time)
        {
            if (time)
            {
                int c = data[1] < 10 ? 0 : (data[1] - data[1] % 10) / 10;
                int w = data[1] % 10;
                // The cheevo value is read back whole, so every flag survives.
                Cheevo f = (Cheevo)data[0];
                return new LBRecord(level, c, w, data[3], data[2], f, name);//time
            }
            else
            {
                int c = data[1] < 10 ? 0 : (data[1] - data[1] % 10) / 10;
                int w = data[1] % 10;
                Cheevo f = (Cheevo)data[0];
                return new LBRecord(level, c, w, data[3], data[2], f, name);//time
            }
        }
        public static int[] toSteam(int time, int score, int character, int weapon, int cheevos)
        {
            // Weapon must be 0 to 9 to read back unchanged, because fromSteam takes only the units
            // digit.
            return new int[]
            {
                cheevos,
                character * 10 + weapon,
                score,
                time
            };
        }
    }
}
