/*
 * Two test enemies. TestDummy shows a placeholder image, eases its drawn scale back toward scale
 * after a hit sets it to 1.5, and each update steps against the level while its speed is pulled
 * toward zero. TestDummy2 is smaller, steps with CollideType.none, and steers toward the player
 * with speed clamped to its random limit.
 */
using Microsoft.Xna.Framework;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;

namespace NowherePatrol.Entities {
	public class TestDummy : Enemy{
		public TestDummy(float x, float y) : base(x, y, 100) {
			Circle a = new Circle(16, 8, 8);
			mask = a;
			img = new Image(Game1.Request<Microsoft.Xna.Framework.Graphics.Texture2D>("graphics/entity/mob/placeholder_chan"), new Rectangle(0, 0, 32, 32));
			graphic = img;
			img.x = x;
			img.y = y;
			img.centerAll();
			debugDraw = false;	
			layer = -5;
		}

		protected Image img;
		protected float scale = 1f;

		public override void update() {
			// Runs every update, so the 1.5 set in damaged shrinks back over several frames.
			img.scale = (float)FP.lerp(img.scale, scale, 0.4f);
			img.shader = shader;

			img.x = x + 8;
			img.y = y + 8;
			base.update();
			coll();
			dirdelay++;
			if (dirdelay == 100) {
				dirdelay = 0;
			}
		}
		public virtual void coll() {
			step(CollideType.level);
			spd.X = FP.approach(spd.X, 0f, 0.1f);
			spd.Y = FP.approach(spd.Y, 0f, 0.1f);
		}

		float dirdelay = 0;
		Vector2 dir = new Vector2();

		protected override void damaged(float dmg) {
			img.scale = 1.5f;
			base.damaged(dmg);
		}
	}

	public class TestDummy2 : TestDummy {
		public TestDummy2(float x,float y) : base(x,y) {
			type = CollideType.none;
			scale = 0.75f;
			HP = 3;
			mask = new Circle(12, 0, 0);
			spd.X = FP.rand(4) * FP.choose(-1, 0, 1);
			spd.Y = FP.rand(4) * FP.choose(-1, 0, 1);
			speed = 1 + FP.rand(4);
				}
		float speed = 0;
		protected override void damaged(float dmg) {
			base.damaged(dmg);
			spd = b.spd * 0.05f;
		}
		public override void coll() {
			step(CollideType.none);
		}
		/// <summary>
		/// base.update steps it and places the image 8 pixels over; the image is then reset to x,
		/// y, and the new speed applies on the next step.
		/// </summary>
		public override void update() {
			base.update();
			debugDraw = false;
			img.x = x;
			img.y = y;
			spd.X = FP.approach(spd.X, Scene.player.x - x, 0.15f);
			spd.Y = FP.approach(spd.Y, Scene.player.y - y, 0.15f);
			float a = speed;
			spd.X = MathHelper.Clamp(spd.X, -a, a);
			spd.Y = MathHelper.Clamp(spd.Y, -a, a);
		}
	}
}
