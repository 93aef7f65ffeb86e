/*
 * Draws a per-level leaderboard overlay and the main menu's scrolling background. DrawLeaderboard
 * reads the level from main.value and picks a record list: local records when selectedboard is 0
 * or 1, the global time list for 3 or the global score list for 2. It fades the overlay with tt,
 * lays out the menu items so their hit areas match the drawn labels, then draws eight ranked rows.
 * MenuScript.Update advances its timer, the current button and the menu text; DrawMainMenu draws
 * the map background only in the "menus" room.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;

namespace NowherePatrol{
    public partial class LiteScripts:Script{

        private sealed partial class LeaderboardState{

            public void DrawLeaderboard(SpriteBatch T){
                // Level 0 stands for the combined "Total" board; any other value indexes
                // Global.LevelList.
                level = (int)main.value;
                // Boards 2 and 3 replace Record inside the row loop below, so this local list only
                // applies to boards 0 and 1.
                if (selectedboard <= 1)
                    Record = Global.LevelList[level].Record;
                if (!close) {
                    // tt rises at 4 per second, so a full fade-in takes about a quarter second
                    // before it is held at 1.
                    if (tt >= 1) tt = 1; else tt += World.Elapsed * 4f;
                }
                else {
                    // Closing reverses the fade at the same rate.
                    tt -= World.Elapsed * 4f;
                }
                menutext.text = (level == 0 ? "Total" : Global.LevelList[level].SubTitle) + " - leaderboards";
                menutext.GetWidth();
                // The backdrop alpha is tt * 0.75, so the fully faded-in overlay is 75% black.
                Primitives2D.FillRectangle(T, Game1.cam.UnCentered, new Vector2(Game1.WIDTH, Game1.HEIGHT), new Color(Color.Black, tt * 0.75f));
                menutext.alignment = Engine.graphics.Align.center;
                var campos = Game1.cam.UnCentered;
                menutext.x = campos.X + Game1.WIDTH / 2;
                menutext.y = campos.Y;
                // Icons and text share tt as alpha so they fade together with the backdrop.
                charicons.color = minicheevo.color = menutext.color = new Color(Color.White, tt);

                menutext.y += 4;
                int i = 0;
                // Child 0 is the board title; later children show "Refresh" on online boards or
                // the sort direction on local ones.
                foreach (var item in main.children) {
                    if (i == 0) {
                        item.label = (level == 0 ? "Total" : Global.LevelList[level].SubTitle) + " - " + label;
                    }
                    else {
                        if (selectedboard > 1)
                            item.label = "Refresh";
                        else
                            item.label = sort == 1 ? "descending" : "ascending";
                    }
                    menutext.text = item.label;
                    // The offset adds to the previous item's position, so offsets accumulate: from
                    // y = campos.Y + 4, item 0 lands at +4, item 1 at +14 and item 2 at +34.
                    menutext.position += new Vector2(0, 10 * i);
                    menutext.render(T);
                    // The hit box comes from the text just rendered, so selection bounds follow
                    // the label's measured size.
                    item.Position = menutext.position + new Vector2(4, 0);
                    item.width = menutext.width;
                    item.height = menutext.height;
                    i++;
                    // While an online board has no valid LBIndex, only the title is laid out and
                    // the selection is forced onto it, so "Refresh" can't be chosen mid-load.
                    if (i == 1 && selectedboard > 1 && SteamStatsAndAchievements.LBIndex < 0) {
                        main.selected = 0;
                        break;
                    }
                }
                // The Refresh entry gets a selection highlight; other entries get the left/right
                // arrows used for cycling.
                if (selectedboard > 1 && main.selected == 1)
                    renderselected(T, main.selectedChild(), new Vector2(-main.selectedChild().width / 2f - 4, 0));
                else
                    selectionarrows(T, main.selectedChild(), new Vector2(-main.selectedChild().width / 2f, 0), false);
                menutext.DropShadow = true;
                //board
                for (int k = 0; k < 8; k++) {
                    // When an online board isn't ready, each of the eight passes draws the same
                    // centred status message and skips the row.
                    if ((selectedboard == 3 || selectedboard == 2) && (SteamStatsAndAchievements.LBIndex < 0 || !Game1.isSteamRunning)) {
                        menutext.alignment = Engine.graphics.Align.center;
                        menutext.x = campos.X + Game1.HALFWIDTH;
                        menutext.y = campos.Y + Game1.HALFHEIGHT;
                        menutext.text = (Game1.isSteamRunning ? "[wave]Loading...[/]" : "[color=red]Not connected to Steam.[/]");
                        menutext.render(T);
                        continue;
                    }
                    menutext.alignment = Engine.graphics.Align.left;
                    menutext.text = "name";
                    menutext.x = campos.X + 16 + 9;
                    menutext.y = campos.Y + 61 - 30;
                    menutext.render(T);
                    menutext.alignment = Engine.graphics.Align.left;
                    menutext.text = "score";
                    menutext.x = campos.X + 16 + 9 + 100;
                    menutext.y = campos.Y + 61 - 30;
                    menutext.render(T);
                    menutext.alignment = Engine.graphics.Align.left;
                    menutext.text = "time";
                    menutext.x = campos.X + 16 + 9 + 210 + 4;
                    menutext.y = campos.Y + 61 - 30;
                    menutext.render(T);


                    // The global lists are re-read on every row pass rather than once before the
                    // loop.
                    if (selectedboard == 3) {
                        Record = Global.LevelList[level].GlobalRecordTime;
                    }
                    if (selectedboard == 2) {
                        Record = Global.LevelList[level].GlobalRecordScore;
                    }

                    // Rows are 16 pixels apart starting 45 below the camera top: k = 0 sits at
                    // +45, k = 7 at +157.
                    float yy = campos.Y + 61 + 16 * k - 16;
                    leaderboardBG.x = campos.X;
                    leaderboardBG.y = yy;
                    leaderboardBG.render(T);

                    menutext.alignment = Engine.graphics.Align.left;
                    menutext.text = (k + 1).ToString();
                    menutext.x = campos.X + 6;
                    menutext.y = yy + 2;
                    menutext.render(T);
                    // Ranks past the end of Record still draw their background and number but
                    // leave the columns empty.
                    if (k < Record.Count) {
                        var r = Record[k];
                        menutext.alignment = Align.left;
                        if (selectedboard > 1) {
                            // Online rows show the player name and local rows show the character
                            // name, both cut to 8 characters plus "..." when longer; an
                            // 11-character name becomes its first 8 followed by "...".
                            var random = r.name.Substring(0, Math.Min(r.name.Length, 8));
                            if (random != r.name) random += "...";
                            menutext.text = random;
                        }
                        else {
                            var charname = Global.Characters[r.character].Name;
                            var random = charname.Substring(0, Math.Min(charname.Length, 8));
                            if (random != Global.Characters[r.character].Name) random += "...";
                            menutext.text = random;
                        }
                        menutext.x = campos.X + 16 + 9;
                        menutext.y = yy + 2;
                        menutext.render(T);
                        menutext.alignment = Engine.graphics.Align.left;
                        menutext.text = Global.addZero(8, r.score);
                        menutext.x = campos.X + 16 + 9 + 100;
                        menutext.y = yy + 2;
                        menutext.render(T);
                        menutext.alignment = Engine.graphics.Align.left;
                        menutext.text = LevelRecord.TimeString(r.time);
                        menutext.x = campos.X + 16 + 9 + 200;
                        menutext.y = yy + 2;
                        menutext.render(T);
                        charicons.x = campos.X + 288;
                        charicons.y = yy;
                        // Character icons use frames from 0, while weapon icons start at frame 3
                        // in the same sheet.
                        charicons.frame = (r.character);
                        charicons.render(T);
                        charicons.x = campos.X + 288 + 16;
                        charicons.y = yy;
                        charicons.frame = 3 + (r.weapon);
                        charicons.render(T);
                        // The Bonus medal sits at the row top and the Perfect medal 8 pixels below
                        // it, each drawn only when its flag is set.
                        minicheevo.x = campos.X + 296 - 16;
                        minicheevo.y = yy;
                        minicheevo.frame = (0);
                        if (r.cheevos.HasFlag(Cheevo.Bonus))
                            minicheevo.render(T);
                        minicheevo.y = yy + 8;
                        minicheevo.frame = (1);
                        if (r.cheevos.HasFlag(Cheevo.Perfect)) minicheevo.render(T);
                    }
                }
                // Shadow is turned off again so other text drawn with menutext isn't shadowed.
                menutext.DropShadow = false;
            }
        }

        private sealed partial class MenuScript{
            public LiteEntity E;
            public SpriteText menutext;
            public SpriteText bigtext;
            /// <summary>
            /// Accumulated elapsed time, advanced in Update.
            /// </summary>
            public float t;
            public Image worldmapbg;
            public Engine.Entity.RENDER mainmenubg;

            public void Update(object o){
                t += World.Elapsed;
                // Only the button held in Button.Current receives input updates each frame.
                if (Button.Current != null) Button.Current.Update();
                
                menutext.update();
            }

            public void DrawMainMenu(SpriteBatch T){
                if (Scene.LevelRoomName == "menus") {
                    var temp = worldmapbg;
                    temp.x = Game1.cam.UnCentered.X;
                    temp.y = Game1.cam.UnCentered.Y;
                    temp.width = 320;
                    temp.height = 180;
                    temp.clippingRect.Width = 320;
                    temp.clippingRect.Height = 180;
                    // The clip window scrolls down the map at a quarter of Scene.t while staying
                    // 320x180, the size drawn over the camera's top-left corner.
                    temp.clippingRect.Y = (int)(Scene.t * 0.25f);
                    temp.render(T);

                }
            }
        }
    }
}
