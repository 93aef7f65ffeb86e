/*
 * Declares a parameterless delegate type and shared engine enumerations for collision categories,
 * songs, event progress and path options. CollideType is a flag set with one bit per category, so
 * a mask can belong to several categories at once through bitwise OR.
 */
using System;

using NowherePatrol.Engine.graphics;


using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace NowherePatrol.Engine
{
    public delegate void AssignFunction();

    #region Enums
    [Flags]
    public enum CollideType
    {
        none = 0,
        level = 1,
        jumpthrough = 2,
        player = 4,
        hazard = 8,
        attack = 16,
        camera = 32,
        water = 64,
        door = 128,
        ground = 256,
        enemy = 512,
        shield = 1024,
        rift = 2048,
        item = 4096,
        reactor = 8192,
        playeronly = 16384,
        bullethazard = 32768,
        breakable = 65536,
        bullet = 131072,
        special = 262144,
        /// <summary>
        /// An alias with the same value as level, so both names test the same bit.
        /// </summary>
        block = level
    }

    public enum SongName
    {
        intro,
        bossa,
        bossb,
        finale,
        credits,
        win,
        lose
    }

    public enum EventState
    {
        Idle,
        Running,
        Paused,
        Finished
    }

    public enum PathOption
    {
        None,
        OneShot,
    }

    

    #endregion Enums
}
