/*
 * Plays background music and sound effects through XNA SoundEffectInstance objects held in static
 * fields. Sound's constructor creates a shared placeholder SoundArg. InitializeSound then loads
 * each effect into its own SoundArg and, with audio on, builds the MusicSound song table once.
 * Effects are triggered through SoundArg.Play, which hands off to Sound.Play; retriggering a
 * playing effect stops it and flags Restart, and Sound.Update plays flagged effects again.
 * MusicSound keeps one current song, which RunSong picks from the room name, and most entry points
 * return early when Game1.UseAudio is false.
 */
using Microsoft.Xna.Framework.Audio;
using NowherePatrol.Entities;
using System;

namespace NowherePatrol.Engine
{
    public class MusicSound
    {
        /// <summary>
        /// Set from the constructor's index by a plain cast, so it matches the song's slot in songs
        /// only because InitializeSound passes each entry its own array position.
        /// </summary>
        public SongName Name;
        /// <summary>
        /// One instance per song, created once, so replaying a song restarts this same voice.
        /// </summary>
        public SoundEffectInstance sound;
        public bool Loop = true;
        /// <summary>
        /// The song Play last started; Play stops it before switching, so songs started through
        /// Play never overlap.
        /// </summary>
        public static SoundEffectInstance CurrentSong = null;
        public static MusicSound[] songs = null;

        public MusicSound(SoundEffect s, int index = 0, bool loop = true)
        {
            this.sound = s.CreateInstance();
            this.Name = (SongName)index;
            this.Loop = loop;
        }

        /// <summary>
        /// Volume is the product of three globals, e.g. music 0.8 × dampen 0.5 × fade 1 gives 0.4,
        /// set only when the song starts. Passing the current song again stops it and plays it from
        /// the start.
        /// </summary>
        public static void Play(MusicSound s)
        {
            if (s == null || !Game1.UseAudio) return;

            if (CurrentSong != null)
                CurrentSong.Stop();

            CurrentSong = s.sound;
            CurrentSong.Volume = Global.MusicVolume * Global.OVERLAYDAMPEN * Global.FADEVOLUME;
            CurrentSong.IsLooped = s.Loop;
            CurrentSong.Play();
        }

        public static void InitializeSound()
        {
            // Built once; later calls, including the rebuild after a failed effect, keep the
            // existing songs.
            if (songs == null)
            {
                // Each index equals its array slot, which Play(int) and RunSong rely on: 0 title,
                // 1 boss A, 2 boss B, 3 finale, 4 credits, 5-8 the non-looping win, lose, game
                // over and intro tracks, 9 boss C.
                songs = new MusicSound[]
                {
                    new MusicSound(Game1.Request<SoundEffect>("music/title"), 0),
                    new MusicSound(Game1.Request<SoundEffect>("music/bossa"), 1),
                    new MusicSound(Game1.Request<SoundEffect>("music/bossb"), 2),
                    new MusicSound(Game1.Request<SoundEffect>("music/finale"), 3),
                    new MusicSound(Game1.Request<SoundEffect>("music/credits"), 4),
                    new MusicSound(Game1.Request<SoundEffect>("music/win"), 5, false),
                    new MusicSound(Game1.Request<SoundEffect>("music/lose"), 6, false),
                    new MusicSound(Game1.Request<SoundEffect>("music/gameover"), 7, false),
                    new MusicSound(Game1.Request<SoundEffect>("music/intro"), 8, false),
                    new MusicSound(Game1.Request<SoundEffect>("music/bossc"), 9),
                };
            }
        }

        public static void Stop()
        {
            if (!Game1.UseAudio || CurrentSong == null) return;

            CurrentSong.Stop();
        }

        /// <summary>
        /// No range check here: an index outside 0-9 throws, unlike RunSong, which swallows errors.
        /// </summary>
        public static void Play(int index)
        {
            if (!Game1.UseAudio || songs == null) return;
            Play(songs[index]);
        }

