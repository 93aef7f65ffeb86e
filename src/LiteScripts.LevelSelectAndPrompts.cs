/*
 * Draws and drives the front-end screens nested in MenuScript: the level-select grid with its
 * sliding panels and edge strips, the endurance intro slide, the tutorial, retry, overwrite and
 * quit prompts, the character and mode pickers, the title menu and the game-over screen. Each
 * class holds its owning MenuScript and draws through that owner's shared text objects (menutext,
 * bigtext) and timer t, so a Render that leaves a text field unset inherits whatever the previous
 * draw put there. The prompt renders lay out their option buttons every frame and write Position,
 * width and height back into each Button, and renderselected places its highlight from those
 * values. Timers such as tt, mt and _t only advance inside Update or Render, so fades and slides
 * move only while those are called each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Entities;
using NowherePatrol.Engine.graphics;

namespace NowherePatrol
{
    public partial class LiteScripts : Script
    {
		private sealed partial class MenuScript
		{
			internal sealed partial class LevelSelectMenu
			{
				public void RenderLevelSelect(SpriteBatch T)
				{
					// Camera eases toward the selected panel. The blend reaches the target once
					// owner.t hits 1/3, because owner.t * 3 is capped at 1. The result is clamped
					// between HEIGHT - 20 and 308, then floored so the view stays on whole pixels.
					if (sel != null)
						Game1.cam.Pos = new Vector2(Game1.WIDTH, (float)Math.Floor(FP.clamp(FP.lerp(Game1.cam.Pos.Y, sel.Position.Y + Game1.HALFHEIGHT + sel.height / 2f, Easing.backOut(Math.Min(1f, owner.t * 3f))), Game1.HEIGHT - 16 - 4, 308f)));
					// The floored camera corner is stored in the x and y fields.
					// TutorialPrompt.Render reads levelSelect.x and levelSelect.y, so the prompt
					// lines up with whatever values this render last stored.
					x = (float)Math.Floor(Game1.cam.UnCentered.X);
					y = (float)Math.Floor(Game1.cam.UnCentered.Y);
					// Two overlapping fills make a frame. The 258-wide yellow-orange rectangle
					// starts 1 px left of the 256-wide dark one, which leaves a 1 px border on
					// each side. With the shift 160 - 126 - 3 = 31, the border runs from x+31 to
					// x+289.
					Primitives2D.FillRectangle(T, new Vector2(x + 160f - 126f - 3f, y), new Vector2(258f, 180f), Palette.Yellorange);
					Primitives2D.FillRectangle(T, new Vector2(x + 160f - 126f - 2f, y), new Vector2(256f, 180f), Color.DarkSlateGray);

					// When M is true, every panel and its slashes are drawn here first. The loop
					// below then draws the panels up to main.selected a second time.
					if (M)
					{
						for (int i = 0; i < 12; i++)
						{
							Button level = PlacePanel(i);
							Panel.color = FadeColor(i, main.selected);
							Panel.render(T);
							RenderSlashes(T, i, level);
						}
					}
					for (int i = 0; i < 12; i++)
					{
						Button level = PlacePanel(i);
						if (M)
							Panel.color = FadeColor(i, main.selected);
						else
							Panel.color = FadeColor(i, lastunlocked());
						// With M set, panels after main.selected are skipped in this pass and keep
						// only their first-pass image. Slashes are still redrawn for every index.
						if (!M || i <= main.selected)
							Panel.render(T);
						RenderSlashes(T, i, level);
					}

					selectstrip.texture = M ? checktex : selecttex;
					float stripHeight = M ? checktex.Height : selecttex.Height;
					selectstrip.shader = Global.AngRipple;
					selectstrip.height = (int)stripHeight;
					selectstrip.UseTarget = true;
					Global.AngRipple.Parameters["rippleamount"].SetValue(0.05f);
					// scaleY works out to floor(180 / h) + 2 whole tiles, where h is the strip
					// texture height. For example, h = 64 gives floor(2.8125) + 2 = 4 tiles and a
					// clip height of 256, which covers 180 px with room to scroll.
					selectstrip.scaleY = (float)(Math.Floor((180f + stripHeight * 2f) / stripHeight) * stripHeight) / stripHeight;
					selectstrip.clippingRect.Height = (int)(stripHeight * selectstrip.scaleY);
					selectstrip.x = x + 1f;
					selectstrip.y = y;
					selectstrip.origin.Y = 0f;
					selectstrip.x += 7f;
					// The source rectangle moves by a quarter of Scene.t in the negative
					// direction, so the strip appears to slide. The int cast truncates toward
					// zero.
					selectstrip.clippingRect.Y = (int)(Scene.t * -0.25f);
					// dsin and dcos are zeroed before each strip draw because AngRipple is one
					// shared effect, and its parameters keep whatever was last set on it.
					Global.AngRipple.Parameters["dsin"].SetValue(0f);
					Global.AngRipple.Parameters["dcos"].SetValue(0f);
					selectstrip.render(T);

					// The second strip's origin moves to its bottom edge and the strip is placed
					// at x + WIDTH - 24. The first strip sits at x + 8.
					selectstrip.origin.Y = selectstrip.height;
					selectstrip.y = y;
					selectstrip.x = x + Game1.WIDTH - 16f - 1f;
					selectstrip.x -= 7f;
					selectstrip.clippingRect.Y = (int)(Scene.t * -0.25f);
					Global.AngRipple.Parameters["dsin"].SetValue(0f);
					Global.AngRipple.Parameters["dcos"].SetValue(0f);
					selectstrip.render(T);

					for (int i = 0; i < 12; i++)
					{
						// Twelve one-pixel rows at the top and bottom form a vignette. Alpha is
						// 255 - 9 * (i + 1), so the outermost row (i = 0) gets 246 and i = 11 gets
						// 147.
						Color fade = new Color(0, 0, 0, 255 - 9 * (i + 1));
						Primitives2D.FillRectangle(T, Game1.cam.UnCentered + new Vector2(0f, Game1.HEIGHT - i), new Vector2(Game1.WIDTH, 1f), fade);
						Primitives2D.FillRectangle(T, Game1.cam.UnCentered + new Vector2(0f, i), new Vector2(Game1.WIDTH, 1f), fade);
					}

					// menutext is shared by every menu, so its color is reset here before either
					// caption is drawn.
					owner.menutext.color = Color.White;
					if (!M)
					{
						owner.menutext.x = x + Game1.HALFWIDTH;
						owner.menutext.y = y - 1f;
						owner.menutext.alignment = Align.center;
						owner.menutext.text = "Leaderboards: [[special button]]";
						owner.menutext.render(T);
					}
					if (sel != null)
					{
						Primitives2D.FillRectangle(T, new Vector2(x, y + Game1.HEIGHT - 10f), new Vector2(Game1.WIDTH, 16f), new Color(Color.Black, 0.5f));
						owner.menutext.alignment = Align.center;
						owner.menutext.x = x + Game1.WIDTH / 2;
						owner.menutext.y = (float)Math.Floor(y + Game1.HEIGHT - 12f);
						// sel.value is cast to int and used as an index into Global.LevelList, so
						// it must be within that list's range.
						owner.menutext.text = Global.LevelList[(int)sel.value].SubTitle;
						owner.menutext.render(T);
					}
				}

				/// <summary>
				/// Positions the single shared Panel image for slot i using main.children[i] and
				/// CRects[i], sets or clears the outline shader, and returns that child so the
				/// caller can place slashes at it. Panel is reused for every slot, so it has to be
				/// rendered before the next call overwrites it.
				/// </summary>
				Button PlacePanel(int i)
				{
					Button level = main.children[i];
					bool current = M && i == levels;
					Panel.clippingRect = CRects[i];
					Panel.width = CRects[i].Width;
					Panel.height = CRects[i].Height;
					// This is the same 31 px shift (160 - 126 - 3) as the frame, so the panels sit
					// inside the border.
					Panel.x = level.x + 160f - 126f - 3f;
					// Outside check mode each panel starts 320 * (i + 1) * offset below its slot.
					// With offset 1, panel 0 sits 320 px lower and panel 11 sits 3840 px lower. As
					// EnduranceIntro drives offset to 0 they arrive in a stagger.
					Panel.y = level.y + (current ? 0f : !M ? 320 * (i + 1) * offset : 0f);
					if (sel == level)
					{
						// The rainbow outline is shown only while the level list itself has focus.
						// The hue cycles once per unit of owner.t.
						if (Button.Current == main)
						{
							Panel.UseTarget = true;
							Panel.shader = Global.Outline;
							Global.Outline.Parameters["outlinecolor"].SetValue(new Vector4(FP.HSVtoRGB(owner.t * 360f % 360f, 1f, 1f), 1f));
						}
						// The selected panel bobs up to 2 px either way, with the cosine advancing
						// 10 radians per unit of owner.t.
						Panel.y += (float)Math.Cos(owner.t * 10f) * 2f;
					}
					else
					{
						// Unselected panels clear the render target and shader, so the shared
						// Panel does not carry the outline over from the selected slot.
						Panel.UseTarget = false;
						Panel.shader = null;
					}
					return level;
				}

				/// <summary>
				/// Panels up to reached are white, and later ones darken the farther they are. The
				/// blend is max(1, reached) / (i * (i + k)), where k is 12 only when reached is 0.
				/// For example, reached 3 and i 4 give 3/16 ≈ 0.19 toward white, and reached 0 and
				/// i 1 give 1/13. For any reached ≥ 0 the divisor is positive.
				/// </summary>
				static Color FadeColor(int i, int reached)
				{
					if (i > reached)
						return Color.Lerp(Color.Black, Color.White, Math.Max(1, reached) / (float)(i * (i + (reached == 0 ? 12 : 0))));
					return Color.White;
				}

				/// <summary>
				/// Draws one or two crossed strokes over a panel when M is set and i does not
				/// exceed beatlevels. With beatlevels = 2.5, panels 0 and 1 get both strokes, panel
				/// 2 gets only the first, and panel 3 onward get none.
				/// </summary>
				void RenderSlashes(SpriteBatch T, int i, Button level)
				{
					if (!M || i > beatlevels)
						return;
					// Scale alternates between 0.9 on even indices and 1.0 on odd ones.
					slash.scale = 0.9f + i % 2 * 0.1f;
					if (i < beatlevels)
					{
						slash.x = level.x + level.width / 2f + 160f - 126f - 3f;
						slash.y = level.y + level.height / 2f;
						slash.flip(1, 1);
						slash.render(T);
					}
					// The mirrored stroke reuses the position set just above. This condition
					// implies i < beatlevels, so that position was set during this call.
					if (i + 0.5f <= Math.Floor(beatlevels))
					{
						slash.flip(-1, 1);
						slash.render(T);
					}
				}
			}

			/// <summary>
			/// Slides the level-select panels into place. mt grows on each Update, and
			/// levelSelect.offset follows quintOut(mt) from 1 down to 0.
			/// </summary>
			internal sealed class EnduranceIntro
			{
				public MenuScript owner;
				public LevelSelectMenu levelSelect;
				public float mt;
				public SceneEventHandler se;

				public void Update()
				{
					mt += World.Elapsed * LiteScripts.c(30f);
					// offset is 1 when mt is 0 and reaches 0 where quintOut reaches 1. PlacePanel
					// multiplies offset by 320 * (i + 1).
					levelSelect.offset = FP.lerp(1f, 0f, Easing.quintOut(mt));
				}
			}

			/// <summary>
			/// A yes/no overlay drawn over the level list. tt fades it in from Render and blocks
			/// Accept and Decline until it reaches 1.
			/// </summary>
			internal sealed class TutorialPrompt
			{
				public EnduranceIntro slide;
				public LevelSelectMenu levelSelect;
				public MenuScript owner;
				public float tt;
				public Button tutask;

				public void Accept(Button b)
				{
					// Presses made during the fade-in are dropped.
					if (tt >= 1f)
						b.ConfirmChild(b);
				}

				public void Decline(Button b)
				{
					if (tt >= 1f)
					{
						// Decline first moves the cursor to option 1. Only a second press, with
						// option 1 already selected, confirms it.
						if (b.selected == 1)
							b.ConfirmChild(b);
						b.selected = 1;
					}
				}

				public void Close(Button b)
				{
					// Starts the intro slide's scene event, removes the prompt button from the
					// level list's children, and hands both Current and Host back to the level
					// list.
					slide.se.Start();
					levelSelect.main.children.Remove(tutask);
					Button.Current = Button.Host = levelSelect.main;
				}

				public void Render(SpriteBatch T)
				{
					// tt rises by 3 per unit of World.Elapsed and is clamped only on the call
					// after it passes 1, so it can exceed 1 for one frame.
					if (tt > 1f) tt = 1f; else tt += World.Elapsed * 3f;
					Primitives2D.FillRectangle(T, Game1.cam.UnCentered, Game1.RECT, new Color(Color.Black, 0.75f));
					Primitives2D.FillRectangle(T, Game1.cam.UnCentered + new Vector2(0f, Game1.HALFHEIGHT - 32 - levelSelect.offset + 8f), new Vector2(Game1.WIDTH, 64f), new Color(Color.Black, tt * 0.75f));
					owner.menutext.text = "Start Tutorial?";
					owner.menutext.x = levelSelect.x + Game1.WIDTH / 2;
					owner.menutext.y = levelSelect.y + Game1.HALFHEIGHT - 16f - levelSelect.offset;
					owner.menutext.color = new Color(Color.White, tt);
					owner.menutext.render(T);
					owner.menutext.y += 16f;
					int row = 0;
					foreach (Button option in tutask.children)
					{
						owner.menutext.text = option.label;
						// Options are placed 16 px apart, and each Button's Position and size are
						// written back so the highlight below can be placed from them.
						owner.menutext.position = option.Position = new Vector2(levelSelect.x + Game1.HALFWIDTH, levelSelect.y + Game1.HALFHEIGHT + 16 * row - levelSelect.offset);
						owner.menutext.render(T);
						option.width = owner.menutext.width;
						option.height = owner.menutext.height;
						row++;
					}
					// Moves the highlight left by half the selected option's width.
					renderselected(T, tutask.selectedChild(), -new Vector2(tutask.selectedChild().width / 2f, 0f));
				}

				public void Focus() => Button.Focus(tutask);
			}

			internal sealed class CharSelectMenu
			{
				public MenuScript owner;
				public Button main;
				public Button weps;
				public float starty;
				public float _t;

				public void Render(SpriteBatch T)
				{
					owner.mainmenubg.Invoke(T);
					Primitives2D.FillRectangle(T, new Vector2(Game1.HALFWIDTH - 128, 0f), new Vector2(256f, Game1.HEIGHT), Color.Black);
					if (main.children.Count > 0)
						renderselected(T, main.selectedChild(), -new Vector2(main.selectedChild().width / 2f, 41f));
					owner.bigtext.alignment = Align.center;
					owner.bigtext.text = "Select Player";
					owner.bigtext.x = Game1.HALFWIDTH;
					owner.bigtext.y = 8f;
					Primitives2D.FillRectangle(T, new Vector2(0f, owner.bigtext.y - 3f) - new Vector2(0f, 1f), new Vector2(320f, owner.bigtext.height + 6), Color.White);
					Primitives2D.FillRectangle(T, new Vector2(0f, owner.bigtext.y - 3f), new Vector2(320f, owner.bigtext.height + 4), Color.Black);
					owner.bigtext.render(T);

					// starty is blended toward 0 from its own previous value with factor
					// quartOut(_t), so the approach compounds over frames as _t climbs to 1.
					starty = FP.lerp(starty, 0f, Easing.quartOut(_t));
					if (_t < 1f)
						_t += World.Elapsed;
					else
						_t = 1f;

					// Shows two cards, or three when MurkyUnlock is set. The loop indexes
					// main.children up to that count, so the list must hold at least that many.
					int shown = Global.MurkyUnlock ? 3 : 2;
					if (main.children.Count > 0)
					{
						for (int i = 0; i < shown; i++)
						{
							Button card = main.children[i];
							// Each slot is 86 px wide (an 80 px card plus a 6 px gap). With three
							// cards, x comes out at HALFWIDTH - 89, HALFWIDTH - 3 and HALFWIDTH +
							// 83. With two cards, it is HALFWIDTH - 46 and HALFWIDTH + 40.
							card.Position = new Vector2(Game1.HALFWIDTH - (80f * shown + 6f * shown) / 2f + i * 86 + 40f, 40f);
							card.width = CARD.width / 2;
							card.height = 181f;
							CARD.x = card.x;
							// Cards start lower by starty * (i + 1), so the later cards arrive
							// last.
							CARD.y = card.y + starty * (i + 1);
							if (main.selected == i)
							{
								// The selected card bobs only once starty is within 1 px of 0.
								// Until then owner.t is held at 0, so the bob starts from phase
								// zero.
								if (starty <= 1f)
									CARD.y += (float)Math.Sin(owner.t * 6f) * 2f;
								else
									owner.t = 0f;
								CARD.frame = (int)card.value;
								CARD.render(T);
							}
							else
							{
								// Only this branch resets scaleX. The selected card draws with
								// whatever scaleX the shared CARD already carries.
								CARD.scaleX = 1f;
								CARD.frame = (int)card.value;
								CARD.render(T);
							}
						}
					}
				}
			}

			internal sealed class CharButton
			{
				public MenuScript owner;
				public CharSelectMenu playerSelect;
				public int index;

				/// <summary>
				/// Stores the chosen index in Global.CharacterIndex and Proc.value, points the
				/// weapon list's cursor at that character's main weapon index, sets weps.UDLR.X to
				/// -2 and moves focus to weps.
				/// </summary>
				public void Choose(Button b)
				{
					Global.CharacterIndex = index;
					Proc.value = index;
					playerSelect.weps.selected = Global.Characters[Global.CharacterIndex].Main.index;
					playerSelect.weps.UDLR.X = -2f;
					Button.Focus(playerSelect.weps);
				}
			}

			internal sealed class ModeSelectMenu
			{
				public MenuScript owner;
				public bool levelselectlocked;
				public Button main;

				/// <summary>
				/// Does nothing while levelselectlocked is set. Otherwise it sets Global.Mode and
				/// invokes the owner's proxy with MenuState.levelselect.
				/// </summary>
				public void OpenLevelSelect(Button bb)
				{
					if (!levelselectlocked)
					{
						Global.Mode = GameMode.LevelSelect;
						owner.E.Proxy.Invoke(MenuState.levelselect);
					}
				}

				public void Render(SpriteBatch T)
				{
					owner.mainmenubg.Invoke(T);
					Primitives2D.FillRectangle(T, new Vector2(Game1.HALFWIDTH - 64, 0f), new Vector2(128f, Game1.HEIGHT), Color.Black);
					LOGO.x = Game1.HALFWIDTH;
					LOGO.y = 48f;
					LOGO.render(T);
					owner.menutext.render(T);
					// renderselected runs before the loop below refreshes the button sizes, so it
					// uses the sizes stored on the previous frame.
					renderselected(T, main.selectedChild(), -new Vector2(main.selectedChild().width / 2f, 0f));
					foreach (Button b in main.children)
					{
						owner.menutext.alignment = Align.center;
						owner.menutext.text = b.label;
						// Width is measured only while it is still 0 and is kept after that.
						// Height is refreshed every frame.
						if (b.width == 0f)
							b.width = owner.menutext.GetWidth();
						b.height = owner.menutext.height;
						owner.menutext.position = b.Position;
						owner.menutext.render(T);
					}
				}
			}

			internal sealed class MainMenu
			{
				public MenuScript owner;
				public Button main;

				public void Render(SpriteBatch T)
				{
					owner.mainmenubg.Invoke(T);
					Primitives2D.FillRectangle(T, new Vector2(Game1.HALFWIDTH - 64, 0f), new Vector2(128f, Game1.HEIGHT), Color.Black);
					LOGO.x = Game1.HALFWIDTH;
					LOGO.y = 48f;
					LOGO.render(T);
					owner.menutext.render(T);
					renderselected(T, main.selectedChild(), -new Vector2(main.selectedChild().width / 2f, 0f));
					foreach (Button b in main.children)
					{
						owner.menutext.text = b.label;
						b.height = owner.menutext.height;
						owner.menutext.position = b.Position;
						owner.menutext.render(T);
						// Width is read after rendering, so it reflects this label's text.
						b.width = owner.menutext.width;
					}
				}
			}

			internal sealed class GameOverMenu
			{
				public MenuScript owner;
				public string time;
				public string score;
				public Button notif;

				/// <summary>
				/// Opens a notification prompt when Global.Notifs has entries and notifdelay is 0.
				/// A new prompt is made only if none exists or the previous one has lost its
				/// parent, so repeated calls do not stack prompts.
				/// </summary>
				public void CheckNotifs(Button b)
				{
					Queue<string> notifs = Global.Notifs;
					if (notifs != null && notifs.Count > 0 && Global.notifdelay == 0)
					{
						if (notif == null || notif.Parent == null)
						{
							notif = GenerateNotif(owner.menutext, "");
							Button.Focus(notif);
						}
					}
				}

				public void Render(SpriteBatch T)
				{
					Image bg = owner.worldmapbg;
					bg.x = Game1.cam.UnCentered.X;
					bg.y = Game1.cam.UnCentered.Y;
					bg.width = 320;
					bg.height = 180;
					bg.clippingRect.Width = 320;
					bg.clippingRect.Height = 180;
					// The background texture scrolls at a quarter of Scene.t, the same rate as the
					// level-select strips but in the opposite direction.
					bg.clippingRect.Y = (int)(Scene.t * 0.25f);
					bg.render(T);
					Primitives2D.FillRectangle(T, new Vector2(Game1.WIDTH / 2 - 128, 0f), new Vector2(256f, 180f), Color.Black);

					owner.bigtext.alignment = Align.center;
					owner.bigtext.text = "[color=red,wave,font=OldWizard]Gameover![/]";
					owner.bigtext.x = Game1.WIDTH / 2;
					owner.bigtext.y = Game1.HEIGHT / 2 - 64;
					owner.bigtext.render(T);
					deadplayer.render(T);
					deadplayer.x = owner.bigtext.x;
					deadplayer.y = owner.bigtext.y + 64f;

					owner.menutext.color = Color.White;
					owner.menutext.alignment = Align.left;
					owner.menutext.x = 64f;
					// Labels are left-aligned at x 64 and their values right-aligned at x 256 on
					// the same two rows, with the second row one text height lower.
					owner.menutext.y = Game1.HEIGHT / 2 - 8 + 48;
					owner.menutext.text = "Total Time:";
					owner.menutext.render(T);
					owner.menutext.y += owner.menutext.height;
					owner.menutext.text = "Total Score:";
					owner.menutext.render(T);

					owner.menutext.alignment = Align.right;
					owner.menutext.x = 256f;
					owner.menutext.y = Game1.HEIGHT / 2 - 8 + 48;
					owner.menutext.text = time;
					owner.menutext.render(T);
					owner.menutext.y += owner.menutext.height;
					owner.menutext.text = score;
					owner.menutext.render(T);
				}
			}

			internal sealed class ContinueMenu
			{
				public MenuScript owner;
				public Button gameover;

				public void Render(SpriteBatch T)
				{
					owner.menutext.text = "Retry?";
					owner.menutext.x = Game1.WIDTH / 2;
					owner.menutext.y = Game1.HEIGHT / 2 - 32 - 16;
					owner.menutext.render(T);
					owner.menutext.y += 32f;
					owner.menutext.position += new Vector2(0f, 32f);
					int row = 0;
					foreach (Button option in gameover.children)
					{
						owner.menutext.text = option.label;
						// The 16 * row step is added on top of the previous option's position, so
						// three options land at +0, +16 and +48.
						owner.menutext.position += new Vector2(0f, 16 * row);
						option.Position = owner.menutext.position;
						owner.menutext.render(T);
						option.width = owner.menutext.width;
						option.height = owner.menutext.height;
						row++;
					}
					renderselected(T, gameover.selectedChild(), new Vector2(-gameover.selectedChild().width / 2f, 0f));
				}
			}

			internal sealed class OverwriteMenu
			{
				public MenuScript owner;
				public Button gameover;
				public float tt;

				public void Render(SpriteBatch T)
				{
					if (tt > 1f) tt = 1f; else tt += World.Elapsed * 3f;
					// lift raises the whole prompt, backing band, question and options, 56 px
					// above the middle of the screen.
					int lift = 56;
					Primitives2D.FillRectangle(T, Game1.cam.UnCentered + new Vector2(0f, Game1.HALFHEIGHT - 32 - lift), new Vector2(Game1.WIDTH, 64f), new Color(Color.Black, tt * 0.75f));
					owner.menutext.text = "Send this level record to Steam?";
					float camX = Game1.cam.UnCentered.X;
					float camY = Game1.cam.UnCentered.Y;
					owner.menutext.x = camX + Game1.WIDTH / 2;
					owner.menutext.y = camY + Game1.HALFHEIGHT - 16f - lift;
					owner.menutext.color = new Color(Color.White, tt);
					owner.menutext.render(T);
					owner.menutext.y += 16f;
					int row = 0;
					foreach (Button option in gameover.children)
					{
						owner.menutext.text = option.label;
						owner.menutext.position = option.Position = new Vector2(camX + Game1.HALFWIDTH, camY + Game1.HALFHEIGHT + 16 * row - lift);
						owner.menutext.render(T);
						option.width = owner.menutext.width;
						option.height = owner.menutext.height;
						row++;
					}
					// The highlight is drawn only while an option is selected (selected ≥ 0).
					if (gameover.selected >= 0)
						renderselected(T, gameover.selectedChild(), -new Vector2(gameover.selectedChild().width / 2f, 0f));
				}
			}

			internal sealed class ExitMenu
			{
				public MenuScript owner;
				public Button gameover;
				public float tt;

				public void Render(SpriteBatch T)
				{
					if (tt > 1f) tt = 1f; else tt += World.Elapsed * 3f;
					// This 256 px backing is at 0.9 alpha from the first frame, and only the text
					// fades in with tt.
					Primitives2D.FillRectangle(T, Game1.cam.UnCentered + new Vector2(0f, Game1.HALFHEIGHT - 128), new Vector2(Game1.WIDTH, 256f), new Color(Color.Black, 0.9f));
					owner.menutext.text = "Are you sure you want to quit?\\nYou'll have to start over!";
					float camX = Game1.cam.UnCentered.X;
					float camY = Game1.cam.UnCentered.Y;
					owner.menutext.x = camX + Game1.WIDTH / 2;
					owner.menutext.y = camY + Game1.HALFHEIGHT - 32f - 16f;
					owner.menutext.color = new Color(Color.White, tt);
					owner.menutext.render(T);
					int row = 0;
					foreach (Button option in gameover.children)
					{
						owner.menutext.text = option.label;
						owner.menutext.position = option.Position = new Vector2(camX + Game1.HALFWIDTH, camY + 16f + Game1.HALFHEIGHT + 16 * row);
						owner.menutext.render(T);
						option.width = owner.menutext.width;
						option.height = owner.menutext.height;
						row++;
					}
					renderselected(T, gameover.selectedChild(), new Vector2(-gameover.selectedChild().width / 2f, 0f));
				}
			}

			internal sealed partial class BadgeMenu
			{
				public MenuScript owner;
				public int badgeindex;
				public bool[] badgecheck;
				public string[] badgetext;
				public float tt;

				/// <summary>
				/// Each call advances the badge index by one. CloseBadges acts only when the index
				/// is 7.
				/// </summary>
				public void NextBadge(Button b)
				{
					badgeindex++;
				}

				public void CloseBadges(Button b)
				{
					// At index 7, copies Global.Current.Cheevo into Global.CheevCheck.cheevos,
					// clears both Host and Current, and removes the owner's entity from the world.
					if (badgeindex == 7)
					{
						Global.CheevCheck.cheevos = Global.Current.Cheevo;
						Button.Host = null;
						Button.Current = null;
						FP.world.remove(owner.E);
					}
				}
			}
		}
	}
}
