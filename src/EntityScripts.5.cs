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
		/// <summary>
		/// Sets up one boss: loads its bullet scripts, sets its health and hooks its phase, update
		/// and render delegates. Locals declared here are captured by those delegates, so they keep
		/// their values between frames for the life of the boss.
		/// </summary>
		public static void CORRUPTMURKY(Entity _E)
		{
			ScriptFoe E=(ScriptFoe)_E;

			int Phase=0;
			// Sign of the player's offset from the boss, with half the boss width added. Worked
			// once at setup and never recomputed.
			var dir=FP.sign(Scene.player.x-E.x + E.levelWidth/2);
			float jump=0;
			float jumpdelay=0;
			float amnt=0;

			float movespeed = 0;



			ScriptFoe P=Scene.player;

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
			// The bullet scripts are registered under these keys, which is how the bullet code
			// refers to them.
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

			var chargecircle = new Image(Game1.Request<Texture2D>("graphics/effect/fx1"), new Microsoft.Xna.Framework.Rectangle(0*64,3*64, 64,64));
			chargecircle.centerOrigin();
			var charge=0;

			//BOSS STUFF

			int layer = 1;
			var shotcharge=0f;

      // Both values are fixed at setup. At full health, for example 9 of 9, percent is 0 and
      // inversepercent is 1. They do not track later damage.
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

			//SCRIPTING
			SceneEventHandler se=new SceneEventHandler();
			var populate=(Func<int, SceneEvent[]>)ScriptedSequence;
			List<int> actions=new List<int>();

			var slave=(Action<int, int, Entity>)SlaveAction;
			var slaveAGAIN=(Action<int, int, Entity>)SlaveActionAGAIN;

			int se_cooldowntime = 300;
			int se_preattack = 1;
			int se_playeratk = 8;


      // All three health fields start equal, so setup itself counts as no damage taken.
      E.HP = E.MAXHP = E.OLDHP = 9;
	    if (E.INDEX.X == 1) {}

			E.layer = -2;

	    E.destroyeffect = delegate
			{
      };

			// Phase 63 jumps straight to 65. Every other phase advances by one, so this boss walks
			// 0, 1, 2, 3 and so on.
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
	      bu.parent=SpawnBalloon(bu.x, bu.y, "shot");
	    };
	    Bullet.FuncProxy[1]=delegate(Bullet bu)
	    {
	      // A bullet that never went through slot 0 has no parent, so nothing is moved for it.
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

			E.UpdateScript = delegate()
			{
				if(Phase<4)//SCATTER/DISAPPEAR
				{
					// yt grows with the phase number. In phase 0 it is 0, so ydif does not decay
					// and xdif does not grow until the phase advances.
					yt=1.5f*Phase*FP.ESIN90;
					xt+=Global.ELTIME;

					// This is a frame-rate scaled exponential decay of ydif toward 0. A larger yt
					// makes it fall faster.
					ydif -= ydif * 0.404791275f * Global.ETIME*yt*0.9f;
					xdif+=Global.ELTIME*6*yt;

					if(Global.ELTIME>0.05f)
						Debug.DevOutput(bt+" "+xt+" "+xdif+" "+ydif+" "+Global.ELTIME);

					// Phase 0 asks for a phase change straight away, so phase 1 begins on the next
					// pass.
					if(Phase==0)
					{
						E.StartPhaseChange();
					}
					else if(Phase==1)//DIVE SCREEN
					{
						int ddx=20;
           
            // Phase 1 ends only once the boss is 20 units past the left edge and in the top 30% of
            // the level.
            if(E.x<=-ddx && E.y<= Scene.levelheight * 0.3f)
						{
							Phase=2;
							// The step mask goes back to its default value for the rest of the
							// dive.
							E.stepmask = new CollideType();

							// bt is reset so phase 2 times its 10-second hold from zero.
							bt=0;
						}
					}
					else if(Phase==2)
					{
						if(bt<10)
						{
							bt+=Global.ELTIME;
							ydif = 0;//REQUIRES YDIF ISN'T PERMANENTLY AFFECTED BY THE PHASE1 MOVEMENT
						}
						else
						{
							// Clearing bt here is what lets phase 3 detect its first frame with
							// bt==0.
							Phase=3;
							bt=0;
						}
					}
					else if(Phase==3)
					{
						//ABOUT TO BE ENCULPED BY MURKY'S MIND!!! :VOID
						if(bt==0)
						{
							// The start values are captured only on the first frame, so the blend
							// below runs from where phase 2 left off.
							prevx=xt;
							prevy=xdif;
						}

						if(bt<0.6f)
						{
							// st runs from 0 to 1 over 0.6 seconds. At bt=0.3, st is 0.5, and from
							// there on the image is hidden.
							float st=bt/0.6f;
							xt=st*(0.1f*FP.ESIN270+FP.ESIN270+0.1f*FP.ESIN270 - prevx)+prevx;
							xdif=st*(10*FP.ESIN0-prevy)+prevy;
							if(st>0.5f)
								E.img.visible=false;
							else
								maskbreak=1*FP.ESIN0*st*-10;

							ydif = 0;//requires that this divert is equal
						}
						else
						{
							// bullett is set before the phase switch, so phase 4 starts with it at
							// 1.
							bullett=1;
							Phase=4;
							bt=0;
						}

						bt+=Global.ELTIME;
					}
				}
				else if(Phase==4)//PIANO
				{
					int n=5;
					// The ease-in length comes from TauConvert(5). The render pass repeats the
					// same curve, and the two must match or the piano and the boss drift apart.
					var t1=FP.sinLerp(0, FP.ESIN90, (bt/TauConvert(n)));

					E.x=t1*Game1.WIDTH/2-E.levelWidth/2; //SPEED IN

					// The piano phase ends once the boss's left edge reaches the middle of the
					// screen.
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

					// datastore[0] is not cleared in this branch. Once it passes 1, a burst spawns
					// on every update.
					datastore[0]+=Global.ELTIME;
					if(datastore[0]>1)
					{
						CORRUPTMURKY_SPAWNBURST(E);
					}

					ShotPoint.X=-Game1.WIDTH * 0.11f;
					ShotPoint.Y=Game1.HEIGHT * 0.72f;

					if(bt>=TauConvert(2))
					{
						Phase=6;
					}
				}
				else if(Phase==6)
				{
					// Phase 3 hid the image, so it is shown again here.
					E.img.visible=true;

					//:SPIN

					datastore[0]+=Global.ELTIME;
					if(datastore[0]>0.08f)
					{
						Scene.Emit.play(FX.SmokeAnim, ShotPoint.X+Game1.WIDTH*0.1f,ShotPoint.Y+Game1.HEIGHT*0.5f, 0);
						Scene.Emit.play(FX.Angular, ShotPoint.X+Game1.WIDTH*0.1f,ShotPoint.Y+Game1.HEIGHT*0.5f, 1.5f, 90+30*FP.ESIN180, 30);
					}

					// The spin offset points at the player. Its size scales with t.
					var dt=E.angleToPlayer();
					E.ydif=t*4*FP.ESIN0*FP.Sin(dt);
					E.xdif=t*7*FP.ESIN0*FP.Cos(dt);
				}
			};

			float rendertime=0;

			//:visuals
			//[total size 64*64, so (320, 224) or (320, 288)]
			var body=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(320, 224, 64, 64));

			body.centerOrigin();
			var mask=new Spritemap(body.texture, new Rectangle(320, 288, 64, 32),32, 32);
			mask.centerOrigin();

			var wing=new Image(body.texture, new Microsoft.Xna.Framework.Rectangle(384, 224, 40, 64));
			wing.centerOrigin();
			wing.origin.X=0;//DRAWN OFFSET WING!

			var mouth=new Image(body.texture, new Microsoft.Xna.Framework.Rectangle(384, 288, 32, 32));
			mouth.centerOrigin();

			E.img.visible=false;

			E.RenderScript=delegate()
			{
				if(Phase<4)
				{
					// The body model is drawn only until the mask break passes halfway.
					if(maskbreak<=0.5f)
					{
						bodymodel.angle=t*FP.TAU*2;

						bodymodel.Render(E.x, E.y);
					}

					// t blends the drawn position from the entity's corner toward its centre. At
					// t=0 it sits at (E.x, E.y).
					var pos=Vector2.Lerp(new Vector2(E.x, E.y), new Vector2(E.halfX, E.halfY), t);
					pos.X+=xdif; //CHARACTERIZES PARTICLE ESCAPE
					pos.Y+=ydif;

					var size=new Vector2(body.width,body.height) * t;

					var pp=pos-new Vector2(body.origin.X,body.origin.Y) + size/2;

					mask.Render(pp.X + xt, pp.Y);
				}
				else if(Phase==4)
				{
					//:piano
					var t1=FP.sinLerp(0, FP.ESIN90, (bt/TauConvert(5)));//LERP PIANO INTO THE GAMEPLAY AREA.

					// Stored before the camera moves, so the recentre below uses the old camera
					// position.
					var xx=E.x-Scene.camera.X;

					ShotPoint.X=-Game1.WIDTH * 0.05f;
					ShotPoint.Y=Game1.HEIGHT * 0.8f;
					Scene.camera.X=xx-Game1.WIDTH/2;

					// Phases 4 and 5 halt the game and hide the scene image. Phase 6 undoes both,
					// so any new phase between them must keep this pairing.
					Game1.halt=1;
					Game1.sceneImg.camera.AddCamOffset(ShotPoint);
					Game1.sceneImg.visible=false;

					wing.Render(E.spritex-Game1.WIDTH*0.125f, E.spritey);

					E.img.color=new Color(Microsoft.Xna.Framework.Color.White, 1-t1);

					mouth.angleVector=Vector2.Lerp(mouth.angleVector, new Vector2(0, 1), 0.8f);
					mouth.RenderFromEntity(E);
				}
				else if(Phase==5)
				{
					Game1.halt=1;
					Game1.sceneImg.camera.AddCamOffsetReference(ShotPoint);
					Game1.sceneImg.visible=false;
				}
				else if(Phase==6)
				{
					// This restores the halt, the camera follow and the scene visibility that
					// phases 4 and 5 changed.
					Game1.halt=0;
					Game1.sceneImg.camera.CloseCamFollow();
					Game1.sceneImg.visible=true;
				}
			};
		}

		/// <summary>
		/// Sets up the block-spawning boss. Its bullets drop grid-aligned breakable blocks and
		/// missiles.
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



			ScriptFoe P=Scene.player;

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

			//SCRIPTING
			SceneEventHandler se=new SceneEventHandler();
			var populate=(Func<int, SceneEvent[]>)ScriptedSequence;
			List<int> actions=new List<int>();

      // Two hits destroy this boss.
      E.HP = E.MAXHP = E.OLDHP = 2;

	    E.damagedscript = delegate(float dmg)
	    {
	    };

	    if (E.INDEX.X == 1) {}
			E.layer = -2;

	    E.destroyeffect = delegate
			{
		    // The bar is 368 wide and centred, so it starts at WIDTH/2 minus 184. yy ends up at
		    // 48.
		    var w=400-32;
		    var h=32;
		    var xx=Game1.WIDTH/2-w/2;
		    var yy=32;

				yy+=16;

				//plays after the first rectangle

				bt=0;

		    // Each step queues the next from inside its own alarm, so the pieces appear in order.
		    // The delays are 0.23 s, then 0.16 s, then 0.14 s for each remaining step.
		    E.queueAlarm(delegate()
		    {
		      var rt=(Entity)null;
		      Scene.Add(rt=new InvisibleDecorationZone(xx,yy,w,h));
		      rt.image=new Rectanglegraphic(w,h+16,Color.Red);

		      E.queueAlarm(delegate()
		      {
		        var rt2=(Entity)null;
		        Scene.Add(rt2=new InvisibleDecorationZone(xx,yy+8,w,h+8));
		        rt2.image=new Rectanglegraphic(w,h,Color.Red);

		        var jgt=(Entity)null;
		        Scene.Add(jgt=new InvisibleDecorationZone(xx,yy+4,24,h+4));
		        ((Rectanglegraphic)(jgt.image)).centerOrigin();
		        jgt.visible=true;
		        jgt.queueTween(delegate()
		            {
		            jgt.visible=false;
		            }, QuantumTween.QuantumEase.Linear, 0.2f);
		        jgt.angle=45;

		        E.queueAlarm(delegate()
		        {
			        var rt3=(Entity)null;
			        Scene.Add(rt3=new InvisibleDecorationZone(xx,yy+4,w-32,h+4));
			        rt3.image=new Rectanglegraphic(w-32,h,Color.Red);
			        E.queueAlarm(delegate()
			        {
			          //SLICE INTO IT
			          //make small red centre (this is a good color choice, it represents (very bad) hp :UI)
			          var gdp=(Entity)null;
			          // The cast truncates yy-0.2 to 47, one unit above the other bars.
			          Scene.Add(gdp=new InvisibleDecorationZone(xx,(int)(yy-0.2f),w,h));
			          gdp.image=new Rectanglegraphic(w,h,Color.DarkRed);
			          ((Rectanglegraphic)(gdp.image)).scaleY=0.2f;

			          E.queueAlarm(delegate()
			          {
				          var rt5=(Entity)null;
				          Scene.Add(rt5=new InvisibleDecorationZone(xx,yy+4,w-96,h+4));
				          rt5.image=new Rectanglegraphic(w-96,h,Color.Red);

				          E.queueAlarm(delegate()
				          {
					          var rt6=(Entity)null;
					          Scene.Add(rt6=new InvisibleDecorationZone(xx,yy+4,w-124,h+4));
					          rt6.image=new Rectanglegraphic(w-124,h,Color.Red);

					          E.queueAlarm(delegate()
					          {
						          var rt7=(Entity)null;
						          Scene.Add(rt7=new InvisibleDecorationZone(xx,yy+4,w-156,h+4));
						          rt7.image=new Rectanglegraphic(w-156,h,Color.Red);

						          E.queueAlarm(delegate()
						          {
						            var rtw=(Entity)null;
						            Scene.Add(rtw=new InvisibleDecorationZone(xx,yy,w,h));
						            rtw.image=new Rectanglegraphic(w,h,Color.Red);

						            var jg=(Entity)null;
						            Scene.Add(jg=new Entity(0,0,new Spritemap(Game1.Request<Texture2D>("graphics/effect/fx1"), new Rectangle(0,256, 64,64),64,64, delegate(Spritemap g)
						            {
						              //ANIMATION END
						            }), "decoration"));
						              ((Spritemap)jg.image).centerOrigin();
						              ((Spritemap)jg.image)["shatter"].frame=0;
						              ((Spritemap)jg.image).SetFrame("shatter");
						              jg.angle=45;
						              // The shatter effect is centred on the dark red strip added
						              // earlier in the chain.
						              jg.centerX=gdp.centerX;
						              jg.centerY=gdp.centerY;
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

			E.PhaseChange=() => 
			{
				//Phase will start at 0 always
				if(Phase==0)
				{
					// The datastore thresholds are seeded only on the first change, when leaving
					// phase 0.
					datastore[0]=150;
					datastore[1]=550;
					datastore[2]=800;
					datastore[3]=1200;
				}

				if(Phase==63)
					Phase=65;
				else
				{
					// 9-1 is 8. Phases go 0, 2, 4, 6, 8 and then 65. Phases 63 and 64 also lead to
					// 65.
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
				// The block snaps to a 32-unit grid, so a bullet at x=70 places a block at x=64.
				float s=32;
        // If a breakable block already sits under the bullet, nothing is placed, so no two blocks
        // stack on one cell.
        if(!(bu.collide(CollideType.level | CollideType.ground, bu.x, bu.y) is BreakableBlock))
				{
	        BreakableBlock tl=new BreakableBlock((float)Math.Floor(bu.x/s)*s, (float)Math.Floor(bu.y/s)*s);
	        tl.levelWidth=(int)s;
	        tl.levelHeight=(int)s;
          var hj=FP.rand(90);
          for(int i=2;i-- > 0;)
            Alarm.add(delegate()
            {
	        	}, i*0.08f);
          for(int i=3;i--> 0;)
          {
            // Three bursts spread 120 degrees apart from a random starting angle.
            Scene.Emit.play(FX.Angular, FP.array<float>(bu.x+bu.halfWidth, bu.y+bu.halfHeight, 1.5f, hj+120f*i, chargemax), FX.SmokeAnim);
          }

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
          // Same as slot 0, except the block is of type 1.
          tl.blocktype = 1;
          var hj=FP.rand(90);
          for(int i=2;i-- > 0;)
            Alarm.add(delegate()
            {
	        	}, i*0.08f);
          for(int i=3;i--> 0;)
          {
            Scene.Emit.play(FX.Angular, FP.array<float>(bu.x+bu.halfWidth, bu.y+bu.halfHeight, 1.5f, hj+120f*i, chargemax), FX.SmokeAnim);
          }

	        add(tl);
        }
	    };
		  Bullet.FuncProxy[2]=delegate(Bullet bu)
			{
	      // The missile launches either up or down, picked at random.
	      SpawnMissile(bu.x, bu.y, FP.choose(90, 270), "tri");
			};

			Entity glow=FP.GetEntity("glow") as TileContainer;

			E.UpdateScript=delegate()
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
			body.origin.X+=body.width/2; //to the front!
			var der=body.origin;

			head.origin.X+=head.width;
			head.origin.Y+=head.height;
			var ders=head.origin;

			foot.centerOrigin();

			E.img.visible=false;

			E.RenderScript=delegate()
			{
				// Sprites are drawn at 4x, so every offset below is in source pixels times 4.
				var pos=new Vector2(E.spritex, E.spritey) * 4f; 
				Scene.camera.ToInputPosition(ref pos); 

				var hder=new Vector2(head.origin.X * 4, head.origin.Y * 4);

				// With layer 1 the body is drawn before the parts, behind them. Any other value
				// draws it here, in front of the head origin reset.
				if(layer!=1)//BODY FRONT
				{
					// The head origin is overwritten on every frame, so the origin set at setup
					// only affects the first hder.
					head.origin.X = 4;
					head.origin.Y = 20;

					wing.origin.X = 32;

					pos=new Vector2(E.spritex, E.spritey) * 4f; 
					// Subtracting spritey*4 cancels the Y term, and adding spritex*4 doubles X.
					// With spritex 10 this gives (80, 0) before the camera transform.
					pos.Y-=E.spritey*4;
					pos.X+=E.spritex*4;
					Scene.camera.ToInputPosition(ref pos); 

					var der2=new Vector2(body.origin.X * 4, body.origin.Y * 4);

					Game1.Render(E.image, new Vector2(pos.X - der2.X, pos.Y - (der2.Y - 8 * 4)), new Vector2(4,4), 0, null);
				}

				head.origin.X = 12;
				head.origin.Y = 21;
				foot.origin.X = 16/2;
				foot.origin.Y = 16/2;
				wing.origin.X = 32;

				body.origin.X = 32;
				body.origin.Y = 32;

				pos=new Vector2(E.spritex, E.spritey) * 4f; 
				pos.Y-=E.spritey*4;
				pos.X+=E.spritex*4;
				Scene.camera.ToInputPosition(ref pos); 

				hder=new Vector2(head.origin.X * 4, head.origin.Y * 4);

				if(layer==1)//BODY BEHIND
				{
					var der2=new Vector2(body.origin.X * 4, body.origin.Y * 4);

					Game1.Render(E.image, new Vector2(pos.X - der2.X, pos.Y - (der2.Y - 8 * 4)), new Vector2(4,4), 0, null);
				}


				// From here on pos is the head's top-left, and each part is placed from it.
				pos.X-=hder.X;
				pos.Y-=hder.Y;

				foot.Render(pos.X, pos.Y);
				wing.Render(pos.X + 4 * 4, pos.Y + 8 * 4);
				ear.Render(pos.X + 7 * 4, pos.Y + 7 * 4);

				// The second foot sits 28 source pixels to the right of the first, which is 112
				// screen units.
				foot.Render(pos.X + 28 * 4, pos.Y);
				wing.Render(pos.X + 4 * 4, pos.Y + 8 * 4);
				ear.Render(pos.X + 23 * 4, pos.Y + 7 * 4);

				head.Render(pos.X, pos.Y);
			};
		}

		/// <summary>
		/// Sets up the hand boss with two destructible arm cannons, one on each side.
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



			ScriptFoe P=Scene.player;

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
			var populate=(Func<int, SceneEvent[]>)ScriptedSequence;
			List<int> actions=new List<int>();

			var gencan=(Func<int, float, float, Entity>)(delegate(int i, float x, float y)
			{
				var arm_cannon=new ScriptFoe(x, y, 16, 16, "mechcannon", delegate(Entity _) {}, UnhollowedScene.ALL);
				// The mask covers only the top-left 8x8 quarter of the 16x16 cannon.
				arm_cannon.mask = new Polygon((int)16, (int)16, new Vector2[]{ new Vector2(0, 0), new Vector2(16/2, 0),new Vector2(16/2, 16/2),new Vector2(0, 16/2) });
				arm_cannon.stepmask=CollideType.level;

				// Each cannon takes the next 16-pixel cell along the atlas row: x 16 for i=0, x 32
				// for i=1.
				var imag=new Image(Game1.Request<Texture2D>("graphics/entity/mob/boss_atlas"), new Microsoft.Xna.Framework.Rectangle(16+i*16, 208, 16, 16));
				imag.originStyle=Image.OriginStyle.CENTER;
				imag.x-=8;imag.y-=8;
				arm_cannon.image=imag;


				arm_cannon.damagedscript=delegate(float dmg)
				{
					// The slot is cleared on the first damage. Anything that reads cannons must
					// handle null.
					cannons[i]=null;
                  
					var flash=(Entity)null;
					Scene.Add(flash=new Entity(0, 0, new Spritemap(Game1.Request<Texture2D>("graphics/effect/tree1"), new Microsoft.Xna.Framework.Rectangle(0*64, (i + 7)*64, 64*32, 64),64,64, delegate(Spritemap g)
					{
						((Spritemap)flash.image)["flash"].frame=0;
						((Spritemap)flash.image).SetFrame("flash");
					}), null));
					flash.image.originStyle=Image.OriginStyle.BOTTOMLEFT;
					flash.x=Scene.camera.x+arm_cannon.centerX-16/2 - 48/2;
					flash.y=Scene.camera.y+arm_cannon.centerY-16/2 - 64+ 10;
					flash.layer=-1;

					var flash2=(Entity)null;
					Scene.Add(flash2=new Entity(0, 0, new Spritemap(Game1.Request<Texture2D>("graphics/effect/tree1"), new Microsoft.Xna.Framework.Rectangle(0*64, (i + 9)*64, 64*12, 64),64,64, delegate(Spritemap g)
					{
						((Spritemap)flash2.image)["flash"].frame=0;
						((Spritemap)flash2.image).SetFrame("flash");
					}), null));
					flash2.image.originStyle=Image.OriginStyle.CENTERLEFT;
					flash2.x=Scene.camera.x+arm_cannon.centerX-16/2 - 48/2;
					flash2.y=Scene.camera.y+arm_cannon.centerY-16/2 -(32+ 10);
					flash2.layer=-1;

					// The flashes lean -60 degrees for cannon 0 and +60 degrees for cannon 1.
					flash2.angle=-(60 - 120*i);

					flash.angle=flash2.angle;


					// This needs E.image to be a Spritemap with frames "hidden0" and "hidden1".
					E.image = ((Spritemap)E.image) ["hidden" + i.ToString()];
					E.image.visible=false;
					E.PlayAnim(E.still, null, true);

					// Both flash entities remove themselves 0.7 s after the hit.
					flash.queueAlarm(delegate()
					{
						flash.Disappear();
					}, 0.7f);

					flash2.queueAlarm(delegate()
					{
						flash2.Disappear();
					}, 0.7f);
				};

				return arm_cannon;
			});

			// Both cannons are created at the boss position. Each delegate captures its own i
			// through the parameter.
			for(int i=0;i<2;i++)
			{
				FP.world.add(cannons[i]=(ScriptFoe)gencan.Invoke(i, E.x, E.y));
			}

			var lasernums=new int[]{44, 654, 152, 153, 434, 694, 143, 155, 336, 454, 292, 999, 199};
			var laserindex=0;

	    // Five hits destroy this boss.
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

			E.PhaseChange=() => 
			{
				if(Phase==63)
					Phase=65;
				else
				{
					// The step is applied before the check, so phase 6 goes to 8, which is turned
					// into 65 at once. Phase 8 is never held.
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

		  E.UpdateScript=delegate()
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

			E.RenderScript=delegate()
			{
				body.RenderFromEntity(E);

				// The iris orbits the eye centre at radius 12, following t.
				var xx=FP.Cos(t)*12;
				var yy=FP.Sin(t)*12;

				// The iris is drawn before the eye, so the eye image lies on top of it.
				iris.RenderFromEntity(E, xx, yy);
				eye.RenderFromEntity(E);
			};
		}
	}
}
