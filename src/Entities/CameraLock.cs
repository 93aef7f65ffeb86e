/*
 * Moves a camera-lock region to scroll a looping level, wrapping ground and tiles so the terrain
 * repeats under the view. Once added, the lock reads its lock and loop settings from level
 * properties and moves itself to the end of the world's update list. Each update then advances it
 * by speed and shifts the scene and quad-tree bounds with it. It then moves each cached Ground and
 * tile to the repeat just ahead of it, horizontally for a Level loop and vertically for a Local
 * loop, while the static loopOffset totals the distance travelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NowherePatrol.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using Microsoft.Xna.Framework.Content;

namespace NowherePatrol.Entities
{
    public class CameraLock : MovingPlatform
    {
        public LoopType loop = LoopType.None;
        public bool LockX, LockY;
        private List<Entity> loopedEntity = new List<Entity>();
        private Rectangle OriginalBounds = Rectangle.Empty;
        /// <summary>
        /// Shared by all instances; each new lock resets it to zero.
        /// </summary>
        public static Vector2 loopOffset = new Vector2();
        /// <summary>
        /// -999 marks no override; the loop then uses 0.5 across or 0 down.
        /// </summary>
        public float newspdx = -999, newspdy = -999;

        public CameraLock(float x, float y) : base(x, y)
        {
            loopOffset = Vector2.Zero;
            offset = false;
            type = CollideType.camera;
            time = 600;
            DEBUGDRAWOVERRIDE = false;
        }

        public override void added()
        {
            base.added();
            // The lock covers its level rectangle: the player finds it by collision, bosses read its size.
            setHitbox(levelWidth, levelHeight);
            // bool.Parse throws unless both values read true or false; Loop is optional but must
            // name a LoopType member.
            LockX = bool.Parse(property["Lock X"]);
            LockY = bool.Parse(property["Lock Y"]);
            if (property.ContainsKey("Loop"))
            {
                loop = (LoopType)Enum.Parse(typeof(LoopType), property["Loop"]);
            }
            // Removing and re-adding places the lock at the end of _update.
            _world._update.Remove(this);
            _world._update.Add(this);
        }

        public override void update()
        {
            base.update();
            debugDraw = false;
            // Scene bounds as they were on the first update, before any looping moves them.
            if (OriginalBounds == Rectangle.Empty)
                OriginalBounds = Game1.scene.bounds;

            if (loop == LoopType.Level)
            {
                Pathline = null;
                if (newspdx != -999)
                    speed.X = newspdx;
                else
                    speed.X = 0.5f;
                Global.AmbientSpeed = speed.X;
                // Death or victory zeroes every ambient speed; since speed.X is reset above on
                // each frame, this must happen every frame to keep the scroll stopped.
                if (Scene.player != null && (Scene.player.death || Scene.player.state == Act.victory))
                    speed.X = Bullet.ambientspeed = Scene.player.ambientspeed = Global.AmbientSpeed = 0;

                if (loop == LoopType.Level)
                {
                    // The bounds origin moves with the lock by the distance it has travelled from
                    // its start, and the quad tree gets the same rectangle so queries cover the
                    // shifted area.
                    Game1.scene.bounds = FP.getRect(x - startX, y - startY, Game1.cam.LevelWidth, Game1.cam.LevelHeight);
                    Game1.scene.QuadTree.bounds = Game1.scene.bounds;
                    loopOffset += speed;
                    Position += speed;
                    // The view's edges hold the player inside the lock: the wrapped ground lies
                    // only under the view, and the camera keeps to the lock while the player touches it.
                    if (LockX && Scene.player != null) Scene.player.x = FP.clamp(Scene.player.x, x + Scene.player.halfWidth, x + levelWidth - Scene.player.halfWidth);
                    Camera.RestrainCameraToLevelBoundary = false;
                    // Filled on the first looping update and then reused; Ground or TileContainer
                    // entities added later are not wrapped.
                    if (loopedEntity.Count == 0) loopedEntity = FP.world._update.Where(e => e is Ground || e is TileContainer).ToList();

                    foreach (Entity e in loopedEntity)
                    {
                        Entity entity = e;
                        float loopOffset = Game1.cam.LevelWidth;
                        if (entity is Ground)
                        {
                            // Moves the ground to its nearest repeat ahead of the lock's far edge;
                            // e.g. level width 1000, startX 200, lock x 1150 and levelWidth 320
                            // give floor(1270/1000) = 1, so x becomes 1200.
                            entity.x = (float)(entity.startX + loopOffset * Math.Floor(((x - entity.startX + levelWidth) / loopOffset)));
                        }
                        else if (entity is TileContainer)
                        {
                            TileContainer tile = entity as TileContainer;

                            foreach (var tileO in tile.tiles)
                            {
                                TileObject tO = tileO;
                                // Tiles use the same step, but the lock position is first reduced
                                // by the camera's uncentered X times the layer parallax, halved
                                // for parallax at or below zero, so parallax layers wrap at the
                                // place they are drawn.
                                tO.X = (int)(tO.StartX + loopOffset * Math.Floor(((x - tO.StartX - (tile.Parallax.X == 0 ? 0 : (int)(Game1.cam.UnCentered.X * (tile.Parallax.X * (tile.Parallax.X <= 0 ? 0.5f : 1))))) + levelWidth) / loopOffset));
                            }
                        }
                    }
                }
            }
            else if (loop == LoopType.Local)
            {
                // The Local loop moves vertically, with no player clamp and no stop on death or
                // victory.
                if (newspdy != -999)
                    speed.Y = newspdy;
                else
                    speed.Y = 0;
                Global.AmbientSpeedY = speed.Y;

                Game1.scene.bounds = FP.getRect(x - startX, y - startY, Game1.cam.LevelWidth, Game1.cam.LevelHeight);
                Game1.scene.QuadTree.bounds = Game1.scene.bounds;
                loopOffset += speed;
                Position += speed;
                Camera.RestrainCameraToLevelBoundary = false;
                if (loopedEntity.Count == 0) loopedEntity = FP.world._update.Where(e => e is Ground || e is TileContainer).ToList();

                foreach (Entity e in loopedEntity)
                {
                    Entity entity = e;
                    float loopOffset = Game1.cam.LevelHeight;
                    if (entity is Ground)
                    {
                        // Same wrap as the Level branch, stepping by level height.
                        entity.y = (float)(entity.startY + loopOffset * Math.Floor(((y - entity.startY + levelHeight) / loopOffset)));
                    }
                    else if (entity is TileContainer)
                    {
                        TileContainer tile = entity as TileContainer;

                        foreach (var tileO in tile.tiles)
                        {
                            TileObject tO = tileO;
                            tO.Y = (int)(tO.StartY + loopOffset * Math.Floor(((y - tO.StartY - (tile.Parallax.Y == 0 ? 0 : (int)(Game1.cam.UnCentered.Y * (tile.Parallax.Y * (tile.Parallax.Y <= 0 ? 0.5f : 1))))) + levelHeight) / loopOffset));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Left empty, so the lock's own movement never runs the base collision handling.
        /// </summary>
        protected override void MoveCollided()
        {
        }
    }
}
