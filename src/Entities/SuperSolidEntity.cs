/*
 * Moves a solid entity pixel by pixel against level geometry while following the slope it stands
 * on. motion scales spd by frame time and carries sub-pixel remainders in a counter. It steps
 * along the ground direction (dcos, dsin) for horizontal travel and straight in y for vertical
 * travel. Then it pushes out of walls, lifts out of or snaps down to the floor, re-measures the
 * slope and records touched sides in Crushed. Each probe that swaps the inherited mask restores
 * MaskMain, so the probes can run in any order. render draws the probe shapes when debugDraw is
 * set.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Steamworks;
using NowherePatrol.Engine.masks;
using NowherePatrol.Engine;
using NowherePatrol.Entities;


namespace NowherePatrol.Entities
{
	public class SuperSolidEntity: SuperEntity
	{

		protected Circle MaskMain;

		private Circle MaskSmall;

		private Circle MaskMedium;

		protected Circle MaskLarge;

		private Polygon MaskLines;
		
		private Polygon MaskLinesShort;

		public Circle hurtbox = new Circle(8, -8, -8);
		public Polygon colbox = Polygon.Square(16, 24, -8, -12);
		/// <summary>
		/// Cosine and sine of the negated ground angle in degrees; 1 and 0 mean flat, and at 30
		/// degrees they become about 0.866 and -0.5.
		/// </summary>
		public float dsin = 0;
		public float dcos = 1;
		private float distA = 0f;
		private float distB = 0f;
		private float x1 = 0;
		private float x2 = 0;
		private float y1 = 0;
		private float y2 = 0;
		public float angle = 0;
		private int lineRadius;
		private int maskOffset = 0;

		private float penis = 0;

		/// <summary>
		/// Nothing in this class sets it to true; motion clears it when both angle lines and the
		/// floor probe miss.
		/// </summary>
		public bool onGround = false;

		private float radius;

		private float AR = 2, BR = 1.5f;

		/// <summary>
		/// Every probe except the jump-through check tests against these types, so removing a flag
		/// drops it from wall, floor and slope checks alike.
		/// </summary>
		public CollideType _steptype = CollideType.level | CollideType.playeronly;

		/// <summary>
		/// Write-only: each assignment adds to spd, so assigning (1, 0) twice adds 2 to spd.X.
		/// </summary>
		public Vector2 FirstImpulse { set { spd += value; } }

		private float angleOff = 50;

		/// <summary>
		/// Line masks snap to multiples of this: an angle of 13 gives 13 / 8 = 1.625, rounded to 2,
		/// so the mask uses 16 degrees.
		/// </summary>
		private float rounding = 8;

		private float angleRadius = 8;
		/// <summary>
		/// This leaves every mask null, so the probes and motion need the (x, y) constructor.
		/// </summary>
		public SuperSolidEntity()
		{
			
		}

		public SuperSolidEntity(float x, float y) : base(x, y)
		{
			MaskMain = new Circle(12, -12, -12);
			MaskLarge = new Circle(5, -5, -5);
			MaskSmall = new Circle(4, -12, -12);
			MaskMedium = new Circle(5, 0, 0);
			// Each line mask is a sliver 0.2 wide; this one reaches 16 along its axis, the short
			// one 6.
			MaskLines = new Polygon(FP.array(new Vector2(-.1f, 0), new Vector2(0, 16), new Vector2(.1f, 0)));
			MaskLinesShort = new Polygon(FP.array(new Vector2(-.1f, 0), new Vector2(0, 6), new Vector2(.1f, 0)));
			MaskLines.parent = this;
			fixPos(MaskMain);
			fixPos(MaskLarge);
			fixPos(MaskSmall);
			MaskLines.x += maskOffset;
			MaskLines.y += maskOffset;
			debugDraw = false;
		}

		public void fixPos(Circle mask) {
			
		}

		public override void render(SpriteBatch spritebatch) {
			base.render(spritebatch);
			if (debugDraw) {
				MaskLinesShort.angle = (float)(Math.Round((angle - 90) / rounding) * rounding);
				MaskLinesShort.render(spritebatch, x + offset.X - collisionPos.X, y + offset.Y + collisionPos.Y);
				MaskLinesShort.angle = (float)(Math.Round((angle + 90) / rounding) * rounding);
				MaskLinesShort.render(spritebatch, x + offset.X + collisionPos.X, y + offset.Y - collisionPos.Y);
				Primitives2D.DrawCircle(spritebatch, ABOVEPOS + new Vector2(MaskMedium._x, MaskMedium._y) + offset, MaskMedium.radius, 8, Color.Magenta);
				Primitives2D.DrawCircle(spritebatch, BELOWPOS + new Vector2(MaskLarge._x, MaskLarge._y) + offset, MaskLarge.radius, 8, Color.Magenta);
				Primitives2D.DrawCircle(spritebatch, slopesmask + new Vector2(MaskMedium._x, MaskMedium._y), MaskMedium.radius, 8, Color.CornflowerBlue);
				// x1 to y2 were found with x and y shifted by MaskMain.radius, so the radius is
				// taken off to mark the measured ground points.
				Primitives2D.DrawRectangle(spritebatch, new Rectangle((int)x1 - MaskMain.radius, (int)y1 - MaskMain.radius, 2, 2), Color.Red);
				Primitives2D.DrawRectangle(spritebatch, new Rectangle((int)x2 - MaskMain.radius, (int)y2 - MaskMain.radius, 2, 2), Color.Red);
				MaskLines.parent = this;
				MaskLines.angle = (float)(Math.Round(angle / rounding) * rounding);
				MaskLines.render(spritebatch, x - dcos * AR + dsin * BR, y - dsin * AR + dcos * BR);
				MaskLines.render(spritebatch, x + dcos * AR + dsin * BR, y - dsin * AR + dcos * BR);
			}
		}

		

		/// <summary>
		/// Tests the long line mask, tilted to the rounded angle and offset by AR and BR;
		/// checkAngleLeft differs only in the sign of AR on x. motion re-measures the slope only
		/// when both hit.
		/// </summary>
		protected bool checkAngleRight() {
			mask = MaskLines;

			MaskLines.parent = this;
			MaskLines.angle = (float)(Math.Round(angle / rounding) * rounding);
			Boolean flag = (collide(_steptype, x + dcos * AR + dsin * BR, y - dsin * AR + dcos * BR) != null);

			mask = MaskMain;
			return flag;
		}

		


		protected bool checkAngleLeft() {
			mask = MaskLines;

			MaskLines.parent = this;
			MaskLines.angle = (float)(Math.Round(angle / rounding) * rounding);
			Boolean flag = (collide(_steptype, x - dcos * AR + dsin * BR, y - dsin * AR + dcos * BR) != null);

			mask = MaskMain;

			return flag;
		}


		public Boolean ignorejumpthrough = false;

		Polygon jtmask = Polygon.Square(24, 24, -12, -12);

		// This is done to prevent the slope search from Jumpthroughs
		protected bool checkJumpThrough() {
			// Rising through a platform P puts P in both lists, so Except leaves nothing and P is
			// not floor. Resting on top, P appears only at y + 1, so this returns true. A hit from
			// checkAbove always returns false.
			var fin = collideList(CollideType.jumpthrough, x, y);

			var terp = collideList(CollideType.jumpthrough, x, y + 1);

			if (terp.Count == 0 || checkAbove()) return false;

			if (terp.Count > 0 && fin.Count == 0) return true;

			return (terp.Except(fin).ToList().Count > 0);
		}

		/// <summary>
		/// With jumpthrough false, only solid ground under the probe counts, and a platform being
		/// stood on is ignored.
		/// </summary>
		protected bool checkBelow(Circle Mask, bool jumpthrough = true) {
			var temp = Mask;
			mask = temp;

			// The floor probe sits 1.4 MaskLarge radii along the ground normal, which is straight
			// down when dcos is 1 and dsin is 0.
			BELOWPOS = new Vector2(x - dsin * (MaskLarge.radius * 1.4f), y + dcos * MaskLarge.radius * 1.4f);
			Boolean flag = (collide(_steptype, BELOWPOS.X + offset.X, BELOWPOS.Y + offset.Y) != null);

			mask = MaskMain;

			var jt = !ignorejumpthrough && checkJumpThrough();

			return (flag || (jt && jumpthrough));
		}
		protected bool checkAbove() {
			mask = MaskLarge;
			ABOVEPOS = new Vector2(x + dsin * (MaskLarge.radius * 3), y - dcos * MaskLarge.radius * 3);
			Boolean flag =(collide(_steptype, ABOVEPOS.X + offset.X, ABOVEPOS.Y + offset.Y) != null);

			mask = MaskMain;
			return flag;
		}

		Vector2 collisionPos = new Vector2();
		Vector2 collisionPosAlt = new Vector2();
		protected bool checkLeft() {

			mask = MaskLinesShort;
			// The short line is turned 90 degrees from the ground angle and placed collisionPosAlt
			// to the left and 4 units up the normal.
			MaskLinesShort.angle = (float)(Math.Round((angle - 90) / rounding) * rounding);
			Boolean flag = (collide(_steptype, x + offset.X - collisionPosAlt.X + dsin * 4,
			                y + offset.Y + collisionPosAlt.Y - dcos * 4) != null);

			mask = MaskMain;
			return flag;
		}

		protected bool checkRight() {
			mask = MaskLinesShort;
			MaskLinesShort.angle = (float)(Math.Round((angle + 90) / rounding) * rounding);
			Boolean flag = (collide(_steptype, x + offset.X + collisionPos.X + dsin * 4,
			                y + offset.Y - collisionPos.Y - dcos * 4) != null);

			mask = MaskMain;
			return flag;
		}


		Vector2 BELOWPOS;
		Vector2 ABOVEPOS;
		Vector2 offset;

		Vector2 slopesmask;

		protected bool checkSlopes() {
			var temp = MaskMedium;
			mask = temp;

			int distance = 8;
			// The slope probe reaches 8 units beyond its own radius down the normal, further than
			// the floor probe, so it finds ground the entity is about to leave.
			slopesmask = new Vector2(x - dsin * (MaskMedium.radius + distance), y + dcos * (MaskMedium.radius + distance));
			slopesmask -= new Vector2(MaskMedium.radius);
			
			Boolean flag = (collide(_steptype, slopesmask.X, slopesmask.Y) != null);

			mask = MaskMain;
			return flag;
		}


		protected bool checkMain() {
			mask = MaskMain;
			return (collide(_steptype, x, y) != null);
		}

		public virtual void horizontal() {
		
		}

		public Vector4 Crushed = Vector4.Zero;

		Vector2 counter = Vector2.Zero;
		float h;
		float v;

		public void motion()
		{

			Crushed = Vector4.Zero;

			angle = FP.clamp(angle * -57.2957795f, 45, 270) * -0.0174532924f;

			// Speed is scaled to this frame and divided back at the end, so spd keeps a
			// per-frame-at-60 value; Game1.delta must be non-zero.
			spd *= Game1.delta * 60;

			

			// Pressing R toggles the overlay of every entity whose motion runs this frame.
			if (Input.pressed(Keys.R)) {
				debugDraw = !debugDraw;
			}

			collisionPos = new Vector2(dcos * MaskLarge.radius - dcos * 2, -(dsin * MaskLarge.radius - dsin * 2));
			collisionPosAlt = collisionPos;

			radius = 2;

			penis++;



			// Only whole pixels are moved and the fraction carries over. At spd.X 0.4 the counter
			// goes 0.4, 0.8 (moves 1, keeps -0.2), 0.2, 0.6 (moves 1), 0.0, so 2 pixels in 5
			// frames. Math.Round takes 0.5 to 0.
			counter += spd;
			h = (float)Math.Round(counter.X);
			v = (float)Math.Round(counter.Y);
			counter.X -= h;
			counter.Y -= v;

			var hh = (int)Math.Abs(h);
			var vv = (int)Math.Abs(v);


			// Each pixel is one step along the ground direction. A wall on the side of travel sets
			// Crushed.Y for right or Crushed.X for left, calls horizontal and drops the remaining
			// steps.
			for (var j = 0; j < hh; j++)
			{

				if (checkRight() && spd.X > 0)
				{

					Crushed.Y = 1;

					horizontal();

					break;


				}
				else 
				if (checkLeft() && spd.X < 0)
				{
					Crushed.X = 1;
					horizontal();

					break;
				}

				int signy = FP.sign(spd.X);
				x += dcos * signy;
				y += dsin * signy;
			}


			// Vertical steps move straight along y, not along the normal. They stop at a ceiling
			// when rising, or at floor, jump-throughs included, when falling.
			for (var i = 0; i < vv; i++)
			{
				if (checkAbove() && spd.Y < 0)
				{
					break;

				}
				else if (checkBelow(MaskLarge) && spd.Y > 0)
				{
					break;
				}

				y += FP.sign(spd.Y);
				
			}

			// These loops back out one unit along the ground direction until the side probe is
			// clear, marking that side in Crushed.
			while (checkRight())
			{
				x -= dcos;
				y -= dsin;
				Crushed.Y = 1;
			}

			while (checkLeft())
			{
				x += dcos;
				y += dsin;
				Crushed.X = 1;
			}


			if (onGround) {
				// This loop lifts the entity along the normal out of solid floor. The next loop
				// lowers it while only the slope probe finds ground, keeping it on descending
				// slopes, but never onto a jump-through edge.
				while (checkBelow(MaskLarge, false))
				{
					x += dsin;
					y -= dcos;
				}

				while (!checkBelow(MaskLarge) && checkSlopes() && !checkJumpThrough())
				{
					x -= dsin;
					y += dcos;
				}
			}

			if (onGround && !checkJumpThrough()) {
				// With both angle lines touching, the slope is measured again. With neither
				// touching and no floor, the entity leaves the ground and the direction resets to
				// flat.
				if (checkAngleLeft() && checkAngleRight()) setAngle(angle);


				if (!checkAngleLeft() && !checkAngleRight() && !checkBelow(MaskLarge))
				{
					onGround = false;
					angle = 0;
					dcos = 1;
					dsin = 0;
				}
			}
			else {
				angle = 0;
				dcos = 1;
				dsin = 0;
			}

			mask = MaskMain;


			// Crushed ends as X left, Y right, Z floor and W ceiling contact, each 1 when touched.
			if (checkAbove())
				Crushed.W = 1;
			
			if (checkBelow(MaskLarge))
				Crushed.Z = 1;

			spd /= Game1.delta * 60;
		}

		
		private void setAngle(float _angle)
		{
					// This reads the ground angle from two points 4 apart and floors it, then
					// derives dcos and dsin from its negation.
					if (onGround) angle = (float)(Math.Floor(slope_detect_ground(_angle, 4)));
					else angle = (float)Math.Abs(slope_detect_ground(0, 3));


					dcos = (float)Math.Cos(angle * -0.0174532924f);
					dsin = (float)Math.Sin(angle * -0.0174532924f);
		}

		/// <summary>
		/// This gives the x part of a vector of length rad at ang degrees; lenX(10, 60) is 5.
		/// </summary>
		private float lenX(float rad, float ang) {
			return (float)Math.Cos(ang * 3.14159265 / 180) * rad;
		}

		private float lenY(float rad, float ang) {
			return (float)Math.Sin(ang * 3.14159265 / 180) * rad;
		}






		/// <summary>
		/// Passing null explicitly makes .Value throw. The local dcos and dsin hide the fields and
		/// use the un-negated angle.
		/// </summary>
		protected float slope_detect_ground(float angle, float? _hspace = 3) {
			float hspace = _hspace.Value;
			
			int rad = 28;
			mask = MaskSmall;

			Boolean flag;
			Boolean flag2;
			float dcos = (float)Math.Cos(angle * 3.14159265f / 180);
			float dsin = (float)Math.Sin(angle * 3.14159265f / 180);

			// The start points come from the position shifted by MaskMain.radius, which is undone
			// before colliding. At angle 0 with hspace 4 they sit 4 apart, at shifted x - 4 and x.
			x += MaskMain.radius;
			y += MaskMain.radius;

			x1 = (float)Math.Round(x - (0 + dcos * hspace));
			y1 = (float)Math.Round(y + (0+ dsin * hspace));

			x2 = (float)Math.Round(x - (4  - dcos * hspace));
			y2 = (float)Math.Round(y - dsin * hspace);

			x -= MaskMain.radius;
			y -= MaskMain.radius;

			flag = (collide(_steptype, x1, y1) != null);
			flag2 = (collide(_steptype, x2, y2) != null);

			// Each point that is not yet touching moves by (sin, cos), straight down at angle 0,
			// for up to 28 passes, and stops at its first hit.
			while (rad > 0)
			{
				if (!flag)
				{
					x1 += dsin;
					y1 += dcos;

					flag = (collide(_steptype, x1, y1) != null);
				}

				if (!flag2)
				{
					x2 += dsin;
					y2 += dcos;

					flag2 = (collide(_steptype, x2, y2) != null);
				}

				if (flag && flag2) {
					break;
				}
				rad--;
			}
			mask = MaskMain;

			// C# % keeps the sign, so negative angles stay negative, between -360 and 360.
			return (float)(Math.Round((FP.angle(x1, y1, x2, y2) % 360)));
		}


		/// <summary>
		/// Uses the current mask, not MaskSmall, for 20 passes. Each side point moves one unit
		/// further along the normal while free, and the final points use the distances from before
		/// the last pass.
		/// </summary>
		public float GetAngle(float xx, float yy, float angle, float hspace) {
			distA = distB = 0;
			mask.update();
			for (var i = 0; i < 20; i++)
			{
				x1 = (float)(xx - Math.Cos(angle * -0.0174532924f) * hspace + Math.Sin(angle * -0.0174532924f) * distA);
				y1 = (float)(yy + Math.Sin(angle * -0.0174532924f) * hspace + Math.Cos(angle * -0.0174532924f) * distA);

				x2 = (float)(xx + Math.Cos(angle * -0.0174532924f) * hspace + Math.Sin(angle * -0.0174532924f) * distB);
				y2 = (float)(yy - Math.Sin(angle * -0.0174532924f) * hspace + Math.Cos(angle * -0.0174532924f) * distB);

				if (collide(_steptype, x1, y1) == null)
				{
					distA++;
				}

				if (collide(_steptype, x2, y2) == null)
				{
					distB++;
				}
			}
			mask = MaskMain;

			return (float)(Math.Round((FP.angle(x1, y1, x2, y2) % 360)));
		}

		/// <summary>
		/// Unlike slope_detect_ground, this overwrites the dcos and dsin fields. Each point still
		/// advances on the pass that finds its hit, so it ends one step past the contact.
		/// </summary>
		private float calculate_angle(float space) {
			dcos = (float)Math.Cos(angle * -0.0174532924f);
			dsin = (float)Math.Sin(angle * -0.0174532924f);

			x1 = (float)Math.Round(x - dcos * space);
			y1 = (float)Math.Round(y + dsin * space);

			x2 = (float)Math.Round(x + dcos * space);
			y2 = (float)Math.Round(y - dsin * space);

			float flag1 = 0;
			float flag2 = 0;

			var rad = 28;


			mask = MaskSmall;
			while (rad != 0)
			{
				if (flag1 == 0)
				{
					if (collide(_steptype, x1, y1) != null)
					{
						flag1 = 1;
					}

					x1 += dsin;
					y1 += dcos;
				}

				if (flag2 == 0)
				{
					if (collide(_steptype, x2, y2) != null)
					{
						flag2 = 1;
					}

					x2 += dsin ;
					y2 += dcos;
				}

				if (flag1 + flag2 == 2)
				{
					break;
				}
				rad--;
			}

			mask = MaskMain;

			return (float)(Math.Round((FP.angle(x1, y1, x2, y2) % 360)));
		}



		/// <summary>
		/// Applies the shoelace formula, truncating each product to int; its sign follows winding.
		/// The square (0,0), (2,0), (2,2), (0,2) gives (8 - 0) / 2 = 4, and no points give 0.
		/// </summary>
		private int polyArea(Polygon poly) {

			var p = new Vector2[poly.points.Length];

			for (var i = 0; i < poly.points.Length; i++){
				p[i] = poly.points[i];
			}

			var sum = 0;
			var sumt = 0;
			for (var i = 0; i < p.Length; i++)
			{
				sum = sum + (int)(p[i].X * p[(i + 1) % p.Length].Y);
				sumt = sumt + (int)(p[i].Y * p[(i + 1) % p.Length].X);
			}

			return (sum - sumt) / 2;
		}
	}
}
