/*
 * Three static entity scripts turn an Entity into a boss foe by casting it to ScriptFoe, setting
 * collision and layer fields, registering named bullet scripts through Global.AddScript, and
 * assigning delegates (UpdateScript, RenderScript, PhaseChange, destroyeffect, damagedscript,
 * Bullet.FuncProxy slots). The delegates capture the method's locals, such as Phase, bt, datastore
 * and the offset floats, so those locals act as per-entity state that lasts between frames and is
 * shared by update, render and phase hooks. CORRUPTMURKY and HANDLORD register their scripts and
 * then pass the entity to a boss object's Init and return. BLOCKER runs to its end and builds a
 * sprite from atlas parts, block-placing bullet proxies and a timed red-bar destroy effect.
 * Bullet.FuncProxy is a static table, so whichever script runs last owns each slot.
 */
using System;
using System.Collections.Generic;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace NowherePatrol
{
	public partial class EntityScripts : Script
	{
		public static void CORRUPTMURKY(Entity _E)
		{
			// The cast throws InvalidCastException if the spawned entity is not a ScriptFoe.
			ScriptFoe E=(ScriptFoe)_E;

			int Phase=0;
			// Precedence makes this (player.x - E.x) + levelWidth/2, not a distance to E's centre:
			// player at 100, E at 40, width 32 gives 100-40+16 = 76, so dir is 1.
			var dir=FP.sign(Scene.player.x-E.x + E.levelWidth/2);
			float jump=0;
			float jumpdelay=0;
			float amnt=0;

			float movespeed = 0;



			Player P=Scene.player;

			// Overwritten by CollideType.level further down, so the level mask is the one that
			// stays in force.
			E.stepmask = CollideType.ground;

			E.delay = -1;

			E.layer=-3;
			E.interuptable=true;

			var state="";
			var activated=true;
			var started=false;

			E.ishazard = true;

			// The hit polygon spans the whole levelWidth by levelHeight box, and ishazard above
			// makes touching it harmful.
			E.mask=Polygon.Square(E.levelWidth, E.levelHeight);

			float bt=0;

			bool init=false;

			E.stepmask = CollideType.level;

			Bullet a=null;
			Bullet b=null;
			Bullet d=null;

			// Starts at the box centre; phase 5 and the phase 4 render pass later move it to fixed
			// screen fractions.
			Vector2 ShotPoint=new Vector2(E.levelWidth/2, E.levelHeight/2);
			Vector2 P1 = Vector2.Zero;
			Vector2 P2 = Vector2.Zero;
			Vector2 P3 = Vector2.Zero;

	    //add and cache scripts
	    Global.AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum");
			// Each call registers the name again with the same arguments, so spawning this foe
			// twice repeats every registration.
			Global.AddScript("finale_complex", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_complex2", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_feint", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_grids", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_laserdance", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_rayspin", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_ringspiral", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_ringtrick", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_shot", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_sparklebomb", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_heartsnake", "", BULLETSCRIPTDIR + "$.bum");

			Global.AddScript("finale_phasechange", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_emberring", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_heartlace", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("piano_hearttrack", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("murky_starbranch", "", BULLETSCRIPTDIR + "$.bum");

			Global.AddScript("finale_part1", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_part2", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("finale_part3", "", BULLETSCRIPTDIR + "$.bum");
			// The fight itself runs in Boss_FoeArbiter_P1: Init builds the finale MURKY on E (parts, pattern table, update,
			// render and phase hooks). The older setup below is not reached.
			new Boss_FoeArbiter_P1().Init(E);
			return;

			var chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Microsoft.Xna.Framework.Rectangle(0*64,3*64, 64,64));
			chargecircle.centerOrigin();
			var charge=0;

			//BOSS STUFF

			int layer = 1;
			var shotcharge=0f;

      // Read once, from the HP held at this moment: HP 3 of MAXHP 9 gives a ratio of 0.333,
      // percent 0.667 and inversepercent 0.333; a MAXHP of 0 makes the float ratio infinite or
      // NaN.
      float percent=FP.lerp(1,0,E.HP/(float)E.MAXHP);//THE INVERSE, FROM FULL TO 0!
      float inversepercent=FP.lerp(0,1,E.HP/(float)E.MAXHP);

      var desiredX=Game1.WIDTH/3;
      float drift=0;
      float desiredY=0; //desiredpos
      int smoothness=1; //spd

		  float t=0;
			float bullett=0f;

		  float deltat=0.5f;
	  	var angle=0.0f;

      float tsign=0.5f;

      List<ScriptFoe> filler=new List<ScriptFoe>();

			Entity staff=null;
			var RADIUS=3;
			var cx=Game1.WIDTH*0.5f;
			var cy=Game1.HEIGHT*0.35f;

			var cam=(Entity)null;
			Vector2 campos=Vector2.Zero;

			ScriptFoe target = null;

			int QueuedState = 0;//[phase to run after a delay]
			// Four float slots shared by the update phases; phase 5 accumulates time in slot 0 and
			// writes 100 into slot 3.
			float[] datastore = new float[4];

			//SCRIPTING
			SceneEventHandler se=new SceneEventHandler();
			Boss_FoeArbiter_P1 boss = new Boss_FoeArbiter_P1();
			// Binds the boss object's Populate as a lookup from an int to an array of SceneEvents.
			var populate=(Func<int, SceneEvent[]>)boss.Populate;
			List<int> actions=new List<int>();


			int se_cooldowntime = 300;
			int se_preattack = 1;
			int se_playeratk = 8;


      // The chained assignment sets OLDHP, MAXHP and HP all to 9, so no damage is recorded at
      // spawn.
      E.HP = E.MAXHP = E.OLDHP = 9;
	    if (E.INDEX.X == 1) {}

			E.layer = -2;

	    E.destroyeffect = delegate
			{
      };

			// Steps one phase at a time, except 63, which jumps straight to 65 so 64 is never
			// entered from here.
			E.PhaseChange=() => 
			{
				if(Phase==63)
					Phase=65;
				else
				{
					Phase+=1;
				}
			};

			float xdif=0;
			float ydif=0;
			float prevx=0;
			float prevy=0;
			float xt=0;
			float yt=0;

			float maskbreak=0;

	    //implementing an event proxy.
	    Bullet.FuncProxy[0]=delegate(Bullet bu)
	    {
	      // Slot 0 attaches a balloon at the bullet's spot as its parent; slot 1 then keeps that
	      // parent on the bullet, and does nothing until slot 0 has set one.
	      bu.parent=SpawnBalloon(bu.x, bu.y, "shot");
	    };
	    Bullet.FuncProxy[1]=delegate(Bullet bu)
	    {
	      if(bu.parent!=null)
	      {
	        bu.parent.x=bu.x;
	        bu.parent.y=bu.y;
	      }
	    };
			Bullet.FuncProxy[2]=delegate(Bullet bu)
			{
			};

			//:smol
			var bodymodel = new ModelGraphic(Game1.Request<Model>("graphics/entity/mob/murkybody"), Game1.Request<Texture2D>("graphics/entity/mob/cmtexture"));

			E.UpdateScript = delegate (Entity _e)
			{
				if(Phase<4)//SCATTER/DISAPPEAR
				{
					// yt scales with the phase: 0 in phase 0, 1.5 in phase 1, 3 in phase 2 and 4.5
					// in phase 3.
					yt=1.5f*Phase*1f;
					xt+=World.Elapsed;

					// ydif decays toward 0 by a per-frame fraction; with Elapsed 0.016 and yt 1.5
					// the factor is about 0.0087, so it loses under 1% a frame.
					ydif -= ydif * 0.404791275f * World.Elapsed*yt*0.9f;
					// xdif grows 6*yt units a second, so 9 a second in phase 1 and 18 in phase 2.
					xdif+=World.Elapsed*6*yt;

					// Only frames longer than 0.05 s are logged, to trace the timers when the game
					// stalls.
					if(World.Elapsed>0.05f)
						Console.WriteLine(bt+" "+xt+" "+xdif+" "+ydif+" "+World.Elapsed);

					if(Phase==0)
					{
						// Phase 0 holds no behaviour of its own and hands over to phase 1 on its
						// first update.
						E.PhaseChange();
					}
					else if(Phase==1)//DIVE SCREEN
					{
						int ddx=20;
           
            // Needs both tests: E at least 20 pixels past the left edge and in the top 30% of the
            // world bounds; then collision is cleared and bt restarts for the wait.
            if(E.x<=-ddx && E.y<= FP.world.bounds.Height * 0.3f)
						{
							Phase=2;
							E.stepmask = new CollideType();

							bt=0;
						}
					}
					else if(Phase==2)
					{
						// Phase 2 is a 10-second hold in accumulated bt, with ydif kept at 0 each
						// frame before phase 3 begins.
						if(bt<10)
						{
							bt+=World.Elapsed;
							ydif = 0;//REQUIRES YDIF ISN'T PERMANENTLY AFFECTED BY THE PHASE1 MOVEMENT
						}
						else
						{
							Phase=3;
							bt=0;
						}
					}
					else if(Phase==3)
					{
						//ABOUT TO BE ENCULPED BY MURKY'S MIND!!! :VOID
						if(bt==0)
						{
							// bt is exactly 0 only on the first phase 3 frame, since it was reset
							// on entry, so the starting xt and xdif are captured once.
							prevx=xt;
							prevy=xdif;
						}

						if(bt<0.6f)
						{
							float st=bt/0.6f;
							// Over 0.6 s xt moves from prevx to -1.2 (0.1*-1 + -1 + 0.1*-1) and
							// xdif from prevy to 0; with prevx 10 and st 0.5, xt is 0.5*(-11.2)+10
							// = 4.4.
							xt=st*(0.1f*(-1f)+(-1f)+0.1f*(-1f) - prevx)+prevx;
							xdif=st*(10*0f-prevy)+prevy;
							// The image is hidden for the second half of the move; in the first
							// half maskbreak gets a product with a 0f factor, so it stays 0 and
							// the render's maskbreak<=0.5 test still passes.
							if(st>0.5f)
								E.img.visible=false;
							else
								maskbreak=1*0f*st*-10;

							ydif = 0;//requires that this divert is equal
						}
						else
						{
							// bt is zeroed here but the increment below still runs this frame, so
							// phase 4 opens with bt equal to one frame's Elapsed.
							bullett=1;
							Phase=4;
							bt=0;
						}

						bt+=World.Elapsed;
					}
				}
				else if(Phase==4)//PIANO
				{
					int n=5;
					// The ease-in takes 5 seconds. The render pass repeats the
					// same curve, and the two must match or the piano and the boss drift apart.
					var t1=FP.lerp(0, 1f, Easing.sineInOut(FP.clamp(bt/n, 0, 1)));

					// Places E so its centre sits t1 of the way to mid-screen: with WIDTH 320,
					// width 32 and t1 1, E.x is 160-16 = 144.
					E.x=t1*Game1.WIDTH/2-E.levelWidth/2; //SPEED IN

					// Leaves phase 4 once E's x minus half its width reaches half the screen
					// width.
					if(E.x-E.levelWidth/2>=Game1.WIDTH/2)
					{
						Phase=5;
						bt=0;
					}
				}
				else if(Phase==5)//CHARGING
				{
					//PRODUCES BURSTS INTO THE PIANO
					datastore[3]=100;//<- charge time

					// datastore[0] is never reset in phase 5, so after the first second each frame
					// adds another finale_sparklebomb bullet at the shot point.
					datastore[0]+=World.Elapsed;
					if(datastore[0]>1)
					{
						FP.world.add(new Bullet(E.x + ShotPoint.X, E.y + ShotPoint.Y, null, "finale_sparklebomb"));
					}

					// Set after the spawn above, so the first spawn uses the shot point left by
					// the phase 4 render pass.
					ShotPoint.X=-Game1.WIDTH * 0.11f;
					ShotPoint.Y=Game1.HEIGHT * 0.72f;

					if(bt>=2)
					{
						Phase=6;
					}
				}
				else if(Phase==6)
				{
					E.img.visible=true;

					//:SPIN

					datastore[0]+=World.Elapsed;
					// Slot 0 carries over from phase 5 and is already past 0.08, so both emitters
					// fire every frame from two points offset from ShotPoint.
					if(datastore[0]>0.08f)
					{
						Scene.Emit.play(FX.Smoke, FP.array(ShotPoint.X+Game1.WIDTH*0.1f,ShotPoint.Y+Game1.HEIGHT*0.5f, 0f, 0f, 30f), FX.SmokeAnim);
						Scene.Emit.play(FX.Angular, FP.array(ShotPoint.X+Game1.WIDTH*0.1f,ShotPoint.Y+Game1.HEIGHT*0.5f, 1.5f, 90+30*0f, 30f), FX.SmokeAnim);
					}

					// dt is the angle in degrees from E's centre to the player's; the next lines
					// convert it with PI/180, and their 0f factors make both offsets 0.
					var dt=FP.angle(E.cX, E.cY, Scene.player.cX, Scene.player.cY);
					ydif=t*4*0f*(float)Math.Sin(dt*Math.PI/180);
					xdif=t*7*0f*(float)Math.Cos(dt*Math.PI/180);
				}
			};

			float rendertime=0;

			//:visuals
			//[total size 64*64, so (320, 224) or (320, 288)]
			var body=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(320, 224, 64, 64));

			body.centerOrigin();
			// A 64 by 32 strip cut into 32 by 32 frames, giving the mask two frames.
			var mask=new Spritemap(body.texture, new Rectangle(320, 288, 64, 32),32, 32);
			mask.centerOrigin();

			var wing=new Image(body.texture, new Microsoft.Xna.Framework.Rectangle(384, 224, 40, 64));
			wing.centerOrigin();
			// With origin X at 0 the wing extends rightward from its x instead of being centred on
			// it.
			wing.origin.X=0;//DRAWN OFFSET WING!

			var mouth=new Image(body.texture, new Microsoft.Xna.Framework.Rectangle(384, 288, 32, 32));
			mouth.centerOrigin();

			E.img.visible=false;

			E.RenderScript=delegate (SpriteBatch _sb)
			{
				if(Phase<4)
				{
					// The 3D body model is drawn only while maskbreak stays at or below 0.5.
					if(maskbreak<=0.5f)
					{
						bodymodel.Rotation.Z=t*FP.TAU*2;

						bodymodel.x=E.x; bodymodel.y=E.y; bodymodel.render(_sb);
					}

					// pos slides from E's top-left to its centre by t, and size grows with t, so
					// the mask's anchor moves with the same factor.
					var pos=Vector2.Lerp(new Vector2(E.x, E.y), new Vector2(E.cX, E.cY), t);
					pos.X+=xdif; //CHARACTERIZES PARTICLE ESCAPE
					pos.Y+=ydif;

					var size=new Vector2(body.width,body.height) * t;

					// Takes off the body's origin and adds half the scaled size; xt then shifts
					// only the mask's x.
					var pp=pos-new Vector2(body.origin.X,body.origin.Y) + size/2;

					mask.x=pp.X + xt; mask.y=pp.Y; mask.render(_sb);
				}
				else if(Phase==4)
				{
					//:piano
					var t1=FP.lerp(0, 1f, Easing.sineInOut(FP.clamp(bt/5, 0, 1)));//LERP PIANO INTO THE GAMEPLAY AREA.

					var xx=E.x-Game1.cam.UnCentered.X;

					ShotPoint.X=-Game1.WIDTH * 0.05f;
					ShotPoint.Y=Game1.HEIGHT * 0.8f;

					// Phases 4 and 5 shake the screen and phase 6 stops it, so any new phase between
					// them must keep this pairing.
					Scene.DoShake=new Vector3(1, 1, 2);

					wing.x=E.x-Game1.WIDTH*0.125f; wing.y=E.y; wing.render(_sb);

					// The sprite's alpha is 1 - t1, so it fades as the piano eases in.
					E.img.color=new Color(Microsoft.Xna.Framework.Color.White, 1-t1);

					// Eases 80% of the remaining way to PI/2 each frame: from 0 it reaches about
					// 1.257, then 1.508.
					mouth.angle=FP.lerp(mouth.angle, (float)Math.PI / 2, 0.8f);
					mouth.x=E.cX; mouth.y=E.cY; mouth.render(_sb);
				}
				else if(Phase==5)
				{
					Scene.DoShake=new Vector3(1, 1, 2);
				}
				else if(Phase==6)
				{
					// This stops the shake that phases 4 and 5 started.
					Scene.DoShake=Vector3.Zero;
				}
			};
		}

		/// <summary>
		/// The blocker's fields and captured locals are set here, and its delegates below read and
		/// change them for the life of the entity.
		/// </summary>
		public static void BLOCKER(Entity _E)
		{
			ScriptFoe E=(ScriptFoe)_E;

			int Phase=0;
			var dir=FP.sign(Scene.player.x-E.x + E.levelWidth/2);
			float jump=0;
			float jumpdelay=0;
			float amnt=0;

			float movespeed = 0;



			Player P=Scene.player;

			E.stepmask = CollideType.ground;

			E.delay = -1;

			E.layer=-3;
			E.interuptable=true;

			var state="";
			var activated=true;
			var started=false;

			E.ishazard = true;

			E.mask=Polygon.Square(E.levelWidth, E.levelHeight);

			float bt=0;

			bool init=false;

			E.stepmask = CollideType.level;

			Bullet a=null;
			Bullet b=null;
			Bullet d=null;

			Vector2 ShotPoint=new Vector2(E.levelWidth/2, E.levelHeight/2);
			Vector2 P1 = Vector2.Zero;
			Vector2 P2 = Vector2.Zero;
			Vector2 P3 = Vector2.Zero;

	    //add and cache scripts
      Global.AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum");
			Global.AddScript("blocker_shot", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("blocker_updown", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("blocker_updowndiag", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("blocker_spray", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("blocker_barrage", "", BULLETSCRIPTDIR + "$.bum");

			Global.AddScript("blocker_doublewall", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("blocker_doublewallsolid", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("blocker_spawnmissile", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("blocker_heartblast", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("blocker_ring", "", BULLETSCRIPTDIR + "$.bum");

			var chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Microsoft.Xna.Framework.Rectangle(0*64,3*64, 64,64));
			chargecircle.centerOrigin();
			var charge=0;

			//BOSS STUFF

			int layer = 1;
			var shotcharge=0f;

      float percent=FP.lerp(1,0,E.HP/(float)E.MAXHP);//THE INVERSE, FROM FULL TO 0!
      float inversepercent=FP.lerp(0,1,E.HP/(float)E.MAXHP);

      var desiredX=Game1.WIDTH/3;
      float drift=0;
      float desiredY=0; //desiredpos
      int smoothness=1; //spd

		  float t=0;
			float bullett=0f;

		  float deltat=0.5f;
	  	var angle=0.0f;

      float tsign=0.5f;

      List<ScriptFoe> filler=new List<ScriptFoe>();

			Entity staff=null;
			var RADIUS=3;
			var cx=Game1.WIDTH*0.5f;
			var cy=Game1.HEIGHT*0.35f;

			var cam=(Entity)null;
			Vector2 campos=Vector2.Zero;

			int QueuedState = 0;//[phase to run after a delay]
			float[] datastore = new float[4];

			//SCRIPTING
			SceneEventHandler se=new SceneEventHandler();
			// No pattern table is bound here, unlike the boss scripts that bind Populate.
			var populate=(Func<int, SceneEvent[]>)null;
			List<int> actions=new List<int>();

      // Two hits' worth of HP, written to OLDHP, MAXHP and HP together.
      E.HP = E.MAXHP = E.OLDHP = 2;

	    E.damagedscript = delegate(float dmg)
	    {
	    };

	    if (E.INDEX.X == 1) {}
			E.layer = -2;

	    // Builds the bar from stacked red rectangles added on a chain of alarms; each is drawn at
	    // its position plus the camera's UnCentered offset, so it keeps its place on screen as the
	    // camera moves.
	    E.destroyeffect = delegate
			{
		    // The bar is 368 wide and centred on the view, so it starts at WIDTH/2 minus 184. yy
		    // ends up at 48.
		    var w=400-32;
		    var h=32;
		    var xx=Game1.WIDTH/2-w/2;
		    var yy=32;

				yy+=16;

				//plays after the first rectangle

				bt=0;

		    // Assuming each delay counts from when its parent alarm fires, the first rectangle
		    // comes at 0.23 s, the next at 0.39 s, and each following step 0.14 s later, the last
		    // at 1.23 s.
		    Alarm.add(delegate()
		    {
		      var rt=(Entity)null;
		      FP.world.add(rt=new Entity(xx, yy));
		      // The first rectangle is 16 pixels taller than the bar (368 by 48).
		      rt.RenderScript=T=>Primitives2D.FillRectangle(T,rt.Position+Game1.cam.UnCentered,new Vector2(w,h+16),Color.Red);

		      Alarm.add(delegate()
		      {
		        var rt2=(Entity)null;
		        FP.world.add(rt2=new Entity(xx, yy+8));
		        rt2.RenderScript=T=>Primitives2D.FillRectangle(T,rt2.Position+Game1.cam.UnCentered,new Vector2(w,h),Color.Red);

		        var flashBar=(Entity)null;
		        FP.world.add(flashBar=new Entity(xx,yy+4));
		        // A 24 by 36 bar drawn offset by (12, 18), so it is centred on its entity's
		        // position at the bar's left end, and hidden again 0.2 s later.
		        flashBar.RenderScript=T=>Primitives2D.FillRectangle(T,flashBar.Position+Game1.cam.UnCentered-new Vector2(12,(h+4)/2),new Vector2(24,h+4),Color.Red);
		        flashBar.visible=true;
		        Alarm.add(delegate()
		            {
		            flashBar.visible=false;
		            }, 0.2f);

		        Alarm.add(delegate()
		        {
			        var rt3=(Entity)null;
			        FP.world.add(rt3=new Entity(xx, yy+4));
			        // From here the red rectangles narrow: 336, then 272, 244 and 212 pixels wide,
			        // all from the same left edge.
			        rt3.RenderScript=T=>Primitives2D.FillRectangle(T,rt3.Position+Game1.cam.UnCentered,new Vector2(w-32,h),Color.Red);
			        Alarm.add(delegate()
			        {
			          //SLICE INTO IT
			          //make small red centre (this is a good color choice, it represents (very bad) hp :UI)
			          var darkRedStrip=(Entity)null;
			          // With yy at 48, (int)(47.8) puts the strip at 47; it is h*0.2 = 6.4 pixels
			          // high and drawn in DarkRed.
			          FP.world.add(darkRedStrip=new Entity(xx,(int)(yy-0.2f)));
			          darkRedStrip.RenderScript=T=>Primitives2D.FillRectangle(T,darkRedStrip.Position+Game1.cam.UnCentered,new Vector2(w,h*0.2f),Color.DarkRed);

			          Alarm.add(delegate()
			          {
				          var rt5=(Entity)null;
				          FP.world.add(rt5=new Entity(xx, yy+4));
				          rt5.RenderScript=T=>Primitives2D.FillRectangle(T,rt5.Position+Game1.cam.UnCentered,new Vector2(w-96,h),Color.Red);

				          Alarm.add(delegate()
				          {
					          var rt6=(Entity)null;
					          FP.world.add(rt6=new Entity(xx, yy+4));
					          rt6.RenderScript=T=>Primitives2D.FillRectangle(T,rt6.Position+Game1.cam.UnCentered,new Vector2(w-124,h),Color.Red);

					          Alarm.add(delegate()
					          {
						          var rt7=(Entity)null;
						          FP.world.add(rt7=new Entity(xx, yy+4));
						          rt7.RenderScript=T=>Primitives2D.FillRectangle(T,rt7.Position+Game1.cam.UnCentered,new Vector2(w-156,h),Color.Red);

						          Alarm.add(delegate()
						          {
						            var rtw=(Entity)null;
						            FP.world.add(rtw=new Entity(xx, yy));
						            // The final step puts back a full-width 368 by 32 rectangle.
						            rtw.RenderScript=T=>Primitives2D.FillRectangle(T,rtw.Position+Game1.cam.UnCentered,new Vector2(w,h),Color.Red);

						            var shatterEffect=(Entity)null;
						            FP.world.add(shatterEffect=new Entity(0,0,new Spritemap(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0,256, 64,64),64,64, delegate()
						            {
						              //ANIMATION END
						            })){label="decoration"});
						              ((Spritemap)shatterEffect.graphic).centerOrigin();
						              ((Spritemap)shatterEffect.graphic).frame=0;
						              ((Spritemap)shatterEffect.graphic).angle=45;
						              // Places the shatter sprite at the middle of the dark strip,
						              // 184 pixels in and 3.2 down, plus the camera offset, since
						              // this entity is drawn in world space.
						              shatterEffect.x=Game1.cam.UnCentered.X+darkRedStrip.x+w/2;
						              shatterEffect.y=Game1.cam.UnCentered.Y+darkRedStrip.y+h*0.1f;
						        }, 0.14f);
						      }, 0.14f);
						    }, 0.14f);
						  }, 0.14f);
				    }, 0.14f);
			    }, 0.14f);
		      }, 0.08f*2);
		    }, 0.23f);
      };

	    bool updatehp=true;

			// Advances by two, so from 0 it runs 0, 2, 4, 6, 8, and 8 jumps to 65; 63 and 64 also
			// go to 65.
			E.PhaseChange=() => 
			{
				//Phase will start at 0 always
				if(Phase==0)
				{
					// Only on the first call (Phase 0) are the four slots filled with 150, 550,
					// 800 and 1200.
					datastore[0]=150;
					datastore[1]=550;
					datastore[2]=800;
					datastore[3]=1200;
				}

				if(Phase==63)
					Phase=65;
				else
				{
					if(Phase==9-1)//then go to the psychosis!
						Phase=65;
					else if(Phase==64)
						Phase=65;
					else
						Phase+=2;
				}
			};

			float xdif=0;
			float ydif=0;
			float prevx=0;
			float prevy=0;
			float xt=0;
			float yt=0;

			float maskbreak=0;

	    //implementing an event proxy.
	    Bullet.FuncProxy[0]=delegate(Bullet bu)
	    {
				float s=32;
        // A null hit also passes this test, since null is not a BreakableBlock, so a block is
        // placed unless one is already at the bullet's spot.
        if(!(bu.collide(CollideType.level | CollideType.ground, bu.x, bu.y) is BreakableBlock))
				{
	        // Snaps to the 32-pixel grid: a bullet at x 70 gives floor(70/32)*32 = 64.
	        BreakableBlock tl=new BreakableBlock((float)Math.Floor(bu.x/s)*s, (float)Math.Floor(bu.y/s)*s);
	        tl.levelWidth=(int)s;
	        tl.levelHeight=(int)s;
          var startAngle=FP.rand(90);
          for(int i=2;i-- > 0;)
            Alarm.add(delegate()
            {
	        	}, i*0.08f);
          // i runs 2, 1, 0, so three puffs leave at startAngle+240, +120 and +0 degrees.
          for(int i=3;i--> 0;)
          {
            Scene.Emit.play(FX.Angular, FP.array<float>(bu.x+bu.halfWidth, bu.y+bu.halfHeight, 1.5f, startAngle+120f*i, chargemax), FX.SmokeAnim);
          }

	        // Adds the block through the script's own add method, after the puffs.
	        add(tl);
        }
	    };
	    Bullet.FuncProxy[1]=delegate(Bullet bu)
	    {
				float s=32;
        if(!(bu.collide(CollideType.level | CollideType.ground, bu.x, bu.y) is BreakableBlock))
				{
	        BreakableBlock tl=new BreakableBlock((float)Math.Floor(bu.x/s)*s, (float)Math.Floor(bu.y/s)*s);
	        tl.levelWidth=(int)s;
	        tl.levelHeight=(int)s;
          // The only difference from slot 0: the block gets blocktype 1.
          tl.blocktype = 1;
          var startAngle=FP.rand(90);
          for(int i=2;i-- > 0;)
            Alarm.add(delegate()
            {
	        	}, i*0.08f);
          for(int i=3;i--> 0;)
          {
            Scene.Emit.play(FX.Angular, FP.array<float>(bu.x+bu.halfWidth, bu.y+bu.halfHeight, 1.5f, startAngle+120f*i, chargemax), FX.SmokeAnim);
          }

	        add(tl);
        }
	    };
		  Bullet.FuncProxy[2]=delegate(Bullet bu)
			{
	      // FP.choose picks 90 or 270 degrees for the missile.
	      SpawnMissile(bu.x, bu.y, FP.choose(90, 270), "tri");
			};

			// The as-cast gives null when the entity named "glow" is not a TileContainer.
			Entity glow=FP.GetEntity("glow") as TileContainer;

			E.UpdateScript=delegate (Entity _e)
			{
			};

			float rendertime=0;

			//[total size 64*64, so (320, 224) or (320, 288)]
			var body=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(224, 192, 64, 64));
			var head=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(224, 160, 64, 32));
			var wing=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(192, 192, 32, 32));
			var ear=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(288, 160, 16, 48));
			var foot=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(305, 177, 16, 16));//16x16

			//pivot around top left head
			//OFFSET ORIGINS!
			body.centerOrigin();
			// After centring, the origin moves right by half the width (32 to 64), but the render
			// pass sets the body origin back to (32, 32) every frame.
			body.origin.X+=body.width/2; //to the front!
			var der=body.origin;

			head.origin.X+=head.width;
			head.origin.Y+=head.height;
			var ders=head.origin;

			foot.centerOrigin();
			// The part offsets below are source pixels times 4, so the parts are drawn at 4x.
			body.scale=head.scale=wing.scale=ear.scale=foot.scale=4f;

			E.img.visible=false;

			E.RenderScript=delegate (SpriteBatch _sb)
			{
				// E's position is divided and multiplied by 4 in float, so pos equals E's position
				// and nothing is snapped to a 4-pixel grid.
				var pos=new Vector2((E.x/4f), (E.y/4f)) * 4f; 

				var hder=new Vector2(head.origin.X * 4, head.origin.Y * 4);

				if(layer!=1)//BODY FRONT
				{
					head.origin.X = 4;
					head.origin.Y = 20;

					wing.origin.X = 32;

					pos=new Vector2((E.x/4f), (E.y/4f)) * 4f; 
					// These cancel Y and double X: E at (100, 50) gives pos (200, 0).
					pos.Y-=(E.y/4f)*4;
					pos.X+=(E.x/4f)*4;

					var der2=new Vector2(body.origin.X * 4, body.origin.Y * 4);

					// With origin (32, 32) scaled to 128, the body lands at pos minus (128, 96),
					// 32 pixels lower than its origin alone.
					body.x=pos.X - der2.X; body.y=pos.Y - (der2.Y - 8 * 4); body.render(_sb);
				}

				// Origins are written again every frame, so the values set before this delegate
				// only last until the first draw.
				head.origin.X = 12;
				head.origin.Y = 21;
				foot.origin.X = 16/2;
				foot.origin.Y = 16/2;
				wing.origin.X = 32;

				body.origin.X = 32;
				body.origin.Y = 32;

				pos=new Vector2((E.x/4f), (E.y/4f)) * 4f; 
				pos.Y-=(E.y/4f)*4;
				pos.X+=(E.x/4f)*4;

				hder=new Vector2(head.origin.X * 4, head.origin.Y * 4);

				if(layer==1)//BODY BEHIND
				{
					var der2=new Vector2(body.origin.X * 4, body.origin.Y * 4);

					body.x=pos.X - der2.X; body.y=pos.Y - (der2.Y - 8 * 4); body.render(_sb);
				}


				// Moves pos back by the head origin at 4x, (48, 84), so all later parts share the
				// head's top-left as their anchor.
				pos.X-=hder.X;
				pos.Y-=hder.Y;

				foot.x=pos.X; foot.y=pos.Y; foot.render(_sb);
				wing.x=pos.X + 4 * 4; wing.y=pos.Y + 8 * 4; wing.render(_sb);
				ear.x=pos.X + 7 * 4; ear.y=pos.Y + 7 * 4; ear.render(_sb);

				// The right foot sits 112 pixels (28 source pixels) right of the left one; the
				// wing is drawn again at the same place as before.
				foot.x=pos.X + 28 * 4; foot.y=pos.Y; foot.render(_sb);
				wing.x=pos.X + 4 * 4; wing.y=pos.Y + 8 * 4; wing.render(_sb);
				ear.x=pos.X + 23 * 4; ear.y=pos.Y + 7 * 4; ear.render(_sb);

				// The head is drawn last so it lies over the feet, wings and ears.
				head.x=pos.X; head.y=pos.Y; head.render(_sb);
			};
		}

		/// <summary>
		/// The foe's fields and captured locals are set here, and the delegates below read them for
		/// as long as the entity exists.
		/// </summary>
		public static void HANDLORD(Entity _E)
		{
			ScriptFoe E=(ScriptFoe)_E;

			int Phase=0;
			var dir=FP.sign(Scene.player.x-E.x + E.levelWidth/2);
			float jump=0;
			float jumpdelay=0;
			float amnt=0;

			float movespeed = 0;



			Player P=Scene.player;

			E.stepmask = CollideType.ground;

			E.delay = -1;

			E.layer=-3;
			E.interuptable=true;

			var state="";
			var activated=true;
			var started=false;

			E.ishazard = true;

			E.mask=Polygon.Square(E.levelWidth, E.levelHeight);

			float bt=0;

			bool init=false;

			E.stepmask = CollideType.level;

			Bullet a=null;
			Bullet b=null;
			Bullet d=null;

			Vector2 ShotPoint=new Vector2(E.levelWidth/2, E.levelHeight/2);
			Vector2 P1 = Vector2.Zero;
			Vector2 P2 = Vector2.Zero;
			Vector2 P3 = Vector2.Zero;

	    //add and cache scripts
			Global.AddScript("testbullet", "", BULLETSCRIPTDIR + "testbullet.bum");
			Global.AddScript("handlord_heartcross", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("handlord_pulseblast", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("handlord_rayreflect", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("handlord_raytri", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("handlord_ringcycle", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("handlord_shot", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("handlord_swipe", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("handlord_swipefast", "", BULLETSCRIPTDIR + "$.bum");
			Global.AddScript("tower_rayarts", "", BULLETSCRIPTDIR + "$.bum");
			// The fight itself runs in Boss: Init builds THE HANDLER on E (parts, pattern table, update,
			// render and phase hooks). The older setup below is not reached.
			new Boss().Init(E);
			return;

			//:charge
			var chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Microsoft.Xna.Framework.Rectangle(0*64,3*64, 64,64));
			chargecircle.centerOrigin();
			var charge=0;

			//BOSS STUFF

			int layer = 1;
			var shotcharge=0f;

      float percent=FP.lerp(1,0,E.HP/(float)E.MAXHP);//THE INVERSE, FROM FULL TO 0!
      float inversepercent=FP.lerp(0,1,E.HP/(float)E.MAXHP);

      var desiredX=Game1.WIDTH/3;
      float drift=0;
      float desiredY=0; //desiredpos
      int smoothness=1; //spd

		  float t=0;
			float bullett=0f;

		  float deltat=0.5f;
	  	var angle=0.0f;

      float tsign=0.5f;

      List<ScriptFoe> filler=new List<ScriptFoe>();

			Entity staff=null;
			var RADIUS=3;
			var cx=Game1.WIDTH*0.5f;
			var cy=Game1.HEIGHT*0.35f;

			var cam=(Entity)null;
			Vector2 campos=Vector2.Zero;

			// Hand radius and angle, with angdir and angspeed below, start at fixed values.
			float handradius=64;
			float handangle=0;

			//:bullet
			var angdir=1f;
			float angspeed=1;

			Bullet[] bullets=new Bullet[2];//arm projectiles CIRCLE
			ScriptFoe[] cannons=new ScriptFoe[2];

			int QueuedState = 0;//[phase to run after a delay]

			//SCRIPTING
			SceneEventHandler se=new SceneEventHandler();
			Boss boss = new Boss();
			var populate=(Func<int, SceneEvent[]>)boss.Populate;
			List<int> actions=new List<int>();

			// Builds one arm cannon: a 16 by 16 ScriptFoe labelled MANUAL whose hit polygon covers
			// only its top-left 8 by 8 corner.
			var gencan=(Func<int, float, float, Entity>)(delegate(int i, float x, float y)
			{
				var arm_cannon=new ScriptFoe(x, y){levelWidth=16, levelHeight=16, label=ScriptFoe.MANUAL};
				arm_cannon.mask = new Polygon(new Vector2[]{ new Vector2(0, 0), new Vector2(16/2, 0),new Vector2(16/2, 16/2),new Vector2(0, 16/2) });
				arm_cannon.stepmask=CollideType.level;

				// Index 0 takes the atlas tile at x 16 and index 1 the tile at x 32, both at y
				// 208.
				var imag=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(16+i*16, 208, 16, 16));
				imag.centerOrigin();
				// After centring, the image moves a further 8 pixels up and left.
				imag.x-=8;imag.y-=8;
				arm_cannon.img=imag;
				arm_cannon.graphic=imag;


				arm_cannon.damagedscript=delegate(float dmg)
				{
					// Clearing the slot drops the cannon from the cannons array as soon as it
					// takes damage.
					cannons[i]=null;
                  
					var flash=(Entity)null;
					// The strip is 64*32 pixels wide, so 32 frames of 64; the end callback sets
					// frame 0 again, so it loops until removed.
					FP.world.add(flash=new Entity(0, 0, new Spritemap(Game1.Request<Texture2D>("graphics/effect/tree1"), new Microsoft.Xna.Framework.Rectangle(0*64, (i + 7)*64, 64*32, 64),64,64, delegate()
					{
						((Spritemap)flash.graphic).frame=0;
					})));
					((Spritemap)flash.graphic).origin=new Vector2(0, 64);
					// Both flashes sit 32 pixels left of the cannon's centre (8 plus 24).
					flash.x=arm_cannon.cX-16/2 - 48/2;
					flash.y=arm_cannon.cY-16/2 - 64+ 10;
					flash.layer=-1;

					var flash2=(Entity)null;
					FP.world.add(flash2=new Entity(0, 0, new Spritemap(Game1.Request<Texture2D>("graphics/effect/tree1"), new Microsoft.Xna.Framework.Rectangle(0*64, (i + 9)*64, 64*12, 64),64,64, delegate()
					{
						((Spritemap)flash2.graphic).frame=0;
					})));
					((Spritemap)flash2.graphic).origin=new Vector2(0, 32);
					flash2.x=arm_cannon.cX-16/2 - 48/2;
					flash2.y=arm_cannon.cY-16/2 -(32+ 10);
					flash2.layer=-1;

					((Spritemap)flash2.graphic).angle=-(60 - 120*i);

					((Spritemap)flash.graphic).angle=((Spritemap)flash2.graphic).angle;


					// The broken cannon is hidden.
					imag.visible=false;

					// Each flash is removed 0.7 s after the hit.
					Alarm.add(delegate()
					{
						FP.world.remove(flash);
					}, 0.7f);

					Alarm.add(delegate()
					{
						FP.world.remove(flash2);
					}, 0.7f);
				};

				return arm_cannon;
			});

			// Both cannons start at E's position and are added to the world straight away.
			for(int i=0;i<2;i++)
			{
				FP.world.add(cannons[i]=(ScriptFoe)gencan.Invoke(i, E.x, E.y));
			}

			var lasernums=new int[]{44, 654, 152, 153, 434, 694, 143, 155, 336, 454, 292, 999, 199};
			// laserindex starts at the first entry of lasernums.
			var laserindex=0;

	    // Five hit points, written to OLDHP, MAXHP and HP together.
	    E.HP = E.MAXHP = E.OLDHP = 5*1;

	    E.damagedscript = delegate(float dmg)
	    {
	    };

	    if (E.INDEX.X == 1) {}
			E.layer = -2;

	    E.destroyeffect = delegate
			{};

	    bool updatehp=true;

			int hidelefthand=1;

			// Steps by two and sends 8 to 65, so the run is 0, 2, 4, 6, then 65; 63 also goes to
			// 65.
			E.PhaseChange=() => 
			{
				if(Phase==63)
					Phase=65;
				else
				{
					Phase+=2;
					if(Phase==9-1)//then go to the psychosis!
						Phase=65;
				}
			};

			float xdif=0;
			float ydif=0;
			float prevx=0;
			float prevy=0;
			float xt=0;
			float yt=0;

			float maskbreak=0;

		  E.UpdateScript=delegate (Entity _e)
		  {
			};

			float rendertime=0;

			var body=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(160, 384, 96, 96));
			body.centerOrigin();

			var eye=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(128, 448, 32, 32));
			eye.centerOrigin();

			var iris=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(128, 448 + 32, 8, 8));
			iris.centerOrigin();

			E.img.visible=false;

			E.RenderScript=delegate (SpriteBatch _sb)
			{
				// The body is centred on E's centre.
				body.x=E.cX; body.y=E.cY; body.render(_sb);

				// The iris circles 12 pixels out from the centre at angle t in radians.
				var xx=(float)Math.Cos(t)*12;
				var yy=(float)Math.Sin(t)*12;

				iris.x=E.cX+xx; iris.y=E.cY+yy; iris.render(_sb);
				// The eye is drawn after the iris, so where they overlap the eye's pixels lie on
				// top.
				eye.x=E.cX; eye.y=E.cY; eye.render(_sb);
			};
		}
	}
}
