/*
 * Holds the game's shared visual effects as public static fields: Particle templates, each run by
 * a private per-update delegate, and Animations cut from effect sprite sheets. Every public static
 * field is filled by the FX constructor, so each one stays null until an FX instance is built and
 * is replaced by every later construction. Each delegate reads its launch parameters from
 * p.property. When p.t is 0 it places the particle and centres its animation, then it may move,
 * scale or rotate it, and it sets p.removed once p.t passes that delegate's lifetime. Degree
 * angles are multiplied by -0.017453292 to get radians, which negates the y step.
 */
using Microsoft.Xna.Framework;
using NowherePatrol.Entities;
using System;

namespace NowherePatrol
{
    public class FX
    {
        //Dash Burst
        public static Engine.graphics.Particle DashBurst;
        /// <summary>
        /// Assigned inside the argument list of the DashBurst constructor call, so it is set as a
        /// side effect of building DashBurst.
        /// </summary>
        public static Engine.graphics.Animation DashBurstAnim;

        //Angular
        public static Engine.graphics.Particle Angular;

        //Shrink
        public static Engine.graphics.Particle Shrink;

        //Reverse Shrink
        public static Engine.graphics.Particle ReverseShrink;

        //Angle Twist
        public static Engine.graphics.Particle AngleTwist;


        public static Engine.graphics.Animation SmokeShortAnim;


        //FlashAnim & MedFlashAnim
        public static Engine.graphics.Animation FlashAnim;
        public static Engine.graphics.Animation FlashRepeatAnim;
        public static Engine.graphics.Animation TinyFlashAnim;
        public static Engine.graphics.Animation MedFlashAnim;

        //Warning
        public static Engine.graphics.Animation WarningBigAnim;
        public static Engine.graphics.Animation WarningSmallAnim;

        public static Engine.graphics.Animation StrangeMatterAnim;

        //Smoke
        public static Engine.graphics.Particle Smoke;
        public static Engine.graphics.Animation SmokeAnim;
        /// <summary>
        /// Shares SmokeAnim's frames and sheet region and differs only in its 15 versus 30 speed
        /// argument.
        /// </summary>
        public static Engine.graphics.Animation SmokeSlowAnim;

        //HitPuff
        public static Engine.graphics.Particle HitPuff;
        public static Engine.graphics.Animation HitPuffAnim;

        //Slash
        public static Engine.graphics.Particle Slash;
        public static Engine.graphics.Animation SlashAnim;

        //SmokeMedium
        public static Engine.graphics.Particle SmokeMedium;
        public static Engine.graphics.Animation SmokeMediumAnim;

        //Bullet Spark
        public static Engine.graphics.Particle BulletSpark;
        public static Engine.graphics.Animation BulletSparkAnim;

        //Frame: drifts like Smoke (4 properties); FrameAnim: eases out like Angular (5 properties)
        public static Engine.graphics.Particle Frame;
        public static Engine.graphics.Particle FrameAnim;
        public static Engine.graphics.Animation Glowing;

        //Charge Particle
        public static Engine.graphics.Particle Charge;
        public static Engine.graphics.Animation ChargeAnim;
        public static Engine.graphics.Animation ChargeFlashAnim;


