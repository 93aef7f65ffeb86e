/*
 * Holds the state and the draw, input and select callbacks behind several menus: a level panel
 * with character and weapon cards, a ready screen, a weapon picker, a notification pop-up and a
 * leaderboard pop-up. Each class keeps its own timers and advances most of them inside Draw by
 * World.Elapsed, so animation speed follows real time. Draw methods also set position, frame and
 * colour on shared sprites and text objects just before rendering them. PanelButtonState writes
 * the chosen level into PanelsState, and MoveSelection and DrawSelection then act on that level
 * through the shared L button. NotifState and LeaderboardState close the same way: Close sets a
 * flag, and Step detaches the button once tt has fallen to zero or below.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;

namespace NowherePatrol
{
	public partial class LiteScripts : Script
	{
		private sealed partial class PanelsState
		{
			/// <summary>
			/// Draws the level panel each frame: stats for the level in L.value, achievement
			/// badges, then the character and weapon cards with their flip animations, and arrows
			/// on whichever slot selectslot picks.
			/// </summary>
			public void DrawSelection(SpriteBatch T)
			{
				// Re-read every frame so the stats follow whatever level L.value currently holds.
				C = Global.LevelList[(int)L.value];
				Primitives2D.FillRectangle(T, Game1.cam.UnCentered, new Vector2(Game1.WIDTH, Game1.HEIGHT), new Color(Color.Black, 0.75f));
				Primitives2D.FillRectangle(T, Game1.cam.UnCentered + new Vector2(0f, Game1.HEIGHT / 2 - 72f), new Vector2(Game1.WIDTH, 144f), new Color(Color.Black, 0.1f));
				int index = (int)L.value;
				Vector2 pos2 = Game1.cam.UnCentered;
				bigtext.alignment = Align.right;
				menutext.alignment = Align.right;
				bigtext.color = Color.White;
				bigtext.x = pos2.X + (float)Game1.WIDTH - 6f;
				bigtext.y = pos2.Y + 35f;
				bigtext.text = Global.LevelList[index].Name;
				bigtext.render(T);
				menutext.x = pos2.X + (float)Game1.WIDTH - 6f;
				menutext.y = pos2.Y + 21f;
				menutext.text = Global.LevelList[index].SubTitle;
				menutext.render(T);
				menutext.y += 46f;
				menutext.text = Global.addZero(7, C.Score);
				menutext.render(T);
				menutext.y += 20f;
				menutext.text = timestring;
				menutext.render(T);
				menutext.y += 20f;
				menutext.text = String.Format("{0}/{1}", Global.addZero(2, C.wins), Global.addZero(2, C.plays));
				menutext.render(T);
				// Labels go on the same three rows as the values, left-aligned 120 px left of the
				// right-aligned numbers.
				menutext.y = pos2.Y + 21f + 36f;
				menutext.alignment = Align.left;
				menutext.x -= 120f;
				menutext.text = "high score:    ";
				menutext.render(T);
				menutext.y += 20f;
				menutext.text = "lowest time:    ";
				menutext.render(T);
				menutext.y += 20f;
				menutext.text = "wins/plays:    ";
				menutext.render(T);
				menutext.alignment = Align.right;
				float offx2 = pos2.X + 290f;
				float offy2 = pos2.Y + 128f;
				// Tutorial levels show no rank or achievement badges.
				if (C.SubTitle != "tutorial")
				{
					badges.color = Color.White;
					badges.x = offx2;
					badges.y = offy2;
					// Rank 1 gives frame 0 and rank 0 gives frame 11; a rank of 0.5 gives
					// floor(5.5) = 5.
					badges.frame = (int)System.Math.Floor(11f * (1f - FP.clamp(C.Rank, 0f, 1f)));
					badges.render(T);
					int i = 0;
					int p = 0;
					while (p < 4)
					{
						if (C.SubTitle == "finale" && p == 2)
						{
							// Continue
						}
						else
						{
							// Badges step 24 px leftward by i, the count drawn so far, not by p,
							// so the skipped p == 2 on the finale leaves no gap: its three badges
							// sit 24, 48 and 72 px left.
							badges.x = offx2 - 24 * (i + 1);
							i++;
							bool frame = false;
							switch (p)
							{
							case 0:
								frame = C.CheevoScoreAll;
								break;
							case 1:
								frame = C.CheevoTimeAll;
								break;
							case 2:
								frame = C.CheevoBonusAll;
								break;
							case 3:
								frame = C.CheevoComboAll;
								break;
							}
							// Frames 12–15 are the base badges and 20–23 their variants when the
							// matching "All" flag is set; for example p = 1 with CheevoTimeAll
							// gives 21.
							badges.frame = p + 12 + (frame ? 8 : 0);
							badges.render(T);
						}
						p++;
					}
					i = 0;
					p = 0;
					// Second pass over the same positions draws frames 16–19 on top, only where
					// the matching flag is set.
					while (p < 4)
					{
						if (C.SubTitle == "finale" && p == 2)
						{
							// Continue
						}
						else
						{
							badges.x = offx2 - 24 * (i + 1);
							i++;
							bool frame2 = false;
							switch (p)
							{
							case 0:
								frame2 = C.CheevoScore;
								break;
							case 1:
								frame2 = C.CheevoTime;
								break;
							case 2:
								frame2 = C.CheevoBonus;
								break;
							case 3:
								frame2 = C.CheevoCombo;
								break;
							}
							badges.frame = p + 16;
							if (frame2)
							{
								badges.render(T);
							}
						}
						p++;
					}
				}
				CARD.x = pos2.X + 12f + (float)(CARD.width / 2);
				float offx = CARD.x;
				CARD.y = pos2.Y + 29f;
				CARD.color = Color.White;
				// The flip follows cos(t): circOut(|cos t|) drives the width and the sign of cos t
				// mirrors the card, so it narrows, turns over and widens again. Frame 3 is drawn
				// first with the opposite scale, then the chosen frame is drawn with this scale
				// below.
				float dx = (float)System.Math.Cos((double)t);
				float revsign = FP.sign(dx);
				float coolrats = Easing.circOut((float)System.Math.Abs(dx));
				// Gentle bob: sin ranges over ±1, so the card moves between 4 px up and its rest
				// position.
				CARD.y += (float)System.Math.Sin((double)(t * 0.6f)) * 2f - 2f;
				if (t < 6f)
				{
					CARD.frame = 3;
					CARD.scaleX = -coolrats * revsign;
					CARD.render(T);
					CARD.scaleX = coolrats * revsign;
					// The character shown switches to the new choice once t reaches 3, partway
					// through the flip.
					if (t >= 3f)
					{
						selectedcharacter = nextselected;
						// A character is locked if it has no Played flag on this level; level 0 is
						// never locked.
						locked = !Global.LevelList[(int)L.value].Cheevos[nextselected].HasFlag(Cheevo.Played) && L.value != 0f;
					}
				}
				else
				{
					// Any t of 6 or more ends the flip. PanelButtonState sets t to 100 so a fresh
					// level shows the card flat at once.
					CARD.scaleX = 1f;
				}
				CARD.frame = selectedcharacter + (locked ? 4 : 0);
				// At 15 per second the 6-unit flip window lasts 0.4 s.
				t += World.Elapsed * 15f;
				CARD.render(T);
				// L is one button reused for both slots: its bounds are set to the character card
				// here for the arrows, then overwritten with the weapon card's bounds further
				// down.
				L.width = CARD.width;
				L.height = CARD.height;
				L.Position = new Vector2(offx + 4f, pos2.Y + 29f + CARD.height / 2 - 4f);
				if (selectslot == 0)
				{
					selectionarrows(T, L, new Vector2((float)(-(float)(CARD.width / 2)), 0f), true);
				}
				WARD.x = pos2.X + 12f + CARD.width + WARD.width / 2 + 2f;
				float offx3 = WARD.x;
				WARD.y = pos2.Y + 29f;
				WARD.color = Color.White;
				dx = (float)System.Math.Cos((double)wt);
				revsign = FP.sign(dx);
				coolrats = Easing.circOut((float)System.Math.Abs(dx));
				WARD.y += (float)System.Math.Sin((double)(wt * 0.6f)) * 2f - 2f;
				if (wt < 6f)
				{
					WARD.frame = 7;
					WARD.scaleX = -coolrats * revsign;
					WARD.render(T);
					WARD.scaleX = coolrats * revsign;
					if (wt >= 3f)
					{
						selectedwep = nextwep;
					}
				}
				else
				{
					WARD.scaleX = 1f;
				}
				// A locked weapon shows frame 8 instead of its own, and its lock notice is drawn
				// below.
				if (lockedwep(selectedwep))
				{
					WARD.frame = 8;
				}
				else
					WARD.frame = selectedwep;
				wt += World.Elapsed * 15f;
				WARD.render(T);
				if (lockedwep(selectedwep))
				{
					lockedwep(T, menutext, Game1.cam.UnCentered.X, Game1.cam.UnCentered.Y + Game1.HALFHEIGHT, selectedwep);
				}
				L.width = WARD.width;
				L.height = WARD.height;
				L.Position = new Vector2(offx3, pos2.Y + 29f + WARD.height / 2 - 4f);
				if (selectslot == 1)
				{
					selectionarrows(T, L, new Vector2((float)(-(float)(WARD.width / 2)), 0f), true);
				}
			}

			/// <summary>
			/// Handles directional input on the level panel: horizontal input switches between the
			/// character and weapon slots, and vertical input steps the choice in the current slot
			/// and restarts that card's flip. Always returns 0.
			/// </summary>
			public int MoveSelection(Vector2 dir)
			{
				// Levels 9 and above have no weapon choice, so horizontal input only stops the
				// select sound there.
				if (L.value < 9f)
				{
					selectslot += (int)dir.X;
					selectslot = FP.mod(selectslot, 2);
				}
				else
				{
					if (dir.X != 0f)
						Button.SoundSelectStop();
				}
				if (selectslot == 1 && (dir.Y != 0f) && L.value < 9f)
				{
					// Resetting wt restarts the flip; selectedwep keeps the old weapon until the
					// flip reaches wt = 3 in DrawSelection.
					wt = 0f;
					selectedwep = nextwep;
					nextwep += (int)dir.Y;
					nextwep = FP.mod(nextwep, amount);
					oldwep = nextwep;
					Global.WeaponIndex = nextwep;
				}
				if (selectslot == 0 && (dir.Y != 0f))
				{
					// Computed from nextselected before it advances, so it matches the face still
					// shown; DrawSelection recomputes it for the new character at mid-flip.
					locked = !Global.LevelList[(int)L.value].Cheevos[nextselected].HasFlag(Cheevo.Played) && L.value != 0f;
					t = 0f;
					selectedcharacter = nextselected;
					nextselected += (int)dir.Y;
					// Two characters are available, or three once MurkyUnlock is set.
					nextselected = FP.mod(nextselected, (Global.MurkyUnlock ? 3 : 2));
					Global.CharacterIndex = nextselected;
					timestring = LevelRecord.TimeString(Global.LevelList[(int)L.value].Time);
				}
				return 0;
			}
		}

		private sealed class PanelButtonState
		{
			public PanelsState menu;
			public int index;

			/// <summary>
			/// Opens the panel for this button's level, but only if M is false and the level is
			/// unlocked. The new level's stats show without a card flip.
			/// </summary>
			public void Select(Button b)
			{
				if (!menu.M)
				{
					if (levelunlocked(index))
					{
						menu.L.value = (float)index;
						Global.CurrentLevelIndex = index;
						// Values of 6 or more skip the flip branches in DrawSelection, so both
						// cards appear flat at once.
						menu.t = 100f;
						menu.wt = 100f;
						// Levels 9 and up fix weapon 6 and the character slot, in line with
						// MoveSelection ignoring the weapon slot there.
						if (index >= 9)
						{
							menu.selectedwep = 6;
							menu.nextwep = 6;
							menu.selectslot = 0;
						}
						else
						{
							menu.selectedwep = menu.nextwep = menu.oldwep;
						}
						menu.timestring = LevelRecord.TimeString(Global.LevelList[index].Time);
						Global.CharacterIndex = menu.nextselected;
						menu.selectedcharacter = menu.nextselected;
						menu.locked = !Global.LevelList[(int)menu.L.value].Cheevos[menu.nextselected].HasFlag(Cheevo.Played) && menu.L.value != 0f;
						Button.Focus(menu.L);
					}
				}
			}
		}

		private sealed class ProceedState
		{
			public float ct;
			public Button proceed;
			public float pt;
			public SpriteText menutext;

			/// <summary>
			/// In level-select mode, counts a play, saves, and loads the level's first room. In
			/// endurance mode, it resets to level 0 and heads to the cutscenes level with the
			/// level-select menu queued. Button.Current is cleared either way.
			/// </summary>
			public void Confirm(Button b)
			{
				if (Global.Mode == GameMode.LevelSelect)
				{
					ct = 0f;
					Level current = Global.Current;
					current.plays++;
					Global.SaveLevel();
					Scene.GotoLevel(Global.LevelList[Global.CurrentLevelIndex].InitRoom);
					Button.Current = null;
				}
				if (Global.Mode == GameMode.Endurance)
				{
					ct = 0f;
					Global.CurrentLevelIndex = 0;
					Global.MenuIndex = MenuState.levelselect;
					Scene.GotoLevel("cutscenes");
					Button.Current = null;
				}
			}

			public void Reset()
			{
				pt = 0f;
			}

			/// <summary>
			/// Leaves the selection where it is: only stops the select sound and returns the
			/// current index.
			/// </summary>
			public int Navigate(Vector2 v)
			{
				Button.SoundSelectStop();
				return proceed.selected;
			}

			public void Draw(SpriteBatch T)
			{
				// A ct of -1 freezes the strip's closing motion below.
				if (ct != -1f)
					ct += World.Elapsed * 2f;
				// Fades in over 0.2 s (5 per second), then holds at 1.
				if (pt < 1f)
					pt += World.Elapsed * 5f;
				else
					pt = 1f;
				Color color2 = new Color(Color.White, pt);
				float a = 1f;
				float offx2 = Game1.cam.UnCentered.X;
				float offside2 = Game1.cam.UnCentered.Y + Game1.HALFHEIGHT - 28f;
				Primitives2D.FillRectangle(T, Game1.cam.UnCentered, new Vector2(Game1.WIDTH, Game1.HEIGHT), new Color(Color.Black, pt * 0.75f));
				Primitives2D.FillRectangle(T, new Vector2(offx2, offside2), new Vector2(320f, 56f), new Color(Color.Black, 0.8f * pt));
				Vector2 pos2 = new Vector2(0f + offx2, offside2);
				PLAYERSPRITE.x = -4f + offx2;
				PLAYERSPRITE.y = offside2 - 4f;
				PLAYERSPRITE.color = new Color(Color.White, pt);
				PLAYERSPRITE.frame = (int)proceed.value;
				PLAYERSPRITE.render(T);
				for (int l = 0; l < 3; l++)
				{
					// The first row is the chosen weapon's item name; the next two come from
					// WeaponInfo for the character in proceed.value.
					string s = (l == 0) ? Global.Items[Global.WeaponIndex].name : WeaponInfo[(int)proceed.value, l];
					menutext.alignment = Align.right;
					menutext.text = s;
					menutext.x = Game1.WIDTH - 10 + offx2;
					menutext.y = pos2.Y + 4f + 17 * l;
					menutext.render(T);
				}
				menutext.alignment = Align.center;
				KEY.color = new Color(Color.White, pt);
				KEY.x = pos2.X + 54f;
				KEY.y = pos2.Y + 2f;
				KEY.frame = 0;
				KEY.render(T);
				int offset2 = 40;
				KEY.x = pos2.X + 54f;
				KEY.y = pos2.Y + 2f + 18f;
				KEY.frame = 1;
				KEY.render(T);
				KEY.x = pos2.X + 54f;
				KEY.y = pos2.Y + 2f + 32f + 4f;
				KEY.frame = 0;
				KEY.render(T);
				KEY.x = pos2.X + 54f + 16f + 2f;
				KEY.y = pos2.Y + 2f + 32f + 4f;
				KEY.frame = 1;
				KEY.render(T);
				float readystripwidth = (float)readystrip.texture.Width;
				float cd = 2.5f;
				readystrip.shader = Global.AngRipple;
				readystrip.UseTarget = true;
				float extra = (ct != -1f) ? ct : 0f;
				Global.AngRipple.Parameters["dcos"].SetValue(0f);
				Global.AngRipple.Parameters["dsin"].SetValue(0f);
				Global.AngRipple.Parameters["rippleamount"].SetValue(0.025f);
				readystrip.color = new Color(Color.White, pt);
				// Rounds the width to whole tiles: with a 64 px texture, floor((320+64+64)/64) =
				// 7, so scaleX is 7 and the clip width is 448.
				readystrip.scaleX = (float)(System.Math.Floor((320f + readystripwidth + 64f) / readystripwidth) * (double)readystripwidth) / readystripwidth;
				readystrip.clippingRect.Width = (int)(readystripwidth * readystrip.scaleX);
				readystrip.scaleY = 1f;
				readystrip.x = offx2 - 32f;
				// As pt rises, this strip slides from 8 px above the panel top to the panel's
				// bottom edge, hanging below it; as ct grows it moves 16 px per unit back up over
				// the panel.
				readystrip.y = offside2 + 56f - extra * 16f - 64f * (1f - pt);
				readystrip.origin.Y = 0f;
				// The two strips scroll their clip windows in opposite directions, and the ripple
				// time is mirrored to match.
				float toff = Scene.t * -0.5f;
				readystrip.clippingRect.X = (int)toff;
				Global.AngRipple.Parameters["time"].SetValue(toff * 0.25f);
				readystrip.render(T);
				readystrip.origin.Y = readystrip.height;
				readystrip.y = offside2 + extra * 16f + 64f * (1f - pt);
				Global.AngRipple.Parameters["time"].SetValue(-toff * 0.25f);
				readystrip.clippingRect.X = (int)(-toff);
				readystrip.render(T);
			}
		}

		private sealed class WeaponsState
		{
			public float ct;
			public int amount;
			public Button proceed;
			public float pt;
			public float offset;
			public float scroll;
			public float t;
			public SpriteText bigtext;
			public SpriteText menutext;

			public void ResetTimer(Button b)
			{
				t = 0f;
			}

			public void Tick(Button b)
			{
				t += 1f;
			}

			public void Draw(SpriteBatch T)
			{
				// UDLR.X is used as a flag: -2 restarts the fade-in and switches to -1, and the
				// fade only advances while it is -1.
				if (proceed.UDLR.X == -2f)
				{
					pt = 0f;
					proceed.UDLR.X = -1f;
				}
				offset = proceed.selected;
				// Eases 10% per frame toward the selected card's offset, clamped to a range. With
				// 8 weapons 64 px wide, the range is 102 to 512-177 = 335; with exactly 4 weapons
				// both bounds are 128, so the row does not scroll.
				scroll = FP.lerp(scroll, FP.clamp(offset * (float)WARD.width, (float)((amount == 4) ? 128 : 102), (float)((amount == 4) ? 128 : (WARD.width * amount - 128 - 1 - 32 - 16))), 0.1f);
				if (ct != -1f)
					ct += World.Elapsed * 2f;
				if (proceed.UDLR.X == -1f)
				{
					if (pt < 1f)
						pt += World.Elapsed * 5f;
					else
						pt = 1f;
				}
				Color color2 = new Color(Color.White, pt);
				float a = 1f;
				float offx2 = Game1.cam.UnCentered.X;
				float offside2 = Game1.cam.UnCentered.Y + Game1.HALFHEIGHT;
				float offy2 = Game1.cam.UnCentered.Y;
				Primitives2D.FillRectangle(T, Game1.cam.UnCentered, new Vector2(Game1.WIDTH, Game1.HEIGHT), new Color(Color.Black, pt * 0.75f));
				Primitives2D.FillRectangle(T, new Vector2(offx2, offside2), new Vector2(320f, 56f), new Color(Color.Black, 0.8f * pt));
				bigtext.alignment = Align.center;
				bigtext.text = "Select Weapon";
				bigtext.x = Game1.HALFWIDTH;
				bigtext.y = 8f;
				Primitives2D.FillRectangle(T, new Vector2(0f, bigtext.y - 3f) - new Vector2(0f, 1f), new Vector2(320f, bigtext.height + 6), Color.White);
				Primitives2D.FillRectangle(T, new Vector2(0f, bigtext.y - 3f), new Vector2(320f, bigtext.height + 4), Color.Black);
				bigtext.render(T);
				Vector2 pos2 = new Vector2(0f + offx2, offside2);
				WARD.color = new Color(Color.White, pt);
				float order = (float)WARD.width + 2;
				for (int l = 0; l < amount; l++)
				{
					// Only the selected card bobs, by up to 4 px, driven by t, which Tick advances
					// by 1 per call rather than by elapsed time.
					float ex = (float)System.Math.Cos((double)(t * 0.1f)) * 4f;
					// Cards are spaced one width plus 2 px apart in a row centred on the screen
					// and shifted left by scroll.
					WARD.x = offx2 + Game1.HALFWIDTH - order * (float)amount / 2f + order * (float)l - scroll + Game1.HALFWIDTH;
					WARD.y = offside2 - WARD.height / 2 + 14f;
					if (proceed.selected == l)
						WARD.y += ex;
					WARD.frame = l;
					if (lockedwep(l))
					{
						WARD.frame = 8;
					}
					WARD.render(T);
					// Each child button's hit box is moved to follow its card every frame: half
					// the card's width, twice its height, offset 12 px left and 64 px up.
					proceed.children[l].width = WARD.width / 2;
					proceed.children[l].height = WARD.height * 2;
					proceed.children[l].x = WARD.x - 12f;
					proceed.children[l].y = WARD.y - 64f;
				}
				if (lockedwep(proceed.selected))
				{
					lockedwep(T, menutext, offx2, offside2, proceed.selected);
				}
			}
		}

		private sealed class WeaponButtonState
		{
			public WeaponsState menu;
			public int index;

			/// <summary>
			/// Stores the weapon globally and moves focus to Proc.
			/// </summary>
			public void Select(Button b)
			{
				Global.WeaponIndex = index;
				Button.Focus(Proc);
			}
		}

		private sealed class NotifState
		{
			public Button gameover;
			public bool close;
			public float tt;
			public string msg;
			public SpriteText menutext;

			public void Close(Button b)
			{
				close = true;
			}

			/// <summary>
			/// Once the fade-out has finished, leaves the pop-up and detaches it from its parent.
			/// GoBack runs first, while b.Parent is still set.
			/// </summary>
			public void Step(Button b)
			{
				if (tt <= 0f && close)
				{
					Button.GoBack(b);
					b.Parent.children.Remove(b);
					b.Parent = null;
					// Draw leaves the shared text at alpha tt, so its colour is restored for other
					// menus.
					menutext.color = Color.White;
				}
			}

			public int Navigate(Vector2 v)
			{
				Button.SoundSelectStop();
				return gameover.selected;
			}

			public void Draw(SpriteBatch T)
			{
				// While open, tt rises at 2 per second up to 1; after Close it falls at the same
				// rate until Step removes the pop-up.
				if (close == false)
				{
					if (tt >= 1f)
						tt = 1f;
					else
						tt += World.Elapsed * 2f;
				}
				else
				{
					tt -= World.Elapsed * 2f;
				}
				int d = 0;
				menutext.text = msg;
				int width = menutext.GetWidth();
				int height = menutext.height;
				// A full-width band as tall as the message, centred on the screen, behind the
				// text.
				Primitives2D.FillRectangle(T, Game1.cam.UnCentered + new Vector2(0f, (float)(Game1.HALFHEIGHT - height / 2 - d)), new Vector2(Game1.WIDTH, height), new Color(Color.Black, tt * 0.75f));
				float offx2 = Game1.cam.UnCentered.X;
				float offside2 = Game1.cam.UnCentered.Y;
				menutext.alignment = Align.center;
				menutext.x = offx2 + Game1.WIDTH / 2;
				menutext.y = offside2 + Game1.HALFHEIGHT - d - menutext.height / 2;
				menutext.color = new Color(Color.White, tt);
				menutext.render(T);
			}
		}

		private sealed partial class LeaderboardState
		{
			public Button main;
			public bool close;
			public List<LBRecord> Record;
			public int selectedboard;
			public int sort;
			public string label;
			public Action setboard;
			public float tt;
			public SpriteText menutext;
			public int level;

			public void SetBoard()
			{
				// The pop-up is reused across levels: the level comes from main.value, which the
				// level select sets before it opens the pop-up (and so before this runs).
				level = (int)main.value;
				// Record is reassigned only for the two local boards; on the global boards it
				// still refers to the last local list.
				if (selectedboard <= 1)
				{
					Record = Global.LevelList[level].Record;
				}
				switch (selectedboard)
				{
				case 0:
					label = "local score";
					// A sort of -1 passes true for the reverse-order flag.
					Level.SortScore(Record, sort == -1);
					break;
				case 1:
					label = "local time";
					Level.SortTime(Record, sort == -1);
					break;
				case 3:
					label = "global time";
					// Global boards are requested only when the level's cached list is empty.
					if (Global.LevelList[level].GlobalRecordTime.Count <= 0)
						Game1.cheevohandler.GetLeaderBoards(level, true);
					break;
				case 2:
					label = "global score";
					if (Global.LevelList[level].GlobalRecordScore.Count <= 0)
						Game1.cheevohandler.GetLeaderBoards(level, false);
					break;
				}
			}

			public void ConfirmGlobal(Button b)
			{
				// Passes confirm to the child only on the global boards, 2 and 3.
				if (selectedboard > 1)
					b.ConfirmChild(b);
			}

			public void Close(Button b)
			{
				close = true;
			}

			public void ClearRecords(Button b)
			{
				// Empties the list Record points to, then rebuilds the board through setboard.
				Record.Clear();
				setboard();
			}

			public void Step(Button b)
			{
				if (tt <= 0f && close)
				{
					Button.GoBack(b);
					b.Parent.children.Remove(b);
					b.Parent = null;
					menutext.color = Color.White;
				}
			}

			/// <summary>
			/// On row 0, horizontal input cycles the four boards. On other rows it flips the sort
			/// order, for local boards only. Vertical input moves the row.
			/// </summary>
			public int Navigate(Vector2 d)
			{
				if (d.X != 0f)
				{
					if (main.selected == 0)
					{
						selectedboard += (int)d.X;
						selectedboard = FP.mod(selectedboard, 4);
						setboard();
					}
					else
					{
						if (selectedboard <= 1)
						{
							// Toggles between 1 and -1; a sort of 0 would stay 0.
							sort *= -1;
							setboard();
						}
					}
				}
				if (d.Y != 0f)
				{
					// The row index is not clamped here.
					main.selected += (int)d.Y;
				}
				return main.selected;
			}

			public void Open()
			{
				// Resets the close flag and fade timer so a reused pop-up starts again from
				// transparent.
				close = false;
				tt = 0f;
			}

			public void Refresh()
			{
				setboard();
			}
		}
	}
}
