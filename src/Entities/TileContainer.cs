/*
 * Draws a layer of tiles cut from one tileset texture and builds such layers from scene XML.
 * loadXML reads the layer's blend mode, camera-follow, parallax and looping attributes and
 * collects "object" children into TileObject records. For each nested "layer" child it creates,
 * loads and adds a separate TileContainer to the world. render then draws each tile's clip
 * rectangle at its position, shifted by camera follow and parallax, inside a sprite batch
 * restarted with this layer's blend state.
 */
namespace NowherePatrol.Entities {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Key = Microsoft.Xna.Framework.Input.Keys;

    using Engine;
    using Engine.graphics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System.Xml;

    using XmlAttributeCollection = System.Xml.XmlAttributeCollection;

    public class TileContainer : Entity {
        public Texture2D         source = null;
        /// <summary>
        /// What render draws; stays an empty array until loadXML finds object children.
        /// </summary>
        public TileObject[]      tiles = new TileObject[0];
        public Vector2           Parallax;
        public static string     LEVEL;
        public List<TileObject>  _tiles = new List<TileObject>();

        public BlendState  blend     = Microsoft.Xna.Framework.Graphics.BlendState.Opaque;
        public bool        LoopTexX  = false;
        public bool        LoopTexY  = false;
        public Color       Color     = Color.White;
        public bool        FollowCam = false;

        /// <summary>
        /// Keeps the last backslash-separated segment up to its first dot, so "maps\\forest.png"
        /// loads "graphics/scene/forest".
        /// </summary>
        public TileContainer(string path) {
            string t = path.Split('\\')[path.Split('\\').Count() - 1].Split('.')[0];
            source = Game1.Request<Texture2D>("graphics/scene/" + t);
            this.layer = -4;
        }

        public override void render(SpriteBatch spritebatch) {
            // The world's batch is restarted with this layer's blend state and afterwards
            // restarted with default arguments, which entities drawn later receive.
            FP.world.endbatch();
            FP.world.beginBatch(null, null, this.blend);
            foreach (var tile in this.tiles) {
                
                int X = tile.X;
                int Y = tile.Y;

                int width  = tile.clipRect.Width;
                int twidth = width;
                
                // Adding the camera offset keeps the tile at the same screen position as the
                // camera moves.
                if (this.FollowCam) {
                    X += (int)Game1.cam.UnCentered.X;
                    Y += (int)Game1.cam.UnCentered.Y;
                }

                // The camera position is scaled by the parallax factor, and negative factors are
                // halved: with factor -0.4 and camera X 100 the offset is 100 × -0.2 = -20 px.
                X += this.Parallax.X == 0 ? 0 : (int)(Game1.cam.UnCentered.X * (this.Parallax.X * (this.Parallax.X <= 0 ? .5f : 1)));
                Y += this.Parallax.Y == 0 ? 0 : (int)(Game1.cam.UnCentered.Y * (this.Parallax.Y * (this.Parallax.Y <= 0 ? .5f : 1)));

                // Rounds the width down to a whole number of tile widths that fit the level width:
                // level 1000 and tile 64 give 15 × 64 = 960. The source clip is widened to match
                // for this draw only.
                if (this.LoopTexX == true) {
                    float l = (float)(Game1.cam.LevelWidth);
                    width = (int)Math.Floor(l / twidth) * twidth;
                    tile.clipRect.Width = width;
                }
                
                spritebatch.Draw(source, new Rectangle(X, Y, width, tile.clipRect.Height), tile.clipRect, this.Color);
                // TileObject is a class, so the widened clip would persist in tiles unless
                // restored here.
                tile.clipRect.Width = twidth;
            }
            FP.world.endbatch();
            FP.world.beginBatch(null, null, null);
        }

        public void loadXML(XmlNode node, string xml) {
            node.InnerText = "";
            // Clearing the node and then assigning InnerXml replaces its children with those
            // parsed from xml.
            node.InnerXml  = xml;

            var dict = Scene.Node2Dict(node.Attributes);

            // Unknown or absent blend names keep the Opaque default.
            if (dict.ContainsKey("Blend_Mode")) { 
                try {
                    switch (dict["Blend_Mode"]) {
                        case "none":
                            this.blend = BlendState.NonPremultiplied; break;

                        case "Multiply":
                            this.blend = PSBlendState.Multiply; break;

                        case "Screen":
                            this.blend = PSBlendState.Screen; break;

                        case "Darken":
                            this.blend = PSBlendState.Darken; break;

                        case "Lighten":
                            this.blend = PSBlendState.Lighten; break;

                        case "LinearDodge":
                            this.blend = PSBlendState.LinearDodge; break;

                        case "LinearBurn":
                            this.blend = PSBlendState.LinearBurn; break;
                    }

                    // Everything in this try shares one empty catch, so a missing key or bad value
                    // stops at that point and leaves the later settings at their defaults.
                    if (dict.ContainsKey("Follow_Camera")) this.FollowCam = bool.Parse(dict["Follow_Camera"]);

                    // Percent to factor is (p − 50) × 0.01 × −2: 50% gives 0, 100% gives −1, 0%
                    // gives 1, and 75% gives −0.5.
                    this.Parallax = new Vector2((int.Parse(dict["X_Parallax"].Split('%')[0]) - 50) * 0.01f * -2, (int.Parse(dict["Y_Parallax"].Split('%')[0]) - 50) * 0.01f * -2);
                    Console.WriteLine(this.Parallax);
                    this.LoopTexX = bool.Parse(dict["Loop_Texture_X"]);
                    this.LoopTexY = bool.Parse(dict["Loop_Texture_Y"]);
                } catch {

                }

            }


            foreach (XmlNode chil0 in node.ChildNodes) {
                dict = Scene.Node2Dict(chil0.Attributes);

                if (chil0.Name == "object") { 
                    // Object children need x, y, clipX, clipY, clipWidth and clipHeight; a missing
                    // one throws here, outside the try.
                    this._tiles.Add(new TileObject(int.Parse(dict["x"]), int.Parse(dict["y"]), new Rectangle(int.Parse(dict["clipX"]), int.Parse(dict["clipY"]), int.Parse(dict["clipWidth"]), int.Parse(dict["clipHeight"]))));
                } else if (chil0.Name == "layer") {
                    Console.WriteLine("layer");
                    // The tileset attribute is a key into Scene.tilesets for the texture path. The
                    // shared Scene.layerstack then advances by Scene.baselayer, and each nested
                    // layer takes the new value.
                    TileContainer c = new TileContainer(Scene.tilesets[dict["tileset"]]);
                    c.loadXML(chil0, chil0.InnerXml);
                    FP.world.add(c);
                    c.layer = Scene.layerstack = Scene.layerstack + Scene.baselayer;
                }
            }

            // The array is copied only when objects were found; otherwise tiles stays empty and
            // _tiles keeps its list.
            if (this._tiles.Count > 0) {
                this.tiles = this._tiles.ToArray();
                this._tiles = null;
            }
        }
    }

    /// <summary>
    /// A tile's drawing position, a copy of its starting position, and its source rectangle within
    /// the tileset texture.
    /// </summary>
    public class TileObject {
        public int X;
        public int Y;

        public int StartX;
        public int StartY;

        public Rectangle clipRect;

        public TileObject(int X, int Y, Rectangle clipRect) {
            this.X = this.StartX = X;
            this.Y = this.StartY = Y;

            this.clipRect = clipRect;
        }
    }
}