        /// <summary>
        /// Chooses the song for Scene.LevelRoomName; any exception inside is caught and dropped, so
        /// a failure here never reaches the caller.
        /// </summary>
        public static void RunSong()
        {
            try
            {
                if (songs != null && Game1.UseAudio)
                {
                    // Rooms sharing a case share a track; because Play restarts a song passed
                    // again, calling this for a room whose track is already playing starts it
                    // over.
                    switch (Scene.LevelRoomName)
                    {
                        case "boss 1":
                        case "miniboss 2":
                        case "boss 3":
                        case "miniboss 1":
                            Play(songs[1]); 
                            break;
                        case "boss 5":
                            Play(songs[9]);
                            break;
                        case "boss ex1":
                        case "boss ex3":
                        case "boss 4":
                        case "miniboss 3":
                        case "boss 2":
                            Play(songs[2]); 
                            break;
                        case "boss 6":
                            Play(songs[3]); 
                            break;
                        // On the continue and game-over menus nothing is called, so whatever song
                        // is playing keeps playing.
                        case "menus":
                            if (Global.MenuIndex != MenuState.continuemenu && Global.MenuIndex != MenuState.gameover)
                                Play(songs[0]);
                            break;
                        case "cutscenes":
                            // Credits play at level 12 or when Level.BadEnd() holds, but never
                            // while CurrentLevelIndex is 0; any other cutscene silences the music.
                            if ((Global.CurrentLevelIndex == 12 || Level.BadEnd()) && Global.CurrentLevelIndex != 0)
                            {
                                Play(songs[4]);
                            }
                            else if (CurrentSong != null) CurrentSong.Stop();
                            break;
                        // Any room not listed stops the music.
                        default:
                            if (CurrentSong != null) CurrentSong.Stop();
                            break;
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Wraps one SoundEffectInstance with a base volume and play rules; a SoundArg built with no
    /// arguments is a placeholder whose members do nothing.
    /// </summary>
    public class SoundArg
    {
        public SoundEffectInstance sound;
        /// <summary>
        /// Each property checks empty first, so the placeholder, whose sound is null, reads as not
        /// looping, not playing, zero pan and zero pitch.
        /// </summary>
        public bool Loop { get => !empty ? sound.IsLooped : false; set { if (!empty) sound.IsLooped = value; } }
        public bool Playing { get => !empty && sound.State == SoundState.Playing; }
        public float Pan { get => empty ? 0 : sound.Pan; set { if (!empty) sound.Pan = value; } }
        public float Pitch { get => empty ? 0 : sound.Pitch; set { if (!empty) sound.Pitch = value; } }

        /// <summary>
        /// Set by Sound.Play when a playing effect is retriggered, and cleared by Sound.Update
        /// after replaying it.
        /// </summary>
        public bool Restart = false;
        private bool loop = false;
        /// <summary>
        /// When true, a retrigger during playback restarts the effect; when false, the retrigger is
        /// dropped until the effect has stopped.
        /// </summary>
        public bool ForcePlay = true;
        /// <summary>
        /// Base level, scaled by Sound.SoundVolume each time Sound.Play runs rather than applied to
        /// the instance here.
        /// </summary>
        public float Volume = 1f;
        private bool empty = false;
        private static bool logged = false;

        public SoundArg()
        {
            empty = true;
        }
        /// <summary>
        /// Creates a fresh instance so each SoundArg owns its voice; pitch and pan go straight onto
        /// it, while volume waits for Play.
        /// </summary>
        public SoundArg(SoundEffect sound, float Volume = 1f, float Pitch = 0, float Pan = 0)
        {
            this.sound = sound.CreateInstance();
            this.sound.IsLooped = false;
            this.Volume = Volume;
            this.sound.Pitch = Pitch;
            this.sound.Pan = Pan;
        }

        /// <summary>
        /// Wraps an existing instance as is, keeping its loop flag and the default Volume of 1.
        /// </summary>
        public SoundArg(SoundEffectInstance sound)
        {
            this.sound = sound;
        }

        /// <summary>
        /// The placeholder never reaches Sound.Play; any exception thrown there lands in the catch
        /// below.
        /// </summary>
        public void Play()
        {
            if (empty) return;
            try
            {
                NowherePatrol.Engine.Sound.Play(this);
            }
            catch (Exception)
            {
                if (!logged)
                    logged = true;
                // On a play failure every sound is stopped and disposed, then the whole sound set
                // is rebuilt once.
                for (int i = 0; i < Sound.sounds.Length; i++)
                {
                    Sound.sounds[i].sound.Stop();
                    Sound.sounds[i].sound.Dispose();
                }
                // Reloads every effect into new SoundArg objects and rebinds the static fields;
                // the song table is left as it is.
                NowherePatrol.Engine.Sound.InitializeSound();
            }
        }

        /// <summary>
        /// Only a playing effect is stopped; a paused one stays paused.
        /// </summary>
        public void Stop()
        {
            if (empty) return;
            if (sound.State == SoundState.Playing)
                sound.Stop();
        }
    }

    public class Sound
    {
        /// <summary>
        /// Every effect in one array for the bulk operations; filled by InitializeSound and null
        /// before it runs.
        /// </summary>
        public static SoundArg[] sounds = null;

        public static SoundArg bossshoot;
        public static SoundArg dash;
        public static SoundArg explodebig;
        public static SoundArg explodetiny;
        public static SoundArg familiarrelease;
        public static SoundArg familiarsummon;
        public static SoundArg footstep;
        public static SoundArg impactheavy;
        public static SoundArg impactsoft;
        public static SoundArg itemget;
        public static SoundArg jump;
        public static SoundArg menupress;
        public static SoundArg menuselect;
        public static SoundArg mobhit;
        public static SoundArg playerhit;
        public static SoundArg playershoot;
        public static SoundArg plink;
        public static SoundArg ticktock;
        public static SoundArg timestop;
        public static SoundArg uselaser;
        public static SoundArg userift;
        public static SoundArg bossshootminor;
        public static SoundArg bosshit;
        public static SoundArg slash;
        public static SoundArg twinkle;
        public static SoundArg bulletdeath;
        public static SoundArg bulletdeathalt;
        public static SoundArg flight;
        
        /// <summary>
        /// Base volume presets passed to sa; each is multiplied by SoundVolume at play time.
        /// </summary>
        public static float VOLUMEVERYLOW { get => 0.2f; }
        public static float VOLUMELOW { get => 0.4f; }
        public static float VOLUMEMID { get => 0.6f; }
        public static float VOLUMEHIGH { get => 0.8f; }
        public static float VOLUMEVERYHIGH { get => 1; }

        public static float SoundVolume { get => Global.SoundVolume; set => Global.SoundVolume = value; }
        /// <summary>
        /// Shared placeholder that sa returns when audio is off; created by the constructor before
        /// InitializeSound runs.
        /// </summary>
        private static SoundArg empty = null;

        /// <summary>
        /// With audio off, returns null without touching the content loader.
        /// </summary>
        public static SoundEffect load(string name)
        {
            if (!Game1.UseAudio) return null;
            string folder = "sound/";
            return Game1.Request<SoundEffect>(folder + name);
        }
        public static SoundArg sa(SoundEffect s, float Volume = 1f, float Pitch = 0, float Pan = 0)
        {
            if (!Game1.UseAudio) return empty;
            return new SoundArg(s, Volume, Pitch, Pan);
        }

        /// <summary>
        /// Stops paused effects as well as playing ones.
        /// </summary>
        public static void StopAll()
        {
            if (!Game1.UseAudio) return;
            for (int i = 0; i < sounds.Length; i++)
            {
                var s = sounds[i].sound;
                if (s.State != SoundState.Stopped)
                    s.Stop();
            }
        }

        /// <summary>
        /// Toggles: playing effects pause and paused ones resume, so two calls restore the earlier
        /// state; stopped effects and music are untouched.
        /// </summary>
        public static void PauseAll()
        {
            if (!Game1.UseAudio) return;
            for (int i = 0; i < sounds.Length; i++)
            {
                var s = sounds[i].sound;
                if (s.State == SoundState.Paused)
                    s.Resume();
                else if (s.State == SoundState.Playing)
                    s.Pause();
            }
        }

        /// <summary>
        /// With audio off, every field becomes the same placeholder, so the ForcePlay writes below
        /// all land on that one object, and the method returns before loading music.
        /// </summary>
        public static void InitializeSound()
        {
            // XNA pitch runs from -1 to 1 octave, so explodebig's -.25 is a quarter octave down
            // and mobhit's 1 a full octave up.
            bossshoot = sa(load("bossshoot"), VOLUMEMID);
            // Rapid-fire effects (this one, playershoot, plink and bulletdeathalt) turn ForcePlay
            // off, so repeated triggers do not keep cutting them off.
            bossshoot.ForcePlay = false;
            dash = sa(load("dash"), VOLUMELOW);
            explodebig = sa(load("explodebig"), VOLUMEHIGH, -.25f);
            explodetiny = sa(load("explodetiny"), 1);
            familiarrelease = sa(load("familiarrelease"), VOLUMEHIGH);
            familiarsummon = sa(load("familiarsummon"), VOLUMEHIGH, .25f);
            footstep = sa(load("footstep"), VOLUMEVERYLOW);
            impactheavy = sa(load("impactheavy"), VOLUMEMID);
            impactsoft = sa(load("impactsoft"), VOLUMELOW);
            itemget = sa(load("itemget"), VOLUMEMID);
            jump = sa(load("jump"), VOLUMELOW);
            menupress = sa(load("menupress"), VOLUMEVERYHIGH);
            menuselect = sa(load("menuselect"), VOLUMEVERYHIGH);
            mobhit = sa(load("mobhit"), VOLUMELOW, 1);
            playerhit = sa(load("playerhit"), VOLUMEMID);
            playershoot = sa(load("playershot"), VOLUMEMID, -.25f);
            playershoot.ForcePlay = false;
            plink = sa(load("plink"), VOLUMEVERYLOW, -.25f);
            plink.ForcePlay = false;
            ticktock = sa(load("ticktock"), VOLUMEVERYHIGH);
            timestop = sa(load("timestop"), VOLUMEVERYHIGH);
            uselaser = sa(load("uselaser"), VOLUMEVERYHIGH);
            userift = sa(load("userift"), VOLUMEVERYHIGH);
            bossshootminor = sa(load("bossshootminor"), VOLUMEMID);
            bosshit = sa(load("bosshit"), VOLUMEMID);
            slash = sa(load("slash"), VOLUMELOW);
            twinkle = sa(load("twinkle"), VOLUMELOW);
            bulletdeath = sa(load("bulletdeath"), VOLUMEHIGH);
            bulletdeathalt = sa(load("bulletdeathalt"), VOLUMEHIGH);
            bulletdeathalt.ForcePlay = false;
            flight = sa(load("flight"), VOLUMEVERYHIGH);

            sounds = new SoundArg[]
            {
                bossshoot,
                dash,
                explodebig,
                explodetiny,
                familiarrelease,
                familiarsummon,
                footstep,
                impactheavy,
                impactsoft,
                itemget,
                jump,
                menupress,
                menuselect,
                mobhit,
                playerhit,
                playershoot,
                plink,
                ticktock,
                timestop,
                uselaser,
                userift,
                bossshootminor,
                bosshit,
                slash,
                twinkle,
                bulletdeath,
                bulletdeathalt,
                flight
            };

            if (!Game1.UseAudio) return;

            MusicSound.InitializeSound();
        }

        /// <summary>
        /// The placeholder must exist before InitializeSound, because sa hands it out when audio is
        /// off; each construction reloads all effects.
        /// </summary>
        public Sound()
        {
            if (empty == null)
                empty = new SoundArg();

            InitializeSound();
        }

        public static void Update()
        {
            // sounds[0] being the placeholder means audio was off at load time, so there is
            // nothing to replay.
            if (Game1.UseAudio && sounds != null && sounds[0] != empty)
            {
                for (int i = 0; i < sounds.Length; i++)
                {
                    var sa = sounds[i];
                    if (sa.Restart)
                    {
                        // The earlier retrigger left the effect stopped, so this Play finds it
                        // Stopped and starts it, one Update after the trigger.
                        sa.Play();
                        sa.Restart = false;
                    }
                }
            }
        }

        /// <summary>
        /// The instance volume is refreshed on every call; e.g. base 0.6 at SoundVolume 0.5 plays
        /// at 0.3.
        /// </summary>
        public static void Play(SoundArg sa)
        {
            if (!Game1.UseAudio || sa == null) return;
            sa.sound.Volume = sa.Volume * SoundVolume;
            var s = sa.sound;
            if (!s.IsLooped)
            {
                // A ForcePlay retrigger while playing stops the effect now and defers the replay
                // to Update; a non-forced call plays only from Stopped, so a paused effect ignores
                // it.
                if (sa.ForcePlay && s.State == SoundState.Playing)
                {
                    sa.Stop();
                    sa.Restart = true;
                }
                else
                {
                    if (s.State == SoundState.Stopped)
                        s.Play();
                }
            }
            else
            {
                // Looped effects skip the stop-and-restart rules.
                s.Play();
            }
        }
    }
}
