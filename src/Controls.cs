/*
 * Records keyboard input to a file and plays it back, and holds the key bindings and the input
 * queries built on Game1's current and previous keyboard and gamepad states. When a recording or
 * playback starts, Replay.update copies the bindings into a CKey-to-Keys dictionary by reflection.
 * A recording writes a 4-byte seed header, reseeds FP._random, and then writes a 4-byte record on
 * the first frame and on every frame where the keyboard state changes. Playback reads the header,
 * reseeds with the same seed, and applies each record's key bits to KeyData on the frame its
 * stored frame number matches. The Controls bindings are boxed Keys or Buttons, so every query
 * goes through Input, which switches on the boxed type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;

namespace NowherePatrol
{
    public struct InputStreamLabel
    {
        public Keys[] keys;
        public string label;

        public InputStreamLabel(string label, Keys[] keys)
        {
            this.label = label;
            this.keys = keys;
        }
    }
    public struct InputStreamData
    {
        public Keys key;
        public int d;

        //0 = released
        //1 = pressed
        //2 = held
        //3+ = continuous hold of n frames
        //4 = all keys
        //5 = no keys

        public InputStreamData(Keys key, int duration)
        {
            this.key = key;
            d = duration;
        }
    }

    public class Replay
    {
        /// <summary>
        /// Holds the record read ahead during playback: byte 0 is the key bits and bytes 1 to 3 are
        /// the big-endian frame number it applies on.
        /// </summary>
        public byte[] framedata = new byte[4];
        public int frame = 0, nextread = 0, nextstate = 0, streamposition = 0;
        public long end = 0;
        FileStream F = null;
        public Func<Keys, bool> down = Game1.Input.IsKeyDown;
        public Func<Keys, bool> up = Game1.Input.IsKeyUp;
        public Func<Keys, bool> _down = Game1.oldInput.IsKeyDown;
        public Func<Keys, bool> _up = Game1.oldInput.IsKeyUp;

        private byte[] serialize()
        {
            // Builds one record: each CKey whose bound key is held sets its own bit, since CKey
            // values are single bits, and the cast to byte keeps the low 8 bits.
            if (frame > 16843008) throw new Exception("Replay too long.");
            int nextState = 0;
            foreach(CKey C in Controls.Keys)
            {
                if (Input.check(Controls[C]))
                    nextState |= (int)C;
            }
            byte[] data = new byte[4];
            // For frame 300, inttobase gives {1, 44}, the loop starts at j = 1 and fills data[2] =
            // 1 and data[3] = 44, leaving data[1] at 0, so framepos(0,1,44) reads it back as 300.
            int[] values = inttobase(frame, 256);

            int k = values.Length;
            int i = 0;
            for (int j = (3 - values.Length); j < 3; j++)
            {
                data[j + 1] = (byte)values[i++];
            }

            data[0] = (byte)nextState;
            Console.WriteLine((char)nextState);
            return data;
        }
        //States:
        //00000000
        //Y X E R L D U L
        private byte[] serializeSeed()
        {
            // The seed is stored big-endian in all four bytes (two's complement, so a negative
            // seed too), read back by fromBase256.
            byte[] data = new byte[4];
            for (int k = 0; k < 4; k++)
                data[k] = (byte)(FP.randseed >> (8 * (3 - k)));
            return data;
        }
        /// <summary>
        /// Filled at the start of a recording or playback, keyed by the CKey bit that setstate and
        /// serialize use.
        /// </summary>
        public static Dictionary<CKey, Keys> Controls = new Dictionary<CKey, Keys>();

        public static Keys[] OldKeyData = new Keys[8];
        /// <summary>
        /// During playback, KeyData[e] holds the key bound to bit e when that bit is set in the
        /// current record, and 0 otherwise.
        /// </summary>
        public static Keys[] KeyData = new Keys[8];
        /// <summary>
        /// Record takes precedence when both flags are set; clearing both closes the file and
        /// resets the counters on the next update.
        /// </summary>
        public static bool Record = false;
        public static bool Playing = false;
        /// <summary>
        /// The replay file, relative to the working directory (the output folder, like saves/).
        /// </summary>
        public static string FilePath = "replaytest.rep";
        //2bytes = 65 536 frames
        //3bytes = 16 777 216 frames
        //4bytes = 4 294 967 296 frames
        //logarithmic scale base 256


        public void update()
        {
            string file = FilePath;
            // The CKey names are the Controls binding names; the bindings are read when a
            // recording or a playback starts.
            if (F == null && (Record || Playing))
                foreach (CKey c in Enum.GetValues(typeof(CKey))) if (c != CKey.None) Controls[c] = (Keys)typeof(NowherePatrol.Controls).GetProperty(c.ToString()).GetValue(null);
            if (Record)
            {

                // Ensures the file exists, then the open block below empties it, so each recording
                // replaces the previous one.
                if (!System.IO.File.Exists(file))
                {
                    var f = System.IO.File.CreateText(file);
                    f.Close();

                }

                if (F == null)
                {
                    System.IO.File.WriteAllText(file, String.Empty);
                    F = System.IO.File.OpenWrite(file);
                    F.Write(serializeSeed(), 0, 4);
                    // The recording draws from the start of the seed's sequence, as playback does.
                    FP._random = new System.Random(FP.randseed);
                }
                
                // A record is written on the first frame and then only when this frame's keyboard
                // state differs from the last frame's.
                if (frame == 0 || Game1.Input != Game1.oldInput)
                {
                    byte[] data = serialize();
                    F.Write(data, 0, 4);
                }

                // Advances on every recorded frame, including frames where no record is written.
                streamposition += 4;

                frame++;
            }

            else if (Playing)
            {
                if (System.IO.File.Exists(file))
                {

                    if (F == null)
                    {
                        F = new FileStream(file, FileMode.Open);
                        FileInfo info = new FileInfo(file);
                        // The 4-byte seed header is excluded, so a header plus three records makes
                        // a 16-byte file with end 12, and playback stops on the frame after the
                        // third record has been applied.
                        end = info.Length - 4;
                        F.Read(framedata, 0, 4);
                        // Reseeds with the recorded seed before reading the first record, so
                        // random draws repeat the recorded run.
                        FP._random = new System.Random(FP.randseed = fromBase256(framedata));
                        F.Read(framedata, 0, 4);

                    }

                    if (streamposition >= end)
                    {
                        Playing = false;
                        F.Close(); F.Dispose(); F = null;
                    }
                    else
                    if (frame == framepos(framedata[1], framedata[2], framedata[3]))
                    {
                        setstate(framedata[0]);
                        streamposition += 4;
                        F.Read(framedata, 0, 4);
                    }

                    frame++;
                }
            }

            else
            {
                // Both flags are already false in this branch, so the counter always resets here
                // and the file closes before a new session starts.
                if (!Playing && !Record) frame = 0;
                streamposition = 0;
                if (F != null) { F.Close(); F.Dispose(); F = null; }
            }
        }

        /// <summary>
        /// Reads three big-endian base-256 digits; for example, (0,1,44) gives 300.
        /// </summary>
        public int framepos(int a, int b, int c)
        {
            return 65536 * a + 256 * b + c;
        }
        public int base256toint(int a, int b, int c, int d)
        {
            return 16777216 * a + 65536 * b + 256 * c + d;
        }
        /// <summary>
        /// For each of the 8 bits, stores the key bound to that CKey bit, or 0 when the bit is
        /// clear; a set bit with no binding in Controls throws.
        /// </summary>
        public void setstate(byte a)
        {
            for (int e = 0; e < 8; e++)
            {
                if ((a & (1 << e)) != 0)
                    KeyData[e] = Controls[(CKey)(1 << e)]; else KeyData[e] = 0;
            }
        }

        private static char[] base256;
        /// <summary>
        /// Built lazily once and cached in the static field; entry i is the character with code i.
        /// </summary>
        public char[] base256set()
        {
            if (base256 != null) return base256;
            char[] array = new char[256];
            for (int i = 0; i < 256; i++)
            {
                array[i] = (char)i;
            }
            return base256 = array;
        }
        /// <summary>
        /// Big-endian; e.g. {0, 0, 1, 44} gives 300. Four bytes with a top byte of 128 or more
        /// wrap to a negative int, as a negative seed was written.
        /// </summary>
        public int fromBase256(byte[] b)
        {
            int total = b[b.Length - 1];
            for (int i = 0; i < b.Length - 1; i++) total += b[i] * (int)Math.Pow(256, b.Length - 1 - i);
            return total;
        }

        /// <summary>
        /// Fills the buffer from its end with the remainder digits of repeated division and copies
        /// out only the used tail; a value of 0 still yields one digit.
        /// </summary>
        public static string IntToStringFast(int value, char[] baseChars)
        {
            // 32 is the worst cast buffer size for base 2 and int.MaxValue
            int i = 32;
            char[] buffer = new char[i];
            int targetBase = baseChars.Length;

            do
            {
                buffer[--i] = baseChars[value % targetBase];
                value = value / targetBase;
            }
            while (value > 0);

            char[] result = new char[32 - i];
            Array.Copy(buffer, i, result, 0, 32 - i);

            return new string(result);
        }

        /// <summary>
        /// Same digit loop as IntToStringFast but returns digit values, most significant first; for
        /// example, (300, 256) gives {1, 44}.
        /// </summary>
        public static int[] inttobase(int value, int length)
        {
            // 32 is the worst cast buffer size for base 2 and int.MaxValue
            int i = 32;
            int[] buffer = new int[i];
            int targetBase = length;

            do
            {
                buffer[--i] = value % targetBase;
                value = value / targetBase;
            }
            while (value > 0);

            int[] result = new int[32 - i];
            Array.Copy(buffer, i, result, 0, 32 - i);

            return result;
        }



    }


    public static class Controls
    {

        /// <summary>
        /// Stored bindings that Load copies into keys and Save copies back; the layout is primary
        /// and alternate pairs for Jump, Shoot, Evade and Special at 0 to 7, then the directions at
        /// 8 to 11 and pause at 12.
        /// </summary>
        public static object[] loadedkeys = new object[]
        {
            Keys.A, Keys.None, //Jump
            Keys.S, Keys.None, //Shoot
            Keys.D, Keys.None, //Evade
            Keys.RightControl, Keys.None, //Special
            Keys.Left, Keys.Right, Keys.Up, Keys.Down,
            Keys.P
        };

        /// <summary>
        /// Live bindings read by the properties below; entries are boxed Keys or Buttons, and
        /// Keys.None marks an empty alternate slot.
        /// </summary>
        public static object[] keys = new object[]
        {
            Keys.A, Keys.None, //Jump
            Keys.S, Keys.None, //Shoot
            Keys.D, Keys.None, //Evade
            Keys.RightControl, Keys.None, //Special
            Keys.Left, Keys.Right, Keys.Up, Keys.Down,
            Keys.P
        };
        /// <summary>
        /// Splits on commas into 13 labels that line up with the keys indexes; the labels keep
        /// their surrounding spaces.
        /// </summary>
        public static string[] keynames = "Jump | Confirm, Alt Jump ,Shoot | Back, Alt Shoot ,Evade, Alt Evade ,Special, Alt Special ,Left,Right,Up,Down,Pause".Split(',');

        public static object jump { get { return keys[0]; } set { keys[0] = value; } }
        public static object altjump { get { return keys[1]; } set { keys[1] = value; } }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the alternate binding counts only when it is not 0
        /// (Keys.None).
        /// </summary>
        public static bool CheckJump() { return Input.check(jump) || Input.check(altjump) && (int)altjump != 0; }
        public static bool PressedJump() { return Input.pressed(jump) || Input.pressed(altjump) && (int)altjump != 0; }
        public static bool ReleasedJump() { return Input.released(jump) || Input.released(altjump) && (int)altjump != 0; }

        public static object shoot { get { return keys[2]; } set { keys[2] = value; } }
        public static object altshoot { get { return keys[3]; } set { keys[3] = value; } }
        public static bool CheckShoot() { return Input.check(shoot) || Input.check(altshoot) && (int)altshoot != 0; }
        public static bool PressedShoot() { return Input.pressed(shoot) || Input.pressed(altshoot) && (int)altshoot != 0; }

        public static object evade { get { return keys[4]; } set { keys[4] = value; } }
        public static object altevade { get { return keys[5]; } set { keys[5] = value; } }
        public static bool PressedEvade() { return Input.pressed(evade) || Input.pressed(altevade) && (int)altevade != 0; }

        public static object item { get { return keys[6]; } set { keys[6] = value; } }
        public static object altitem { get { return keys[7]; } set { keys[7] = value; } }
        public static bool PressedItem() { return Input.pressed(item) || Input.pressed(altitem) && (int)altitem != 0; }

        public static object left { get { return keys[8]; } set { keys[8] = value; } }
        public static object right { get { return keys[9]; } set { keys[9] = value; } }
        public static object up { get { return keys[10]; } set { keys[10] = value; } }
        public static object down { get { return keys[11]; } set { keys[11] = value; } }
        /// <summary>
        /// Stops before the last entry, so pause never counts, and it skips any binding equal to 0.
        /// </summary>
        public static bool CheckAny() { for(int i=0;i<keys.Length-1;i++) if ((int)keys[i] != 0 && Input.check(keys[i])) return true; return false; }

        public static object pause { get { return keys[12]; } set { keys[12] = value; } }

        public static void Load()
        {
            for (int i = 0; i < keys.Length; i++)
                keys[i] = loadedkeys[i];
        }
        public static void Save()
        {
            for (int i = 0; i < keys.Length; i++)
                loadedkeys[i] = keys[i];
        }
    }

    public class Input
    {
        /// <summary>
        /// Returns the first held gamepad button among bits 0 to 24 in that order; if none is held,
        /// it returns the first key down in the previous keyboard state, or null.
        /// </summary>
        public static object anypressed()
        {
            for (int x = 0; x < 25; x++) if (check((Buttons)(1 << x))) return (Buttons)(1 << x);
            return lastPressed;
        }

        /// <summary>
        /// Anything that is not a Buttons value is cast to Keys, so a binding of another type
        /// throws.
        /// </summary>
        public static bool check(object key) { if (key is Buttons) { return Game1.GamePadInput.IsButtonDown((Buttons)key); } return Game1.Input.IsKeyDown((Keys)key); }
        /// <summary>
        /// True only on the frame the key or button goes down, because the previous state must show
        /// it up; released is the reverse.
        /// </summary>
        public static bool pressed(object key) { return key is Keys ? Game1.Input.IsKeyDown((Keys)key) && !Game1.oldInput.IsKeyDown((Keys)key) : Game1.GamePadInput.IsButtonDown((Buttons)key) && !Game1.oldGamePadInput.IsButtonDown((Buttons)key); }
        public static bool released(object key) { return key is Keys ? !Game1.Input.IsKeyDown((Keys)key) && Game1.oldInput.IsKeyDown((Keys)key) : !Game1.GamePadInput.IsButtonDown((Buttons)key) && Game1.oldGamePadInput.IsButtonDown((Buttons)key); }

        public static object lastPressed
        {
            // Read-only: the getter reads the previous frame's keys, and assigning to either
            // property throws.
            get { Keys[] a = Game1.oldInput.GetPressedKeys(); if (a.Length > 0) { var key = a.First<Keys>(); return key; } else return null; }
            set { throw new Exception("THE FUCK ARE YOU DOING?"); }
        }
        public static Keys[] anyPressed
        {
            get { Keys[] a = Game1.Input.GetPressedKeys(); return a; }
            set { throw new Exception("THE FUCK ARE YOU DOING?"); }
        }
        public Input()
        {
        }
    }
}
