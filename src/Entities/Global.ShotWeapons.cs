/*
 * Static fire routines for the player's shot weapons. Each one reads its float[] parameters, takes
 * an aim vector from setdirection, and fills in a per-shot state object: Shard, Ctx, RicochetShot
 * or BonusSparkle. It then builds a Bullet whose per-frame Action and RenderScript call that
 * object's methods, and adds the Bullet to FP.world. Scene.timeStop changes the spread, spawn
 * height, draw priority and bullet flags. knife and hand hand off to star while the player hovers,
 * and magnet picks between the two tracking shots. trackbullet and bonusbullet aim at the nearest
 * ScriptFoe that does not ignore bullets.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;


namespace NowherePatrol.Entities {
    public partial class Global : NowherePatrol.Engine.Entity
    {
		/// <summary>
		/// stuff needs at least two entries unless the player is hovering: stuff[1] becomes the
		/// diff offset that feeds q. amount is forced to 1, so the loop below runs once, with i = 0
		/// and q = diff.
		/// </summary>
		public static void knife(float[] stuff)
		{
			// While hovering, the whole shot is delegated to star with the same parameters, and
			// none of the knife setup runs.
			if (Scene.player.hover)
			{
				star(stuff);
				return;
			}
			var outer = new ShardCount();
			Sound.playershoot.Play();
			outer.amount = (int)stuff[0];
			int diff = (int)stuff[1];
			Player player = Scene.player;

			Vector2 dir = setdirection(true);
			outer.amount = 1; // always do a single shot

			if (Scene.timeStop) diff = 0; // dont do shotgun spreads in timestop

			// Doubling X on vertical aims flattens diagonals. An aim of (1, -1) becomes (2, -1),
			// and atan2 gives about -26.6 degrees instead of -45.
			if (dir.Y != 0) dir.X *= 2;

			// Firing downward in mid-air cuts vertical speed by 15% and eases horizontal speed 5%
			// toward zero on each shot.
			if (dir.Y == 1 && !player.onGround) {
				if (!player.hover) {
					player.spd.Y *= .85f;
					player.spd.X = FP.lerp(player.spd.X, 0, .05f);
				}
			}

			int offsetangle = 0;
			// Counts i down from amount-1 to 0. With amount fixed at 1, there is a single pass
			// with i = 0.
			for (int i = outer.amount; i-- > 0; ) {
				var a = new Shard();
				a.count = outer;
				int q = i + diff;
				// On the single pass this is +20 when facing right and -20 when facing left.
				offsetangle += 20 * (int)Player.direction.X;
				a.img = new Animation(items_other, FP.array(0, 1, 2), 1, new Rectangle(64, 64, 48, 48), 48, 16);
				a.img.centerOrigin();
				a.img.frame = FP.choose(2, 0, 1);
				a.spawn = 1;
				a.speed = player.hover ? 32f : 16f;
				a.img.visible = false;

				// Precedence gives 5 - ((q % 2) * 3) + (0..2), so pri lands in 2..7; for example,
				// q = 1 gives 2..4. It is only used as the bullet priority during time stop.
				int pri = 5 - q % 2 * 3 + FP.choose(0, 1, 2);
				int pri2 = q % 3 == 2 ? 1 : q % 3 == 0 ? -1 : 0;
				a.dir = dir.X;
				float angle = a.otherAngle = (float)Math.Atan2(dir.Y, dir.X);
				// Vertical aims tilt by offsetangle degrees, converted with -pi/180 and signed by
				// dir.Y. Facing right and aiming up (dir.Y = -1), the angle grows by 20 * 0.01745,
				// which is about +0.349 rad.
				if (dir.Y != 0) {
					angle = a.otherAngle += offsetangle * -0.0174532925f * (float)dir.Y;
				}

				// Horizontal shots in time stop get a -15, 0 or +15 degree offset chosen by q % 3.
				// With diff zeroed, q is 0, so ad[0] = -1 and a rightward shot turns by about
				// +0.262 rad.
				if (Scene.timeStop && dir.Y == 0)
				{
					var ad = FP.array(-1, 0, 1);
					angle = a.otherAngle += ad[q % 3] * 15 * -0.0174532925f * (float)dir.X;
				}

				// Only an X of exactly 1 draws the sprite unflipped.
				a.img.effect = dir.X == 1 ? SpriteEffects.None : SpriteEffects.FlipVertically;
				// ydir is a spawn height offset: 24 for horizontal shots in time stop, 8 on the
				// ground, otherwise -dir.Y * 16, so an upward air shot gets 16. Downward shots
				// reset it to 0 below.
				float ydir = Scene.timeStop && dir.Y == 0 ? 24 : player.onGround ? 8 : -dir.Y * 16;
				a.stuck = false;
				a.vanishing = 0;
				a.dcos = (float)Math.Cos(angle);
				a.dsin = (float)Math.Sin(angle);
				float p = FP.choose(-1, 0, 1);

                p *= Scene.timeStop ? 3 : 1;
				a.fall = false;
				a.spinimg = new Image(Game1.Request<Texture2D>("graphics/entity/items_other") as Texture2D, new Rectangle?(new Rectangle(64, 0, 64, 64)));
				a.spinimg.centerOrigin();
				a.spinimg.visible = false;

				// Two Shrink flashes at the player, 15 degrees either side of the reversed aim,
				// converted from radians by 57.29578. Any vertical aim forces the Y argument to
				// -1.
				Scene.BackEmit.play(FX.Shrink, FP.array((float)player.x, (float)player.y, (float)2, (float)(-Math.Atan2(dir.Y != 0 ? -1 : dir.Y, -dir.X)) * -57.29578f + 15f, (float)30), FX.MedFlashAnim);
				Scene.BackEmit.play(FX.Shrink, FP.array((float)player.x, (float)player.y, (float)2, (float)(-Math.Atan2(dir.Y != 0 ? -1 : dir.Y, -dir.X)) * -57.29578f - 15f, (float)30), FX.MedFlashAnim);

				a.spinmagnitude = .05f;
				if (dir.Y == 1) ydir = 0;
				// With q = 0, the spawn y is player.y - ydir plus a small random jitter. The
				// Shard's Update moves the bullet each frame.
				var bullet = new Bullet(null, player.x, player.y - ydir + q % 5 * ydir + FP.randrange(3, false), new Bullet.Action(a.Update));
				a.spinimg.x = bullet.x;
				a.spinimg.y = bullet.y;
				bullet.HP = .2f;
				bullet.DMG = .004f;
				bullet.interruptmax = 7;
				bullet.interrupt = true;
				// The circular mask makes the knife collide, where hand and trackbullet clear
				// their masks.
				bullet.mask = new Circle(8, -8, -8);
				bullet.priority = Scene.timeStop ? pri : 4;
				bullet.angle = (float)Math.Atan2(dir.Y, dir.X);
				bullet.addGraphic(a.spinimg);
				a.of = FP.choose(0, 1);
				bullet.RenderScript = new RENDER(a.Render);
				FP.world.add(bullet);
			}
		}

		/// <summary>
		/// A five-entry stuff overrides the spawn point with stuff[3] and stuff[4]. Otherwise the
		/// shot starts at the player, nudged 8 pixels toward the facing side.
		/// </summary>
		public static void Ricochet(float[] stuff) {
			var dir = setdirection(true);

			var g = new RicochetShot();
            g.img = new Animation(items_other, FP.array(0), 1, new Rectangle(72, 8, 40, 32), 40, 32);
            g.img.centerOrigin();
			int[] diffs = new int[]{4, 6, 8};
            int[] pris = new int[]{1, 2, 3, 4, 5, 7};
            // Spacing and priority are picked at random from the small tables, with the index
            // bound given to FP.rand as Length - 1.
            int diff = diffs[FP.rand((uint)(diffs.Length - 1))];
            int pri = pris[FP.rand((uint)(pris.Length - 1))];
            float X = Scene.player.x, Y = Scene.player.y;

            if (stuff.Length == 5)
            {
                X = stuff[3];
                Y = stuff[4];
            }

            X += 8 * Player.direction.X;
			g.angle = 0;
			g.secondangle = 0;
			g.delay = 120f;
			g.spinspeed = 8f;
			g.offsetangle = 0;
			bool hasgone = false;
			bool twinkle = false;
			// A purely vertical aim borrows the facing direction for X. Then upward aims halve X
			// and downward aims double it, so (1, -1) becomes (0.5, -1), about -63.4 degrees and
			// steeper than a plain diagonal.
			if (dir.X == 0)
			{
				dir.X = Player.direction.X;
			}
			if (dir.Y != 0) {
				dir.X = dir.X * (dir.Y == -1 ? .5f : 2f);
            }

            if (!Sound.playershoot.Playing) Sound.playershoot.Play();

            g.dirangle = (float)Math.Atan2(dir.Y, dir.X);
            g.speed = 16;

            g.bounce = 8f;
			float bouncecount = 4;

            // Shots fired during time stop get eight bounces instead of four.
            g.bouncecount = Scene.timeStop ? 8 : 4;
			g.bounced = 0;

			g.bouncey = 0;
			g.bouncescale = 1f;
			g.dmgscale = 1f;
			Vector2 direc = dir;
			var player = Scene.player;
            Scene.BackEmit.play(FX.Shrink, FP.array((float)player.x, (float)player.y, (float)2, (float)(-Math.Atan2(direc.Y != 0 ? -1 : direc.Y, -direc.X)) * -57.29578f + 15f, (float)30), FX.MedFlashAnim);
            Scene.BackEmit.play(FX.Shrink, FP.array((float)player.x, (float)player.y, (float)2, (float)(-Math.Atan2(direc.Y != 0 ? -1 : direc.Y, -direc.X)) * -57.29578f - 15f, (float)30), FX.MedFlashAnim);
            // Records whether time stop was active when fired, so the shot keeps that behaviour
            // after time resumes.
            g.stoppedbullet = Scene.timeStop;
            // Starts 8 pixels above the spawn point with zero spd; g.Update and the two bounce
            // handlers drive all movement. Jumpthrough platforms are ignored for collision.
            g.dial = new Bullet(null, X, Y - 8, new Bullet.Action(g.Update));
			g.dial.mask = Polygon.Square(8, 8, -4, -4);
			g.dial.type = CollideType.attack;
			g.dial.HP = 1;
			g.dial.DMG = .0005f;
			g.dial.priority = 5 + FP.rand(5);
			g.dial.spd = Vector2.Zero;
			g.dial.ignore = CollideType.jumpthrough;
			g.dial.interruptmax = 7;
			g.cam = Game1.cam;
			g.dial.horizontalCollide = g.BounceOffWall;
			bool sp = Scene.timeStop;
            if (stuff.Length >= 3) sp = false;
            g.dial.verticalCollide = g.BounceOffFloorOrCeiling;
			g.dial.RenderScript = new RENDER(g.Render);
			FP.world.add(g.dial);
			// The layer is lowered after the add, which places the shot relative to other
			// entities.
			g.dial.layer -= 1;
		}

        /// <summary>
        /// A zero in stuff[1] selects trackbullet2, and any other value selects trackbullet. stuff
        /// must have at least two entries.
        /// </summary>
        public static void magnet(float[] stuff)
        {
            if (stuff[1] == 0)
                trackbullet2(stuff);
            else
                trackbullet(stuff);
        }

		public static void hand(float[] stuff)
		{
			if (Scene.player.hover)
			{
				star(stuff);
				return;
			}
			var outer = new ShardCount();
			Sound.playershoot.Play();
			outer.amount = (int)stuff[0];
			int diff = (int)stuff[1];
			Player player = Scene.player;

			Vector2 dir = setdirection(true);
			outer.amount = 1; // always do a single shot

			if (Scene.timeStop) diff = 0; // dont do shotgun spreads in timestop

			if (dir.Y == 1 && !player.onGround)
			{
				if (!player.hover)
				{
					player.spd.Y *= .85f;
					player.spd.X = FP.lerp(player.spd.X, 0, .05f);
				}

			}

			int offsetangle = 0;
			for (int i = outer.amount; i-- > 0; ) {
				var a = new Shard();
				a.count = outer;
				int q = i + diff;
				offsetangle += 20 * (int)Player.direction.X;
				a.img = new Animation(items_other, FP.array(0), 1, new Rectangle(208, 112, 48, 48), 48, 24);
				a.img.centerOrigin();
				a.spawn = 5;
				a.speed = player.hover ? 32f : 16f;
				a.img.visible = false;

				int pri = 5 - q % 2 * 3 + FP.choose(0, 1, 2);
				int pri2 = q % 3 == 2 ? 1 : q % 3 == 0 ? -1 : 0;
				a.dir = dir.X;
				float angle = a.otherAngle = (float)Math.Atan2(dir.Y, dir.X);
				if (dir.Y != 0) {
					angle = a.otherAngle += offsetangle * -0.0174532925f * (float)dir.Y;
				}

				if (Scene.timeStop && dir.Y == 0)
				{
					var ad = FP.array(-1, 0, 1);
					angle = a.otherAngle += ad[q % 3] * 15 * -0.0174532925f * (float)dir.X;
				}

				a.img.effect = dir.X == 1 ? SpriteEffects.None : SpriteEffects.FlipVertically;
				float ydir = Scene.timeStop && dir.Y == 0 ? 24 : player.onGround ? 8 : -dir.Y * 16;
				a.stuck = false;
				a.vanishing = 0;
				a.dcos = (float)Math.Cos(angle);
				a.dsin = (float)Math.Sin(angle);
				float p = FP.choose(-1, 0, 1);

                p *= Scene.timeStop ? 3 : 1;
				a.fall = false;
				a.spinimg = new Image(Game1.Request<Texture2D>("graphics/entity/items_other") as Texture2D, new Rectangle?(new Rectangle(64, 0, 64, 64)));
				a.spinimg.centerOrigin();
				a.spinimg.visible = false;

				Scene.BackEmit.play(FX.Shrink, FP.array((float)player.x, (float)player.y, (float)2, (float)(-Math.Atan2(dir.Y != 0 ? -1 : dir.Y, -dir.X)) * -57.29578f + 15f, (float)30), FX.MedFlashAnim);
				Scene.BackEmit.play(FX.Shrink, FP.array((float)player.x, (float)player.y, (float)2, (float)(-Math.Atan2(dir.Y != 0 ? -1 : dir.Y, -dir.X)) * -57.29578f - 15f, (float)30), FX.MedFlashAnim);

				a.spinmagnitude = .05f;
				if (dir.Y == 1) ydir = 0;
				a.stoppedbullet = Scene.timeStop;
				var bullet = new Bullet(null, player.x, player.y - ydir + q % 5 * ydir + FP.randrange(3, false), new Bullet.Action(a.Update));
				a.spinimg.x = bullet.x;
				a.spinimg.y = bullet.y;
				bullet.HP = .2f;
				bullet.DMG = .0005f;
				bullet.interruptmax = 7;
				bullet.mask = null;
				bullet.priority = Scene.timeStop ? pri : 4;
				bullet.angle = (float)Math.Atan2(dir.Y, dir.X);
				bullet.addGraphic(a.spinimg);
				a.of = FP.choose(0, 1);
				bullet.RenderScript = new RENDER(a.Render);
                FP.world.add(bullet);
			}
		}

		/// <summary>
		/// Unlike knife and hand, hovering cancels the shot entirely. The query keeps only
		/// ScriptFoe entities in the world's update list that are not flagged IGNOREBULLETS, sorted
		/// by distance from the player's center. The nearest one's center becomes the target, and
		/// Player.direction is used when there are none.
		/// </summary>
		public static void trackbullet(float[] stuff) {
			if (Scene.player.hover) return;
			var outer = new Ctx();
            var foes = FP.world._update.Where(t => t is ScriptFoe && !(t as ScriptFoe).IGNOREBULLETS).OrderBy(t => t.Center.Distance(Scene.player.Center));
            var list = foes.ToList();
            var track = Vector2.Zero;
            track = list.Count > 0 ? list[0].Center : Player.direction;
            String s = "";
			Sound.playershoot.Play();
            outer.amount = (int)stuff[0];
			int diff = (int)stuff[1];
			Player player = Scene.player;

			Vector2 dir = setdirection(true);
			outer.amount = 1; // always do a single shot

			if (Scene.timeStop) diff = 0; // dont do shotgun spreads in timestop

			if (dir.Y != 0) dir.X *= 2;
			if (dir.Y == 1 && !player.onGround)
			{

				if (!player.hover)
				{
					player.spd.Y *= .85f;
					player.spd.X = FP.lerp(player.spd.X, 0, .05f);
				}
			}
			int offsetangle = 0;
			for (int i = outer.amount; i-- > 0; ) {
				var a = new Ctx();
				a.ctx = outer;
				int q = i + diff;
				offsetangle += 20 * (int)Player.direction.X;
				a.img = new Animation(items_other, FP.array(0, 1), 1, new Rectangle(208, 112, 48, 48), 48, 24);
				a.img.centerOrigin();
				a.img.frame = 1;
				a.spawn = 0;
				a.speed = 10; 
				a.oldspeed = a.speed;
                a.percentage = 1;
                a.oldspeed = a.speed;
				a.img.visible = false;
				int pri = 5 - q % 2 * 3 + FP.choose(0, 1, 2);
				int pri2 = q % 3 == 2 ? 1 : q % 3 == 0 ? -1 : 0;
				a.dir = dir.X;
				// With a foe present, otherAngle points from the player to the target, scaled by
				// the same -pi/180 factor. angle itself stays on the aim direction, except in time
				// stop, where it takes otherAngle plus the spread offset.
				a.otherAngle = foes.Count() > 0 ? FP.angle(player.Center, track) * -0.0174532925f : (float)Math.Atan2(dir.Y, dir.X);
				float angle = (float)Math.Atan2(dir.Y, dir.X);
				if (Scene.timeStop)
				{
					var ad = FP.array(-1, 0, 1);
					angle = a.otherAngle += ad[q % 3] * 15 * -0.0174532925f * (float)dir.X;
				}

				a.img.effect = dir.X == 1 ? SpriteEffects.None : SpriteEffects.FlipVertically;
				float ydir = Scene.timeStop && dir.Y == 0 ? 24 : player.onGround ? 8 : -dir.Y * 16;

				a.stuck = false;
				a.vanishing = 0;
				a.dcos = (float)Math.Cos(angle);
				a.dsin = (float)Math.Sin(angle);
				float p = FP.choose(-1, 0, 1);

                p *= Scene.timeStop ? 3 : 1;
				a.fall = false;
				a.spinimg = new Image(Game1.Request<Texture2D>("graphics/entity/items_other") as Texture2D, new Rectangle?(new Rectangle(64, 0, 64, 64)));
				a.spinimg.centerOrigin();
				a.spinimg.visible = false;
				a.spinmagnitude = .05f;

				if (dir.Y == 1) ydir = 0;
				a.stoppedbullet = Scene.timeStop;
				// Movement and drawing go through trackStep and trackRender rather than the Update
				// and Render used by the other shots.
				var bullet = new Bullet(null, player.x, player.y - ydir + q % 5 * ydir + FP.randrange(3, false), new Bullet.Action(a.trackStep));
				a.spinimg.x = bullet.x;
				a.spinimg.y = bullet.y;
				bullet.HP = .2f;
				bullet.DMG = .0025f;
				bullet.mask = null;
				// Time-stop shots set feed to false and lower interruptmax from 5 to 3.
				bullet.feed = !a.stoppedbullet;
				bullet.interruptmax = a.stoppedbullet ? 3 : 5;
				bullet.priority = Scene.timeStop ? pri : 4;
				bullet.angle = angle;
				bullet.addGraphic(a.spinimg);
				a.of = FP.choose(0, 1);
				bullet.RenderScript = new RENDER(a.trackRender);
                FP.world.add(bullet);
			}
		}

        /// <summary>
        /// stuff is not read. BonusVolley carries the foe list, the target and the aim vector
        /// (outer.a), and each sparkle reaches them through a.volley.
        /// </summary>
        public static void bonusbullet(float[] stuff)
        {
            var outer = new BonusVolley();
            // The shared glow image is loaded once and reused by later calls.
            if (glow == null) {
                glow = new Image(Game1.Request<Texture2D>("graphics/effect/radialgradientsmall"), null);
                glow.centerOrigin();
            }
            outer.track = Vector2.Zero;
            var foes = FP.world._update.Where(t => t is ScriptFoe && !(t as ScriptFoe).IGNOREBULLETS).OrderBy(t => t.Center.Distance(Scene.player.Center));
            outer.l = foes.ToList();
            outer.track = outer.l.Count > 0 ? outer.l[0].Center : Player.direction;
            String s = "";
            Sound.playershoot.Play();
			int diff = 0;
            outer.amount = 1; // always do a single shot
			Player player = Scene.player;

			outer.a = setdirection(true);
			outer.amount = 1; // always do a single shot

			if (Scene.timeStop) diff = 0; // dont do shotgun spreads in timestop

			if (outer.a.Y != 0) outer.a.X *= 2;
			if (outer.a.Y == 1 && !player.onGround)
			{

				if (!player.hover)
				{
					player.spd.Y *= .85f;
					player.spd.X = FP.lerp(player.spd.X, 0, .05f);
				}
			}
			int offsetangle = 0;
			for (int i = outer.amount; i-- > 0; ) {
				var a = new BonusSparkle();
				a.volley = outer;
				int q = i + diff;
				offsetangle += 20 * (int)Player.direction.X;
				a.img = new Animation(items_other, FP.array(0), 1, new Rectangle(160, 168, 16, 16), 16, 16);
				a.img.color = FP.choose(Color.HotPink, Color.White, Color.Cyan);
				a.img.centerOrigin();
				a.spawn = 0;
				a.speed = 6.5f; 
				a.oldspeed = a.speed;
                a.percentage = 1;
                a.oldspeed = a.speed;
				a.img.visible = false;
				int pri = 5 - q % 2 * 3 + FP.choose(0, 1, 2);
				int pri2 = q % 3 == 2 ? 1 : q % 3 == 0 ? -1 : 0;
				a.otherAngle = foes.Count() > 0 ? FP.angle(player.Center, outer.track) * -0.0174532925f : (float)Math.Atan2(outer.a.Y, outer.a.X);
				// Each sparkle starts moving in a random direction over the full circle, while
				// otherAngle still points at the nearest foe.
				float angle2 = FP.random * 360 * -0.0174532925f;
				a.img.effect = outer.a.X == 1 ? SpriteEffects.None : SpriteEffects.FlipVertically;
				float ydir = Scene.timeStop && outer.a.Y == 0 ? 24 : player.onGround ? 8 : -outer.a.Y * 16;

				a.stuck = false;
				a.vanishing = 0;
				a.dcos = (float)Math.Cos(angle2);
				a.dsin = (float)Math.Sin(angle2);
				float p = FP.choose(-1, 0, 1);

                p *= Scene.timeStop ? 3 : 1;
                bool reg = false;
				a.spinmagnitude = .05f;

				if (outer.a.Y == 1) ydir = 0;
				a.stoppedbullet = Scene.timeStop;
				var bullet = new Bullet(null, player.x, player.y - ydir + q % 5 * ydir + FP.randrange(3, false), new Bullet.Action(a.Update));
				// A Slash effect and the twinkle sound mark the spawn point of the sparkle.
				Scene.BackEmit.play(FX.Slash, FP.array((float) bullet.x, (float) bullet.y), FX.StrangeMatterAnim);
				bullet.HP = .1f;
				Sound.twinkle.Play();
				bullet.DMG = .025f;
				bullet.mask = null;
				// reg is always false, so bonus sparkles never set feed, whether or not time is
				// stopped.
				bullet.feed = reg;
				bullet.interruptmax = a.stoppedbullet ? 3 : 5;
				bullet.priority = Scene.timeStop ? pri : 4;
				bullet.angle = angle2;
				a.of = FP.choose(0, 1);
				bullet.RenderScript = new RENDER(a.Render);
                FP.world.add(bullet);
			}
		}
    }
}
