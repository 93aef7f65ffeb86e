/*
 * Draws a knight built from separate head, leg and hand images and provides the step callbacks
 * that drive its moves. Render runs each frame while the entity is visible. It places every part
 * relative to Owner.E, mirrors the parts by dir, tilts them by speed, and draws them back to
 * front. The other methods change fields that all of them share on the owning KnightFight,
 * including bt, state, shield_state, shieldangle, ShieldOffset, headang, spawnoffset and
 * spawnalpha. A move usually starts with a Begin or Reset call that sets state to "other", zeroes
 * bt and records startX. Its Step calls then advance bt and interpolate from those saved values,
 * and an End or Release call sets state back to "moving".
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.graphics;
using NowherePatrol.Entities;

namespace NowherePatrol
{
	public partial class EntityScripts : Script
	{
		private sealed partial class KnightFight
		{
			public void Render(SpriteBatch T)
			{
				if (this.E.visible)
				{
					float x = this.spawnoffset.X;
					float y = this.spawnoffset.Y;
					// The four picks swap with facing: when dir is 1, image is legBack and image4
					// is legFront, and otherwise the reverse. image4 is always drawn first, so the
					// leg drawn behind changes sides when the knight turns.
					Image image = (this.dir == 1f) ? this.legBack : this.legFront;
					Image image2 = (this.dir == 1f) ? this.handBack : this.handFront;
					Image image3 = (this.dir == 1f) ? this.handFront : this.handBack;
					Image image4 = (this.dir == 1f) ? this.legFront : this.legBack;
					// The head, both legs and image3 are flipped by -dir, while image2 is flipped
					// by +dir, the opposite way from the other parts.
					this.head.flip(-(int)this.dir, 1);
					image.flip(-(int)this.dir, 1);
					image4.flip(-(int)this.dir, 1);
					image2.flip((int)this.dir, 1);
					image3.flip(-(int)this.dir, 1);
					this.head.shader = this.E.shader;
					this.head.x = this.E.x + this.head.origin.X;
					this.head.y = this.E.y + this.head.origin.Y;
					// The head jitters by a random FP.randrange amount each frame while
					// spawnoffset is non-zero. The range is 4 while spawnalpha is not 1 and 2 once
					// the knight is fully shown.
					if (this.spawnoffset != Vector2.Zero)
					{
						if (this.spawnalpha != 1f)
						{
							this.head.x += FP.randrange(4u, true);
							this.head.y += FP.randrange(4u, true);
						}
						else
						{
							this.head.x += FP.randrange(2u, true);
							this.head.y += FP.randrange(2u, true);
						}
					}
					this.head.color = new Color(Color.White, this.spawnalpha);
					// The two legs sit 16 ahead of and 20 behind the head origin along dir. With
					// dir = 1, image is at E.x + origin.X + 16 and image4 is at E.x + origin.X -
					// 20. The spawnoffset lines that follow then push them x further apart and y
					// lower.
					image.x = this.E.x + this.head.origin.X + this.dir * 16f;
					image.y = this.E.y + this.head.origin.Y;
					image4.x = this.E.x + this.head.origin.X - this.dir * 20f;
					image4.y = this.E.y + this.head.origin.Y;
					image.x -= x;
					image.y += y;
					image4.x += x;
					image4.y += y;
					// Multiplying by -0.017453292 turns degrees into radians with the sign
					// flipped. At spd.X = 0.5, image tilts by 0.5 * -16 * -0.01745 ≈ 0.14 rad
					// minus legoffset, and image4 tilts the same amount the other way.
					image.angle = this.E.spd.X * -16f * -0.017453292f - this.legoffset;
					image4.angle = this.E.spd.X * 16f * -0.017453292f + this.legoffset;
					this.head.angle = this.E.spd.X * -4f * -0.017453292f + this.headang - this.legoffset / 4f;
					// The head tilts by ydif times 4 degrees only while the knight is still fading
					// in.
					if (this.spawnalpha < 1f)
					{
						this.head.angle += this.ydif * -0.017453292f * 4f;
					}
					// This branch also runs for every negative speed, because it only checks spd.X
					// < 0.5. It adds 4 degrees of head tilt per whole unit of pdif.X / 2 and 8
					// degrees per floored unit of pdif.Y, applied with opposite signs to the two
					// legs.
					if (this.E.spd.X < 0.5f)
					{
						this.head.angle += (float)Math.Floor((double)(this.pdif.X / 2f)) * -4f * -0.017453292f;
						image.angle += (float)Math.Floor((double)this.pdif.Y) * -8f * -0.017453292f;
						image4.angle -= (float)Math.Floor((double)this.pdif.Y) * -8f * -0.017453292f;
					}
					// While the shield is locked, image2 is set directly on a circle of radius 24
					// around swordgraphic at angle shieldangle - 45, mirrored by dir. For example,
					// shieldangle 45 gives num2 = 0, sin 0 and cos 1, so the hand lands 24 below
					// swordgraphic in y.
					if (this.shield_state == "locked")
					{
						float num = 24f;
						float num2 = this.shieldangle - 45f;
						image2.angle = -num2 * -0.017453292f * -this.dir;
						image2.x = this.swordgraphic.x + (float)Math.Sin((double)(num2 * -this.dir * -0.017453292f)) * num;
						image2.y = this.swordgraphic.y + (float)Math.Cos((double)(num2 * -this.dir * -0.017453292f)) * num;
					}
					else
					{
						// When not locked, the hand eases toward head + dir * 28, head.y - 8,
						// covering a quarter of the gap per frame. Its angle eases toward -13
						// degrees, covering a tenth of the gap per frame. Each frame starts from
						// the previous frame's values, so the motion carries over between frames.
						float num3 = 24f;
						float num4 = -13f;
						image2.angle = FP.LerpAngle(image2.angle, -num4 * -0.017453292f * -this.dir, 0.1f);
						image2.x = FP.lerp(image2.x, this.head.x + this.dir * 28f, 0.25f);
						image2.y = FP.lerp(image2.y, this.head.y - 8f, 0.25f);
					}
					image3.angle = this.E.spd.X * -8f * -0.017453292f;
					image3.x = this.head.x - this.dir * 36f;
					image3.y = this.head.y - 12f;
					image2.origin.X = 16f;
					image3.origin.X = 16f;
					image2.x -= x;
					image2.y -= y;
					image3.x += x;
					image3.y -= y;
					// The draw order is back leg, front leg, back hand, then head. image4's shader
					// is cleared after it is drawn, and image gets the ColFlash shader with
					// FlashCol set to black. image2 is not drawn here; it is handed to frontlayer
					// one layer above the blade.
					image4.render(T);
					image.shader = Global.ColFlash;
					Global.ColFlash.Parameters["FlashCol"].SetValue(Color.Black.ToVector3());
					image4.shader = null;
					image.render(T);
					image3.render(T);
					this.head.render(T);
					this.frontlayer.graphic = image2;
					this.frontlayer.layer = this.blade.layer + 1;
					// The charge circle is drawn before its position, scale and visibility are
					// refreshed, so each draw uses the previous frame's values. Scale is 0.5 plus
					// FP.rand(50) hundredths, and the circle is visible only when Scene.t is a
					// multiple of 3.
					if (this.charge == 1)
					{
						this.chargecircle.render(T);
					}
					// The shot warning at the blade centre is issued every visible frame using
					// shotcharge, whatever the value of charge.
					Scene.ShotWarn(this.blade.Center, this.shotcharge, 1.5f, T);
					this.chargecircle.x = this.blade.cX;
					this.chargecircle.y = this.blade.cY;
					this.chargecircle.scale = 0.5f + (float)FP.rand(50u) * 0.01f;
					this.chargecircle.visible = (Scene.t % 3 == 0);
				}
			}

			/// <summary>
			/// Queues a call that invokes Global.TestEnt.Proxy with 0 after a 0.25 delay through
			/// Alarm.
			/// </summary>
			private static void ScheduleTestInvoke()
			{
				Alarm.add(delegate
				{
					Global.TestEnt.Proxy.Invoke((object)0);
				}, 0.25f);
			}

			/// <summary>
			/// Starts a 3 by 3 screen shake whose third component is chargemax, and sets
			/// Global.WhiteFlash.
			/// </summary>
			private static void FlashShake()
			{
				Scene.DoShake = new Vector3(3f, 3f, EntityScripts.chargemax);
				Global.WhiteFlash = new Vector2(1f, 0.05f);
			}

			/// <summary>
			/// Holds the step callbacks shared by the knight's moves. Bits in flags select
			/// variants: 8 and 1024 are read by JumpMove, and 2048 and 4096 are read by FireSlash
			/// and SlashWindupStep.
			/// </summary>
			internal sealed class KnightAttack
			{
				/// <summary>
				/// Every method below dereferences Owner, so it must be assigned before any
				/// callback runs.
				/// </summary>
				public KnightFight Owner;

				public int flags;

				public void BeginJump()
				{
					this.Owner.state = "other";
				}

				/// <summary>
				/// bt grows by 4 times World.Elapsed, and the upward push shrinks from 3.5 toward 0
				/// as bt nears 1. At bt = 0.5, this call subtracts 1.75 from spd.Y. onGround is
				/// cleared on every call. bt must already be zeroed, which JumpMove.Launch does.
				/// </summary>
				public void JumpRise()
				{
					this.Owner.bt += World.Elapsed * 4f;
					ref Vector2 spd = ref this.Owner.E.spd;
					float y = spd.Y;
					spd.Y = y - FP.lerp(3.5f, 0f, this.Owner.bt);
					this.Owner.E.onGround = false;
				}

				/// <summary>
				/// Moves the entity to levelHeight + 32 above y = 0.
				/// </summary>
				public void JumpAboveScreen()
				{
					this.Owner.E.y = (float)(-(float)this.Owner.E.levelHeight - 32);
				}

				/// <summary>
				/// Records startX, which JumpMove.Glide interpolates from, so this must run before
				/// the glide.
				/// </summary>
				public void JumpReset()
				{
					this.Owner.bt = 0f;
					this.Owner.E.startX = this.Owner.E.x;
				}

				public void JumpFall()
				{
					ref Vector2 spd = ref this.Owner.E.spd;
					float y = spd.Y;
					spd.Y = y + 3f;
				}

				/// <summary>
				/// On landing, a shockwave bullet and the heavy impact sound only happen when
				/// updatehp is set. The ShockDust object keeps the landing position so alarms can
				/// emit more dust later.
				/// </summary>
				public void JumpLand()
				{
					ShockDust dust = new ShockDust();
					dust.Attack = this;
					dust.Owner = this.Owner;
					Scene.DoShake = new Vector3(3f, 3f, 10f);
					if (this.Owner.updatehp)
					{
						Sound.impactheavy.Play();
						FP.world.add(this.Owner.a = new Bullet(this.Owner.E.x + this.Owner.ShotPoint.X, this.Owner.E.y + this.Owner.ShotPoint.Y, null, "knight_shockwave"));
						this.Owner.a.PARENT = this.Owner.E;
						this.Owner.a.index = (int)this.Owner.dir;
						// n holds the vertical distance from the shot point down to the "ground"
						// entity.
						this.Owner.a.n = this.Owner.E.y + this.Owner.ShotPoint.Y - FP.GetEntity("ground").y;
						if ((Global.difficulty == Difficulty.hard))
						{
							float y = FP.GetEntity("ground").y;
							// num is the negated sign of the player's side, so the three stakes
							// appear on the side away from the player. For a player on the right,
							// num = -1 and the stakes go at cX - 32, -64 and -80.
							float num = -FP.sign(this.Owner.p.x - (this.Owner.E.x + (float)(this.Owner.E.levelWidth / 2)));
							EntityScripts.SpawnStake(this.Owner.E.cX + 32f * num, y, FP.LerpAngle(90f * num - 90f, 90f, 1f), "heartflame");
							EntityScripts.SpawnStake(this.Owner.E.cX + 64f * num, y, FP.LerpAngle(90f * num - 90f, 90f, 0.8f), "heartflame");
							EntityScripts.SpawnStake(this.Owner.E.cX + 80f * num, y + 16f, FP.LerpAngle(90f * num - 90f, 90f, 0.6f), "heartflame");
						}
					}
					// Faces the player by comparing p.x with the entity's centre, x + levelWidth /
					// 2. The division is integer division before the float cast, so a width of 33
					// gives 16.
					this.Owner.dir = FP.sign(this.Owner.p.x - (this.Owner.E.x + (float)(this.Owner.E.levelWidth / 2)));
					dust.xx = this.Owner.E.x + (float)(this.Owner.E.levelWidth / 2);
					dust.yy = this.Owner.E.y + (float)this.Owner.E.levelHeight - 8f;
					int num2 = 2 + FP.rand(3u);
					while (num2-- > 0)
					{
						Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { dust.xx + FP.randrange(16u), dust.yy + FP.randrange(8u), 0.5f, (float)FP.rand(360u), 60f }), FX.SmokeSlowAnim, true);
					}
					// Each flash puff also schedules dust.Play. num2 has already been decremented
					// when the delay is computed, so a count of 4 gives delays of 0.4, 0.3, 0.2
					// and 0.1.
					num2 = 2 + FP.rand(3u);
					while (num2-- > 0)
					{
						Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { dust.xx + FP.randrange(32u), dust.yy + FP.randrange(8u), 0f, 0f, 15f }), FX.FlashAnim, true);
						Alarm.add(new Action(dust.Play), 0.1f + (float)num2 * 0.1f);
					}
					// Landing ends the jump: state returns to "moving" and cornered is cleared.
					this.Owner.state = "moving";
					this.Owner.cornered = 0f;
				}

				public void BeginShieldRaise()
				{
					this.Owner.state = "other";
				}

				public void ShieldRaiseReset()
				{
					this.Owner.bt = 0f;
				}

				/// <summary>
				/// bt advances at c(10). shieldangle eases from 0 to 57 and ShieldOffset.X from 0
				/// to -24 along quintOut. The blade becomes both shield and hazard on every step,
				/// until ShieldLowerEnd sets it back to hazard only.
				/// </summary>
				public void ShieldRaiseStep()
				{
					this.Owner.bt += World.Elapsed * EntityScripts.c(10f);
					this.Owner.shieldangle = FP.LerpAngle(0f, 57f, Easing.quintOut(this.Owner.bt));
					this.Owner.ShieldOffset.X = FP.lerp(0f, -24f, Easing.quintOut(this.Owner.bt));
					this.Owner.blade.type = (CollideType.shield | CollideType.hazard);
				}

				/// <summary>
				/// state is set to "moving" when lowering starts, so the lowering steps run while
				/// the knight is already in its moving state.
				/// </summary>
				public void ShieldLowerReset()
				{
					this.Owner.bt = 0f;
					this.Owner.state = "moving";
				}

				public void ShieldLowerStep()
				{
					// Runs the raise in reverse, from 57 to 0 degrees and from -24 to 0, at rate
					// c(chargemax).
					this.Owner.bt += World.Elapsed * EntityScripts.c(chargemax);
					this.Owner.shieldangle = FP.LerpAngle(57f, 0f, Easing.quintOut(this.Owner.bt));
					this.Owner.ShieldOffset.X = FP.lerp(-24f, 0f, Easing.quintOut(this.Owner.bt));
				}

				public void ShieldLowerEnd()
				{
					this.Owner.blade.type = CollideType.hazard;
				}

				/// <summary>
				/// Flipping dir also zeroes bt and records startX. TurnStep then advances bt at
				/// plain elapsed time until TurnEnd.
				/// </summary>
				public void TurnAround()
				{
					this.Owner.dir *= -1f;
					this.Owner.bt = 0f;
					this.Owner.E.startX = this.Owner.E.x;
				}

				public void TurnStep()
				{
					this.Owner.bt += World.Elapsed;
				}

				public void TurnEnd()
				{
					this.Owner.state = "moving";
				}

				/// <summary>
				/// Builds the same kind of grounded bullet as JumpLand, using "pillar_shockwave"
				/// and without shake or sound.
				/// </summary>
				public void SpawnPillarShockwave()
				{
					FP.world.add(this.Owner.a = new Bullet(this.Owner.E.x + this.Owner.ShotPoint.X, this.Owner.E.y + this.Owner.ShotPoint.Y, null, "pillar_shockwave"));
					this.Owner.a.PARENT = this.Owner.E;
					this.Owner.a.index = (int)this.Owner.dir;
					this.Owner.a.n = this.Owner.E.y + this.Owner.ShotPoint.Y - FP.GetEntity("ground").y;
				}

				public void BeginSpin()
				{
					this.Owner.state = "other";
					this.Owner.bt = 0f;
					this.Owner.E.startX = this.Owner.E.x;
				}

				public void SpinLock()
				{
					this.Owner.bt = 0f;
					this.Owner.shield_state = "spin locked";
				}

				/// <summary>
				/// shotcharge is passed by reference, so the value Render hands to Scene.ShotWarn
				/// changes here.
				/// </summary>
				public void ChargeShotWarn()
				{
					EntityScripts.convert(ref this.Owner.shotcharge, EntityScripts.chargemax);
				}

				public void FireSlash()
				{
					this.Owner.bt = 0f;
					// The bullet kind comes from flags. 2048 gives "knight_spam", otherwise 4096
					// gives "knight_raytrack", and otherwise "knight_slash", so 2048 wins if both
					// bits are set.
					FP.world.add(this.Owner.a = new Bullet(this.Owner.E.x + this.Owner.ShotPoint.X, this.Owner.E.y + this.Owner.ShotPoint.Y, null, EntityScripts.hasflag(this.flags, 2048) ? "knight_spam" : (EntityScripts.hasflag(this.flags, 4096) ? "knight_raytrack" : "knight_slash")));
					this.Owner.a.PARENT = this.Owner.E;
					this.Owner.a.index = (int)this.Owner.dir;
					// Clearing charge stops Render from drawing the charge circle.
					this.Owner.charge = 0;
					// Queues five effect bursts with delays of 0.2, 0.15, 0.1, 0.05 and 0. Each
					// burst reads the entity position when it fires, so it follows the knight. It
					// emits three smoke trails 120 degrees apart from a random start, plus three
					// randomly offset slash sprites.
					int num2 = 5;
					while (num2-- > 0)
					{
						Alarm.add(delegate
						{
							float rad = FP.rand(90u);
							int j = 3;
							while (j-- > 0)
							{
								Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { this.Owner.E.x + this.Owner.ShotPoint.X, this.Owner.E.y + this.Owner.ShotPoint.Y, 2.25f, rad + 120 * j, 60f }), FX.SmokeAnim, true);
								Scene.Emit.play(FX.Slash, FP.array<float>(new float[] { this.Owner.E.x + this.Owner.ShotPoint.X + FP.randrange(32u), this.Owner.E.y + this.Owner.ShotPoint.Y + FP.randrange(32u) }), FX.SlashAnim, true);
							}
						}, 0.05f * (float)num2);
					}
				}

				public void SlashStep()
				{
					this.Owner.bt += World.Elapsed * 6f;
				}

				public void SlashWindupReset()
				{
					this.Owner.bt = 0f;
				}

				public void SlashWindupStep()
				{
					// The wind-up rate is c(60) by default, c(220) with flag 2048 and c(180) with
					// flag 4096. The head tilt is dir * 10 degrees plus a small cosine wobble,
					// scaled by (1 - bt), so it fades to zero as bt reaches 1.
					this.Owner.bt += World.Elapsed * EntityScripts.c((float)(60 + (EntityScripts.hasflag(this.flags, 2048) ? 160 : (EntityScripts.hasflag(this.flags, 4096) ? 120 : 0))));
					this.Owner.headang = (this.Owner.dir * 10f * -0.017453292f + (float)Math.Cos((double)(Scene.t * 0.5f)) * 0.05f) * (1f - this.Owner.bt);
				}

				public void SlashEnd()
				{
					// Resets ShotPoint to the entity's centre (integer halves of levelWidth and
					// levelHeight), which undoes the blade-relative point set by
					// ChargeShot.ChargeStep.
					this.Owner.ShotPoint = new Vector2((float)(this.Owner.E.levelWidth / 2), (float)(this.Owner.E.levelHeight / 2));
					this.Owner.shield_state = "locked angreset";
					this.Owner.state = "moving";
					this.Owner.headang = 0f;
				}

				public void BeginDash()
				{
					this.Owner.state = "other";
					// Uses the same face-the-player rule as JumpLand before the dash begins.
					this.Owner.dir = FP.sign(this.Owner.p.x - (this.Owner.E.x + (float)(this.Owner.E.levelWidth / 2)));
				}

				public void DashReset()
				{
					this.Owner.bt = 0f;
					this.Owner.E.startX = this.Owner.E.x;
				}

				public void DashWindupReset()
				{
					this.Owner.bt = 0f;
				}

				public void BeginLunge()
				{
					this.Owner.state = "other";
					this.Owner.dir = FP.sign(this.Owner.p.x - (this.Owner.E.x + (float)(this.Owner.E.levelWidth / 2)));
				}

				public void LungeReset()
				{
					this.Owner.bt = 0f;
					this.Owner.E.startX = this.Owner.E.x;
				}

				public void LungeWindupReset()
				{
					this.Owner.bt = 0f;
				}

				public void LungeEnd()
				{
					Sound.slash.Play();
					this.Owner.state = "moving";
				}

				public void LungeStart()
				{
					this.Owner.E.startX = this.Owner.E.x;
					this.Owner.bt = 0f;
				}

				/// <summary>
				/// Needs LungeStart first for startX and bt. The knight moves 64 along dir along
				/// quartOut at 4 times elapsed, while shieldangle goes from -30 to -55.
				/// </summary>
				public void LungeStep()
				{
					this.Owner.bt += World.Elapsed * 4f;
					this.Owner.E.x = FP.lerp(this.Owner.E.startX, this.Owner.E.startX + 64f * this.Owner.dir, Easing.quartOut(this.Owner.bt));
					this.Owner.shieldangle = FP.lerp(-30f, -55f, Easing.quartOut(this.Owner.bt));
				}

				public void LungeRelease()
				{
					Sound.slash.Play();
					// The recoil speed is 3 against dir, and the shield switches to "spin return".
					this.Owner.E.spd.X = this.Owner.dir * -3f;
					this.Owner.shield_state = "spin return";
				}

				public void BeginQuake()
				{
					this.Owner.state = "other";
					this.Owner.dir = FP.sign(this.Owner.p.x - (this.Owner.E.x + (float)(this.Owner.E.levelWidth / 2)));
				}

				public void QuakeReset()
				{
					this.Owner.bt = 0f;
					this.Owner.E.startX = this.Owner.E.x;
				}

				public void QuakeWindupReset()
				{
					this.Owner.bt = 0f;
				}

				public void SpawnRayQuake()
				{
					// Unlike the other shockwaves, this bullet starts at the ground entity's y,
					// not at the shot point's y.
					FP.world.add(this.Owner.a = new Bullet(this.Owner.E.x + this.Owner.ShotPoint.X, FP.GetEntity("ground").y, null, "knight_rayquake"));
					this.Owner.a.PARENT = this.Owner.E;
					this.Owner.a.index = (int)this.Owner.dir;
					Scene.DoShake = new Vector3(1f, 4f, 20f);
					Sound.impactheavy.Play();
				}

				public void QuakeEnd()
				{
					this.Owner.headang = 0f;
					this.Owner.state = "moving";
				}

				public void StepBackStart()
				{
					this.Owner.E.startX = this.Owner.E.x;
					this.Owner.bt = 0f;
				}

				public void StepBackStep()
				{
					this.Owner.bt += World.Elapsed * 4f;
					// Moves 16 against dir using the same curve and shield sweep as LungeStep.
					// StepBackRelease then sets a speed of 1 along dir.
					this.Owner.E.x = FP.lerp(this.Owner.E.startX, this.Owner.E.startX - 16f * this.Owner.dir, Easing.quartOut(this.Owner.bt));
					this.Owner.shieldangle = FP.lerp(-30f, -55f, Easing.quartOut(this.Owner.bt));
				}

				public void StepBackRelease()
				{
					this.Owner.E.spd.X = this.Owner.dir * 1f;
					this.Owner.shield_state = "spin return";
				}

				public void RestoreStartY()
				{
					// Restores the y saved by JumpMove.Launch.
					this.Owner.E.y = this.Owner.E.startY;
				}

				/// <summary>
				/// Hides the knight and adds the blade to the world at the start of the entrance,
				/// with speed zeroed and startX recorded for SpawnEntrance.
				/// </summary>
				public void BeginSpawn()
				{
					this.Owner.E.visible = false;
					this.Owner.bt = 0f;
					this.Owner.E.startX = this.Owner.E.x;
					FP.world.add(this.Owner.blade);
					this.Owner.E.spd = Vector2.Zero;
				}

				public void SpawnShown()
				{
					this.Owner.spawnalpha = 1f;
					this.Owner.bt = 0f;
				}

				/// <summary>
				/// spawnoffset eases from (300, 300) to zero along quadOut. Render shifts the legs
				/// and hands apart by this offset, so at bt = 0 each part is 300 away and the parts
				/// come together as bt reaches 1.
				/// </summary>
				public void SpawnSettle()
				{
					this.Owner.E.spd = Vector2.Zero;
					this.Owner.bt += World.Elapsed * EntityScripts.c(chargemax);
					this.Owner.spawnoffset = FP.lerp(new Vector2(300f), Vector2.Zero, Easing.quadOut(this.Owner.bt));
				}

				public void SpawnShake()
				{
					this.Owner.E.spd = Vector2.Zero;
					// A small random offset keeps Render's head jitter running unless both random
					// values come out zero.
					this.Owner.spawnoffset = new Vector2((float)FP.randrange(3u), (float)FP.randrange(3u));
				}

				public void NextPhase()
				{
					// Clearing spawnoffset also stops Render's head jitter.
					this.Owner.Phase++;
					this.Owner.state = "moving";
					this.Owner.spawnoffset = Vector2.Zero;
				}

				internal sealed class ShockDust
				{
					public KnightAttack Attack;

					public KnightFight Owner;

					public float xx;

					public float yy;

					/// <summary>
					/// Runs from the alarms queued in JumpLand. Each call emits 1 + FP.rand(2)
					/// pairs of slow smoke and flash at the saved landing point.
					/// </summary>
					public void Play()
					{
						int num = 1 + FP.rand(2u);
						while (num-- > 0)
						{
							Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { this.xx + FP.randrange(16u), this.yy + FP.randrange(8u), 0.5f, (float)FP.rand(360u), 60f }), FX.SmokeSlowAnim, true);
							Scene.Emit.play(FX.Angular, FP.array<float>(new float[] { this.xx + FP.randrange(32u), this.yy + FP.randrange(8u), 0f, 0f, 15f }), FX.FlashAnim, true);
						}
					}
				}
			}

			/// <summary>
			/// Moves the knight across the arena. Launch picks dest and resets bt, Glide eases x
			/// from startX to dest, and Land snaps x exactly to dest.
			/// </summary>
			internal sealed class JumpMove
			{
				public KnightAttack Attack;

				public KnightFight Owner;

				public float left;

				public float right;

				public float dest;

				public float _dir;

				public void Launch()
				{
					if (EntityScripts.hasflag(this.Attack.flags, 8))
					{
						// With flag 8, the target is p.x - levelWidth clamped to [left +
						// levelWidth, right - levelWidth].
						this.dest = FP.clamp(this.Owner.p.x - (float)this.Owner.E.levelWidth, this.left + (float)this.Owner.E.levelWidth, this.right - (float)this.Owner.E.levelWidth);
					}
					else if (EntityScripts.hasflag(this.Attack.flags, 1024))
					{
						this.dest = FP.GetEntity("start").cX - (float)this.Owner.E.halfWidth;
					}
					else
					{
						// Without flags, the target is chosen by _dir. For left 0, right 400,
						// levelWidth 32 and _dir 1, dest = 368.
						this.dest = ((this._dir == 1f) ? (this.right - (float)this.Owner.E.levelWidth) : (this.left + (float)this.Owner.E.levelWidth));
					}
					// Shows a warning at the landing x, at the y of the "right" entity, pointing
					// at 270 degrees.
					EntityScripts.Warn(this.dest, FP.GetEntity("right").y, 270f, 16f, true, true, false);
					this.Owner.state = "other";
					this.Owner.bt = 0f;
					this.Owner.E.startY = this.Owner.E.y;
					Sound.jump.Play();
				}

				public void Glide()
				{
					this.Owner.bt += World.Elapsed;
					// Glide does not set startX; JumpReset must have recorded it. spd.Y is held at
					// -1 on every call.
					this.Owner.E.spd.Y = -1f;
					this.Owner.E.x = FP.lerp(this.Owner.E.startX, this.dest, Easing.quintIn(this.Owner.bt));
				}

				public void Land()
				{
					this.Owner.E.x = this.dest;
				}
			}

			internal sealed class ChargeShot
			{
				public KnightAttack Attack;

				public KnightFight Owner;

				public float angle;

				public float ox;

				public float oy;

				public float shotangle;

				public void ChargeStep()
				{
					// Stores the blade's offset from the entity as ShotPoint, so shots spawned
					// later start at the blade. Setting charge to 1 turns on the charge circle in
					// Render.
					this.Owner.ShotPoint = this.Owner.blade.Position - this.Owner.E.Position;
					this.Owner.charge = 1;
					this.Owner.bt += World.Elapsed * 2f;
					this.Owner.ShieldOffset.X = FP.lerp(0f, this.ox, Easing.quartOut(this.Owner.bt));
					this.Owner.ShieldOffset.Y = FP.lerp(0f, this.oy, Easing.quartOut(this.Owner.bt));
					this.Owner.shieldangle = FP.lerp(0f, this.angle, Easing.quartOut(this.Owner.bt));
					// headang moves a tenth of the way toward dir * 10 degrees on each call.
					this.Owner.headang = FP.lerp(this.Owner.headang, this.Owner.dir * 10f * -0.017453292f, 0.1f);
				}

				public void Release()
				{
				}
			}

			internal sealed class BladeThrow
			{
				public KnightAttack Attack;

				public KnightFight Owner;

				public float angle;

				public float ox;

				public float oy;

				public float shotangle;

				public void WindupStep()
				{
					this.Owner.bt += World.Elapsed * 2f;
					this.Owner.ShieldOffset.X = FP.lerp(0f, this.ox, Easing.quartOut(this.Owner.bt));
					this.Owner.ShieldOffset.Y = FP.lerp(0f, this.oy, Easing.quartOut(this.Owner.bt));
					this.Owner.shieldangle = FP.lerp(0f, this.angle, Easing.quartOut(this.Owner.bt));
				}

				public void Aim()
				{
					this.Owner.bt = 0f;
					// The aim is taken from 16 above the shot point, while the warning below
					// measures its angle from 32 above it.
					this.shotangle = FP.angle(this.Owner.E.x + this.Owner.ShotPoint.X, this.Owner.E.y + this.Owner.ShotPoint.Y - 16f, this.Owner.p.x, this.Owner.p.y);
					EntityScripts.Warn(this.Owner.blade.x, this.Owner.blade.y, FP.angle(this.Owner.E.x + this.Owner.ShotPoint.X, this.Owner.E.y + this.Owner.ShotPoint.Y - 32f, this.Owner.p.x, this.Owner.p.y), 32f, true, true, false);
				}

				public void SwingStep()
				{
					this.Owner.bt += World.Elapsed * 6f;
					this.Owner.ShieldOffset.X = FP.lerp(this.ox, 0f, Easing.quartIn(this.Owner.bt));
					// Swings back along quartIn to offset (0, 32) and angle -60.
					this.Owner.ShieldOffset.Y = FP.lerp(this.oy, 32f, Easing.quartIn(this.Owner.bt));
					this.Owner.shieldangle = FP.lerp(this.angle, -60f, Easing.quartIn(this.Owner.bt));
				}

				public void Throw()
				{
					Sound.slash.Play();
					float radians = this.shotangle * -0.017453292f;
					// Launches the blade at speed 10 along shotangle, flipped by the negative
					// conversion. A shotangle of 90 gives spd (0, -10).
					this.Owner.blade.spd = new Vector2((float)Math.Cos((double)radians) * 10f, (float)Math.Sin((double)radians) * 10f);
					this.Owner.blade.ishazard = true;
					this.Owner.shield_state = "spin shot";
					this.Owner.state = "moving";
				}
			}

			internal sealed class BladeStab
			{
				public KnightAttack Attack;

				public KnightFight Owner;

				public float angle;

				public float ox;

				public float oy;

				public float shotangle;

				public void WindupStep()
				{
					this.Owner.bt += World.Elapsed * 2f;
					this.Owner.ShieldOffset.X = FP.lerp(0f, this.ox, Easing.quartOut(this.Owner.bt));
					this.Owner.ShieldOffset.Y = FP.lerp(0f, this.oy, Easing.quartOut(this.Owner.bt));
					this.Owner.shieldangle = FP.lerp(0f, this.angle, Easing.quartOut(this.Owner.bt));
				}

				public void Aim()
				{
					this.Owner.bt = 0f;
					this.shotangle = FP.angle(this.Owner.E.x + this.Owner.ShotPoint.X, this.Owner.E.y + this.Owner.ShotPoint.Y - 16f, this.Owner.p.x, this.Owner.p.y);
				}

				public void StabStep()
				{
					// The blade is marked as a hazard on every stab step. bt advances at 12 times
					// elapsed toward offset (0, 40) and angle -30 along quadOut.
					this.Owner.blade.ishazard = true;
					this.Owner.bt += World.Elapsed * 12f;
					this.Owner.ShieldOffset.X = FP.lerp(this.ox, 0f, Easing.quadOut(this.Owner.bt));
					this.Owner.ShieldOffset.Y = FP.lerp(this.oy, 40f, Easing.quadOut(this.Owner.bt));
					this.Owner.shieldangle = FP.lerp(this.angle, -30f, Easing.quadOut(this.Owner.bt));
				}
			}

			internal sealed class BladeSwing
			{
				public KnightAttack Attack;

				public KnightFight Owner;

				public float angle;

				public float ox;

				public float oy;

				public float shotangle;

				public void WindupStep()
				{
					this.Owner.bt += World.Elapsed * 2f;
					this.Owner.ShieldOffset.X = FP.lerp(0f, this.ox, Easing.quartOut(this.Owner.bt));
					this.Owner.ShieldOffset.Y = FP.lerp(0f, this.oy, Easing.quartOut(this.Owner.bt));
					this.Owner.shieldangle = FP.lerp(0f, this.angle, Easing.quartOut(this.Owner.bt));
					this.Owner.headang = FP.lerp(this.Owner.headang, -this.Owner.dir * 15f * -0.017453292f, 0.1f);
				}

				public void Aim()
				{
					this.Owner.bt = 0f;
					this.shotangle = FP.angle(this.Owner.E.x + this.Owner.ShotPoint.X, this.Owner.E.y + this.Owner.ShotPoint.Y - 16f, this.Owner.p.x, this.Owner.p.y);
				}

				public void SwingStep()
				{
					// bt grows by a fixed 0.25 per call instead of by elapsed time, so four calls
					// complete the swing regardless of frame time.
					this.Owner.bt += 0.25f;
					this.Owner.ShieldOffset.X = FP.lerp(this.ox, 0f, Easing.quadOut(this.Owner.bt));
					this.Owner.ShieldOffset.Y = FP.lerp(this.oy, 44f, Easing.quadOut(this.Owner.bt));
					this.Owner.shieldangle = FP.LerpAngle(this.angle, -50f, this.Owner.bt);
				}
			}

			internal sealed class SpawnEntrance
			{
				public KnightAttack Attack;

				public KnightFight Owner;

				public float startpos;

				public float starty;

				public void EnterStep()
				{
					this.Owner.E.visible = true;
					// bt advances at c(90). x eases along quadOut and y along backInOut.
					// spawnalpha equals bt, so the fade-in follows progress, and Render applies
					// the extra head tilt and stronger jitter while it is below 1.
					this.Owner.bt += World.Elapsed * EntityScripts.c(90f);
					this.Owner.E.spd = Vector2.Zero;
					this.Owner.E.x = FP.lerp(this.Owner.E.startX, this.startpos, Easing.quadOut(this.Owner.bt));
					this.Owner.E.y = FP.lerp(this.Owner.E.startY, this.starty, Easing.backInOut(this.Owner.bt));
					this.Owner.spawnalpha = this.Owner.bt;
				}
			}

			internal sealed class PullToEntity
			{
				public KnightFight Owner;

				public Entity _e;

				public void Reset()
				{
					this.Owner.bt = 0f;
				}

				public void PullStep()
				{
					// The entity is placed so that the target's centre sits half a head width and
					// half of levelHeight from its position. bt is read before it is increased, so
					// the first call leaves the entity at StartPosition.
					this.Owner.E.Position = FP.lerp(this.Owner.E.StartPosition, this._e.Center - new Vector2((float)(this.Owner.head.width / 2), (float)(this.Owner.E.levelHeight / 2)), this.Owner.bt);
					this.Owner.E.spd = Vector2.Zero;
					// Render subtracts legoffset from the leg and head angles, so this bounce
					// shows up as a kick of the legs.
					this.Owner.legoffset = -Easing.bounceInOut(this.Owner.bt);
					this.Owner.bt += World.Elapsed / 2f;
				}
			}

			internal sealed partial class FallToEntity
			{
				public KnightFight Owner;

				public float _grv;

				public Entity _e;
			}
		}
	}
}
