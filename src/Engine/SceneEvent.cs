/*
 * Runs a queue of SceneEvent objects in order, one at a time, from a helper Entity that Start adds
 * to FP.world with Update as its per-frame action. Each frame Update looks at the first event: an
 * Idle event gets OnEvent (marks it Running and fires Start), its Update callback runs, and it
 * stays queued while Time is above zero. Once Time reaches zero or below, the event is removed,
 * Dispose fires, and the next event is tried in the same frame. The handler never lowers Time
 * itself; only SceneEvent.Tick does. Start must run before SetPause, Toggle, Clear or Stop do
 * anything, because they act through Handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NowherePatrol.Engine
{
    public class SceneEventHandler
    {
        private LinkedList<SceneEvent> Events;
        private Entity Handle;

        /// <summary>
        /// Sums the remaining Time of every queued event, including the one running now; for
        /// example, events holding 30 and 12 give 42.
        /// </summary>
        public float SceneLength
        {
            get
            {
                float Total = 0;

                foreach (SceneEvent Event in Events)
                {
                    Total += Event.Time;
                }

                return Total;
            }
        }

        public EventState State = EventState.Idle;

        public bool Persistent = false;
        public SceneEvent Current = null;

        /// <summary>
        /// Both flags are static, so one assignment affects every handler; the constructor resets
        /// ClearAll for all of them.
        /// </summary>
        public static bool ClearAll = false;
        public static bool PAUSEALL = false;

        public SceneEventHandler()
        {
            ClearAll = false;
            Events = new LinkedList<SceneEvent>();
        }

        public void Start()
        {
            Entity en = new Entity(0, 0);
            en.label = "event";
            en.UpdateAction = this.Update;
            FP.world.add(en);

            Handle = en;
        }

        /// <summary>
        /// Passing true reattaches Update and marks the handler Running, and passing false detaches
        /// it and marks it Paused, so the default argument pauses. Handle must already be set by
        /// Start.
        /// </summary>
        public void SetPause(bool on = false)
        {
            if (on == true && Handle.UpdateAction == null)
            {
                State = EventState.Running;
                Handle.UpdateAction = this.Update;
            }

            if (on == false && Handle.UpdateAction != null)
            {
                Handle.UpdateAction = null;
                State = EventState.Paused;
            }
        }

        /// <summary>
        /// Flips the attached action without touching State, unlike SetPause.
        /// </summary>
        public void Toggle()
        {
            if (Handle != null)
            {
                if (Handle.UpdateAction != null) Handle.UpdateAction = null;
                else Handle.UpdateAction = this.Update;
            }
        }

        /// <summary>
        /// Empties the queue but leaves the entity in the world; on its next Update the empty queue
        /// removes it unless Persistent is set.
        /// </summary>
        public void Clear()
        {
            if (Handle != null)
            {
                Events.Clear();
                Current = null;
            }
        }

        /// <summary>
        /// Unlike Clear, this removes the entity at once and nulls Handle, so Toggle, Clear and
        /// Stop do nothing afterwards until Start is called again.
        /// </summary>
        public void Stop()
        {
            if (Handle != null)
            {
                Events.Clear();
                FP.world.remove(Handle);
                Handle = null;
            }
        }

        public void Update()
        {
            if (PAUSEALL) return;
            if (ClearAll) Stop();

            if (Events.Count > 0)
            {
                SceneEvent e = Events.First();
                Current = e;

                switch (e.State)
                {
                    case EventState.Idle:
                    case EventState.Running:
                        {
                            if (e.State == EventState.Idle) e.OnEvent();
                            if (e.Update != null) e.Update();
                            // An event with time left stays first in the queue and is resumed next
                            // frame, already Running, so Start fires only once.
                            if (e.Time > 0) break;
                            e.State = EventState.Finished;

                            Events.RemoveFirst();
                            if (e.Dispose != null) e.Dispose();

                            // The recursion lets a chain of zero-time events all run within one
                            // frame, one stack level per event.
                            Update();
                            break;
                        }
                    // An event already marked Finished is dropped and disposed without its Start
                    // or Update running.
                    case EventState.Finished:
                        {
                            Events.RemoveFirst();
                            if (e.Dispose != null) e.Dispose();

                            Update();
                            break;
                        }
                }
            }
            else
            {
                if (!Persistent)
                    FP.world.remove(Handle);
            }
        }

        public void AddList(params SceneEvent[] e)
        {
            if (e == null) return;

            for (int i = 0; i < e.Length; i++)
                Events.AddLast(e[i]);
        }

        /// <summary>
        /// Prepends the given events in argument order: a queue of [C] with AddListBefore(A, B)
        /// becomes [A, B, C], so a running C waits behind them while keeping its Running state.
        /// </summary>
        public void AddListBefore(params SceneEvent[] e)
        {
            if (e == null)return;

            var Temp = e.ToList();
            Temp.AddRange(Events);
            Events = new LinkedList<SceneEvent>(Temp);
        }

        public void Add(SceneEvent e)
        {
            Events.AddLast(e);
        }
    }

    public class SceneEvent
    {
        public Action Start;
        public Action Update;
        public Action Dispose;

        public float Time = 0;
        public EventState State = EventState.Idle;

        public SceneEvent() { }

        public SceneEvent(Action start, Action update)
        {
            Start = start;
            Update = update;
        }

        /// <summary>
        /// Virtual, so subclasses can change what happens on an event's first frame.
        /// </summary>
        public virtual void OnEvent()
        {
            State = EventState.Running;
            if (Start != null) Start();
        }

        /// <summary>
        /// Time counts down by the given amount, one per call by default.
        /// </summary>
        public void Tick(float t = 1.0f)
        {
            Time -= t;
        }
    }

}