        /// <summary>
        /// Reads four slots: start x and y, step length, and heading in degrees. Each update moves
        /// the particle by a fixed step. For example, property[2]=2 and property[3]=90 give
        /// MoveBy(0, -2), because cos(-90°) is 0 and sin(-90°) is -1.
        /// </summary>
        private static Engine.graphics.Emitter.particleDelegate smokeUpdate = delegate (Engine.graphics.Particle p)
        {
            if (p.t == 0f)
            {
                p.Move(p.property[0], p.property[1]);
                // p.anim must already hold an animation here, since every setup branch in this
                // file calls a method on it.
                p.anim.centerOrigin();
            }

            p.MoveBy((float)Math.Cos((double)(p.property[3] * -0.017453292f)) * p.property[2],
                     (float)Math.Sin((double)(p.property[3] * -0.017453292f)) * p.property[2]);

            // The lifetime is fixed at 30 and does not come from a property slot, unlike in
            // angularUpdate and shrinkUpdate.
            if (p.t >= 30f)
            {
                p.removed = true;
            }
        };
        /// <summary>
        /// Like smokeUpdate, but the step length fades linearly to 0 over property[4] ticks, so the
        /// particle eases to a stop.
        /// </summary>
        private static Engine.graphics.Emitter.particleDelegate angularUpdate = delegate (Engine.graphics.Particle p)
        {
            if (p.t == 0f)
            {
                p.Position = new Vector2(p.property[0], p.property[1]);
                p.anim.centerOrigin();
            }
            // property[4] is a divisor, so it must be nonzero.
            float num = p.property[4];
            float num2 = p.t / num;
            // With property[2]=4 and property[4]=20, at t=10 the step is lerp(4, 0, 0.5) = 2.
            float num3 = Engine.FP.lerp(p.property[2], 0f, num2);
            p.Position += new Vector2((float)Math.Cos((double)(p.property[3] * -0.017453292f)) * num3, (float)Math.Sin((double)(p.property[3] * -0.017453292f)) * num3);
            // The test is strict, so the particle is still present on the tick where t equals the
            // duration.
            if (p.t > num)
            {
                p.removed = true;
            }
        };
        /// <summary>
        /// Adds a scale that falls from 1 to 0 over the same property[4] span as the fading step.
        /// At t equal to half the duration, scale is 0.5.
        /// </summary>
        private static Engine.graphics.Emitter.particleDelegate shrinkUpdate = delegate (Engine.graphics.Particle p)
        {
            if (p.t == 0f)
            {
                p.Position = new Vector2(p.property[0], p.property[1]);
                p.anim.centerOrigin();
            }
            float num = p.property[4];
            float num2 = p.t / num;
            float num3 = Engine.FP.lerp(p.property[2], 0f, num2);
            p.Scale = Engine.FP.lerp(1f, 0f, num2);
            p.Position += new Vector2((float)Math.Cos((double)(p.property[3] * -0.017453292f)) * num3, (float)Math.Sin((double)(p.property[3] * -0.017453292f)) * num3);
            if (p.t > num)
            {
                p.removed = true;
            }
        };
        /// <summary>
        /// Runs the path backwards. The particle starts property[2] pixels out along heading
        /// property[3] and slides in to the anchor (property[0], property[1]).
        /// </summary>
        private static Engine.graphics.Emitter.particleDelegate reverseShrinkUpdate = delegate (Engine.graphics.Particle p)
        {
            if (p.t == 0f)
            {
                // For example, anchor (100, 50) with property[2]=10 and heading 0 puts the start
                // at (110, 50).
                p.Position = new Vector2(p.property[0], p.property[1]) + new Vector2(
                    (float)Math.Cos((double)(p.property[3] * -0.017453292f)) * p.property[2], 
                    (float)Math.Sin((double)(p.property[3] * -0.017453292f)) * p.property[2]);
                p.anim.centerOrigin();
            }
            float duration = p.property[4];
            float d = p.t / duration;
            float inc = Engine.FP.lerp(p.property[2], 0f, d);
            // A property[5] of exactly 1 makes the particle shrink from 1 to 0. Any other value
            // makes it grow from 0 to 1.
            p.Scale = p.property[5] == 1f ? Engine.FP.lerp(1f, 0f, d) : Engine.FP.lerp(0f, 1f, d);
            // Position is set outright each update rather than added to, so any other movement is
            // overwritten. In the example above, d=0.5 gives (105, 50).
            p.Position = Engine.FP.lerp(new Vector2(p.property[0], p.property[1]) + new Vector2(
                (float)Math.Cos((double)(p.property[3] * -0.017453292f)) * p.property[2],
                (float)Math.Sin((double)(p.property[3] * -0.017453292f)) * p.property[2]), new Vector2(p.property[0], p.property[1]), d);
            if (p.t > duration)
            {
                p.removed = true;
            }
        };
        /// <summary>
        /// Swirls the particle around StartPosition. The angle and the radius both grow with t,
        /// while the particle chases that moving target point.
        /// </summary>
        private static Engine.graphics.Emitter.particleDelegate smokeMediumUpdate = delegate (Engine.graphics.Particle p)
        {
            if (p.t == 0f)
            {
                // Shifts the start 4 pixels below the given y.
                p.MoveAll(p.property[0], p.property[1] + 4);
                p.anim.centerAll();
                // Randomizes the base radius once. FP.rand receives the slot value cast to uint
                // and adds its result.
                p.property[2] = (p.property[2] + (float)Engine.FP.rand((uint)p.property[2]));
                // Flipping the sign mirrors the starting angle across the x axis. num is still
                // added below, so the swirl turns the same way in both cases.
                p.property[3] *= (float)Engine.FP.choose<int>(new int[] { -1, 1 });
            }
            // At t=20, num is 1.4, so 1.4 radians are added to the angle and 1.4 to the radius.
            float num = p.t * 0.07f;
            float x = p.StartPosition.X + (float)Math.Cos((double)(p.property[3] * -0.017453292f + num)) * (p.property[2] + num);
            float y = p.StartPosition.Y + (float)Math.Sin((double)(p.property[3] * -0.017453292f + num)) * (p.property[2] + num);
            // The lerp factor is t × 0.025. It is 0.5 at t=20 and reaches 1 at t=40, where the
            // particle lands on the target.
            p.Position = NowherePatrol.Engine.FP.lerp(p.Position, new Vector2(x, y), p.t * 0.1f / 4f);
            if (p.t >= 60f)
            {
                p.removed = true;
            }
        };
        /// <summary>
        /// Stays where it was placed and is removed once t exceeds 30.
        /// </summary>
        private static Engine.graphics.Emitter.particleDelegate hitPuffUpdate = delegate (Engine.graphics.Particle p)
        {
            if (p.t == 0f)
            {
                p.Position = new Vector2(p.property[0], p.property[1]);
                p.anim.centerOrigin();
            }
            if (p.t > 30f)
                p.removed = true;
        };
        private static Engine.graphics.Emitter.particleDelegate slashUpdate = delegate (Engine.graphics.Particle p)
        {
            if (p.t == 0f)
            {
                p.Position = new Vector2(
                    p.property[0], 
                    p.property[1]);
                    // Gives each particle a random orientation from FP.rand(360).
                    p.Angle = Engine.FP.rand(360);
                    p.anim.centerOrigin();
            }
            if (p.t > 30f)
                p.removed = true;
        };

