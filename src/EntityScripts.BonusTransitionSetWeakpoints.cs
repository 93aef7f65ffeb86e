using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Engine.masks;
using NowherePatrol.Entities;
using System;
using System.Collections.Generic;
namespace NowherePatrol
{
	//this behavior edits the way entities operate.
	public partial class EntityScripts : Script
	{

		//transition to next part, parameters are: the entity this occurs to, how long before it moves towards the player, what to do at the start of the transition, what to do at the end, what to do every frame in between.
		static SceneEvent[] BonusTransition(Entity E, int delay, Action start, Action end, Action update = null)
		{
			SceneEventHandler se = new SceneEventHandler();

			//diamonds gather into the entity.
			for(int i=0;i<5;i++)
			{
				// Copies i into a float per pass so each alarm captures its own value rather than
				// the shared loop counter.
				float _i=i;
				Alarm.add(()=>
				{
					Sound.plink.Pitch=-0.5f;
					Sound.plink.Play();
					// Each burst turns 18 degrees further and fires four emitters 90 degrees
					// apart, so i=2 fires at -36, 54, 144 and 234.
					float dir=-18f*_i;
					Scene.Emit.play(FX.ReverseShrink,FP.array(E.cX,E.cY,128f,dir,15f,-1f),FX.StrangeMatterAnim);
					Scene.Emit.play(FX.ReverseShrink,FP.array(E.cX,E.cY,128f,dir+90f,15f,-1f),FX.StrangeMatterAnim);
					Scene.Emit.play(FX.ReverseShrink,FP.array(E.cX,E.cY,128f,dir+180f,15f,-1f),FX.StrangeMatterAnim);
					Scene.Emit.play(FX.ReverseShrink,FP.array(E.cX,E.cY,128f,dir+270f,15f,-1f),FX.StrangeMatterAnim);
					Sound.twinkle.Play();
				},_i*(1/60f));
			}

			return new SceneEvent[]
			{
				Events.EasyEvent(1, ()=>{ start(); se.Start(); }),

				Events.EasyEvent(delay, null, update),

				Events.EasyEvent(1, ()=>{ if(end!=null) end();

				//put a shader above the scene.
				FP.world.add(new LiteEntity(){label="SHIPSHADER"});
				Global.PAUSECOMBOTIMER=false;
				if(E is ScriptFoe) (E as ScriptFoe).blink=60;
				ScoreNotify("[shake]Encore![/]",10000000,2f); 

				//dims the screen.
				FP.world.add(new GraphicEntity(null,0,-1){RenderScript=T=>Primitives2D.FillRectangle(T,Game1.cam.UnCentered,new Vector2(Game1.WIDTH,Game1.HEIGHT),new Color(Color.Black,0.25f)),layer=-1});

				//fancy diamonds falling apart.
				for(int i=0;i<15;i++)
				{
					float _i=i;
					Alarm.add(()=>
					{
						// Steps of -120 degrees over 15 bursts cycle through three base angles, so
						// each four-way set repeats every third frame.
						float dir=-120f*_i;
						Scene.Emit.play(FX.Shrink,FP.array(E.cX,E.cY,8f,dir,60f,1f),FX.StrangeMatterAnim);
						Scene.Emit.play(FX.Shrink,FP.array(E.cX,E.cY,8f,dir+90f,60f,1f),FX.StrangeMatterAnim);
						Scene.Emit.play(FX.Shrink,FP.array(E.cX,E.cY,8f,dir+180f,60f,1f),FX.StrangeMatterAnim);
						Scene.Emit.play(FX.Shrink,FP.array(E.cX,E.cY,8f,dir+270f,60f,1f),FX.StrangeMatterAnim);
					},_i*(1/60f));
				}
				// Set after the dimming overlay and shrink alarms are queued, so the flash begins
				// in the same step they are added.
				Global.WhiteFlash=new Vector2(1f,0.1f);
				})
			};
		}


