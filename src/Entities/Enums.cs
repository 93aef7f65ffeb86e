/*
 * Declares game-wide enumerations for modes, menus, control, items, animation states,
 * achievements, dialog, unlocks, event commands, difficulty, loops, timers, bullets and spawners.
 * It also declares two small interfaces that expose boolean state. Several enums are marked Flags,
 * and those with power-of-two values, such as Cheevo and Unlocks, can be combined with bitwise OR.
 */
using System;

using NowherePatrol.Engine;




namespace NowherePatrol.Entities
{
    #region enums


    public enum GameMode
    {
        Endurance, LevelSelect, normal
    };
    
    public enum MenuState
    {
        none, continuemenu, gameover, main, charselect, options, levelselect, modeselect, overwrite, palette, pause, controls, exitto, start, splash, badge, notif, win
    };

    public enum ControlState
    {
        defaultstate, 
        enabled, cutscene, disabled
    };

    [Flags]
    public enum ItemType { none = -1, throwing, cut, stab, cast, shield, gun };
    [Flags]
    public enum Act
    {
        idle = 0, run = 1, crouch = 2, jump = 3, fall = 4, attack = 5, hurt = 6, victory = 7
    };

    [Flags]
    public enum Cheevo
    {
        /// <summary>
        /// Each flag here has its own bit; for example, Perfect with Time is 0x06.
        /// </summary>
        NONE = 0x00,
        Bonus = 0x01,
        Perfect = 0x02,
        Time = 0x04,
        Score = 0x08,
        Played = 0x10
    };

    public enum DialogChoice { none, yes, no, maybe }

    [Flags]
    public enum Unlocks { NONE = 0x00, Murky = 0x01, Ricochet = 0x02, Homing = 0x04, Bounce = 0x08 };



    #region EVENTS
    public enum Commands
    {
        define, set, go, wait, waitfor, forloop, repeat, start, end, empty, create, pause, destroy,
        overrideop, doproxy
    };

    public enum Difficulty
    {
        easy, hard
    };

    

    public enum LoopType { None, Path, Local, Level }

    [Flags]
    public enum Lbsend { No, Ask, Always };

    public enum TimerType { CountDown, Flicker, Reset, Repeater };

    #endregion

    public enum SetInstructions
    {
        Direction = -1337,
        Speed = -1338,
        Type = -1339,
        Health = -1340,
        N = -1341
    };

    #region BOSSBEAM
    /// <summary>
    /// Members without a value continue from the one before: Ring is 2, Ray 3, Blade 4, Pulse 6,
    /// Flame 8, Ember 9, Beam 10 and Wind 11. Together with the explicit values, every number from
    /// 0 to 16 except 14 is used exactly once.
    /// </summary>
    public enum BulletTypes
    {
        Bit = 1, Ring, Ray, Blade,
        Knife = 13,

        Sparkle = 5, Pulse, Orb = 16, Heart = 7, Flame,
        Ember, Beam, Wind,
        nonesolid = 12,

        none = 0, field = 15
    };

    public enum BulletFlags
    {
        none = 0x00,
        gravity = 16
    };

    

    #endregion

    #region SPAWNERS
    public enum TargetType { IntroRun, Firefly };

    public enum SpawnerSequence { Default, Linear, Loop, Instant }
    public enum SpawnerModifier { None, Random, Bottleneck }
    #endregion SPAWNERS

    /// <summary>
    /// A switch carries a current state and a result, while a gate carries a result and a pending
    /// new result.
    /// </summary>
    public interface ISwitch { bool State { get; set; } bool Result { get; set; } }
    public interface IGate { bool NewResult { get; set; } bool Result { get; set; } }


    #endregion
}
