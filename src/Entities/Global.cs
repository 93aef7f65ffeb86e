/*
 * Holds the game-wide static state that many entities read: health, MP and lives with clamped
 * setters, volume levels, fonts, shaders, item sprites, score totals and the script list. It also
 * saves and loads progress. Settings and progress go to a comma-separated integer file, which
 * LoadLevel and SaveLevel read and write in the same order. The local leaderboard is a binary file
 * of 9-byte records, written by AppendBoard through serialize and read back by
 * LoadLocalLeaderBoard. The constructor loads the leaderboard first, then the save file, then runs
 * Initialize and InitializeItems. Only after those does it reset the player stats and build the
 * HUD text objects, and it leaves instance pointing at itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace NowherePatrol.Entities
{
	public partial class Global : Entity
	{
		public const int ACTIVELAYER = -3;
		/// <summary>
		/// Direction angles in degrees, with right at 0 and up at 90.
		/// </summary>
		public const float LEFT = 180f;
		public const float RIGHT = 0f;
		public const float UP = 90f;
		public const float DOWN = 270f;
		public const int CHARGE_FIRST = 100;
		public const int CHARGE_SECOND = 200;

		public static Spritemap EffectSheet1;
		public static Spritemap EffectSheet2;
		public static Spritemap CheckersEffects;

		private Image frametop;
		private Image framemid;
		private Spritemap HPIcon;

		/// <summary>
		/// Backing fields for HP, LIVES and MP; write through the properties so the clamps apply.
		/// </summary>
		private static float hp;
		private static float lives;
		private static int mp;
		private static float HPlerp;

		public static Global instance;

		public static Spritemap itemImage;
		public static Spritemap playerImage;
		public static Spritemap consumable;
		public static Spritemap upgrade;
		public static Spritemap MPstar;
		public static Image HEART;
		public static int ITEMSLOT;

		public static int SCORE;
		public static int PRESCORE;
		public static int TOTALtime;
		public static int TOTALscore;
		public static int TOTALsranks;
		public static int TOTALbonus;
		public static int TOTALperfect;
		public static int TOTALpar;
		public static int TOTALhiscore;
		public static int TOTALdeaths;

		public static Sound HitOtherBullet;

		private SpriteText numbers;
		private SpriteText score;
		private SpriteText hptext;
		private SpriteText playername;
		private SpriteText weaponname;
		private SpriteText levelname;
		private SpriteText timename;
		private SpriteText scorename;
		private SpriteText enemyname;
		public static SpriteText ALIGNTEXT;
		private SpriteText BLOGNAME;
		private SpriteText DebugText;
		private SpriteText notifText;
		public static SpriteText LevelText;
		public static SpriteText ScoreText;

		public static Texture2D NPC_IMG;
		public static Texture2D RIFT_TEXTURE;
		public static Texture2D RIFT_LASER_TEXTURE;
		public static Texture2D DOOR_TEXTURE;
		public static Texture2D INK_TEXTURE;

		public static Effect ColFlash;
		public static Effect AngRipple;
		public static Effect BlackMask;
		public static Effect Outline;
		public static Effect ScoreRect;
		public static Effect Wave;
		public static Effect WhiteMask;
		public static Effect TransMask;

		public static LiteEntity TestEnt;
		private PrimitiveBatch pb;
		private float lerpwidth;
		public static bool DecrementLives;
		private Item[] MainList;
		public static Bullet Hammer;

		public static Spritemap items_other;
		public static Spritemap items_large;
		public static Item st_dial;
		public static Item boomerang;
		public static Item spread;
		public static Item forward;
		public static Item ricochet;
		public static Item bounce;
		public static Item homing;
		public static Item stargun;
		public static Item clock;
		public static Item padlock;
		public static Item mimic;

		private static Bullet test;
		private static Polygon MeleeBox;
		public static Bullet CLOCK;
		private static alarmArg c;
		private static int USEINDEX;

		public static Font fontBasic;
		public static Font fontSys;
		public static Font fontMP;
		public static SuperFont fontPixelFraktur;
		public static SuperFont fontTetrimino;
		public static SuperFont fontTooseOrnament;
		public static SuperFont fontKaren2;
		public static SuperFont fontOrdinaryBasis;
		public static SuperFont fontOldWizard;
		public static SuperFont fontTallPix;
		public static SuperFont fontHelvetiPixel;
		public static SuperFont fontPixelEmulator;
		public static SuperFont fontQuestGiver;
		public static SuperFont fontQuintet;

		/// <summary>
		/// Each level is a fixed fraction of SoundVolume, so one volume setting scales every sound.
		/// For example, SoundVolume 0.8 gives VOLUMEMID 0.32.
		/// </summary>
		public static float VOLUMEVERYLOW
		{
			get { return SoundVolume * .15F; }
		}

		public static float VOLUMELOW
		{
			get { return SoundVolume * .25F; }
		}

		public static float VOLUMEMID
		{
			get { return SoundVolume * .4F; }
		}

		public static float VOLUMEHIGH
		{
			get { return SoundVolume * .65F; }
		}

		public static float VOLUMEVERYHIGH
		{
			get { return SoundVolume * .8F; }
		}

		public static float MusicVolume
		{
			get { return mv; }
			set { mv = FP.clamp(value, 0F, 1F); }
		}

		public static float SoundVolume
		{
			get { return sv; }
			set { sv = FP.clamp(value, 0F, 1F); }
		}

		/// <summary>
		/// Returns 0 for any text that fails to parse, so a malformed or empty entry in a save file
		/// becomes 0 instead of throwing.
		/// </summary>
		public static int parse(string s)
		{
			int result = 0;
			int.TryParse(s, out result);
			return result;
		}

		/// <summary>
		/// Reads 9-byte records until the byte count reaches the file length and adds each one to
		/// its level's Record list with an empty name. The layout must match serialize.
		/// </summary>
		public static void LoadLocalLeaderBoard()
		{
			string path = "saves/localleaderboard.sav";
			if (File.Exists(path))
			{
				FileStream stream = new FileStream(path, FileMode.Open);
				FileInfo info = new FileInfo(path);
				byte[][] chunks = new byte[][] { new byte[2], new byte[3], new byte[4] };
				int read = 0;
				while (read < info.Length)
				{
					stream.Read(chunks[0], 0, 2);
					stream.Read(chunks[1], 0, 3);
					stream.Read(chunks[2], 0, 4);
					// Byte 0 packs level * 10 + cheevo, and byte 1 packs character * 10 + weapon.
					// For example, byte 0 = 53 gives level 5 and cheevo 3.
					int level = chunks[0][0] < 10 ? 0 : (chunks[0][0] - chunks[0][0] % 10) / 10;
					int character = chunks[0][1] < 10 ? 0 : (chunks[0][1] - chunks[0][1] % 10) / 10;
					int weapon = chunks[0][1] % 10;
					Cheevo cheevo = (Cheevo)(chunks[0][0] % 10);
					// Bytes 2–4 hold the time and bytes 5–8 hold the points, both with the most
					// significant byte first.
					int time = fromBase256(chunks[1]);
					int points = fromBase256(chunks[2]);
					LevelList[level].Record.Add(new LBRecord(level, character, weapon, time, points, cheevo, ""));
					read += 9;
				}
				Console.WriteLine(read);
				stream.Close();
			}
		}

		/// <summary>
		/// The save file holds 5 values per level for 12 levels (indexes 0–59), then six settings
		/// (60–65), then one value per key binding, then UNLOCKS as the last value. Any exception
		/// is swallowed, so a failed load leaves the current state unchanged.
		/// </summary>
		public static void LoadLevel()
		{
			try
			{
				string savePath = "saves/savedata.sav";
				string rankPath = "Content/rankdata.file";
				// Writes a fresh file from the current in-memory state when no save exists, so the
				// reads below always have a file to open.
				if (!File.Exists(savePath))
					SaveLevel();

				int[] save = File.ReadAllText(savePath).Split(',').Select(x => parse(x)).ToArray();
				int[] ranks = File.ReadAllText(rankPath).Split(',').Select(x => parse(x)).ToArray();

				// A file with 76 or fewer values is moved aside to savedata_old.sav. It is then
				// replaced by one written from current state and re-read.
				if (save.Length <= 76)
				{
					File.Move(savePath, "saves/savedata_old.sav");
					SaveLevel();
					save = File.ReadAllText(savePath).Split(',').Select(x => parse(x)).ToArray();
				}

				for (int i = 0; i < 12; i++)
				{
					int entry = i * 5;
					int rank = i * 2;
					// Per level, the first three values are cheevos, followed by wins and plays.
					// The rank file supplies two values per level, and the first of them is halved
					// before it is passed.
					LevelList[i].Load(save[entry + 3], save[entry + 4], ranks[rank + 1], 0, ranks[rank] / 2,
						new Cheevo[] { (Cheevo)save[entry], (Cheevo)save[entry + 1], (Cheevo)save[entry + 2] });
					LevelList[i].level = i;
				}

				int settings = 60;
				// In Steam's Big Picture mode the scale and fullscreen values are forced. The
				// saved values are kept in OLDSCALE and OLDFULLSCREEN so SaveLevel can write them
				// back unchanged.
				bool bigPicture = Environment.GetEnvironmentVariable("SteamTenFoot") == "1";
				Game1.BIGPICTURE = bigPicture;
				if (bigPicture)
				{
					Game1.ChangeScale(-1);
					Game1.FullScreen = 1;
					Game1.OLDFULLSCREEN = save[settings + 1];
					Game1.OLDSCALE = save[settings];
				}
				else
				{
					Game1.ChangeScale(save[settings]);
					Game1.FullScreen = save[settings + 1];
				}
				MusicVolume = save[settings + 2] * 0.01f;
				SoundVolume = save[settings + 3] * 0.01f;
				Scene.ChangePallete(save[settings + 4]);
				SaveSetting = (Lbsend)save[settings + 5];

				int keyStart = settings + 6;
				if (save.Length > keyStart)
				{
					for (int i = 0; i < Controls.keys.Length; i++)
					{
						object key;
						// Positive values are gamepad Buttons. Any other value is a keyboard key
						// stored negated, the reverse of the "-" prefix SaveLevel writes.
						if (FP.sign(save[keyStart + i]) == 1)
							key = (Buttons)save[keyStart + i];
						else
							key = (Keys)(-save[keyStart + i]);
						Controls.loadedkeys[i] = key;
					}
				}
				Controls.Load();
				UNLOCKS = (Unlocks)save[save.Length - 1];
				Game1.cheevohandler.CheckCheevos();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Writes values in the exact order LoadLevel expects. Volumes are stored as whole
		/// percentages, so 0.5 is saved as 50 and loads back as 0.5. Errors are swallowed.
		/// </summary>
		public static void SaveLevel()
		{
			try
			{
				string path = "saves/savedata.sav";
				string data = "";
				if (!File.Exists(path))
					Directory.CreateDirectory("saves");

				for (int i = 0; i < 12; i++)
				{
					for (int j = 0; j < 3; j++)
						data += string.Format("{0},", (int)LevelList[i].Cheevos[j]);
					data += string.Format("{0},{1},", LevelList[i].wins, LevelList[i].plays);
				}

				data += string.Format("{0},{1},{2},{3},{4},{5}",
					Game1.BIGPICTURE ? Game1.OLDSCALE : Game1.SCALE,
					Game1.BIGPICTURE ? Game1.OLDFULLSCREEN : Game1.FullScreen,
					(int)Math.Floor(MusicVolume * 100f),
					(int)Math.Floor(SoundVolume * 100f),
					Scene.PaletteIndex,
					(int)SaveSetting);

				for (int i = 0; i < Controls.loadedkeys.Length; i++)
				{
					data += ",";
					// Keys are written with a minus sign so LoadLevel can tell them apart from
					// Buttons.
					data += Controls.loadedkeys[i] is Keys ? "-" : "";
					data += (int)Controls.loadedkeys[i];
				}
				data += "," + ((int)UNLOCKS).ToString();
				File.WriteAllText(path, data);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Creates an empty file if needed, then seeks to the end so the new 9-byte record is
		/// appended rather than overwriting earlier ones.
		/// </summary>
		public static void AppendBoard(LBRecord r)
		{
			string path = "saves/localleaderboard.sav";
			if (!File.Exists(path))
			{
				StreamWriter writer = File.CreateText(path);
				writer.Close();
			}
			using (FileStream stream = File.OpenWrite(path))
			{
				stream.Seek(stream.Length, SeekOrigin.Begin);
				stream.Write(serialize(r.level, r.character, r.weapon, r.time, r.score, (int)r.cheevos), 0, 9);
				stream.Flush();
			}
		}

		/// <summary>
		/// Treats the bytes as a big-endian base-256 number: the last byte counts as units and each
		/// earlier byte is multiplied by a power of 256. For example, [0,1,2] gives 1*256 + 2 =
		/// 258.
		/// </summary>
		private static int fromBase256(byte[] b)
		{
			int result = b[b.Length - 1];
			for (int i = 0; i < b.Length - 1; i++)
				result += b[i] * (int)Math.Pow(256d, b.Length - 1 - i);
			return result;
		}

		/// <summary>
		/// Packs one record into the 9-byte layout LoadLocalLeaderBoard reads. A negative score is
		/// replaced by int.MaxValue.
		/// </summary>
		private static byte[] serialize(int level, int character, int weapon, int time, int score, int cheevo)
		{
			if (time > 16843008) time = 16843008;
			if (score > int.MaxValue || score < 0) score = int.MaxValue;
			cheevo &= ~28;
			byte[] bytes = new byte[9];
			int[] timeDigits = inttobase(time, 256);
			int[] scoreDigits = inttobase(score, 256);
			byte levelCheevo = (byte)(level * 10 + cheevo);
			byte characterWeapon = (byte)(character * 10 + weapon);
			Console.WriteLine("LC {0}, CW {1}", levelCheevo, characterWeapon);
			bytes[0] = levelCheevo;
			bytes[1] = characterWeapon;
			int src = 0;
			// Digits come most significant first and are right-aligned in the 3-byte time field,
			// so unused leading bytes stay 0. For example, time 258 gives digits [1,2] and bytes
			// 2–4 of 0, 1, 2.
			for (int i = 3 - timeDigits.Length; i < 3; i++)
				bytes[i + 2] = (byte)timeDigits[src++];
			src = 0;
			for (int i = 4 - scoreDigits.Length; i < 4; i++)
				bytes[i + 2 + 3] = (byte)scoreDigits[src++];
			return bytes;
		}

		/// <summary>
		/// The second argument is used as the radix. Digits are filled from the end of a 32-slot
		/// buffer, and the used tail is copied out. The do-while makes 0 produce [0]. For example,
		/// 258 in base 256 gives [1,2].
		/// </summary>
		public static int[] inttobase(int value, int length)
		{
			int index = 32;
			int[] digits = new int[index];
			int radix = length;
			do
			{
				digits[--index] = value % radix;
				value /= radix;
			} while (value > 0);
			int[] result = new int[32 - index];
			Array.Copy(digits, index, result, 0, 32 - index);
			return result;
		}

		public static float MAXHP
		{
			get { return maxhp; }
			// The value is clamped to 0–99 and then truncated to a whole number.
			set { maxhp = (int)FP.clamp(value, 0F, 99F); }
		}

		public static float HP
		{
			get { return hp; }
			// HP can never exceed MAXHP, so MAXHP has to be set before HP.
			set { hp = FP.clamp(value, 0F, MAXHP); }
		}

		public static int MP
		{
			get { return mp; }
			set { mp = (int)FP.clamp(value, 0F, MAXMP); }
		}

		public static float LIVES
		{
			get { return lives; }
			// LIVES is a float but stored truncated, so 2.7 becomes 2.
			set { lives = (int)FP.clamp(value, 0F, MAXLIVES); }
		}

		public static bool CanBonus
		{
			get { return currenthits == 0; }
		}

		public static bool MurkyUnlock
		{
			get { return UNLOCKS.HasFlag(Unlocks.Murky); }
			// Setting true adds the flag, and setting false does nothing, so the unlock can't be
			// cleared through this property.
			set
			{
				if (value && !UNLOCKS.HasFlag(Unlocks.Murky))
					UNLOCKS |= Unlocks.Murky;
			}
		}

		public static bool MurkyUnlockNotif
		{
			get { return unlocknotifs.HasFlag(Unlocks.Murky); }
			set
			{
				if (value && !unlocknotifs.HasFlag(Unlocks.Murky))
					unlocknotifs |= Unlocks.Murky;
			}
		}

		public static int BonusSign
		{
			get { return Bonused ? -1 : 1; }
		}

		public static int ComboSign
		{
			get { return LostCombo ? 1 : -1; }
		}

		public static float RANK
		{
			get { return difficulty == Difficulty.hard ? 1 : -1; }
		}

		public static void ResetTotals()
		{
			TOTALdeaths = TOTALhiscore = TOTALpar = TOTALperfect = TOTALbonus = TOTALsranks = TOTALscore = TOTALtime = 0;
		}

		public static Level Current
		{
			// The setter replaces the whole Level object at CurrentLevelIndex, not just its
			// fields.
			get { return LevelList[CurrentLevelIndex]; }
			set { LevelList[CurrentLevelIndex] = value; }
		}

		private float t = 0f;
		private float LETTERBOXLERP = 0f;
		private Vector2 alignpos = Vector2.Zero;
		private int mainwepindex = 0;
		private List<Item> TestItems = new List<Item>();
		private int primindex = 0;
		private int secindex = 0;

		public Global() : base(0f, 0f)
		{
			LoadLocalLeaderBoard();
			LoadLevel();
			Initialize();
			InitializeItems();
			instance = this;
			// maxhp is set first so the HP assignment below is clamped to it, leaving HP at 1.
			maxhp = 1f;
			HP = MAXHP;
			MP = 0;
			LIVES = MAXLIVES;
			priority = 10000;

			// Shaders and textures are loaded once into statics. Later Global instances skip this
			// block and reuse them.
			if (Enemy.flash == null || ColFlash == null)
			{
				Enemy.flash = Game1.Request<Effect>("graphics/shader/Flash");
				ColFlash = Game1.Request<Effect>("graphics/shader/ColorFlash");
				AngRipple = Game1.Request<Effect>("graphics/shader/AngleRipple");
				BlackMask = Game1.Request<Effect>("graphics/shader/TextureMask");
				TransMask = Game1.Request<Effect>("graphics/shader/TextureMaskTransparent");
				WhiteMask = Game1.Request<Effect>("graphics/shader/WhiteTextureMask");
				Outline = Game1.Request<Effect>("graphics/shader/Outline");
				ScoreRect = Game1.Request<Effect>("graphics/shader/ScoreRect");
				Wave = Game1.Request<Effect>("graphics/shader/Wave");
				INK_TEXTURE = Game1.Request<Texture2D>("graphics/entity/ink_texture");
				RIFT_TEXTURE = Game1.Request<Texture2D>("graphics/entity/rift_texture");
				DOOR_TEXTURE = Game1.Request<Texture2D>("graphics/entity/door_texture");
				RIFT_LASER_TEXTURE = Game1.Request<Texture2D>("graphics/entity/riftlaser_texture");
			}

			frametop = new Image(Game1.Request<Texture2D>("graphics/ui/uiatlas"), new Rectangle(88, 0, 16, 4));
			framemid = new Image(Game1.Request<Texture2D>("graphics/ui/uiatlas"), new Rectangle(88, 4, 16, 1));
			HPIcon = new Spritemap(Game1.Request<Texture2D>("graphics/ui/uiatlas"), new Rectangle(88, 5, 32, 20), 16, 20, null);
			score = new SpriteText(fontQuestGiver);

			// items_other is dereferenced here, so it must already be set when the constructor
			// reaches this line.
			itemImage = new Spritemap(items_other.texture, new Rectangle(0, 160, 64, 64), 16, 16, null);
			consumable = new Spritemap(items_other.texture, new Rectangle(0, 120, 48, 16), 16, 16, null);
			consumable.centerOrigin();
			upgrade = new Spritemap(items_other.texture, new Rectangle(0, 136, 48, 24), 24, 24, null);
			playerImage = new Spritemap(items_other.texture, new Rectangle(64, 120, 32, 16), 16, 16, null);
			MPstar = new Spritemap(items_other.texture, new Rectangle(0, 112, 16, 8), 8, 8, null);
			HEART = new Image(items_other.texture, new Rectangle(16, 112, 8, 8));
			NPC_IMG = Game1.Request<Texture2D>("graphics/entity/npc");

			layer = -999;
			// With HP equal to MAXHP, the bar starts at its full barLength.
			hpWidth = HP / MAXHP * barLength;

			playername = new SpriteText(fontPixelEmulator);
			weaponname = new SpriteText(fontPixelEmulator);
			levelname = new SpriteText(fontPixelEmulator);
			timename = new SpriteText(fontQuestGiver);
			enemyname = new SpriteText(fontPixelEmulator);
			ALIGNTEXT = new SpriteText(fontPixelEmulator);
			hptext = new SpriteText(fontQuestGiver);
			hptext.DropShadow = score.DropShadow = timename.DropShadow = true;
			BLOGNAME = new SpriteText(fontPixelEmulator);
			DebugText = new SpriteText(fontPixelEmulator);
			LevelText = new SpriteText(fontQuintet);
			ScoreText = new SpriteText(fontPixelEmulator);
			notifText = new SpriteText(fontQuestGiver);

			// The effect sheets are shared statics and are loaded only on the first construction.
			if (EffectSheet1 == null)
			{
				EffectSheet1 = new Spritemap(Game1.Request<Texture2D>("graphics/effect/fx1"), 0, 0, null);
				EffectSheet2 = new Spritemap(Game1.Request<Texture2D>("graphics/effect/fx_large"), 0, 0, null);
				CheckersEffects = new Spritemap(Game1.Request<Texture2D>("graphics/effect/chk_fx"), 0, 0, null);
			}
		}

		/// <summary>
		/// When a path is given, the file's text replaces the script argument. The path gets ".bum"
		/// unless it already mentions .txt or .bum, and "$" is replaced by the name, so name "boss"
		/// with path "scripts/$" reads "scripts/boss.bum".
		/// </summary>
		public static void AddScript(string name, string script, string path = "", bool update = true)
		{
			if (path != "")
			{
				if (!path.Contains(".txt") && !path.Contains(".bum"))
					path += ".bum";
				if (path.Contains("$"))
					path = path.Replace("$", name);
				script = File.ReadAllText(path);
			}

			// A new name is appended. An existing name is replaced only when update is true, by
			// removing the first match and adding the new script at the end.
			List<BulletScript> existing = scripts.Where(s => s.name == name).ToList();
			if (existing.Count == 0)
			{
				scripts.Add(new BulletScript(name, script));
			}
			else if (update)
			{
				scripts.Remove(existing.First());
				scripts.Add(new BulletScript(name, script));
			}
		}

		/// <summary>
		/// Positions the shared SpriteText, lowercases the text, and updates it before rendering so
		/// the new text is laid out before drawing.
		/// </summary>
		private void renderbasic(float x, float y, string text, SpriteBatch target, SpriteText basic)
		{
			basic.x = x;
			basic.y = y;
			basic.text = text.ToLower();
			basic.update();
			basic.render(target);
		}
	}
}
