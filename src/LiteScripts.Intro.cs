using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Entities;

namespace NowherePatrol
{
    public partial class LiteScripts : Script
    {
        /// <summary>
        /// Named colours used by the results screen, the level select and the ending.
        /// </summary>
        internal static class Palette
        {
            public static readonly Color Gray = new Color(148, 148, 160);
            public static readonly Color Red = new Color(228, 59, 68);
            public static readonly Color WarmBlack = new Color(26, 20, 22);
        }

        /// <summary>
        /// Room "cutscenes": the intro at the start of the game (and after backing out of the
        /// title), the story before a boss rush, and the ending with the credits once the last
        /// entry of the level list is reached or the finale ends badly (as Sound picks the
        /// credits track for this room).
        /// </summary>
        public static void INTRO(Entity _E)
        {
            bool intro = Global.MenuIndex == Entities.MenuState.splash;
            StartCutscene((LiteEntity)_E, intro, !intro && Global.CurrentLevelIndex != 0 && (Global.CurrentLevelIndex == Global.LevelList.Length - 1 || Level.BadEnd()));
        }

        /// <summary>
        /// Room "credits": the ending scene with the credits roll.
        /// </summary>
        public static void CREDITS(Entity _E)
        {
            StartCutscene((LiteEntity)_E, false, true);
        }

        private static void StartCutscene(LiteEntity E, bool intro, bool end)
        {
            LoadCutsceneImages();
            var state = new CutsceneScript();
            E.type = CollideType.reactor;
            E.mask = Polygon.Square(E.levelWidth, E.levelHeight);
            E.debugDraw = false;
            E.layer = Game1.@global.layer;

            state.intro = intro;
            state.end = end;
            state.badend = end && Level.BadEnd();
            state.murky = Global.CharacterIndex == 2;
            state.cam = Game1.cam;
            state.w = Game1.WIDTH;
            state.h = Game1.HEIGHT;
            state.fadet = 1f;
            state.scrollamount = 1f;
            state.se = new SceneEventHandler();
            // Events are added to se after it has run empty (the credits' closing bars), so it keeps
            // its handle.
            state.se.Persistent = true;
            state.re = new SceneEventHandler();
            state.bg = FP.world._update.OfType<TileContainer>().ToArray();

            state.light = new Image(Game1.Request<Texture2D>("graphics/effect/radialgradient"));
            state.light.centerOrigin();
            state.talnevia = new SpriteText(Global.fontQuintet);
            state.talnevia.alignment = Align.center;
            state.talnevia.text = "[size=2]Talnevia[/]";
            state.talnevia.x = Game1.WIDTH / 2;
            state.talnevia.y = -32f;
            state.creditstext = new SpriteText(Global.fontPixelEmulator);
            state.creditstext.visible = false;
            populatecredits(ref state.creditsL, ref state.creditsM, ref state.creditsR, CreditsText());
            state.creditslength = state.creditsM.Length;
            state.endmask = new Image(Game1.foreTarget);
            state.c_endmasktex = Game1.Request<Texture2D>("graphics/entity/cutsceneatlas");
            state.mons = new Animation[]
            {
                new Animation(c_mon, new int[] { 0, 1, 2, 3 }, 6f, new Rectangle(0, 128, 256, 64), 64, 64),
                new Animation(c_mon, new int[] { 2, 3, 0, 1 }, 6f, new Rectangle(0, 128, 256, 64), 64, 64)
            };
            state.mons[0].x = 48f;
            state.mons[1].x = 208f;
            state.mons[0].y = state.mons[1].y = 104f;

            // The ending's backdrop is a cutscene shader entity drawn by hand into the card.
            state.sparkle = new LiteEntity(0f, 0f);
            state.sparkle.label = LiteEntity.MANUAL;
            CUTSCENESHADER(state.sparkle);

            E.Update = state.Update;
            E.Render = state.Draw;

            SceneEventHandler se = state.se;
            if (!end)
            {
                se.AddList(
                    Events.EasyEvent(180, state.StartTitleDrop, state.DropInTitle),
                    Events.EasyEvent(180, state.StartStarfieldCut, state.FadeTitleAndOpenBars),
                    Events.EasyEvent(300, state.StartStarFall, state.FollowFallingStar),
                    Events.EasyEvent(90, state.StartTowerCut, state.RevealTowerAndStar),
                    Events.EasyEvent(60, state.QueueStarPulses, null, state.FlashAndHideMonsters),
                    Events.EasyEvent(240, state.StartCrewCut, state.RaiseCrew),
                    Events.EasyEvent(1, state.StartCharacterCards, null, state.QueueCardImpacts),
                    Events.EasyEvent(180, state.StartClosingShake, state.CloseBars, state.FinishIntro));
            }
            else
            {
                se.Add(Events.EasyEvent(180, state.OpenEndingCard));
                if (state.murky)
                    se.Add(Events.EasyEvent(60, state.StartMurkyCredits, state.SlideMurkyCardAside));
                else if (state.badend)
                    se.AddList(
                        Events.EasyEvent(180, state.StartBadEndMurkDrop, state.DropInMurkBadEnd),
                        Events.EasyEvent(30, state.StartBadEndFadeIn, state.FadeInBadEnd, state.FinishBadEndFadeIn),
                        Events.EasyEvent(60, state.StartMurkFall, state.DropMurkOffScreen),
                        Events.EasyEvent(60, state.ShowBadEndCreditsCard, state.FadeInBadEndCreditsCard, state.StartBadEndCredits));
                else
                    se.AddList(
                        Events.EasyEvent(180, state.StartGoodEndMurkDrop, state.DropInMurkGoodEnd),
                        Events.EasyEvent(30, state.ShowCatcher, state.FadeInCatcher, state.FinishCatcherFadeIn),
                        Events.EasyEvent(300, state.StartFallerCatch, state.LowerFallerToCatcher),
                        Events.EasyEvent(60, state.ShowGoodEndCreditsCard, state.FadeInGoodEndCreditsCard, state.StartGoodEndCredits));
            }
            se.Start();
        }

