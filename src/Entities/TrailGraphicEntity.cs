/*
 * Draws a segmented, worm-like trail behind a moving entity. update records the entity's position
 * into a capped history list and places each WormLink entity a fixed number of samples back along
 * that history. render then walks the links in order, angling each segment toward its predecessor
 * and optionally stitching it to the previous segment. It reuses one middle quad for every inner
 * segment and an end quad for the last. Links are separate world entities, so wormCount changes,
 * the constructors and destroy add or remove them in FP.world alongside wormList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NowherePatrol.Engine;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine.graphics;
using Microsoft.Xna.Framework.Content;

namespace NowherePatrol.Entities
{
    public class TrailGraphicEntity : Entity
    {
        private int _wormCount = 2;
        public int wormCount
        {
            get
            {
                return _wormCount;
            }
            set
            {
                // Unchanged values and values below 2 are ignored, so the setter never takes the
                // trail below two links.
                if (_wormCount == value || value < 2)
                    return;
                int i;
                // Shrinking removes the tail links from both the world and the list; going from 5
                // to 3 removes indices 3 and 4.
                if (_wormCount > value)
                {
                    i = value;
                    for (; i < _wormCount; i++)
                    {
                        FP.world.remove(wormList[i]);
                    }
                    wormList.RemoveRange(value, _wormCount - value);
                    _wormCount = value;
                }
                else
                {
                    // New links start at the trail entity's current position and are moved onto
                    // the history by the next update.
                    i = 0;
                    for (; i < (value - _wormCount); i++)
                    {
                        WormLink wl = new WormLink(this.x, this.y);
                        FP.world.add(wl);
                        wormList.Add(wl);
                    }
                    _wormCount = value;
                }
            }
        }
        public bool remove = false;
        #region life
        public Quad img;
        public Quad middle;
        public Quad end, alt;
        public int altMod = -1;
        public int altID = -1;
        public List<int> shaders = new List<int>();
        public Effect middleShader, altShader;

        public bool mergeQuads = true;

        /// <summary>
        /// Recorded positions, oldest first and newest last, capped at 256 entries in update.
        /// </summary>
        public List<Vector2> positionList = new List<Vector2>();
        public List<WormLink> wormList = new List<WormLink>();
        /// <summary>
        /// Spacing between consecutive links, counted in recorded samples.
        /// </summary>
        public int stretch = 4;
        private float t = 0;
        public bool StopCheck = true;
        /// <summary>
        /// Shifts every link a further stretchfactor*stretch samples back along the history.
        /// </summary>
        public int stretchfactor = 0;
        #endregion

        public TrailGraphicEntity(float x, float y)
            : base(x, y)
        {
            // Creates the two starting links and adds them to FP.world, so a world must already
            // exist when a trail is constructed.
            for (int i = 0; i < wormCount; i++)
            {
                wormList.Add(new WormLink(x, y));
                FP.world.add(wormList[i]);
            }
        }

        /// <summary>
        /// Cuts a horizontal strip of the texture into three equal columns: the rightmost becomes
        /// the head, the centre one the middle segment and the leftmost the end, each with its
        /// origin at its centre. With width 96 each quad is 32 wide and samples x+64, x+32 and x; a
        /// width not divisible by three leaves the leftover pixels unused.
        /// </summary>
        public static void InitializeTrailQuads(int x, int y, int width, int height, ref Texture2D tex, ref Quad head, ref Quad middle, ref Quad end)
        {
            int quad_width = (int)(width / 3f);
            head = new Quad(tex, quad_width, height, new Vector3(quad_width / 2, height / 2, 0))
            {
                UVPoints = Quad.PixelToUV(new Rectangle(x + quad_width * 2, y, quad_width, height), tex.Width, tex.Height)
            };
            middle = new Quad(tex, quad_width, height, new Vector3(quad_width / 2, height / 2, 0))
            {
                UVPoints = Quad.PixelToUV(new Rectangle(x + quad_width, y, quad_width, height), tex.Width, tex.Height)
            };
            end = new Quad(tex, quad_width, height, new Vector3(quad_width / 2, height / 2, 0))
            {
                UVPoints = Quad.PixelToUV(new Rectangle(x, y, quad_width, height), tex.Width, tex.Height)
            };
        }

        public TrailGraphicEntity(float x, float y, Quad head, Quad middle, Quad alt, Quad end) : this(x, y, head, middle, end)
        {
            this.alt = alt;
        }

        public TrailGraphicEntity(float x, float y, Quad head, Quad middle, Quad end) : this(x, y)
        {
            img = head;
            this.middle = middle;
            this.end = end;

            // Only the head is added as an ordinary graphic; render draws middle and end itself
            // for each link.
            addGraphic(img);
        }
        // methods
        public void copy(Vector3[] from, Vector3[] to)
        {
            // Copies to.Length elements, so from must be at least as long as to.
            Array.Copy(from, to, to.Length);
        }
        public override void render(SpriteBatch spritebatch)
        {
            if (visible == false)
            {
                img.x = middle.x = end.x = x;
                img.y = middle.y = end.y = y;
            }
            img.x = x;
            img.y = y;

            // Segments are only drawn once at least two positions have been recorded.
            if (positionList.Count > 1)
            {
                // The whole pass runs twice, so each segment is rendered twice per frame.
                for (int n = 0; n < 2; n++)
                {
                    // calculate angle towards the first worm
                    img.angle = FP.angle(x, y, wormList[wormList.Count > 2 ? 1 : 0].x, wormList[wormList.Count > 2 ? 1 : 0].y) % 360;

                    // correct for direction quad is facing
                    img.angle -= 180;

                    // refill vertices with updated angle
                    img.FillVertices();

                    // initialize storage variables
                    Vector3[] oldpoints = new Vector3[4], tp = new Vector3[4];

                    for (int j = 0; j < 4; j++)
                    {
                        oldpoints[j] = new Vector3();
                        tp[j] = new Vector3();
                    }

                    // s is the quad being placed: the shared middle quad for every link but the
                    // last, where end first inherits middle's points, angle and position.
                    Quad s = null;

                    for (int j = 0; j < wormList.Count; j++)
                    {
                        if (s == null)
                            s = middle;
                        if (j == wormList.Count - 1)
                        {
                            end.Points = s.Points;
                            end.angle = s.angle;
                            end.x = s.x; end.y = s.y;
                            s = end;
                        }

                        #region middle

                        WormLink v = wormList[j];
                        v.layer = this.layer + 1;
                        // The predecessor is the trail entity itself for the first link and the
                        // previous link otherwise; the segment is angled toward it.
                        Vector2 p = j - 1 == -1 ? new Vector2(x, y) : new Vector2(wormList[j - 1].x, wormList[j - 1].y);

                        // Must be captured before s is moved: middle still holds the previous
                        // segment's corners, or the head's for the first link, and the merge below
                        // needs them.
                        oldpoints = j - 1 != -1 ? FP.array(new Vector3[]{
                        middle.UpperLeftVertex,
                        middle.UpperRightVertex,
                        middle.LowerRightVertex,
                        middle.LowerLeftVertex
                        }) : FP.array(new Vector3[]{
                        img.UpperLeftVertex,
                        img.UpperRightVertex,
                        img.LowerRightVertex,
                        img.LowerLeftVertex
                        });  // store this
                        copy(j - 1 == -1 ? img.AnglePoints : s.AnglePoints, tp);

                        // calculate the new quad
                        s.MoveTo(new Vector3(v.x, v.y, 0));
                        s.angle = FP.angle(v.x, v.y, p.X, p.Y) % 360;
                        s.FillVertices();

                        if (mergeQuads)
                        {
                            // merge new quad with our old one
                            s.AnglePoints[1] = s.AnglePoints[2] = Vector3.Zero;
                            // The new segment's right edge is pinned to the previous segment's
                            // upper-left and lower-left corners, so consecutive segments join
                            // without gaps; with mergeQuads off each keeps its own rectangle.
                            s.UpperRightVertex = oldpoints[0];
                            s.LowerRightVertex = oldpoints[3];
                        }
                        #endregion
                        s.render(spritebatch);
                    }
                }
            }
            base.render(spritebatch);
        }
        public void destroy()
        {
            // Links are separate world entities, so they are removed together with the trail
            // itself.
            foreach (WormLink w in wormList)
            {
                FP.world.remove(w);
            }
            FP.world.remove(this);
        }
        public override void update()
        {
            t += Game1.delta;
            if (t > 0.016667f)
                t -= 0.016667f;
            // update keeps running after destroy, so this frame still moves the links and may
            // record a position.
            if (remove)
            {
                destroy();
            }

            if (positionList.Count > 1)
            {
                for (int i = 0; i < wormList.Count; i++)
                {
                    // The temporary increment makes the offset use i+1, so link k sits
                    // (k+1+stretchfactor)*stretch samples behind the newest. With 100 samples,
                    // stretch 4 and stretchfactor 0, link 0 reads index 95 and link 1 reads 91.
                    // Links reaching past the start clamp to index 0.
                    i++;
                    int pos = (int)FP.clamp(positionList.Count - 1 - ((i + stretchfactor) * stretch), 0, positionList.Count - 1);
                    i--;
                    wormList[i].x = positionList[pos].X;
                    wormList[i].y = positionList[pos].Y;
                }
            }
            // With StopCheck on, a sample is taken only on updates where FP.world.TICK is set;
            // with it off, every update samples.
            if (StopCheck && FP.world.TICK || !StopCheck)
            {
                if (positionList.Count > 2)
                {
                    int i = positionList.Count - 1;
                    Vector2 v = new Vector2(x, y);
                    if (StopCheck)
                    {
                        // Once more than two samples exist, a stationary entity adds no
                        // duplicates, so the links stay spread out instead of collapsing onto it.
                        if (v != positionList[i])
                        {
                            positionList.Add(new Vector2(x, y));
                        }
                    }
                    else
                    {
                        positionList.Add(new Vector2(x, y));
                    }
                }
                else
                {
                    positionList.Add(new Vector2(x, y));
                }
                // Dropping the oldest sample caps the history at 256, which also limits how far
                // back the links can trail.
                if (positionList.Count > 256)
                {
                    positionList.RemoveAt(0);
                }
            }
        }
    }
}
