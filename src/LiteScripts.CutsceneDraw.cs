/*
 * Draws one cutscene frame. Before the ending it layers a parallax star background (cut 1 only),
 * the scene sprites, and a shared glow sprite over the star and each visible monster. At the
 * ending it paints into the foreground render target, switches back to the world target and draws
 * that foreground through a mask. A one-shot credits timeline is queued on re. Letterbox bars,
 * credits text, the end card and a fade come last. CardImpact animates each card, and the small
 * state classes hold one render, a contact-damage check and a spinning model.
 */
using System;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;
namespace NowherePatrol {
	public partial class LiteScripts:Script {
		private sealed partial class CutsceneScript {
			public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch T) {
				float cudX = Game1.cam.UnCentered.X, cudY = Game1.cam.UnCentered.Y;
				if(!end) {
					if(cut==1) {
						// scaleY reduces to floor(180/h + 2) whole texture heights; for h = 64
						// that is floor(4.81) = 4, so the clip is 256 pixels tall and covers the
						// 180-pixel view with room to scroll.
						float yscal = c_bgstar.texture.Height;
						c_bgstar.height = (int)yscal;
						c_bgstar.scaleY = (float)(Math.Floor(((180+yscal*2)/yscal))*yscal)/yscal;
						c_bgstar.clippingRect.Height = (int)(yscal*c_bgstar.scaleY);
						c_bgstar.blend = PSBlendState.Lighten;
						c_bgstar.color.A = 64;
						c_bgstar.x = 0;
						// Three passes with x ending at -32, -96 and -192. The scroll offset is
						// cam.Pos.Y/i times 0.6*(0.2+0.8*scrollamount), a factor of 0.12 to 0.6,
						// so larger i scrolls slower.
						for(int i = 1;i<4;i++) {
							c_bgstar.x -= i*32;
							c_bgstar.clippingRect.Y = (int)(cam.Pos.Y/i*(0.6f*(0.2f+scrollamount*0.8f)));
							c_bgstar.render(T);
						}
					}
					// light is one sprite reused as a glow, so its position, scale and visibility
					// must be set before every render.
					light.blend = PSBlendState.Lighten;
					float bright = 0.75f;
					light.color = new Microsoft.Xna.Framework.Color(bright,bright,bright,1);
					c_one.render(T);
					c_hill.render(T);
					c_tower.render(T);
					c_castlebg.render(T);
					c_crew.render(T);
					c_star.render(T);
					light.x = c_star.x;light.y = c_star.y;light.scale = 0.75f*c_star.scale;
					// The glow is hidden on each tick where Scene.t is a multiple of 3, which
					// makes it flicker.
					light.visible = c_star.visible&&Scene.t % 3 != 0;
					light.render(T);
					c_char.render(T);
					// Each monster is drawn first, then the glow at 0.75 of that monster's scale
					// if it is visible.
					for(int i = 0;i<mons.Length;i++) {
						mons[i].render(T);
						Animation mo = mons[i];
						if(mons[i].visible) {
							light.scale = 0.75f*mons[i].scale;
							light.x = mo.x;
							light.y = mo.y;
							light.render(T);
						}
					}
					// These sprites belong to the ending and are kept hidden until end is set.
					endmask.visible = false;
					creditstext.visible = false;
				} else {
					// Camera x follows cament, offset by 160 (half the 320 width) and floored to a
					// whole pixel; y is pinned at 180.
					cam.Pos = new Microsoft.Xna.Framework.Vector2((float)Math.Floor(cament.x+160),180);
					// The batch is flushed before the switch so earlier draws stay in the previous
					// target; everything after this goes into foreTarget.
					Game1.endbatch();
					Game1.beginBatch();
					Game1.gd.SetRenderTarget(Game1.foreTarget);
					Game1.gd.Clear(Palette.WarmBlack);
					// sparkle advances once here and once more below when c_base is on frame 1 and
					// not murky, so it then moves at double rate.
					sparkle.update();
					sparkle.render(T);
					if(c_base.frame==1) {
						if(!murky) {sparkle.update();sparkle.render(T);}
						if(!badend) {
							TileContainer tc = bg[3];
							tc.blend = PSBlendState.LinearDodge;
							// |cos| runs from 0 to 1, so the layer alpha swings between 64 and
							// 128.
							tc.Color.A = (byte)(Math.Abs(Math.Cos(Scene.t*0.025f)*64)+64);
							if(murky) {
								c_cloud.frame = 1;
								// Cloud scale swings between 0.25 and 0.91.
								c_cloud.scale = 0.25f+(float)Math.Abs(Math.Sin(Scene.t*0.005f))*0.66f;
								c_cloud.x = (float)Math.Floor(Game1.cam.UnCentered.X+64+16+(float)Math.Floor(Math.Sin(Scene.t*0.02f)*8)+cloudo.Y);
								c_cloud.y = (float)Math.Floor(Game1.cam.UnCentered.Y+Game1.HALFHEIGHT+(float)Math.Floor(Math.Cos(Scene.t*0.01f)*32) - cloudo.X);
								c_cloud.render(T);
								light.x = c_cloud.x;light.y = c_cloud.y;light.scale = c_cloud.scale*0.25f;
								light.render(T);
								light.visible = c_star.visible&&Scene.t % 5 != 0;
							} else {
								// Every tile is made visible and drawn in order, and the cloud is
								// drawn just before the tile labelled "mid", so it sits between
								// the layers.
								foreach(TileContainer tile in bg) {tile.visible = true; if(tile.label=="mid") {
									c_cloud.x = (float)Math.Floor(Game1.cam.UnCentered.X+108+(float)Math.Floor(Math.Sin(Scene.t*0.005f)*8) + cloudo.X);
									c_cloud.y = (float)Math.Floor(Game1.cam.UnCentered.Y+99+(float)Math.Floor(Math.Cos(Scene.t*0.01f)*4) + cloudo.Y);
									c_cloud.render(T);
								} tile.render(T);}
							}
						} else {
							c_cloud.x = (float)Math.Floor(Game1.cam.UnCentered.X+64-16+(float)Math.Floor(Math.Sin(Scene.t*0.02f)*8)+cloudo.Y);
							c_cloud.y = (float)Math.Floor(Game1.cam.UnCentered.Y+Game1.HALFHEIGHT+(float)Math.Floor(Math.Cos(Scene.t*0.01f)*48) - cloudo.X);
							// The cloud is hidden here but still rendered, and its position still
							// anchors the glow and c_pimg.
							c_cloud.visible = false;
							c_cloud.render(T);
							light.x = c_cloud.x;light.y = c_cloud.y;light.scale = c_cloud.scale*0.5f;
							light.render(T);
							light.visible = c_star.visible&&Scene.t % 5 != 0;
							// c_pimg turns by 0.1 each frame around the cloud's position.
							c_pimg.x = c_cloud.x;c_pimg.y = c_cloud.y;c_pimg.angle += 0.1f;
							c_pimg.render(T);
						}
					}
					// These four sprites keep camera-relative positions. The camera offset is
					// added only for rendering and subtracted again below, and each add needs its
					// matching subtract or the sprites drift by one camera offset per frame.
					c_faller.x += Game1.cam.UnCentered.X;
					c_faller.y += Game1.cam.UnCentered.Y;
					c_murk.x += Game1.cam.UnCentered.X;
					c_murk.y += Game1.cam.UnCentered.Y;
					c_base.x += Game1.cam.UnCentered.X;
					c_base.y += Game1.cam.UnCentered.Y;
					c_catcher.x += Game1.cam.UnCentered.X;
					c_catcher.y += Game1.cam.UnCentered.Y;
					c_base.render(T);
					c_catcher.render(T);
					Console.WriteLine("{0}, {1}",c_murk.x,cudX);
					c_murk.render(T);
					if(!murky) {
						c_faller.render(T);
					}
					c_murk.x -= Game1.cam.UnCentered.X;
					c_murk.y -= Game1.cam.UnCentered.Y;
					c_base.x -= Game1.cam.UnCentered.X;
					c_base.y -= Game1.cam.UnCentered.Y;
					c_faller.x -= Game1.cam.UnCentered.X;
					c_faller.y -= Game1.cam.UnCentered.Y;
					c_catcher.x -= Game1.cam.UnCentered.X;
					c_catcher.y -= Game1.cam.UnCentered.Y;
					// Flushes the foreground and returns to World.current cleared to transparent,
					// so endmask can later draw foreTarget into the world.
					Game1.endbatch();
					Game1.beginBatch();
					T.GraphicsDevice.SetRenderTarget(NowherePatrol.Engine.World.current);
					Game1.gd.Clear(Microsoft.Xna.Framework.Color.Transparent);
				}
				// drawcredits is cleared right after queuing, so the timeline is added only once.
				if(drawcredits) {
					for(int i = 0;i<6;i++) {
						// The for variable is shared by all closures, so index gives each page's
						// callbacks its own value.
						int index = i;
						// Each of six pages rises from y 196 to 32 over 60 frames, holds 60 frames
						// for the first two pages and 120 after, then drops to -180. Finishing a
						// page advances creditsindex except on the sixth, clamped below
						// creditslength.
						re.AddList(Engine.FP.array<SceneEvent>(
							new SceneEvent[]{Events.EasyEvent(60,()=>{creditstext.y = 196; creditstext.visible = true;rt = 0;},()=>{rt+=World.Elapsed;
								creditstext.x = 160;
								creditstext.y = Engine.FP.lerp(196,32,Easing.quintOut(rt));
							},null),Events.Wait(i>1?120:60),Events.EasyEvent(60,()=>rt=0,()=>{rt+=World.Elapsed;
								creditstext.x = 160;
								creditstext.y = Engine.FP.lerp(32,-180,Easing.quintIn(rt));
							},()=>{if(index!=5)creditsindex++;if(!(creditsindex<creditslength))creditsindex--;})}));
					}re.AddList(FP.array<SceneEvent>(Events.Wait(60),Events.EasyEvent(120,()=>rt = 0,()=>{rt+=World.Elapsed*c(120); cloudo.X = FP.lerp(0,-200,Easing.backInOut(rt));cloudo.Y = FP.lerp(0,-16,Easing.backInOut(rt));},()=>{creditsindex++;}),Events.EasyEvent(900,()=>{if(badend){Global.MenuIndex = MenuState.gameover;Scene.GotoLevel("menus");}creditstext.y = 196;se.AddList(FP.array<SceneEvent>(Events.EasyEvent(120,()=>{t = 0;},()=>{t+=World.Elapsed*c(120);vert = FP.lerp(0.08888889f,1,Easing.quintInOut(t));},null)));rt = 0;},()=>{rt+=World.Elapsed*c(900);creditstext.x = 160;creditstext.y = FP.lerp(196,64+64-4-creditstext.height,rt);},()=>{creditsindex++;if(!(creditsindex<creditslength))creditsindex--;}),Events.Wait(180),Events.EasyEvent(120,()=>rt = 0,()=>{rt+=World.Elapsed*c(120); creditstext.y = FP.lerp(64+64-4-creditstext.height,-creditstext.height,Easing.backInOut(rt));}),Events.EasyEvent(60,()=>{c_endcard.offset.Y = 180; c_endcard.visible = true;rt=0;},()=>{rt+=World.Elapsed*c(60); c_endcard.offset.Y = FP.lerp(180,0,Easing.backInOut(rt));}),Events.EasyEvent(180,()=>{if(!Global.MurkyUnlockNotif)creditsdone = true;},null,()=>{if(Global.MurkyUnlockNotif){Button.Host=null;Button.Current=null;Global.Notifs.Enqueue("Unlocked the character Murky Macabre!\\n\\nThis character is fragile and\\n will die in one hit.");Global.Notifs.Enqueue("Beat the bosses without getting hit\\nfor a special encore fight!");}creditsdone=true;})));
					drawcredits = false;re.Start();
				}if(end) {
					// foreTarget is drawn through WhiteMask with c_endmasktex as the mask, shifted
					// sideways by cardx.
					endmask.shader = Global.WhiteMask;
					endmask.texture = Game1.foreTarget;
					endmask.x = Game1.cam.UnCentered.X+cardx;
					endmask.y = Game1.cam.UnCentered.Y;
					Global.WhiteMask.Parameters["MaskTexture"].SetValue(c_endmasktex);
					endmask.render(T);
				}
				//black bars! :D
				Primitives2D.FillRectangle(T,cam.UnCentered+new Microsoft.Xna.Framework.Vector2(0,-90*(1-vert)),new Microsoft.Xna.Framework.Vector2(320,90),Microsoft.Xna.Framework.Color.Black);
				Primitives2D.FillRectangle(T,cam.UnCentered+new Microsoft.Xna.Framework.Vector2(0,90+90*(1-vert)),new Microsoft.Xna.Framework.Vector2(320,90),Microsoft.Xna.Framework.Color.Black);
				// hori works the same way for the left and right 160-pixel halves.
				Primitives2D.FillRectangle(T,cam.UnCentered+new Microsoft.Xna.Framework.Vector2(-160*(1-hori),0),new Microsoft.Xna.Framework.Vector2(160,180),Microsoft.Xna.Framework.Color.Black);
				Primitives2D.FillRectangle(T,cam.UnCentered+new Microsoft.Xna.Framework.Vector2(160+160*(1-hori),0),new Microsoft.Xna.Framework.Vector2(160,180),Microsoft.Xna.Framework.Color.Black);
				if(end) {
					//credits
					int off = creditsindex>=6?128:64;
					// Before page 6 the columns sit at x 172, 236 and 300; from page 6 they sit at
					// 32, 160 and 288.
					creditstext.x = 160 + (creditsindex>=6?0:76);
					creditstext.x += Game1.cam.UnCentered.X;
					creditstext.y += Game1.cam.UnCentered.Y;
					creditstext.alignment = Align.center;
					// creditsM, creditsL and creditsR share creditsindex, and the timeline clamps
					// keep that index below creditslength.
					creditstext.text = creditsM[creditsindex];
					creditstext.render(T);
					creditstext.x -= off;
					creditstext.alignment = Align.left;
					creditstext.text = creditsL[creditsindex];
					creditstext.render(T);
					creditstext.x += off*2;
					creditstext.alignment = Align.right;
					creditstext.text = creditsR[creditsindex];
					creditstext.render(T);
					creditstext.x -= Game1.cam.UnCentered.X;
					creditstext.y -= Game1.cam.UnCentered.Y;
					//end card
					c_endcard.x = Game1.cam.UnCentered.X;
					c_endcard.y = Game1.cam.UnCentered.Y;
					c_endcard.render(T);
				}
				// talnevia is drawn above the bars and credits.
				talnevia.render(T);
				//fade out
				Primitives2D.FillRectangle(T,cam.UnCentered,new Microsoft.Xna.Framework.Vector2(Game1.WIDTH,Game1.HEIGHT),new Microsoft.Xna.Framework.Color(Microsoft.Xna.Framework.Color.Black,fadet));
			}
			/// <summary>
			/// Animates one card's entrance. _i picks the card, and ox and oy pick the side it
			/// enters from.
			/// </summary>
			internal sealed class CardImpact {
				public CutsceneScript owner;
				public int _i;
				public float ox;
				public float oy;
				/// <summary>
				/// Card 0 starts with the star hidden. MoveCard shows it once t reaches 0.5.
				/// </summary>
				public void StartCard() {
					// owner.t is the shared timer. The character starts at (-320,-180), and
					// oldscale keeps the star's scale as the base for its growth.
					owner.t = 0;
					LiteScripts.c_char.frame = _i;
					LiteScripts.c_char.x = -320;
					LiteScripts.c_char.y = -180;
					owner.oldscale = LiteScripts.c_star.scale;
					LiteScripts.c_star.visible = !(_i==0);
					Sound.impactheavy.Play();
				}
				public void MoveCard() {
					if(_i!=3) {
						if(_i==0&&owner.t>=0.5f)
							LiteScripts.c_star.visible = true;
						owner.t += World.Elapsed*c(_i==3?60:30);
						// With oy nonzero, x starts at 0 and the card slides only vertically. With
						// ox = -1 and oy = 0 it slides from x -320 to 0.
						LiteScripts.c_char.x = FP.lerp(320*ox*(oy!=0?0:1),0,Easing.backInOut(owner.t));
						LiteScripts.c_char.y = FP.lerp(180*oy,0,Easing.backInOut(owner.t));
						// The star grows by up to 0.15 over oldscale along a bounce curve at half
						// the card's rate.
						LiteScripts.c_star.scale = FP.lerp(owner.oldscale,owner.oldscale+0.15f,Easing.bounceIn(owner.t/2));
					} else {
						// Card 3 counts frames instead. The star bounces from 0.7 to 1 over 30
						// frames, and frame 30 snaps the card into place with shake, sound and a
						// flash.
						owner.t+=1;
						if(owner.t<30) {
							LiteScripts.c_star.scale = FP.lerp(0.70000005f,1,Easing.bounceInOut(owner.t/30));
						}
						if(owner.t==30) {
							Scene.DoShake = new Microsoft.Xna.Framework.Vector3(4,6,15);
							LiteScripts.c_char.x = 0;
							LiteScripts.c_char.y = 0;
							Sound.impactheavy.Play();
							Global.WhiteFlash = new Microsoft.Xna.Framework.Vector2(1,1/20f);
						}
						// Until frame 45 the card hides on every fourth frame, and it is forced
						// visible on frame 45 itself.
						if(owner.t<=45)
							LiteScripts.c_char.visible = !(owner.t%4==0)||owner.t==45;
					}
				}
			}
		}
		private sealed class PlaceholderState {
			public SpriteText placeholder;
			public void Render(Microsoft.Xna.Framework.Graphics.SpriteBatch T) {
				placeholder.render(T);
			}
		}
		private sealed class DangerState {
			public LiteEntity E;
			public Bullet bul;
			public bool canhurtplayer;
			/// <summary>
			/// Keeps the bullet on the entity's position.
			/// </summary>
			public void FollowEntity(Bullet b) {
				b.x = E.x;
				b.y = E.y;
			}
			/// <summary>
			/// Damage needs the boss alive, contact, and canhurtplayer. A hit disarms
			/// canhurtplayer, and after 20 frames it bounces the player and re-arms.
			/// </summary>
			public void HitDanger(Entity __E) {
				if((Global.BOSSHP>0)&&E.touch(CollideType.player,E.x,E.y) && canhurtplayer) {
					if(!Player.invincible) {
						canhurtplayer = false;
						Scene.player.getHit(bul);
						Alarm.addFromFrames(()=>{Scene.player.spd.Y = -6;canhurtplayer=true;},20);
					}
				}
				// With the player invincible or the boss dead, contact only bounces the player
				// upward.
				if(Player.invincible||Global.BOSSHP<=0) {
					if(E.touch(CollideType.player,E.x,E.y)) {
						Scene.player.spd.Y = -6;
					}
				}
			}
		}
		private sealed class ModelState {
			public LiteEntity E;
			public ModelGraphic model;
			public void UpdateModel(object o) {
				model.update();
			}
			public void RenderModel(Microsoft.Xna.Framework.Graphics.SpriteBatch T) {
				// The model sits at z 50 with a fixed -90 Z rotation, and Y turns by 1 on each
				// render.
				model.Position = new Microsoft.Xna.Framework.Vector3(E.Position,50);
				model.Rotation.Z = -90;
				model.Rotation.Y += 1;
				model.render(T);
			}
		}
		private sealed partial class TutorialLesson {
			public LiteEntity E;
			public SceneEventHandler se;
			public float t;
			public int timer;
			public Textbox _tb;
			public Bullet star;
			public Func<int, Action> GetBox;
			public bool proceed;
			public int next;
			public float alpha;
			public bool heal;
		}
	}
}
