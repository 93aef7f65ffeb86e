/*
 * Builds menus as trees of Button nodes, each carrying delegates for confirming, cancelling,
 * drawing, per-frame work and custom selection. Shared static state holds the active node
 * (Current), the direction pressed this frame (Dir) and a Confirmed flag that blocks confirm and
 * cancel input. Focus and GoBack move Current down and up the tree, calling OnLeave on the old
 * node before OnActive on the new one. Update reads input into Dir, steps the selected index,
 * fires confirm or cancel, then runs the update delegate. RenderAll draws a node and then its
 * subtree.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NowherePatrol.Entities
{
    public class Button
    {
        #region Constructors
        /// <summary>
        /// Keeps the passed list itself, so later changes to that list change this node's children,
        /// and points each child's Parent here.
        /// </summary>
        public Button(float x, float y, string label, Action<Entities.Button> confirm,
            Action<Button> cancel, List<Button> children)
            : this(x, y, label, confirm, cancel)
        {
            this.children = children;
            foreach (Button b in children)
                b.Parent = this;
        }
        /// <summary>
        /// Copies the array into a new list, so the array and the node's children stay separate
        /// afterwards.
        /// </summary>
        public Button(float x, float y, String label, Action<Entities.Button> confirm,
            Action<Button> cancel, Button[] children)
            :this(x,y,label,confirm,cancel)
        {
            this.children = children.ToList();
            for (int i = 0; i < children.Length; i++)
            {
                children[i].Parent = this;
            }
        }
        /// <summary>
        /// Leaves children null, and Focus creates the list on first use.
        /// </summary>
        public Button(float x, float y, string label, Action<Entities.Button> confirm, Action<Button> cancel)
        {
            this.x = x;
            this.y = y;
            this.label = label;
            this.confirm = confirm;
            this.cancel = cancel;
        }
        public Button(float x, float y, string label, Action<Entities.Button> confirm)
            :this(x,y,label,confirm,null)
        {

        }
        /// <summary>
        /// Places the node at the origin with an empty label and no cancel action.
        /// </summary>
        public Button(Action<Entities.Button> confirm)
            :this(0,0,"",confirm,null)
        {

        }
        #endregion
        #region Varibles

        /// <summary>
        /// Indexes the list directly, so an index outside 0 to Count-1 throws instead of returning
        /// null.
        /// </summary>
        public Button child(int index)
        {
            Button temp;
            temp = this.children[index];
            if (temp == null)
                temp = null;
            return temp;
        }
        /// <summary>
        /// Yields null when selected is below 0 or at or past Count, for example selected 3 with
        /// three children; children must be set.
        /// </summary>
        public Button selectedChild()
        {
            return (this.selected < this.children.Count && this.selected >= 0) ?
                (this.children[this.selected])
                : null;
        }
        /// <summary>
        /// Acts on b's selected child, not on this node, and does nothing when b has no child at
        /// that index.
        /// </summary>
        public void ConfirmChild(Button b)
        {
            Button s = b.selectedChild();
            if (s != null)
                s.confirm(s);
        }
        /// <summary>
        /// Works like ConfirmChild but also skips a child whose cancel is unset.
        /// </summary>
        public void CancelChild(Button b)
        {
            Button s = b.selectedChild();
            if (s != null && s.cancel != null)
                s.cancel(s);
        }
        public static Button Current = null;
        public static Button Host = null ;
        /// <summary>
        /// While true, Update ignores confirm and cancel presses but still moves the selection and
        /// runs update.
        /// </summary>
        public static bool Confirmed = false;
        /// <summary>
        /// Each axis is -1, 0 or 1 per frame; left and up win over right and down when both are
        /// pressed.
        /// </summary>
        public static Vector2 Dir = Vector2.Zero;
        public static int ConfirmPriority = 0;
        public Vector4 UDLR = new Vector4(-1);
        public Button Parent = null;
        public string label = "";
        public System.Action<Button> confirm = null;
        public System.Action<Button> cancel = null;
        public System.Action<Button> selectedchanged = null;
        public System.Action<Button> update = null;
        public System.Action OnActive = null;
        public System.Action OnLeave = null;
        public Func<Vector2, int> Select = null;
        public Action<SpriteBatch> Render = null;
        /// <summary>
        /// The cancel action under the name the menus use.
        /// </summary>
        public System.Action<Button> back { get { return cancel; } set { cancel = value; } }
        /// <summary>
        /// Chains a draw after the ones already set.
        /// </summary>
        public void AddRender(Action<SpriteBatch> r) { Render += r; }
        /// <summary>
        /// Chains a per-frame step after the ones already set.
        /// </summary>
        public void AddUpdate(System.Action<Button> u) { update += u; }
        public List<Button> children = null;
        public int selected = 0;
        public Vector2 Position;
        public Vector2 Size;
        public virtual float x { get { return Position.X; } set { Position.X = value; } }
        public virtual float y { get { return Position.Y; } set { Position.Y = value; } }
        public virtual float width { get { return Size.X; } set { Size.X = value; } }
        public virtual float height { get { return Size.Y; } set { Size.Y = value; } }
        public float value = 0;
        #endregion
        #region Functions
        #region Static Activation
        /// <summary>
        /// Current must be set. If b is already one of Current's children, its Parent is left as it
        /// was; otherwise it is appended and reparented, which lets GoBack return here and makes
        /// Current's RenderAll draw it.
        /// </summary>
        public static void Focus(Button b)
        {
            if (Current.OnLeave != null)
                Current.OnLeave();
            if (Current.children == null || !Current.children.Contains(b))
            {
                b.Parent = Current;
                if (Current.children == null)
                    Current.children = new List<Button>();
                Current.children.Add(b);
            }
            Current = b;
            if (Current.OnActive != null)
                Current.OnActive();
        }
        /// <summary>
        /// Moves Current to b's parent but calls OnLeave on whatever node is Current, not on b; a
        /// node with no parent leaves Current unchanged.
        /// </summary>
        public static void GoBack(Button b)
        {
            if (b.Parent != null)
            {
                if (Current.OnLeave != null)
                    Current.OnLeave();
                Current = b.Parent;
                if (Current.OnActive != null)
                    Current.OnActive();
            }
        }
        #endregion
        #region Render
        /// <summary>
        /// Draws depth-first, each node before its children and the children in list order, so
        /// later siblings draw over earlier ones.
        /// </summary>
        public void RenderAll(SpriteBatch T)
        {
            if(Render!=null)
            Render(T);
            if (children != null)
            {
                for (int i = 0; i < children.Count; i += 1)
                    children[i].RenderAll(T);
            }
        }
        #endregion
        #region Selecting
        /// <summary>
        /// Without a Select delegate, X takes precedence: Dir (1,1) adds 1 and Dir (0,-1) subtracts
        /// 1. The sum can fall outside the child range, and Update reduces it afterwards.
        /// </summary>
        public static void select(Button b)
        {
            if (b.Select != null)
                b.selected = b.Select(Dir);
            else
                b.selected += (int)(Dir.X == 0 ? Dir.Y : Dir.X);
        }
        /// <summary>
        /// True for any gamepad button and for keys other than the four arrows, and false for a
        /// value of any other type. This keeps arrow keys for navigation only.
        /// </summary>
        public static bool isnotdir(object key)
        {
            return (key is Keys && (Keys)key != Keys.Right && (Keys)key != Keys.Left && (Keys)key != Keys.Up && (Keys)key != Keys.Down) 
                || (key is Buttons);
        }
        /// <summary>
        /// Plays the shared select sound at a lowered pitch.
        /// </summary>
        public static void SoundCancel()
        {
            NowherePatrol.Engine.Sound.menuselect.Pitch = -0.5f;
            NowherePatrol.Engine.Sound.menuselect.Play();
        }
        public static void SoundProceed()
        {
            NowherePatrol.Engine.Sound.menupress.Pitch = 0f;
            NowherePatrol.Engine.Sound.menupress.Play();
        }
        public static void SoundProceedStop()
        {
            NowherePatrol.Engine.Sound.menupress.Stop();
        }
        public static void SoundSelectStop()
        {
            NowherePatrol.Engine.Sound.menuselect.Stop();
        }

        public void Update()
        {
            // A bound control counts only if isnotdir accepts it, while the arrow keys are always
            // read directly.
            Dir = (
                new Vector2(
                ((
                Input.pressed(Controls.left) && Button.isnotdir(Controls.left)) ||
                 Input.pressed(Keys.Left) ? -1 :
                    (((Input.pressed(Controls.right) && Button.isnotdir(Controls.right)))
                     || Input.pressed(Keys.Right)) ? 1 : 0

                    ),
                (
                ((Input.pressed(Controls.up) && Button.isnotdir(Controls.up)) || Input.pressed(Keys.Up)) ? -1 :
                    (((Input.pressed(Controls.down) && Button.isnotdir(Controls.down))) || Input.pressed(Keys.Down)) ? 1 : 0
                    )
                    )
            );
            // Selection moves only while some node is Current, but it moves this node's index.
            if (Current != null)
                if (Dir != Vector2.Zero)
                {
                    // The index is reduced with FP.mod by the child count before stepping, so
                    // Select and selectedchanged start from the reduced value, and again after
                    // stepping. With no children neither step runs.
                    if (this.children != null)
                        this.selected = FP.mod(this.selected, this.children.Count);
                    // Resets the pitch that SoundCancel may have left at -0.5.
                    Sound.menuselect.Pitch = 0;
                    Sound.menuselect.Play();
                    Button.select(this);
                    if (this.selectedchanged != null)
                        this.selectedchanged(this);
                    if (this.children != null)
                        this.selected = FP.mod(this.selected, this.children.Count);
                }
            if (!Confirmed)
            {
                // Confirm fires on jump, alternate jump or Enter, and confirm itself must be set.
                if ((Input.pressed(Controls.jump) && isnotdir(Controls.jump))
                    || (Input.pressed(Controls.altjump) && isnotdir(Controls.altjump))
                    || Input.pressed(Keys.Enter))
                {
                    Button.SoundProceed();
                    this.confirm(this);
                }
                // Cancel fires on shoot, alternate shoot or Backspace, and only when a cancel
                // action exists.
                if (
                    (Input.pressed(Controls.shoot) && isnotdir(Controls.shoot))
                    || (Input.pressed(Controls.altshoot) && isnotdir(Controls.altshoot))
                    || Input.pressed(Keys.Back))
                    if (this.cancel != null)
                    {
                        Button.SoundCancel();

                        this.cancel(this);
                    }
            }
            // Runs every frame after input handling, even while Confirmed is set.
            if (this.update != null)
                this.update(this);
        }
        #endregion
        #endregion
    }

}