        /// <summary>
        /// Unlike the other placement branches, this one casts x and y to int, which truncates
        /// toward zero.
        /// </summary>
        private static Engine.graphics.Emitter.particleDelegate spinUpdate = delegate (Engine.graphics.Particle p)
        {
            if (p.t == 0f)
            {
                p.Position = new Vector2((int)p.property[0], (int)p.property[1]);
                p.Angle = NowherePatrol.Engine.FP.rand(360);
                p.anim.centerOrigin();
            }
            if (p.t > 30f)
                p.removed = true;
        };

        //Private BulletSpark
        private static Engine.graphics.Emitter.particleDelegate bulletSparkUpdate = delegate (Engine.graphics.Particle p)
        {
            // The same placement, random angle and 30-tick lifetime as slashUpdate.
            if (p.t == 0f)
            {
                p.Position = new Vector2(
                    p.property[0],
                    p.property[1]);
                p.Angle = NowherePatrol.Engine.FP.rand(360);
                p.anim.centerOrigin();
            }
            if (p.t > 30f)
                p.removed = true;
        };

        /// <summary>
        /// property[2] equal to 1 tints the particle pink. After setup, each update turns it 1
        /// degree, lifts it 1 pixel and shrinks it.
        /// </summary>
        private static Engine.graphics.Emitter.particleDelegate chargeUpdate = delegate (Engine.graphics.Particle p)
        {
            if (p.t == 0f)
            {
                p.Position = new Vector2(
                    p.property[0],
                    p.property[1]);
                p.Angle = Engine.FP.rand(360);
                p.anim.centerOrigin();
                p.Scale = 0.5f;
                if (p.property[2] == 1f)
                    p.Color = Color.Pink;
            }
            p.Angle += 1f;
            p.Position -= new Vector2(0f, 1f);
            // Starting from 0.5 at 0.02 per update, the scale reaches 0 after 25 updates, before
            // removal after t passes 30.
            p.Scale = NowherePatrol.Engine.FP.approach(p.Scale, 0f, 0.02f);
            if (p.t > 30f)
                p.removed = true;
        };
        /// <summary>
        /// Uses seven slots. Slots 0 and 1 are the start. Slot 2 scales the x step and slot 3
        /// scales the y step, and both fade to 0 by t = property[6]. Slot 4 is the current heading
        /// in degrees and slot 5 is its target.
        /// </summary>
        private static Engine.graphics.Emitter.particleDelegate angleTwistUpdate = delegate (Engine.graphics.Particle pa)
        {
            if (pa.t == 0f)
            {
                pa.Position = new Vector2(pa.property[0], pa.property[1]);
                pa.anim.centerOrigin();
            }
            float num = pa.property[6];
            float d = pa.t / num;
            float distance = NowherePatrol.Engine.FP.lerp(pa.property[2], 0f, d);
            float angle = NowherePatrol.Engine.FP.lerp(pa.property[3], 0f, d);
            // The approached heading is written back into property[4], so the turn carries across
            // updates. From 0 toward 90 it reaches 10 after ten updates.
            float num4 = pa.property[4] = NowherePatrol.Engine.FP.approach(pa.property[4], pa.property[5], 1f);
            // The x and y components take separate fading magnitudes, so unequal property[2] and
            // property[3] stretch the path.
            pa.Position += new Vector2((float)Math.Cos((double)((float)num4 * -0.017453292f)) * distance, (float)Math.Sin((double)((float)num4 * -0.017453292f)) * angle);
            if (pa.t >= num)
            {
                pa.removed = true;
            }
        };

