/*
 * Declares the input flags and camera modes. CKey gives each control its own bit, with directions
 * in the low four bits and actions in the high four, so held keys combine; for example, jump with
 * right is 0x82.
 */
using System;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using Vector2 = Microsoft.Xna.Framework.Vector2;
using Color = Microsoft.Xna.Framework.Color;


using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.math;
using NowherePatrol.Engine.masks;


namespace NowherePatrol
{
    #region ControlsEnum

    [Flags]
    public enum CKey
    {
        None = 0x00,

        jump = 0x80,
        item = 0x40,
        evade = 0x20,
        shoot = 0x10,
        left = 0x01,
        right = 0x02,
        up = 0x04,
        down = 0x08,
    }
    #endregion ControlsEnum

    public enum CameraState 
    {
        Default, Free, Cutscene, FreeLocked
    };


}
