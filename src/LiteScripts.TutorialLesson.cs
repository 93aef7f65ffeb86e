/*
 * Runs a tutorial as a chain of textbox states and adds small helper classes for scripted text,
 * one-shot triggers and layered 3D cylinder backgrounds. In TutorialLesson, each textbox's
 * callback builds the next state's action, and UpdateLesson runs every frame alongside them. The
 * two share the fields t, timer, proceed, star, _tb and E.vars[0]: the textbox Proceed gates read
 * t, and UpdateLesson advances it. The background classes follow a similar split: their update
 * methods advance baset and effectt, and their render methods turn those values into cylinder
 * rotations and scales.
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
using Steamworks;
using BlendState = Microsoft.Xna.Framework.Graphics.BlendState;

namespace NowherePatrol
{
	public partial class LiteScripts : Script
	{
		private sealed partial class TutorialLesson
		{
			/// <summary>
			/// Returns the action for one tutorial state, or null for any state outside 0–7. The
			/// states run in order 0, 1, 2 (ShowBulletDemo), 3, 4, 5, 6, 7, each linked by a
			/// textbox callback. State 4 returns state 2's action again when the last choice was
			/// yes, and state 7 does the same for state 5, so each demo can be replayed.
			/// </summary>
			public System.Action CreateBox(int state)
			{
				// The returned delegates run later from textbox callbacks, so they reach the
				// instance through this captured local.
				TutorialLesson lesson = this;
				switch (state)
				{
				default:
					return null;
				case 0:
				{
					return delegate
					{
						// Resetting t starts this box's five-unit gate from zero. Timer is
						// reloaded to 600 and counts down in UpdateLesson.
						lesson.t = 0f;
						lesson.timer = 600;
						Textbox textbox = new Textbox("\"Try it out!\\n\\nIf you haven't set your controls, you can hit ESC to pause and do it whenever.\",\"You can always navigate the menus with the arrow keys, esc, and enter, in addition to the controls you rebind.\"");
						// Unlocked controls let the player move while the box is open.
						textbox.LockControls = false;
						// The box advances once UpdateLesson has added at least 5 to t. Resetting
						// t here gives the next gate a fresh start.
						textbox.Proceed = () => {
								if (lesson.t >= 5f)
								{
									lesson.t = 0f;
									return true;
								}
								return false;
							};
						textbox.callBack = lesson.GetBox(1);
						FP.world.add(textbox);
					};
				}
				case 1:
				{
					return delegate
					{
						lesson.timer = 0;
						Textbox textbox = new Textbox("\"You can do more than that. You can dash and shoot to defend yourself.\"");
						// Walks the player back to x 160 and keeps the current y, so each demo
						// starts from the centre.
						lesson.se.Add(Events.PlayerWalkEvent(Scene.player, new Vector2(160f, Scene.player.y)));
						textbox.callBack = lesson.GetBox(2);
						FP.world.add(textbox);
					};
				}
				case 2:
				{
					// State 2 hands off to ShowBulletDemo, which queues the bullet demonstrations and then
					// points the callback at state 3.
					return new System.Action(lesson.ShowBulletDemo);
				}
				case 3:
				{
					return delegate
					{
						Textbox textbox = new Textbox("\"Want to try that again?\"=no,ye\r\n-ye = \"Yes\"\r\nchoice=yes:\"Very well.\"\r\n-no = \"No\"\r\nchoice=no:\"Very well.\"\r\n");
						lesson.t = 0f;
						// GetBox(4) is called only when this callback runs, after the question box
						// has closed. Case 4 reads Textbox.Choice when CreateBox(4) is evaluated,
						// so it sees the answer just given.
						textbox.callBack = (System.Action)delegate
						{
							lesson.GetBox(4)();
						};
						FP.world.add(textbox);
					};
				}
				case 4:
				{
					// Yes replays the bullet demo by handing back state 2's action instead of
					// moving on.
					if (Textbox.Choice == DialogChoice.yes)
					{
						return lesson.CreateBox(2);
					}
					return delegate
					{
						lesson.timer = 0;
						// Picks the special-move description from Global.CharacterIndex: 0 and 1
						// have their own text, and any other index gets the third text.
						string text = (Global.CharacterIndex == 0) ? "\"Waxy's defense special is a column that will absorb solid bullets and turn them into health. It's weak and serves better as a shield.\",\"His attack special is a cross that will greatly damage foes in its path. Its strength depends on how many stars you have.\"," : ((Global.CharacterIndex == 1) ? "\"Brisky's defense special will consume all stars to stop time. The length of the time stopped depends on how many stars you have.\",\"His attack special increases his rate of fire, while turning all solid bullets in his radius into health\"," : "\"Murky's defense special is a shield that cuts into the opponent and bullets. Use it again once the shield is active to release it. Releasing the shield won't consume a star.\",\"His attack special is a devestating beam that fires in all directions. It's quite weak unless fully charged.\",");
						Textbox textbox = new Textbox("\"After landing a certain amount of shots, a star will appear. Stars are required for your special attack.\"," + text + "\"Also, there's no contact damage from monsters, but be careful of their attacks.\"");
						lesson.se.Add(Events.PlayerWalkEvent(Scene.player, new Vector2(160f, Scene.player.y)));
						textbox.callBack = lesson.GetBox(5);
						FP.world.add(textbox);
					};
				}
				case 5:
				{
					return delegate
					{
						lesson.timer = 0;
						Textbox textbox = new Textbox("\"Kill it and get the star.\",\"Now try using the special. Hold attack and the special button for the offensive version, or press special without holding attack for the defensive version.\"");
						// One-shot gate: it returns the proceed flag that UpdateLesson sets and
						// clears it at once, so each set allows exactly one advance.
						textbox.Proceed = delegate
						{
							bool result = lesson.proceed;
							lesson.proceed = false;
							return result;
						};
						// Clears what is left of a previous attempt (state 7 can re-enter here) so
						// the new magnet foe becomes E's first child and no old star counts as
						// collected.
						lesson.E.children.Clear();
						lesson._tb = null;
						lesson.star = null;
						lesson.E.vars[0] = 0f;
						// Three spawns are queued with delays of 60, 300 and 1: the magnet at x
						// 160 and balloons at x 64 and x 256, all at y 80.
						lesson.se.Add(Events.EasyEvent(60, null, null, delegate
						{
							// Only this foe is parented to E and added to its children. UpdateLesson takes
							// the star position from E.children.First(), so this one must stay the
							// first child.
							ScriptFoe scriptFoe3 = new ScriptFoe(160f, 80f);
							scriptFoe3.label = "densestar$MAGNET";
							scriptFoe3.levelWidth = 16;
							scriptFoe3.levelHeight = 16;
							scriptFoe3.INDEX.W = 1f;
							scriptFoe3.parent = lesson.E;
							lesson.E.children.Add(scriptFoe3);
							FP.world.add(scriptFoe3);
						}, false));
						lesson.se.Add(Events.EasyEvent(300, null, null, delegate
						{
							ScriptFoe scriptFoe2 = new ScriptFoe(64f, 80f);
							scriptFoe2.label = "densestar$BALLOON";
							scriptFoe2.levelWidth = 16;
							scriptFoe2.levelHeight = 16;
							FP.world.add(scriptFoe2);
							scriptFoe2.INDEX.Z = 1f;
						}, false));
						lesson.se.Add(Events.EasyEvent(1, null, null, delegate
						{
							ScriptFoe scriptFoe = new ScriptFoe(256f, 80f);
							scriptFoe.label = "densestar$BALLOON";
							scriptFoe.levelWidth = 16;
							scriptFoe.levelHeight = 16;
							FP.world.add(scriptFoe);
							scriptFoe.INDEX.Z = 1f;
						}, false));
						lesson._tb = textbox;
						// Presumably MPGainer 0 stops normal shots from building meter, and the
						// tiny BOSSHP keeps a boss-style health state active until UpdateLesson zeroes it.
						Global.MPGainer = 0f;
						Global.BOSSHP = 0.001f;
						// Controls stay unlocked so the player can fight. Proceed only fires when
						// UpdateLesson sets proceed (star spawned) or swaps in the timed gate once the star
						// is collected.
						textbox.LockControls = false;
						textbox.callBack = lesson.GetBox(6);
						FP.world.add(textbox);
					};
				}
				case 6:
				{
					return delegate
					{
						Textbox textbox = new Textbox("\"Want to try that again?\"=no,ye\r\n-ye = \"Yes\"\r\nchoice=yes:\"Very well.\"\r\n-no = \"No\"\r\nchoice=no:\"Very well.\"\r\n");
						lesson.t = 0f;
						textbox.callBack = (System.Action)delegate
						{
							lesson.GetBox(7)();
						};
						FP.world.add(textbox);
					};
				}
				case 7:
				{
					// Yes re-runs the special-move exercise through state 5, which resets the star
					// and foes itself.
					if (Textbox.Choice == DialogChoice.yes)
					{
						return lesson.CreateBox(5);
					}
					return delegate
					{
						lesson.timer = 0;
						Textbox textbox;
						(textbox = new Textbox("\"Your special is very powerful but limited. Use your stars wisely in the real deal.\",\"With that in mind, you're all set! Do your best!\"")).callBack = (System.Action)delegate
						{
							// Runs once the closing text is dismissed. The first delegate resets t
							// and timer, the second fades the screen, and the last leaves for the
							// level-select menu.
							lesson.se.Add(Events.EasyEvent(600, delegate
							{
								lesson.t = 0f;
								lesson.timer = 600;
							}, (System.Action)delegate
							{
								// Raises alpha each frame. RenderFade draws it as a full-screen black
								// overlay, so the screen darkens toward black.
								lesson.alpha += World.Elapsed * c(600f);
							}, (System.Action)delegate
							{
								// Both branches open the level-select menu. Endurance mode also
								// resets CurrentLevelIndex to 0 before leaving.
								if (Global.Mode == GameMode.Endurance)
								{
									Global.CurrentLevelIndex = 0;
									Global.MenuIndex = MenuState.levelselect;
									Global.Mode = GameMode.Endurance;
									Scene.GotoLevel("menus");
								}
								else
								{
									Global.MenuIndex = MenuState.levelselect;
									Scene.GotoLevel("menus");
								}
							}, false));
						};
						lesson.se.Add(Events.PlayerWalkEvent(Scene.player, new Vector2(160f, Scene.player.y)));
						lesson.timer = 600;
						FP.world.add(textbox);
					};
				}
				}
			}
			/// <summary>
			/// Runs every frame during the lesson. It tops up health, moves the star exercise
			/// through its phases in E.vars[0], and advances the t clock and timer countdown that
			/// the textbox gates and events depend on.
			/// </summary>
			public void UpdateLesson(object o)
			{
				// Every 180 frames, missing health starts a heal. Example: at HP 0.5 one frame
				// gives lerp 0.55, then approach adds 0.02 for 0.57. This repeats each frame until
				// HP reaches 1, which clears heal.
				if (Scene.t % 180 == 0 && Global.HP < 1f)
				{
					this.heal = true;
				}
				if (this.heal && Global.HP < 1f)
				{
					Global.HP = FP.approach(FP.lerp(Global.HP, 1f, 0.1f), 1f, 0.02f);
				}
				else if (this.heal)
				{
					this.heal = false;
				}
				// A value of 1 means the star should appear. It spawns at the first child's
				// position (the magnet foe from state 5), the value returns to 0, and proceed lets
				// the open textbox advance once.
				if (this.E.vars[0] == 1f)
				{
					this.E.vars[0] = 0f;
					this.star = EntityScripts.Energy(FP.array<float>(new float[]
					{
						this.E.children.First<Entity>().x,
						this.E.children.First<Entity>().y
					}));
					this.proceed = true;
				}
				// The star counts as collected only while the value is 0, which is after the spawn
				// step has reset it. This moves the exercise to phase 2 and restarts t and timer.
				if (this.star != null && this.star.destroyed && this.E.vars[0] == 0f)
				{
					this.E.vars[0] = 2f;
					this.t = 0f;
					this.timer = 600;
				}
				// Phase 2 holds every frame. MP stays at 1 so a special is always available, and
				// the textbox gate becomes timed: after t reaches 10 it zeroes BOSSHP and lets the
				// box close.
				if (this.E.vars[0] == 2f)
				{
					Global.MP = 1;
					this._tb.Proceed = delegate
					{
						if (this.t >= 10f)
						{
							Global.BOSSHP = 0f;
							this.t = 0f;
							return true;
						}
						return false;
					};
				}
				// Advancing t here is what every t-based Proceed gate waits on. If UpdateLesson
				// stops running, those boxes never advance.
				this.t += World.Elapsed;
				// Publishes the value before the decrement. Example: timer 600 writes 600 and
				// leaves 599. The countdown stops at 0.
				if (this.timer > 0)
				{
					int current = this.timer;
					this.timer = current - 1;
					Global.current = current;
				}
				// HUD visibility follows the control state each frame.
				Global.RenderHUD = (Global.ENABLE == ControlState.enabled);
			}
			/// <summary>
			/// Draws a 320×180 black rectangle from the camera's uncentered corner. At alpha 0 it
			/// is invisible, and it darkens as alpha grows.
			/// </summary>
			public void RenderFade(SpriteBatch T)
			{
				Primitives2D.FillRectangle(T, Game1.cam.UnCentered, new Vector2(320f, 180f), new Color(Color.Black, this.alpha));
			}
			/// <summary>
			/// State 2: shows the bullet explanation, queues three spawns each of two bullet
			/// scripts, then chains to state 3. The box closes after t reaches 8.5.
			/// </summary>
			public void ShowBulletDemo()
			{
				Textbox textbox = new Textbox("\"For example, when you see a bullet you can avoid it or dash through it.\",\"This is a special type of bullet you can't dash through. You'll have to be extra careful!\"");
				this.t = 0f;
				textbox.LockControls = false;
				this.timer = 1020;
				textbox.Proceed = delegate
				{
					if (this.t >= 8.5f)
					{
						this.t = 0f;
						return true;
					}
					return false;
				};
				string text = "tutorial_heartring";
				string text2 = "tutorial_knife";
				// Registers both bullet scripts by name from BULLETSCRIPTDIR before any Bullet
				// refers to them.
				Global.AddScript(text, "", EntityScripts.BULLETSCRIPTDIR + text + ".bum", false);
				Global.AddScript(text2, "", EntityScripts.BULLETSCRIPTDIR + text2 + ".bum", false);
				// Pass 0 uses the heart-ring script and pass 1 the knife script. Each pass queues
				// bullets at x 256, 160 and 64 (y 80) after delays of 60, 180 and 180, then a 120
				// wait.
				for (int i = 0; i < 2; i++)
				{
					// Scr is declared inside the loop, so each pass's delegates capture their own
					// script name rather than the last one.
					string scr = (i == 0) ? text : text2;
					this.se.AddList(FP.array<SceneEvent>(new SceneEvent[]
					{
						Events.EasyEvent(60, null, null, delegate
						{
							Bullet bullet = new Bullet(256f, 80f, null, scr);
							bullet.parent = this.E;
							FP.world.add(bullet);
						}, false),
						Events.EasyEvent(180, null, null, delegate
						{
							Bullet bullet = new Bullet(160f, 80f, null, scr);
							bullet.parent = this.E;
							FP.world.add(bullet);
						}, false),
						Events.EasyEvent(180, null, null, delegate
						{
							Bullet bullet = new Bullet(64f, 80f, null, scr);
							bullet.parent = this.E;
							FP.world.add(bullet);
						}, false),
						Events.Wait(120)
					}));
				}
				this.next = 4;
				// Closing this box builds state 3's action, the replay question.
				textbox.callBack = this.GetBox(3);
				FP.world.add(textbox);
			}
		}
		private sealed class DemoStartText
		{
			public SpriteText ren;
			/// <summary>
			/// Each draw hides the HUD, sets MP to 3 and centres the text horizontally at half of
			/// Game1.WIDTH.
			/// </summary>
			public void RenderText(Microsoft.Xna.Framework.Graphics.SpriteBatch T)
			{
				Global.RenderHUD = false;
				Global.MP = 3;
				this.ren.x = Game1.WIDTH / 2;
				this.ren.render(T);
			}
		}
		private sealed class DemoEndText
		{
			public SpriteText ren;
			/// <summary>
			/// Advances the text each frame. RenderText draws it with the same HUD and MP overrides
			/// as the start text.
			/// </summary>
			public void UpdateText(object o)
			{
				this.ren.update();
			}
			public void RenderText(Microsoft.Xna.Framework.Graphics.SpriteBatch T)
			{
				Global.RenderHUD = false;
				Global.MP = 3;
				this.ren.x = Game1.WIDTH / 2;
				this.ren.render(T);
			}
		}
		private sealed class FinaleHoverTrigger
		{
			public LiteEntity E;
			/// <summary>
			/// Matches the player's and every bullet's ambient speed to the horizontal speed of the
			/// CAM camera lock, then turns on hover and destroys E after that setup. The entity
			/// named CAM must be a CameraLock.
			/// </summary>
			public void StartHover(object o)
			{
				Scene.player.ambientspeed = (FP.GetEntity("CAM") as CameraLock).speed.X;
				Bullet.ambientspeed = Scene.player.ambientspeed;
				Scene.player.hover = true;
				this.E.destroy();
			}
		}
		private sealed class JumpThroughReset
		{
			public LiteEntity E;
			/// <summary>
			/// Clears the player's ignorejumpthrough flag while the player overlaps E at its
			/// current position.
			/// </summary>
			public void ResetJumpThrough(object o)
			{
				if (this.E.collide(CollideType.player, this.E.x, this.E.y) != null)
				{
					Scene.player.ignorejumpthrough = false;
				}
			}
		}
		private sealed class ExShaderBackground
		{
			public float baseamount;
			public ModelGraphic cylinder;
			public float effectt;
			public float baset;
			public bool spawned;
			public Entity cam;
			public float bs;
			public Texture2D tex;
			/// <summary>
			/// Spawned latches true the first frame BOSSHP is non-zero. After that, baset grows
			/// faster as boss health drops: lerp(0.002, 0.0001, hp fraction) gives 0.0001 at full
			/// health, 0.00105 at half and 0.002 at zero. Before that it grows by 0.001 per frame.
			/// Effectt adds camera x × 0.0025, so scrolling also turns the cylinder: cam x 400 adds
			/// 1.
			/// </summary>
			public void UpdateBackground(object o)
			{
				if (!this.spawned && Global.BOSSHP != 0f)
				{
					this.spawned = true;
				}
				if (this.baseamount < 1f)
				{
					this.baseamount += World.Elapsed;
				}
				if (this.spawned)
				{
					this.baset += FP.lerp(0.002f, 0.0001f, Global.BOSSHPRAW / Global.MAXBOSSHP);
				}
				else
				{
					this.baset += 0.001f;
				}
				this.effectt = Game1.cam.Pos.X * 0.0025f + this.baset;
			}
			/// <summary>
			/// Uses bs as RenderBackground last set it, so it must run after that method in a
			/// frame. While bs is still 0 the rotation is 0. It swaps the mesh effect's texture to
			/// tex, and RenderBackground puts the cylinder texture back.
			/// </summary>
			public void RenderDiamondLayer(SpriteBatch T)
			{
				((this.cylinder.model.Meshes.First<ModelMesh>().Effects.First<Effect>() as BasicEffect)).Texture = this.tex;
				this.cylinder.blend = PSBlendState.Lighten;
				this.cylinder.Perspective = false;
				this.cylinder.scale = 9f;
				this.cylinder.Rotation.Y = -this.effectt * (this.bs * 0.1f);
				this.cylinder.Scale.Y = 1f;
				this.cylinder.render(T);
				this.cylinder.render(T);
			}
			public void RenderBackground(SpriteBatch T)
			{
				((this.cylinder.model.Meshes.First<ModelMesh>().Effects.First<Effect>() as BasicEffect)).Texture = this.cylinder.texture;
				// Until the CAM entity has been found, the cylinder sits at a fixed (160, 270).
				// After that it follows the centre of the camera entity.
				if (this.cam != null)
				{
					this.cylinder.x = this.cam.x + this.cam.width / 2;
					this.cylinder.y = this.cam.y + this.cam.height / 2;
				}
				else
				{
					this.cam = FP.GetEntity("CAM");
					this.cylinder.x = 160f;
					this.cylinder.y = 270f;
				}
				this.cylinder.Position.Z = 100f;
				// Tilts back and forth between 157.5 and 202.5 degrees as baset grows.
				this.cylinder.Rotation.X = (float)Math.Sin((double)this.baset) * 22.5f + 180f;
				this.cylinder.depthstate = DepthStencilState.DepthRead;
				this.cylinder.blend = PSBlendState.LinearDodge;
				// After spawn, the vertical scale swings between 0.1 and 1.1 with effectt. Before
				// spawn it stays flat at 0.1.
				this.cylinder.Scale.Y = (this.spawned ? (0.6f + (float)Math.Sin((double)this.effectt) * 0.5f) : 0.1f);
				// Bs rises as boss health drops: full health gives 1500, zero gives 1750, and
				// before spawn a fixed 0.1 fraction gives 1725.
				float num5 = this.spawned ? (Global.BOSSHPRAW / Global.MAXBOSSHP) : 0.1f;
				this.bs = FP.lerp(1500f, 1750f, 1f - num5);
				this.cylinder.scale = 6f;
				this.cylinder.Rotation.Y = this.effectt * (this.bs * 0.5f);
				// Three passes spin at 0.5, 0.3 and 0.1 × bs × effectt with scales 6, 8.5 and 8.
				// Only the middle pass uses perspective, and Perspective is left false afterwards.
				this.cylinder.render(T);
				this.cylinder.Perspective = true;
				this.cylinder.scale = 8.5f;
				this.cylinder.Rotation.Y = this.effectt * (this.bs * 0.3f);
				this.cylinder.render(T);
				this.cylinder.Perspective = false;
				this.cylinder.Rotation.Y = this.effectt * (this.bs * 0.1f);
				this.cylinder.scale = 8f;
				this.cylinder.render(T);
			}
		}
		private sealed class CutsceneBackground
		{
			public LiteEntity E;
			public float baseamount;
			public ModelGraphic cylinder;
			public Texture2D bg1;
			public Texture2D bg2;
			public Texture2D bg3;
			public float effectt;
			public float baset;
			public float bs;
			public bool murky;
			public void UpdateBackground(object o)
			{
				if (this.baseamount < 1f)
				{
					this.baseamount += World.Elapsed;
				}
				// Baset creeps by 1e-5 per frame. Effectt also adds E.vars[3] to the camera x, so
				// the script can offset the spin without moving the camera.
				this.baset += 1E-05f;
				this.effectt = (Game1.cam.Pos.X + this.E.vars[3]) * 0.0025f + this.baset;
			}
			public void RenderBackground(SpriteBatch T)
			{
				((this.cylinder.model.Meshes.First<ModelMesh>().Effects.First<Effect>() as BasicEffect)).Texture = this.cylinder.texture;
				// This branch runs when the murky flag is set or E.vars[1] is 1. E.vars[0] drives
				// the scale, and each frame Rotation.Y changes by E.vars[2] minus E.vars[0].
				if (this.murky || this.E.vars[1] == 1f)
				{
					this.cylinder.y = Game1.cam.UnCentered.Y + 64f + this.E.y;
					this.cylinder.Position.Z = 100f;
					this.cylinder.Rotation.X = 90f;
					this.cylinder.depthstate = DepthStencilState.DepthRead;
					this.cylinder.blend = PSBlendState.LinearDodge;
					this.cylinder.Scale.Y = 1f;
					float num5 = 0f;
					// With num5 fixed at 0, bs is always 1750. For example, 0.4 × bs gives
					// Rotation.Y = effectt × 700.
					this.bs = FP.lerp(1500f, 1750f, 1f - num5);
					this.cylinder.Perspective = false;
					this.cylinder.x = Game1.cam.UnCentered.X + 64f + this.E.x;
					this.cylinder.scale = this.E.vars[0];
					this.cylinder.Scale.X = 1f;
					this.cylinder.Scale.Y = 1f;
					this.cylinder.Rotation.Y += (this.E.vars[2] - this.E.vars[0]);
					this.cylinder.texture = this.bg3;
					// Only at scale 1 or above is the bg3 setup drawn. Below that it is replaced
					// by two bg1 passes 90 degrees apart, widened 5× and flattened to 0.25.
					if (this.E.vars[0] >= 1f)
					{
						this.cylinder.render(T);
						return;
					}
					this.cylinder.blend = BlendState.NonPremultiplied;
					this.cylinder.x = Game1.cam.UnCentered.X - 256f - 128f;
					this.cylinder.Perspective = true;
					this.cylinder.Scale.Y = 0.25f;
					this.cylinder.Scale.X = 5f;
					this.cylinder.scale = 15f;
					this.cylinder.Rotation.Y = this.effectt * (this.bs * 0.4f);
					this.cylinder.texture = this.bg1;
					this.cylinder.render(T);
					this.cylinder.Rotation.Y = this.effectt * (this.bs * 0.4f) + 90f;
					this.cylinder.render(T);
					return;
				}
				else
				{
					// Perspective is not set before the first pass here, so that pass uses
					// whatever value the previous call left. The branch itself always ends with it
					// true.
					this.cylinder.texture = this.bg2;
					this.cylinder.x = Game1.cam.UnCentered.X + this.E.x;
					this.cylinder.y = Game1.cam.UnCentered.Y - 32f + this.E.y;
					this.cylinder.Position.Z = 100f;
					this.cylinder.Rotation.X = (float)Math.Sin((double)this.baset) * 22.5f + 180f;
					this.cylinder.depthstate = DepthStencilState.DepthRead;
					this.cylinder.blend = PSBlendState.LinearDodge;
					this.cylinder.Scale.Y = 0.5f;
					float num5 = 0f;
					this.bs = FP.lerp(1500f, 1750f, 1f - num5);
					this.cylinder.scale = 10f;
					this.cylinder.Rotation.Y = this.effectt * (this.bs * 0.01f);
					this.cylinder.render(T);
					this.cylinder.Perspective = true;
					this.cylinder.y += 64f;
					this.cylinder.scale = 5f;
					this.cylinder.Rotation.Y = this.effectt * (this.bs * 0.01f);
					this.cylinder.render(T);
					this.cylinder.Perspective = true;
					return;
				}
			}
		}
		private sealed class DebugOrbit
		{
			public LiteEntity E;
			public Image charge;
			public float baseamount;
			public float baset;
			public float prevx;
			public float prevy;
			public float xdif;
			public float ydif;
			public void UpdateOrbit(object o)
			{
				// Circles E around its start point with radius 16. The angle grows by 0.05 per
				// Scene.t step, so one loop takes about 126 steps.
				this.E.x = this.E.startX + (float)Math.Cos((double)(Scene.t * 0.05f)) * 16f;
				this.E.y = this.E.startY + (float)Math.Sin((double)(Scene.t * 0.05f)) * 16f;
				// Xdif and ydif hold the per-frame movement, taken before prevx and prevy are
				// overwritten.
				this.xdif = this.E.x - this.prevx;
				this.ydif = this.E.y - this.prevy;
				this.prevx = this.E.x;
				this.prevy = this.E.y;
				if (Input.pressed(Keys.Z))
				{
					this.baseamount = 0f;
				}
				// After Z resets it, baseamount eases back toward 1, closing 10% of the gap each
				// frame plus the elapsed time added below.
				this.baseamount = FP.lerp(this.baseamount, 1f, 0.1f);
				if (Input.pressed(Keys.X))
				{
					Scene.RENDERDITHER = !Scene.RENDERDITHER;
				}
				if (Input.pressed(Keys.M))
				{
					Scene.Ripple(Scene.player.Center, 0.25f, 2.5f);
				}
				if (Input.pressed(Keys.C))
				{
					Global.WhiteFlash = new Vector2(1f, 0.02f);
				}
				if (Input.pressed(Keys.V))
				{
					Fader f = null;
					// F is declared before the Fader is built so the callback can capture it and
					// remove that Fader.
					FP.world.add(f = new Fader(true, delegate()
					{
						FP.world.remove(f);
						return null;
					}, 120f, 0f, false));
				}
				this.charge.angle += 0.1f;
				if (this.baseamount < 1f)
				{
					this.baseamount += World.Elapsed;
				}
				// The boss-health fraction is clamped to 0–1, so baset grows by 0.2 per frame at
				// zero health and by 0.01 at full health.
				this.baset += FP.lerp(0.2f, 0.01f, FP.clamp(Global.BOSSHPRAW / Global.MAXBOSSHP, 0f, 1f));
			}
		}
		private sealed partial class PlayerEntrance
		{
			public LiteEntity E;
			public Player p;
			public float x;
			public float t0;
			public float t;
			public float t1;
			public float t2;
			public float t3;
			public bool retract;
			public Animation img;
			public Image doorframe;
			public Image door;
			public Image doormask;
			public int frontchoice;
			public int backchoice;
			public Entity cam;
			public int started;
			public bool soundplayed;
			public Image face;
			public float y;
			public float _y;
		}
	}
}
