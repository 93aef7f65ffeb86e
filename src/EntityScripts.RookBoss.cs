/*
 * Drives a boss fight from lists of integer action codes. Each tick, Update refills the list for
 * the current Phase when it is empty and takes the next code whenever QueuedState is 0. Populate
 * turns that code into scene events for the shared handler se, and a trailing one-tick event puts
 * QueuedState back to 0 so codes run one at a time. RookAction, RookSlide and StakeSpawnState hold
 * the callbacks and per-event state those events call, while ChangePhase and Die rebuild the
 * queue. A weakpoint helper and a bullet-clearing helper sit beside the boss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NowherePatrol.Engine;
using NowherePatrol.Entities;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;

namespace NowherePatrol
{
  public partial class EntityScripts : Script
    { 
        private sealed partial class WeakpointBoss{
            /// <summary>
            /// Shared by every BossWeakpoint through its owner field: the main body E, the phase,
            /// one charge-circle image and the list of live weakpoints.
            /// </summary>
            public ScriptFoe E; public int Phase; public Engine.graphics.Image chargecircle; public List<ScriptFoe> weakness;
            internal sealed partial class BossWeakpoint{
                public WeakpointBoss owner; public ScriptFoe W;
                /// <summary>
                /// A weakpoint whose HP has reached zero leaves owner.weakness. While the body
                /// lives, its INDEX.X is set, not added, to 90% of the hit, so 10 damage writes 9.
                /// </summary>
                public void OnDamage (float dmg){if (this.W.HP <= 0f){this.owner.weakness.Remove(this.W);} if (this.owner.E.HP > 0f){this.owner.E.INDEX.X = dmg*0.9f;}}
                /// <summary>
                /// Only the X copy waits for Phase above 1. The Y copy and everything after it run
                /// on every call. Once the body dies, W is taken out of the world.
                /// </summary>
                public void OnUpdate (NowherePatrol.Engine.Entity _w){if(this.owner.Phase>1)this.W.INDEX.X=_w.x; this.W.INDEX.Y=_w.y; this.W.stepmask=NowherePatrol.Engine.CollideType.none; this.W.interuptable=true;if(!this.owner.E.alive)NowherePatrol.Engine.FP.world.remove(this.W);this.W.canRemove=false;}
                /// <summary>
                /// One chargecircle image serves all weakpoints, so it is placed, drawn and hidden
                /// again inside each call. It shows on one tick in four (t = 3, 7, 11…) at scale
                /// 1.0, 0.95 or 0.9.
                /// </summary>
                public void OnRender (SpriteBatch T){if (this.W.INDEX.Z>0f){this.owner.chargecircle.x=this.W.INDEX.X;this.owner.chargecircle.y=this.W.INDEX.Y;this.owner.chargecircle.scale=0.75f+NowherePatrol.Engine.FP.choose<float>(new float[]{0.25f,0.20f,0.15f});this.owner.chargecircle.visible=((Scene.t+1)%4==0);this.owner.chargecircle.render(T);}this.owner.chargecircle.visible=false;}
            }
        }
/// <summary>
/// Counts calls in cleared and removes enemy bullets for a limited number of them.
/// </summary>
private sealed class BulletClear{
	public BulletClear(){}
public int cleared;public bool flash;
/// <summary>
/// StartFlash and EndFlash both set WhiteFlash to (1, 0.15), and only while flash is true.
/// </summary>
public void StartFlash(){if(flash) NowherePatrol.Entities.Global.WhiteFlash=new Vector2(1f,0.15f); }
public void EndFlash(){ if(this.flash)NowherePatrol.Entities.Global.WhiteFlash=new Vector2(1f,0.15f);}
/// <summary>
/// The post-increment compares the old count, so calls made while cleared is 0 to 13 remove
/// bullets: 14 calls in all. ToArray completes the filter over _update before removeList changes
/// the world.
/// </summary>
public void ClearBullets(){ if((this.cleared++)<14) { Entity[] toRemove = NowherePatrol.Engine.FP.world._update.Where<NowherePatrol.Engine.Entity>(_b => _b is Bullet && _b.type!=CollideType.playeronly && _b.type!=CollideType.level && !_b.type.HasFlag(CollideType.shield) && !_b.type.HasFlag(CollideType.rift) && !_b.type.HasFlag(CollideType.item) && !_b.type.HasFlag(CollideType.reactor) && _b.label!="NO").ToArray<NowherePatrol.Engine.Entity>();if(toRemove!=null&&toRemove.Length>0)NowherePatrol.Engine.FP.world.removeList(toRemove);}}
}
private sealed partial class RookBoss{
	public RookBoss(){}
/// <summary>
/// Per-fight state for the boss body E, its two models and the action queue.
/// </summary>
public ScriptFoe E; public Engine.graphics.ModelGraphic img;public Engine.graphics.ModelGraphic face;public int Phase;public float dir;public float jump;public float jumpdelay;public float movespeed;public Player p; public string state;public bool activated;	public bool started;public float bt;	public Bullet a;
/// <summary>
/// QueuedState is 0 when the next code may start, -1 while scheduling is suspended, and otherwise
/// holds the running code.
/// </summary>
public Vector2 ShotPoint;public Engine.graphics.Image chargecircle; public float charge;public float layer;public float altcharge;public float percent;public float inversepercent;public float desiredY;public float t;public float bullett;public float deltat;public float tsign;public CameraLock cam;public Vector2 campos;public float oneoff;public bool resetfrompenta;public SceneEventHandler se;public Func<int,SceneEvent[]> populate;public int QueuedState;public List<int> actions;public float jumpdelayghost;public float dif;public float smalldif;public float prevx;public float offsett;public float osos;public bool updatehp;public int invinc;
/// <summary>
/// Maps one action code to the scene events that carry it out. Update, ChangePhase and Die call it
/// through populate.
/// </summary>
public SceneEvent[] Populate(int toreturn){
 // locals keeps the full code, so its callbacks can still read modifier bits such as 8, 32, 64 and
 // 128 after toreturn is narrowed.
 RookAction locals=new RookAction();locals.boss=this;locals.flags=toreturn;
 // Priority goes 2048, then 4096, then 8192. For example, 0x808A00 carries 2048 and becomes 2048,
 // and 0x1008 becomes 4096. A code with none of these is matched as it stands.
 toreturn=(NowherePatrol.EntityScripts.hasflag(toreturn,2048)?2048:NowherePatrol.EntityScripts.hasflag(toreturn,4096)?4096:NowherePatrol.EntityScripts.hasflag(toreturn,8192)?8192:toreturn);
 switch(toreturn){
 // Waits 90 ticks, then, if TestEnt exists, calls TestEnt.Proxy(0) after a 0.25 alarm delay.
 case 5:return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.EasyEvent(90,null,null,delegate(){if(NowherePatrol.Entities.Global.TestEnt!=null) { NowherePatrol.Engine.Alarm.add(delegate() { NowherePatrol.Entities.Global.TestEnt.Proxy(0); }, 0.25f); }},false)});
 case 6:return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.EasyEvent(1,null,null,new Action(locals.NextPhase),false)});
 case 16384:return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.EasyEvent(1,null,null,new Action(locals.SpawnRingMissile),false)});
 // Charge shot: StartCharge on entry, BuildCharge on each tick, Fire at the end. Codes with bit 64
 // or 128 (mask 192) wind up for 1 tick instead of 45.
 case 4096:return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.EasyEvent(hasflag(locals.flags,192)?1:45,new Action(locals.StartCharge),new Action(locals.BuildCharge),new Action(locals.Fire),false)});
 case 8192:return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.EasyEvent(1,new Action(locals.WarnShot),null,null,false)});
 case 2048:
  // One StakeSpawnState per event. The ground's y is read when Populate runs, not when the event
  // starts.
  StakeSpawnState shared=new StakeSpawnState();shared.spawntest=0;shared.y=NowherePatrol.Engine.FP.GetEntity("ground").y;
  // 1920 is 128+256+512+1024, the bits Reposition and RookSlide.Begin read. A code with none of
  // them becomes a drop instead.
  if(hasflag(locals.flags,1920)){
   // Flag 8388608 (0x800000) turns the instant reposition into a 120-tick slide. Without it, Reposition
   // teleports the boss in a single tick.
   if(hasflag(locals.flags,8388608)){
    RookSlide slide=new RookSlide();slide.stakeSpawn=shared;slide.action=locals;slide.boss=this;slide.startx=0f;slide.endx=0f;
    return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.EasyEvent(120,new Action(slide.Begin),new Action(slide.Step),null,false)});
   }
   return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.EasyEvent(1,new Action(locals.Reposition),null,null,false)});
  }
  RookDrop drop=new RookDrop();drop.stakeSpawn=shared;drop.action=locals;drop.boss=this;drop.starty=0f;
  // A drop takes 120 ticks when 8388608 is set and 60 otherwise. Land runs at the end and puts the
  // boss back into "moving".
  return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.EasyEvent(hasflag(locals.flags,8388608)?120:60,new Action(drop.Begin),new Action(drop.Step),new Action(locals.Land),false)});
 // Plain waits: code 1 is 30 ticks, 2 is 15, 3 is 180 and 4 is 5.
 case 1:return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.Wait(30)});
 case 4:return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.Wait(5)});
 case 2:return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.Wait(15)});
 case 3:return NowherePatrol.Engine.FP.array<SceneEvent>(new SceneEvent[]{NowherePatrol.Entities.Events.Wait(180)});
 }
 // Any other code, such as 0 or 7, yields null.
 return null;
}
/// <summary>
/// Hits in any phase but 4 cost half their damage, and only when RANK is -1. The clamp stops at
/// zero, so HP 10 hit for 30 gives 10-15 → 0.
/// </summary>
public void Damaged(float d){ if(this.Phase!=4){if(Global.RANK==-1f)this.E.HP=NowherePatrol.Engine.FP.clamp(this.E.HP-(d*0.5f),0,this.E.HP);}}
/// <summary>
/// Keeps the body in the world and replaces the queue with code 2080, which is 2048+32: a 60-tick
/// drop whose Land uses the heavy shake. TestEnt.Proxy(1) is scheduled after the 2 alarm, plus
/// DieFunc's result divided by 60.
/// </summary>
public void Die(){this.E.canRemove=false;NowherePatrol.EntityScripts.PhaseChange(true,null);this.se.Clear();this.se.AddList(this.populate(2080));this.se.Start();NowherePatrol.Engine.Alarm.add(delegate(){NowherePatrol.Engine.Alarm.add(() => {NowherePatrol.Entities.Global.TestEnt.Proxy(1);},NowherePatrol.EntityScripts.DieFunc(this.E,NowherePatrol.Engine.FP.getRect(this.E.x,this.E.y,this.E.levelWidth,this.E.levelHeight),1f,true)/60f); },2f);}
/// <summary>
/// The first block runs at most once per fight, since it sets Bonused. It suspends scheduling
/// (QueuedState -1), raises HP to 1 and MAXHP by 1 so the second block still runs, and queues a
/// 2080 drop and a 120-tick hold. initbonus's last callback restores visibility, the HP bar and
/// QueuedState 0. The second block sets HP to MAXHP minus the old Phase (MAXHP 6, Phase 1 → HP 5,
/// Phase 2) and empties the action list. Phase 2 then starts with a slide, a pentagram charge shot
/// and waits.
/// </summary>
public void ChangePhase(){if(this.E.HP<=0f&&NowherePatrol.Entities.Global.CanBonus&&!NowherePatrol.Entities.Global.Bonused){this.updatehp=false;NowherePatrol.EntityScripts.initbonus(this.E,NowherePatrol.EntityScripts.DieFunc(this.E,(float)this.E.levelWidth,(float)this.E.levelHeight,1f,4f,0f,false)/60f,delegate() { this.E.visible = false; },delegate() { },delegate() { this.E.visible = true;this.E.IGNOREBULLETS = false;this.updatehp = true;this.QueuedState = 0; });this.altcharge=0f;this.charge=0f;this.E.IGNOREBULLETS=true;this.E.HP=1f;this.E.MAXHP+=1;this.QueuedState=-1;this.se.Clear();this.se.AddList(this.populate(2080));this.se.Add(NowherePatrol.Entities.Events.EasyEvent(120,delegate(){ this.bt = 0f;},delegate() { float delt=NowherePatrol.Engine.World.Elapsed/2f;this.E.spd=Vector2.Zero;this.bt+=delt;},() => {},false));NowherePatrol.Entities.Global.Bonused=true;}if(this.E.HP>0f){this.E.HP=this.E.MAXHP-this.Phase;++this.Phase;NowherePatrol.EntityScripts.PhaseChange(true,null);this.actions.Clear();this.oneoff=0f;if(this.Phase==2){this.actions.AddRange(NowherePatrol.Engine.FP.array<int>(new int[]{0x800900,0x1020,3,3,1,1,1}));}}}
/// <summary>
/// dif sums the x and y movement since prev, and smalldif is the x change since the last call.
/// Render turns both into model tilt. cam is looked up once, and campos refreshes only on later
/// calls. With HP 30 of MAXHP 40, percent is 0.25 and inversepercent 0.75.
/// </summary>
public void Update(NowherePatrol.Engine.Entity _e){this.E.DMGMODIFIER=0.85f;this.E.layer=-2;Vector2 dv=this.E.Position-this.E.prev;this.dif=(dv.X+dv.Y);this.smalldif=this.E.x-this.prevx;this.prevx=this.E.x;if(this.updatehp){NowherePatrol.EntityScripts.SetBossHP(this.E.HP,this.Phase,this.E.MAXHP);} else {NowherePatrol.EntityScripts.SetBossHP(0f,this.Phase,this.E.MAXHP);}if(this.cam==null){this.cam=NowherePatrol.Engine.FP.GetEntity("CAM") as NowherePatrol.Entities.CameraLock;} else {this.campos = this.cam.Position;}this.cam.newspdx=0f;this.E.collidable=this.activated;this.percent=NowherePatrol.Engine.FP.lerp(1f,0f,this.E.HP/(float)this.E.MAXHP);this.inversepercent=NowherePatrol.Engine.FP.lerp(0f,1f,this.E.HP/(float)this.E.MAXHP);this.t+=1f;this.bullett+=1f;this.p.SecondCenter=true;
 // Action scheduling and movement logic need the boss alive and activated, with scheduling not
 // suspended by ChangePhase.
 if(this.E.HP>0f&&this.activated&&this.QueuedState!=-1){
  // Under a quarter HP the body blinks on ticks that are multiples of floor(10 +
  // inversepercent·20). At 20% HP that is 10+4, every 14 ticks, and the blinks come faster as HP
  // falls.
  if(this.E.HP<(this.E.MAXHP/4f)&&Scene.t%Math.Floor(10f+this.inversepercent*20f)==0&&this.state!="dying") this.E.blink=2f;
  // The live shot a follows the boss horizontally. jump starts at 120 when the player is above and
  // counts down at the end of this block. While "moving", deltat bounces between 0 and 1 by
  // flipping tsign, and dir points toward the player from the body's centre.
  if(this.a!=null&&!this.a.remove){this.a.x=this.E.x+this.ShotPoint.X;}if(NowherePatrol.Engine.FP.sign(Scene.player.y+8-this.E.y)==-1&&this.jump==0) this.jump=120f;this.E.ishazard=(this.layer==-1);this.E.stepmask=NowherePatrol.Engine.CollideType.none;this.E.IGNOREBULLETS=(this.Phase==0);this.jumpdelay=0;if(this.state=="")this.state="moving";if(this.state=="moving"){this.deltat+=this.tsign*NowherePatrol.Engine.World.Elapsed;if(this.deltat>1f||this.deltat<0f)this.tsign*=-1;this.movespeed=this.E.spd.X;this.dir=NowherePatrol.Engine.FP.sign(this.p.x-(this.E.x+(this.E.levelWidth/2f)));}
  // The events for the head code go in first, followed by a one-tick event that resets
  // QueuedState, so the next code starts only after them.
  if(this.actions.Count>0&&this.QueuedState==0){if(this.actions.Count>0){this.QueuedState=this.actions.First();this.se.AddList(this.populate(this.QueuedState));this.actions.RemoveAt(0);this.se.Add(NowherePatrol.Entities.Events.EasyEvent(1,null,null,delegate(){ this.QueuedState = 0; },false));}}
  else if(this.actions.Count==0&&this.QueuedState==0){switch(this.Phase){
   // Each phase list is a loop that refills when empty. Phase 0 is an instant recentre (0x900),
   // the 90-tick code 5, a 120-tick drop with bit 32, a short wait, and code 6, which raises Phase
   // directly.
   case 0:this.actions.AddRange(NowherePatrol.Engine.FP.array<int>(new int[]{0x900,5,0x800820,2,6}));break;
   // Phase 1 mostly repeats 0x1008, a bounce_laser charge shot, between 30-tick waits.
   case 1:this.actions.AddRange(NowherePatrol.Engine.FP.array<int>(new int[]{1,0x1008,1,0x1008,1,0x1008,1,0x800880,0x1008,1,0x1008,1,0x1008,1,0x808A00,0x1010,1,1,0x800900}));break;
   case 2:this.actions.AddRange(NowherePatrol.Engine.FP.array<int>(new int[]{0x800A00,0x1010,2,0x808880,0x1010,2,0x800900,1,0x1010,3}));break;
   // 0x2010 and 0x2040 queue warnings pointing 90 and 270 degrees. 0x1080 fires
   // pillar_shockwave_top after a 1-tick wind-up.
   case 3:this.actions.AddRange(NowherePatrol.Engine.FP.array<int>(new int[]{0x840,0x2010,0x820,0x1080,0x810,0x880,0x2040,0x820,0x1040,0x840,0xA00,0x2010,0x820,0x1080,1,0x800900,1,0x1008,1,0x1008,1,0x1008,0x810,0xC00,0x2040,0x820,0x1040,0x810,0xC00,0x2040,0x820,0x1040,0x810,0xC00,0x2040,0x820,0x1040,0x800900}));break;
   // Phase 4 adds ring missiles (0x4000). Damaged ignores hits in this phase.
   case 4:this.actions.AddRange(NowherePatrol.Engine.FP.array<int>(new int[]{0x800A00,0x808880,0x840,0xA00,3,3,0x820,1,1,0x1008,0x1008,0x1008,0x800900,0x4000,1,0x4000,3,3}));break;}}
  if(this.jump>0)this.jump=NowherePatrol.Engine.FP.approach(this.jump,0,1);}
 // Start-up runs once, on the first activated tick, where it starts se as persistent. While
 // altcharge is nonzero, osos is held at 45 and offsett eases toward altcharge. After a shot,
 // offsett holds until osos counts down to 0 and then eases back to 0. charge decays only while
 // not charging.
 if(this.activated&&!this.started){this.E.collidable=true;this.jumpdelay=1200;this.jumpdelayghost=1200;this.started=true;this.se.Persistent=true;this.se.Start();}if(this.state=="moving"){this.jumpdelay+=1;this.jumpdelayghost+=1;} if(!this.activated){this.E.img.color.A=(byte)128;this.E.collidable=false;this.E.spd=Vector2.Zero;this.E.layer=-2;}if(this.oneoff!=0){this.oneoff=NowherePatrol.Engine.FP.approach(this.oneoff,0,0.01f);}this.invinc=(int)NowherePatrol.Engine.FP.approach(this.invinc,0,1);this.osos=NowherePatrol.Engine.FP.approach(this.osos,0,1);if (this.altcharge!=0){this.osos=45;} if((this.altcharge==0&&this.osos==0)||this.altcharge!=0){this.offsett=NowherePatrol.Engine.FP.lerp(this.offsett,this.altcharge,0.3f);}if(this.oneoff>1){this.offsett=0f;} if(this.altcharge==0)this.charge=FP.approach(this.charge,0,NowherePatrol.Engine.World.Elapsed);}
/// <summary>
/// The cap spins while oneoff is positive, unless resetfrompenta is set. Otherwise it sits on the
/// body, raised by offsett·46.08, so offsett 1 lifts it 46.08. The face leans toward the player by
/// at most 16 units. Its smoothing factor t·0.001 reaches full strength after 1000 ticks.
/// </summary>
public void Render(SpriteBatch T){Global.Outline.Parameters["outlinecolor"].SetValue((Scene.LowColor[Scene.PaletteIndex]?Color.Gray:Color.Black).ToVector4()); this.img.model.Bones["core"].Transform*=Matrix.CreateRotationY(0.1f);if(this.oneoff>0&&!this.resetfrompenta)this.img.model.Bones["cap"].Transform*=Matrix.CreateRotationY(0.15f);else this.img.model.Bones["cap"].Transform=(this.img.model.Bones["body"].Transform)*Matrix.CreateTranslation(0,(this.offsett*(64f*0.72f))+this.oneoff,0); this.img.Rotation.Y=NowherePatrol.Engine.FP.LerpAngle(this.img.Rotation.Y,this.dif*((this.Phase==0)?3:1)+(90*((this.Phase!=0)?1:-1)),0.25f);if(this.Phase != 3 && this.oneoff <= 1f){this.img.Rotation.X=this.smalldif;}else this.img.Rotation.X=0f;this.img.x=this.E.x+(this.E.levelWidth/2);this.img.y=this.E.y+this.E.levelHeight-2f;this.img.render(T);this.E.img.visible=false; this.chargecircle.x=this.E.x+this.ShotPoint.X;this.chargecircle.y=this.E.y+this.ShotPoint.Y;this.chargecircle.scale=0.5f+NowherePatrol.Engine.FP.rand(50)*0.01f;this.chargecircle.visible=(Scene.t%3==0);Vector3 offset=new Vector3(this.E.Center-new Vector2(1),0);float distancetopc=(NowherePatrol.Engine.FP.distance(this.E.Center.X,this.p.x)*NowherePatrol.Engine.FP.sign(this.E.Center.X-this.p.x))*0.5f;this.face.scale=4;this.face.x=NowherePatrol.Engine.FP.lerp(this.face.x,(this.Phase==0?offset.X:(offset.X-NowherePatrol.Engine.FP.clamp(distancetopc*0.5f,-16,16))+(this.face.Rotation.X*1.5f)),NowherePatrol.Engine.FP.clamp(this.t*0.001f,0,1));if(this.oneoff==0)this.face.y=offset.Y-8-(this.offsett*(64f*0.72f))-this.oneoff;else this.face.y=offset.Y-8-this.oneoff;this.face.Rotation.Y=NowherePatrol.Engine.FP.LerpAngle(this.face.Rotation.Y,this.Phase==0?0:NowherePatrol.Engine.FP.clamp(distancetopc,-22.5f,22.5f),0.1f);this.face.Rotation.X=this.img.Rotation.X;this.face.shader=this.E.shader; this.face.depthstate=DepthStencilState.DepthRead;this.face.render(T);Scene.ShotWarn(this.E.Position+this.ShotPoint,this.charge,2,T);}
		/// <summary>
		/// One instance per Populate call. It carries the unnarrowed code in flags for the event
		/// callbacks.
		/// </summary>
		internal sealed class RookAction{
			public RookAction(){}
			public EntityScripts.RookBoss boss; public int flags;
 /// <summary>
 /// Raises Phase without the HP reset and PhaseChange that ChangePhase performs.
 /// </summary>
 public void NextPhase(){this.boss.Phase+=1;}
 /// <summary>
 /// Fires a "6ring" missile from the body centre, heading 180 or 0 at random.
 /// </summary>
 public void SpawnRingMissile(){float sx=this.boss.E.cX;float sy=this.boss.E.cY;NowherePatrol.EntityScripts.SpawnMissile(sx,sy,NowherePatrol.Engine.FP.choose<float>(new float[]{180,0}),"6ring");}
 public void StartCharge(){this.boss.altcharge=1; }
 /// <summary>
 /// Runs on each tick of a charge event. Render passes the resulting charge to ShotWarn.
 /// </summary>
 public void BuildCharge(){NowherePatrol.EntityScripts.convert(ref this.boss.charge,chargemax); }
 /// <summary>
 /// The bullet kind is chosen by bit, first match winning: 8, 64, 128, 32, 16, else testbullet. Bit
 /// 128 fires from the body's top edge. The 46.08 given to oneoff equals the full cap lift 64·0.72
 /// used in Render. n is the shot's height relative to the ground.
 /// </summary>
 public void Fire(){if(NowherePatrol.EntityScripts.hasflag(this.flags,32))this.boss.oneoff=46.08f;NowherePatrol.Engine.FP.world.add(this.boss.a=new NowherePatrol.Entities.Bullet(this.boss.E.x+this.boss.ShotPoint.X,(this.boss.E.y+(NowherePatrol.EntityScripts.hasflag(this.flags,128)?0:this.boss.ShotPoint.Y)),null,NowherePatrol.EntityScripts.hasflag(this.flags,8)?"bounce_laser":NowherePatrol.EntityScripts.hasflag(this.flags,64)?"pillar_shockwave":NowherePatrol.EntityScripts.hasflag(this.flags,128)?"pillar_shockwave_top":NowherePatrol.EntityScripts.hasflag(this.flags,32)?"pillar_pentagram":NowherePatrol.EntityScripts.hasflag(this.flags,16)?"heart_ring":"testbullet"));this.boss.a.PARENT=this.boss.E;this.boss.a.index=(int)this.boss.dir;if(NowherePatrol.EntityScripts.hasflag(this.flags,16))this.boss.a.index=(this.boss.Phase==1?-1:1); this.boss.a.n=(this.boss.E.y+this.boss.ShotPoint.Y)-NowherePatrol.Engine.FP.GetEntity("ground").y;this.boss.altcharge=0;}
 /// <summary>
 /// Warning direction by bit: 64 gives 270, 16 gives 90, 128 gives 180, and anything else 0.
 /// </summary>
 public void WarnShot(){float dir=NowherePatrol.EntityScripts.hasflag(this.flags,64)?270:NowherePatrol.EntityScripts.hasflag(this.flags,16)?90:NowherePatrol.EntityScripts.hasflag(this.flags,128)?180:NowherePatrol.EntityScripts.hasflag(this.flags,512)?0:0;NowherePatrol.EntityScripts.Warn(this.boss.E.x+this.boss.ShotPoint.X,this.boss.E.y + this.boss.ShotPoint.Y,dir,16,true,true,false);}
 /// <summary>
 /// Bits 128, 256 or 512 centre the body on the camera, shifted a third of the screen width left
 /// for 128 or right for 512. Bit 1024 puts it under the player, kept between the "left" and
 /// "right" markers, and wins when both groups are set because it runs second.
 /// </summary>
 public void Reposition(){if(NowherePatrol.EntityScripts.hasflag(this.flags,(128+256+512))) this.boss.E.x=this.boss.campos.X+NowherePatrol.Engine.FP.GetEntity("CAM").levelWidth/2-this.boss.E.levelWidth/2+(NowherePatrol.EntityScripts.hasflag(this.flags,128)?-Game1.WIDTH/3:NowherePatrol.EntityScripts.hasflag(this.flags,512)?Game1.WIDTH/3:0); if(NowherePatrol.EntityScripts.hasflag(this.flags,1024))this.boss.E.x=NowherePatrol.Engine.FP.clamp(this.boss.p.x-this.boss.E.levelWidth/2,NowherePatrol.Engine.FP.GetEntity("left").x,NowherePatrol.Engine.FP.GetEntity("right").x-this.boss.E.levelWidth);}
 /// <summary>
 /// Ends a drop: back to "moving", an impact sound, and a stronger shake when bit 32 is set.
 /// </summary>
 public void Land(){this.boss.state="moving";NowherePatrol.Engine.Sound.impactheavy.Play();if(NowherePatrol.EntityScripts.hasflag(this.flags,32))Scene.DoShake=(new Vector3(5,4,15)); else Scene.DoShake=(new Vector3(2f,3,chargemax)); }
		}
		/// <summary>
		/// Shared by the slide or drop of one event: spawntest starts at 0, and y is the ground
		/// level read in Populate.
		/// </summary>
		internal sealed class StakeSpawnState{
			public StakeSpawnState(){}
			public int spawntest;public float y;
		}
		internal sealed partial class RookSlide{
			public RookSlide(){}
			public EntityScripts.RookBoss.StakeSpawnState stakeSpawn;public EntityScripts.RookBoss.RookAction action;public EntityScripts.RookBoss boss;
/// <summary>
/// endx is only set for codes with bits 128, 256 or 512, and otherwise stays at the 0 given in
/// Populate. The 120 in the shake matches the 120-tick slide event.
/// </summary>
public float startx;public float endx; public void Begin(){this.startx=this.boss.E.x;if(NowherePatrol.EntityScripts.hasflag(this.action.flags,(128+256+512)))this.endx=this.boss.campos.X+NowherePatrol.Engine.FP.GetEntity("CAM").levelWidth/2-this.boss.E.levelWidth/2+(NowherePatrol.EntityScripts.hasflag(this.action.flags,128)?-Game1.WIDTH/3:NowherePatrol.EntityScripts.hasflag(this.action.flags,512)?Game1.WIDTH/3:0);this.boss.bt=0f;Scene.DoShake=(new Vector3(0,2f,120));}
		}
}}}