        /// <summary>
        /// Credits rows as left|middle|right triples, one page each: the cast read from the game's
        /// own character and level lists.
        /// </summary>
        private static string CreditsText()
        {
            var rows = new System.Collections.Generic.List<string> { "|thanks for playing!|" };
            foreach (var c in Global.Characters)
                rows.Add("|" + c.Name + "|");
            for (int i = 1; i < Global.LevelList.Length - 1; i++)
                rows.Add(Global.LevelList[i].SubTitle + "|" + Global.LevelList[i].Name + "|");
            return string.Join("|", rows);
        }

        /// <summary>
        /// The cutscene cards, cut from the cutscene atlas (64x64 cells; the bottom strip holds
        /// the monsters' frames).
        /// </summary>
        private static void LoadCutsceneImages()
        {
            var atlas = Game1.Request<Texture2D>("graphics/entity/cutsceneatlas");
            c_char = new Spritemap(atlas, 64, 64);
            c_base = new Spritemap(atlas, 64, 64);
            c_cloud = new Spritemap(atlas, 64, 64);
            c_murk = new Spritemap(atlas, 64, 64);
            c_catcher = new Spritemap(atlas, 64, 64);
            c_pimg = new Spritemap(atlas, 64, 64);
            c_mon = new Spritemap(atlas, 64, 64);
            c_one = new Image(atlas, new Rectangle(0, 0, 256, 128));
            c_star = new Image(atlas, new Rectangle(192, 64, 64, 64));
            c_hill = new Image(atlas, new Rectangle(0, 64, 128, 64));
            c_tower = new Image(atlas, new Rectangle(128, 0, 64, 64));
            c_castlebg = new Image(atlas, new Rectangle(0, 0, 128, 64));
            c_crew = new Image(atlas, new Rectangle(128, 64, 64, 64));
            c_faller = new Image(atlas, new Rectangle(64, 64, 64, 64));
            c_endcard = new Image(atlas, new Rectangle(0, 0, 256, 192));
            c_bgstar = new Image(atlas, new Rectangle(0, 128, 64, 64));

            c_char.visible = c_one.visible = c_hill.visible = c_tower.visible = false;
            c_castlebg.visible = c_crew.visible = c_catcher.visible = c_endcard.visible = false;
            c_star.centerOrigin();
            c_tower.centerOrigin();
            c_star.x = Game1.HALFWIDTH;
            c_star.y = -64f;
            c_star.scale = 0.33f;
            c_cloud.centerOrigin();
            c_pimg.centerOrigin();
            c_murk.x = 64f;
            c_murk.y = -64f;
            c_base.x = 64f;
            c_base.y = 120f;
            c_faller.y = -64f;
        }

        /// <summary>
        /// Room "tutorial": the scripted lesson (textboxes, bullet demonstrations, the star and
        /// special exercise), ending back at the level select.
        /// </summary>
        public static void TUTORIAL(Entity _E)
        {
            var state = new TutorialLesson();
            state.E = (LiteEntity)_E;
            state.E.type = CollideType.reactor;
            state.E.mask = Polygon.Square(state.E.levelWidth, state.E.levelHeight);
            state.E.debugDraw = false;
            state.E.layer = Game1.@global.layer;
            state.se = new SceneEventHandler();
            // The lesson queues events at any time, so the handler is kept running.
            state.se.Persistent = true;
            state.se.Start();
            state.GetBox = state.CreateBox;
            state.t = 0f;
            state.timer = 0;
            state.alpha = 0f;
            state.E.Update = state.UpdateLesson;
            state.E.Render = state.RenderFade;
            state.GetBox(0)();
        }

        /// <summary>
        /// The stage banner's fades, one step per event of StageBanner's opening sequence.
        /// </summary>
        private sealed class BannerFades
        {
            public StageBanner banner;
            public float timeadjust;
            public float timeadjust2;
            public float min;
            public float max;

            private float step(float rate)
            {
                banner.t = Math.Min(banner.t + World.Elapsed * rate, 1f);
                return banner.t;
            }

            // Band and stage name fade in; the HUD is hidden while the banner shows.
            public void FadeInTitle()
            {
                Global.RenderHUD = false;
                banner.RectAlpha = banner.LevelAlpha = FP.lerp(min, max, step(timeadjust));
            }

            // The subtitle fades in and slides up into place.
            public void FadeInSubtitle()
            {
                float k = step(timeadjust2);
                banner.SubTitleAlpha = FP.lerp(min, max, k);
                banner.subtitlepos = FP.lerp(Game1.HEIGHT, 0f, Easing.quintOut(k));
            }

            // The warning strips fade in, dip, and come back.
            public void FadeInStrips()
            {
                banner.NextAlpha = FP.lerp(min, max, step(timeadjust));
            }

            public void FadeOutStrips()
            {
                banner.NextAlpha = FP.lerp(max, min, step(timeadjust2));
            }

            public void FadeInStripsAgain()
            {
                banner.NextAlpha = FP.lerp(min, max, step(timeadjust));
            }

            // Everything fades out.
            public void FadeOutAll()
            {
                float a = FP.lerp(max, 0f, step(timeadjust2));
                banner.RectAlpha = banner.LevelAlpha = banner.SubTitleAlpha = banner.NextAlpha = a;
            }
        }

        private sealed partial class LevelResults
        {
            public Image bg;
            public LBRecord final;
            public Cheevo cheev;
            public string[] ranks;
        }
    }
}