		public static void Set(ScriptFoe E)
		{
			Vector2 spawnoffset = Vector2.Zero;
			int QueuedState=0;
			Bullet blade=null;
			Bullet bullet;
			float movedampen=1;
			float t=0;
			float bt=0;
			float headang=0;
			SceneEventHandler se=null;
			float spawnalpha=0;
			Func<int,SceneEvent[]> populate=null;
			List<int> actions;

			Vector2 ShotPoint=Vector2.Zero;
			Vector2 ShieldOffset=Vector2.Zero;

			//place animations into new variables to transform.
			Image chargecircle,head,legFront,legBack,swordgraphic=null,handFront,handBack;
			GraphicEntity frontlayer;
			float legoffset=0;

			int charge=0;

			float shieldangle=0,shotcharge=0,ret=0;
			string shield_state=null;


			// distances from player
			float xdif,ydif,prevx,prevy,xt,yt;

			//calculations that involve the player or hp are not actually updated till the next frame, as they can depend on prev* data that must be updated at the end of the frame.
			float ground=0;
			float percent,inversepercent;
			bool updatehp=false;

			Vector2 pPrev, pdif;
			string state;

			//this is involved in making the boss move towards you when you're offscreen.
			bool activated, started;
			float cornered=0;
			float jump,jumpdelay;

			float grv=0.25f;
			float dir=1;

			int Phase=0; //This refers to what instance of the boss is currently being created, so for the first boss it's 0, second = 1, third = 2.

			var p=Scene.player;
			if(p==null)
				return ;

			//bounces the boss back the way it came.
			Action bounce=()=>
			{
				// A negative cornered stays as it is, so only a non-negative counter builds up
				// another 60 per bounce.
				if(cornered>=0)
					cornered+=60;
				E.spd.X*=-1;
				// Steps the boss twice its new speed backward so the next frame doesn't find it
				// still overlapping the edge and bounce it again.
				E.x+=E.spd.X*2;
			};

			//updates the thrown blade.
			Action<Bullet> partangle=b=>
			{
				//think of these "labels" as a cheap enum value, they're just strings with weird names I attached to keep track of what bullets are derived from what.
				b.label="NO";
				float xoff=12f*dir;
				float yoff=4f;

				//depending on their mask values, these shots will reflect off of other shots or will just phase through them.
				if(b.ishazard==true)
				b.type=CollideType.hazard|CollideType.shield;
				else
				if(QueuedState != 8192)
				b.type=CollideType.hazard;

				//locks the position of the blade with the boss.
				if(shield_state=="locked")
				{
					// Lerping a quarter of the way each frame eases the blade onto the side of the
					// boss it faces instead of snapping.
					b.x=FP.lerp(b.x,E.x+E.levelWidth/2f+dir*(64f+ShieldOffset.X)-xoff,0.25f);
					b.y=FP.lerp(b.y,E.y+E.levelHeight/2+ShieldOffset.Y-yoff,0.25f);
				}

				if(shield_state=="spin locked")
				{
					b.x=FP.lerp(b.x,E.x+E.levelWidth/2f+dir*(64f+ShieldOffset.X)-xoff,0.25f);
					b.y=FP.lerp(b.y,E.y+E.levelHeight/2+ShieldOffset.Y-yoff,0.25f);
					shieldangle-=35;
				}

				//holds the blade at the boss while its angle settles, then locks it.
				if(shield_state=="locked angreset")
				{
					b.ishazard=false;
					b.x=FP.lerp(b.x,E.x+E.levelWidth/2f+dir*(64f+ShieldOffset.X)-xoff,0.25f);
					b.y=FP.lerp(b.y,E.y+E.levelHeight/2+ShieldOffset.Y-yoff,0.25f);
					ShieldOffset=Vector2.Zero;

					shieldangle=FP.lerp(0,shieldangle,0.3f);
					b.spd=Vector2.Zero;


					ret++;
					//the blade doesn't stay in its resting position for very long.
					if(ret>=(1*5))
					{
						int i=5;
						while(i-->0)
							Scene.Emit.play(FX.Angular,FP.array(b.x,b.y,2.25f,72*i,60),FX.SmokeAnim,true);
						ret=0;
						shield_state="locked";
						shieldangle=0;
					}
				}

				//slows to a stop and spins in place.
				if(shield_state=="spin shot")
				{
					float f; //generalized pointer to a float for us to use in calculating
					b.spd=FP.lerp(b.spd,Vector2.Zero,0.05f);

					shieldangle-=(1*25);


					//warns the player before the blade heads back.
					ret++;
					// Warns exactly once, 60 frames into the spin, and sends the blade back at 120
					// frames, giving the player a full second of warning.
					if(ret==0+(60))
						EntityScripts.Warn(b.x,b.y,FP.angle(b.x,b.y,E.x+ShotPoint.X,E.y+ShotPoint.Y),48,true,true,false);

					if(ret>=
					0+(60)*2
					)
					{
						ret=0;
						shield_state="spin return";
						Sound.slash.Play();
					}

					//emit trails as if the blade is moving but actually isn't.
					if(Scene.t % 2==0)
					{
						// Ground smoke spawns only while the blade isn't inside level geometry.
						if(b.collide(CollideType.level,b.x,b.y)==null)
						{
							f=8;
							Scene.Emit.play(FX.Angular,FP.array(b.x-f,ground,0.25f,FP.rand(360),60f),FX.SmokeSlowAnim,true);
							Scene.Emit.play(FX.Angular,FP.array(b.x+f,ground,0.25f,FP.rand(360),60f),FX.SmokeSlowAnim,true);
						}

						Scene.Emit.play(FX.Slash,FP.array(b.x+FP.randrange(32),b.y+FP.randrange(32)),FX.SlashAnim,true);
					}
				}

				//returns onto the base angle from where this shot was originally thrown back. After it's returned it locks into place momentarily, completing the loop.
				if(shield_state=="spin return")
				{
					float f;//generalized pointer to a float for us to use in calculating
					f=7;
					// Each axis heads toward the shot point at a fixed 7 per frame, blended 20
					// percent per frame, so the return path is diagonal until one axis passes the
					// target.
					b.spd=FP.lerp(b.spd,new Vector2(b.x>E.x+ShotPoint.X ? -f:f,b.y>E.y+ShotPoint.Y ? -f:f),0.2f);

					shieldangle-=(1*25);

					ret++;
					if(Scene.t % 2==0)
					{
						if(b.collide(CollideType.level,b.x,b.y)==null)
						{
							f=8;
							Scene.Emit.play(FX.Angular,FP.array(b.x-f,ground,0.25f,FP.rand(360),60f),FX.SmokeSlowAnim,true);
							Scene.Emit.play(FX.Angular,FP.array(b.x+f,ground,0.25f,FP.rand(360),60f),FX.SmokeSlowAnim,true);
						}
						Scene.Emit.play(FX.Slash,FP.array(b.x+FP.randrange(32),b.y+FP.randrange(32)),FX.SlashAnim,true);
					}
					// Within 16 pixels of the shot point the blade counts as returned, stops being
					// a hazard and starts the angle reset.
					if(FP.distance(b.x,b.y,E.x+ShotPoint.X,E.y+ShotPoint.Y)<16f)
					{
						b.ishazard=false;
						ret=0;
						shield_state="locked angreset";
						Sound.slash.Play();
					}
				}

				// Subtracts spawnoffset.X every frame, so a nonzero offset drifts the blade
				// sideways each update.
				b.x-=spawnoffset.X;
				(b.mask as Polygon).angle=(45f+shieldangle)*dir;
			};

			//renders the sword attack to the screen
			Action<SpriteBatch> renderBladeAttack=T=>
			{
				// Degrees become radians here, negated to match the sprite's rotation sense and
				// mirrored with dir like the hitbox.
				swordgraphic.angle=shieldangle*dir*(-MathHelper.Pi/180f);
				swordgraphic.flip(-(int)dir,1);
				swordgraphic.x=blade.x;
				swordgraphic.y=blade.y;
				swordgraphic.render(T);
			};
		}