        /// <summary>
        /// Builds the particle templates first, then the animations. The animation arguments are:
        /// sheet, frame list, speed, sheet region, cell width and height, a flag, null and -1.
        /// </summary>
        public FX()
        {

            Smoke = new Engine.graphics.Particle(smokeUpdate);

            Angular = new Engine.graphics.Particle(angularUpdate);

            // Frame and Smoke share smokeUpdate, and FrameAnim and Angular share angularUpdate, so
            // they move alike.
            Frame = new Engine.graphics.Particle(smokeUpdate);

            FrameAnim = new Engine.graphics.Particle(angularUpdate);

            Shrink = new Engine.graphics.Particle(shrinkUpdate);

            ReverseShrink = new Engine.graphics.Particle(reverseShrinkUpdate);

            SmokeMedium = new Engine.graphics.Particle(smokeMediumUpdate);

            // The 224×32 region divides into seven 32×32 cells, but this frame list uses only
            // cells 0 to 3.
            SmokeMediumAnim = new Engine.graphics.Animation(
                                        Global.EffectSheet1, 
                                        Engine.FP.array<int>(new int[]
                                        {
                                            0,
                                            0,
                                            1,
                                            1,
                                            2,
                                            3,
                                            -1
                                        }), 
                                        20f,
                                        new Rectangle(96, 64, 224, 32), 32, 32, false, null, -1);

            HitPuff = new Engine.graphics.Particle(hitPuffUpdate);

            // The 192×64 region divides into three 64×64 cells, matching indices 0 to 2.
            HitPuffAnim = new Engine.graphics.Animation(Global.EffectSheet1, NowherePatrol.Engine.FP.array<int>(
                new int[]
                {
                    0,
                    1,
                    2,
                    -1
                }), 30f, new Rectangle(0, 128, 192, 64), 64, 64, false, null, -1);

            Slash = new Engine.graphics.Particle(slashUpdate);

            SlashAnim = new Engine.graphics.Animation(Global.EffectSheet1, NowherePatrol.Engine.FP.array<int>(new int[]
                {
                    -1,
                    0,
                    1,
                    2,
                    3,
                    4,
                    -1
                }), 45f, new Rectangle(0, 384, 320, 64), 64, 64, false, null, -1);
            // SlashAnim is the only animation here given Lighten blending outside the two warning
            // animations.
            SlashAnim.blend = PSBlendState.Lighten;

            BulletSpark = new Engine.graphics.Particle(bulletSparkUpdate);

            // The 224×32 region yields seven 32×32 cells, matching indices 0 to 6, with -1 entries
            // between them.
            BulletSparkAnim = new Engine.graphics.Animation(Global.EffectSheet1, NowherePatrol.Engine.FP.array<int>(new int[]
                {
                    -1,
                    0,
                    1,
                    -1,
                    2,
                    -1,
                    3,
                    -1,
                    4,
                    -1,
                    5,
                    6,
                    -1
                }), 60f, new Rectangle(0, 96, 224, 32), 32, 32, false, null, -1);

            Charge = new Engine.graphics.Particle(chargeUpdate);

            AngleTwist = new Engine.graphics.Particle(angleTwistUpdate);

            // The property array has three slots, matching the indices the inline delegate reads.
            // Slot 2 is used directly as the angle, and the lifetime is 60.
            DashBurst = new Engine.graphics.Particle(
                new float[3], 
                Global.EffectSheet1,
                delegate (Engine.graphics.Particle p)
                {
                    if (p.t == 0f)
                    {
                        // Uses MoveAll, as smokeMediumUpdate does, rather than setting Position.
                        p.MoveAll(p.property[0], p.property[1]);
                        p.Angle = p.property[2];
                        p.anim.centerOrigin();
                    }
                    if (p.t >= 60f)
                        p.removed = true;
                },
                DashBurstAnim = new Engine.graphics.Animation(
                    Engine.FP.array<int>(new int[]
                    {
                        0,
                        1,
                        -1,
                        2,
                        3,
                        -1
                    }), 
                    30f, new Rectangle(256, 64, 128, 32), 32, 32, false, null, -1));

            // The 112×16 region divides into seven 16×16 cells, matching indices 0 to 6.
            SmokeSlowAnim = new Engine.graphics.Animation(Global.EffectSheet1,
                Engine.FP.array<int>(new int[] { 
                    0,
                    1,
                    2,
                    3,
                    4,
                    5,
                    6,
                    -1
                }), 15f, new Rectangle(0, 48, 112, 16), 16, 16, false, null, -1);


            SmokeAnim = new Engine.graphics.Animation(Global.EffectSheet1,
                Engine.FP.array<int>(new int[] {
                    0,
                    1,
                    2,
                    3,
                    4,
                    5,
                    6,
                    -1
                }), 30f, new Rectangle(0, 48, 112, 16), 16, 16, false, null, -1);

            // The 64×64 region is a single cell, so both entries show the same image.
            ChargeAnim = new Engine.graphics.Animation(Global.EffectSheet1,
                Engine.FP.array<int>(new int[] {
                    0,
                    0
                }), 60f, new Rectangle(0, 320, 64, 64), 64, 64, false, null, -1);

            // Alternates cell 0 with -1 entries.
            ChargeFlashAnim = new Engine.graphics.Animation(Global.EffectSheet1,
                Engine.FP.array<int>(new int[] { 
                    0,
                    -1,
                    0,
                    -1
                }), 60f, new Rectangle(0, 256, 64, 64), 64, 64, false, null, -1);

            SmokeShortAnim = new Engine.graphics.Animation(Global.EffectSheet1,
                Engine.FP.array<int>(new int[] { 0, 1, 2, -1 }), 30f, new Rectangle(256, 32, 96, 32), 32, 32, false, null, -1);

            // The 32×64 region with 32×32 cells stacks two cells vertically, indices 0 and 1.
            // FlashRepeatAnim and Glowing read the same region.
            FlashAnim = new Engine.graphics.Animation(Global.EffectSheet1, Engine.FP.array<int>(
                new int[] 
                { 
                    0,
                    1,
                    -1,
                    0,
                    -1,
                    1,
                    -1,
                }), 30f, new Rectangle(64, 192, 32, 64), 32, 32, false, null, -1);


            // Same region as FlashAnim, but with the flag set to true. That flag is also true for
            // Glowing, TinyFlashAnim, MedFlashAnim and both warning animations, and false for all
            // the others.
            FlashRepeatAnim = new Engine.graphics.Animation(Global.EffectSheet1, Engine.FP.array<int>(
                new int[] 
                { 
                    0,
                    -1,
                    1,
                    -1
                }), 30f, new Rectangle(64, 192, 32, 64), 32, 32, true, null, -1);


            // A steady two-cell glow on the flash cells, looping.
            Glowing = new Engine.graphics.Animation(Global.EffectSheet1, Engine.FP.array<int>(new int[] { 0, 1 }),
                30f, new Rectangle(64, 192, 32, 64), 32, 32, true, null, -1);

            // TinyFlashAnim and MedFlashAnim differ only in the region's y: 208 here and 192 for
            // MedFlashAnim.
            TinyFlashAnim = new Engine.graphics.Animation(Global.EffectSheet1, Engine.FP.array<int>(new int[]
                {
                    0,
                    -1,
                    0,
                    -1
                }), 60f, new Rectangle(96, 208, 16, 16), 16, 16, true, null, -1);


            MedFlashAnim = new Engine.graphics.Animation(Global.EffectSheet1, Engine.FP.array<int>(new int[] 
                { 
                    0,
                    -1,
                    0,
                    -1
                }), 60f, new Rectangle(96, 192, 16, 16), 16, 16, true, null, -1);

            // The 64×32 region holds two side-by-side cells, while WarningSmallAnim's 16×32 region
            // holds two stacked 16×16 cells. Both play the same frame list.
            WarningBigAnim = new Engine.graphics.Animation(Global.EffectSheet1, Engine.FP.array<int>(
                new int[] 
                { 
                    0,
                    0,
                    -1,
                    1,
                    1,
                    -1
                }), 45f, new Rectangle(128, 192, 64, 32), 32, 32, true, null, -1);


            WarningSmallAnim = new Engine.graphics.Animation(Global.EffectSheet1, Engine.FP.array<int>(new int[]
                {
                    0,
                    0,
                    -1,
                    1,                     
                    1,
                    -1
                }), 45f, new Rectangle(112, 192, 16, 32), 16, 16, true, null, -1);

            // This chained assignment gives both warning animations Lighten blending in one
            // statement.
            WarningBigAnim.blend = WarningSmallAnim.blend = PSBlendState.Lighten;

            // The only animation taken from EffectSheet2. Its 384×192 region with 64×64 cells
            // gives 6 × 3 = 18 cells, matching indices 0 to 17.
            StrangeMatterAnim = new Engine.graphics.Animation(Global.EffectSheet2, 
                Engine.FP.array<int>(new int[] { 
                    -1,
                    0,
                    1,
                    2,
                    3,
                    4,
                    5,
                    6,
                    7,
                    8,
                    9,
                    10,
                    11,
                    12,
                    13,
                    14,
                    15,
                    16,
                    17,
                    -1
                }), 60f, new Rectangle(0, 256, 384, 192), 64, 64, false, null, -1);
        }

    }
}