		//a foe that darts off either edge of the screen and comes back, guarded by weak points that share its health.
		public static void SetWeakpoints(ScriptFoe E, List<ScriptFoe> weakness, Image chargecircle)
		{
			var cam=FP.GetEntity("CAM");
			float bt=0,t=0,desiredX=0,layer=1;
			string state="start";

			//leaves through the left edge, swaps layer, then comes back.
			{
				float startx=desiredX,oldx=desiredX;

				Action leaveLeft=()=>
				{
					bt+=World.Elapsed;
					// Moves at most 10 pixels a frame toward a camera-relative target that bobs 16
					// pixels with a cosine of t, so the foe trails desiredX instead of jumping.
					E.x=FP.approach(E.x,cam.x+desiredX+(float)Math.Cos(t*0.005f)*16-E.levelWidth/2,10);
					// cubeIn accelerates out to four widths past the left edge; bt is expected to
					// run from 0 to 1 over the exit.
					desiredX=FP.lerp(startx,-E.levelWidth*4,Easing.cubeIn(bt));
				};

				Action swapLeft=()=>
				{
					// Flipping the sign of layer moves the foe and its weak points between front
					// and back while it is off screen.
					layer*=-1;
					bt=0;
					E.startX=E.x;
					startx=desiredX;
				};

				Action returnLeft=()=>
				{
					bt+=World.Elapsed;
					E.x=FP.approach(E.x,cam.x+desiredX+(float)Math.Cos(t*0.005f)*16-E.levelWidth/2,10);
					desiredX=FP.lerp(startx,oldx,Easing.cubeOut(bt));
				};
			}

			//leaves through the right edge, swaps layer, then comes back.
			{
				float startx=0,oldx=0;

				Action beginRight=()=>
				{
					state="other";
					bt=0;
					E.startX=E.x;
					startx=desiredX;
					// Records where the foe was so returnRight eases back to the same spot.
					oldx=desiredX;
				};

				Action leaveRight=()=>
				{
					bt+=World.Elapsed;
					E.x=FP.approach(E.x,cam.x+desiredX+(float)Math.Cos(t*0.005f)*16-E.levelWidth/2,10);
					desiredX=FP.lerp(startx,Game1.WIDTH+E.levelWidth*4,Easing.cubeIn(bt));
				};

				Action swapRight=()=>
				{
					layer*=-1;
					bt=0;
					E.startX=E.x;
					startx=desiredX;
				};

				Action returnRight=()=>
				{
					bt+=World.Elapsed;
					E.x=FP.approach(E.x,cam.x+desiredX+(float)Math.Cos(t*0.005f)*16-E.levelWidth/2,10);
					desiredX=FP.lerp(startx,oldx,Easing.cubeOut(bt));
				};
			}

			foreach(ScriptFoe W in weakness)
			{
				//damage to a weak point is passed on to the foe.
				Action<float> hurt=dmg=>
				{
					// Removing from weakness while the foreach over it is still running throws,
					// because List<T> enumerators reject changes; this only holds while this
					// callback cannot run during that loop.
					if(W.HP<=0)
						weakness.Remove(W);
					// Passes on at most the weak point's remaining HP, so a weak point can't take
					// more from the foe than it had. Example: W.HP 3 and dmg 10 gives 3; W.HP 20
					// and dmg 10 gives 10. Removal tests HP before this hit lands, so a weak point
					// leaves the list on the hit after it reaches zero.
					E.HP-=W.HP-dmg>=0?dmg:W.HP;
				};

				Action<Entity> update=_w=>
				{
					// Reads INDEX.W before it is overwritten below, so ishazard and IGNOREBULLETS
					// follow the layer from the previous update, one frame behind a swap.
					W.ishazard=W.INDEX.W==-1&&W.INDEX.Y==1;
					W.IGNOREBULLETS=!(W.INDEX.W==-1);
					W.INDEX.W=layer;
					W.stepmask=CollideType.none;
				};

				Action<SpriteBatch> renderChargeCircle=T=>
				{
					if(W.INDEX.Z>0)
					{
						chargecircle.x=W.x;chargecircle.y=W.y;
						chargecircle.scale =0.75f+FP.choose(0.25f,0.2f,0.15f);
						// Shows the circle only one frame in four for a flicker, then hides it so
						// the shared image isn't drawn by others with this state.
						chargecircle.visible = (Scene.t+1)%4==0;
						chargecircle.render(T);
					}
					chargecircle.visible =false;
				};
			}
		}
	}
}
