using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Engine.graphics
{
	/// <summary>
	/// Represents an animation in a Spritemap.
	/// </summary>
	public class Animation : Graphic
	{
		public Rectangle SheetOffset;
		/// <summary>
		/// The frame_ index of the current frame_.
		/// </summary>
		public int _index = 0;

		/// <summary>
		/// Used internally for animation timing
		/// </summary>
		public float _timer = 0.0f;

		/// <summary>
		/// Whether the animation has completed.
		/// </summary>
		public bool complete = false;

		/// <summary>
		/// Whether the animation reverses on loop.
		/// </summary>
		public bool reverse = false;

		// Animation information.
		public Rectangle clip;
		/// <summary>
		/// The frame_ currently displayed.
		/// </summary>
		public int frame = 0;

		/// <summary>
		/// Scale to draw the animation at.
		/// </summary>
		public float scale = 1.0f;

		/// <summary>
		/// Horizontal scale to draw the animation at.
		/// </summary>
		public float scaleX = 1.0f;

		/// <summary>
		/// Vertical scale to draw the animation at.
		/// </summary>
		public float scaleY = 1.0f;
		public Vector2 offset;
		/// <summary>
		/// If the graphic should update and render.
		/// </summary>
		public bool visible = true;
		public int width, height;
		public float x, y;
		public Vector2 origin;
		public Color color = Color.White;
		public Microsoft.Xna.Framework.Graphics.BlendState blend;
		public Microsoft.Xna.Framework.Graphics.SpriteEffects effect = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;

		public bool UseTarget = false;
		public string name;
		public int[] frames;
		public float angle;
		public float frameRate;
		public int frameCount;
		public bool loop;
		public Spritemap.callbackFunction callBack;

		/// <summary>
		/// Frame to cycle back to when looping.
		/// </summary>
		public int loopAt;
		public bool STATIC_DELTA = false;
		/// <summary>
		/// Whether PlayOwn advances the frames; cleared, the animation holds its current frame.
		/// </summary>
		public bool Animate = true;
		private Spritemap _parent;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="frames">Array of frames to animate.</param>
		/// <param name="frameRate">Animation speed.</param>
		/// <param name="clip">The clipping rectangle of the animation, based off the source texture.</param>
		/// <param name="width">The width of the animation.</param>
		/// <param name="height">The height of the animation.</param>
		/// <param name="loop">If the animation will loop.</param>
		/// <param name="callback">Optional callback function for animation end.</param>
		/// <param name="loopAt">Frame to loop at.</param>
		public Animation(int[] frames, float frameRate, Rectangle clip, int width, int height, bool loop = true, Spritemap.callbackFunction callback = null, int loopAt = -1)
			: this("", frames, frameRate, loop, null, callback, loopAt) {
			_index = frame = frames[0];
			this.clip = new Rectangle(0, 0, width, height);
			this.width = width;
			this.height = height;
			SheetOffset = clip;
			updatebuffer();
			offset = new Vector2();
			origin = new Vector2();
		}

		/// <summary>
		/// Sets the animation name, frames, frameRate, looping, and parent. 
		/// </summary>
		public Animation(string name, int[] frames, float frameRate, bool loop = true, Spritemap parent = null, Spritemap.callbackFunction callback = null, int loopAt = -1) {
			this.name = name;
			this.frames = frames;
			// This constructor maps a frameRate of 0 to 60; the sheet constructor keeps 0, which
			// never advances the timer.
			this.frameRate = frameRate == 0 ? 60 : frameRate;
			this.loop = loop;
			this.frameCount = frames.Length;
			this.parent = parent;
			this.callBack = callback;
			this.loopAt = loopAt;
		}

		public Animation(Spritemap parent, int[] frames, float frameRate, Rectangle sheetOffset, int frameWidth, int frameHeight, bool loop = true, Spritemap.callbackFunction callback = null, int loopAt = -1) {
			this.frames = frames;
			this._index = this.frame = this.frames[0];
			this.clip = new Rectangle(0, 0, frameWidth, frameHeight);
			this.SheetOffset = sheetOffset;
			this.width = frameWidth;
			this.height = frameHeight;
			this.loop = loop;
			this.frameRate = frameRate;
			this.loopAt = Math.Max(loopAt, 0);
			this.callBack = callback;
			this.frameCount = frames.Length;
			this._parent = parent;
			updatebuffer();
			offset = new Vector2();
			origin = new Vector2();
		}

		/// <summary>
		/// An animation over a whole sheet loaded by name, whose cell size ends the name
		/// ("Patterns_96X64": 96 by 64 cells). Every cell from (x, y) on is a frame, in order,
		/// looped at frameRate.
		/// </summary>
		public Animation(string sheet, float frameRate, int x, int y) {
			Texture2D tex = Game1.Request<Texture2D>(sheet);
			string[] size = sheet.Substring(sheet.LastIndexOf('_') + 1).ToUpper().Split('X');
			width = int.Parse(size[0]);
			height = int.Parse(size[1]);
			SheetOffset = new Rectangle(x, y, tex.Width - x, tex.Height - y);
			frameCount = Math.Max(1, (SheetOffset.Width / width) * (SheetOffset.Height / height));
			frames = new int[frameCount];
			for (int i = 0; i < frameCount; i++)
				frames[i] = i;
			clip = new Rectangle(0, 0, width, height);
			this.frameRate = frameRate;
			loop = true;
			_parent = new Spritemap(tex, width, height);
			updatebuffer();
		}

		/// <summary>
		/// Shows frame f (an index into frames) at once.
		/// </summary>
		public void updateframe(int f) {
			_index = f;
			frame = frames[f];
			updatebuffer();
		}

		/// <summary>
		/// Plays the animation.
		/// </summary>
		public void play(bool reset = false, bool reverse = false) {
			// The sheet constructor leaves name null, so those animations go through
			// playAnimation. The first constructor passes "", so those play by name.
			if (name != null)
				_parent.play(name, reset, reverse);
			else
				_parent.playAnimation(this, reset, reverse);

		}

		/// <summary>
		/// Parent sprite component.
		/// </summary>
		public Spritemap parent { get { return _parent; } set { _parent = value; } }

		public void centerOrigin() {
			origin = new Vector2();
			origin.X += width / 2;
			origin.Y += height / 2;
		}
		public void center00() {
			offset = origin;
		}

		public void centerAll() {
			centerOrigin();
			center00();
		}

		// Return the Game DELTA or FRAMERATE
		public float delta {
			get {
				// STATIC_DELTA pins delta to about 1/60 s, so animation speed ignores the real
				// frame time.
				return STATIC_DELTA ? 0.016667f : Game1.delta;
			}
		}
		public void PlayOwn() {
			if (!complete && Animate) {
				// _timer counts frames due. For example, frameRate 12 with delta 1/60 adds 0.2 per
				// call, so the frame advances every 5th call.
				_timer += frameRate * delta * 1f;
				if (_timer >= 1) {
					// Loops so that several frames can pass in one call when frameRate * delta is
					// 1 or more.
					while (_timer >= 1) {
						_timer -= 1;
						_index += reverse ? -1 : 1;
						// The end is reached at -1 when reversing and at frameCount when going
						// forward.
						if (reverse && _index == -1 || !reverse && _index == frameCount) {
							if (loop) {
								// Forward loops restart at loopAt and reverse loops at the last
								// frame. The callback fires on every wrap.
								_index = reverse ? frameCount - 1 : loopAt;
								if (callBack != null)
									callBack();
							} else {
								// Without looping, the animation holds the last frame (or loopAt
								// in reverse) and stops consuming the timer.
								_index = reverse ? loopAt : frameCount - 1;
								complete = true;
								if (callBack != null)
									callBack();
								break;
							}
						}
					}
					// In reverse with loopAt -1, _index stays -1; this skips the lookup so
					// frames[-1] is never read.
					if (_index != -1)
						frame = frames[_index];
					updatebuffer();
				}
			}
		}
		/// <summary>
		/// Maps a frame number to its cell in a sheet laid out row by row, SheetOffset.Width wide.
		/// Y must be computed before X is wrapped. For example, 32-wide frames, a 128-wide sheet
		/// and frame 5 give X 160, then row 1, then X 32. SheetOffset.Width must not be 0.
		/// </summary>
		private void updatebuffer() {
			clip.X = clip.Width * frame;
			clip.Y = clip.X / SheetOffset.Width * clip.Height;
			clip.X = clip.X % SheetOffset.Width;
			clip.X = clip.X + SheetOffset.X;
			clip.Y = clip.Y + SheetOffset.Y;
		}
		/// <summary>
		/// Several animations can share one parent, so every render copies the full state across
		/// before drawing.
		/// </summary>
		public override void render(Microsoft.Xna.Framework.Graphics.SpriteBatch target) {
			base.render(target);
			_parent.x = x;
			_parent.y = y;
			updatebuffer();
			_parent.frame = frame;
			_parent.width = width;
			_parent.height = height;
			_parent.clippingRect = clip;
			_parent.sheetOffset = SheetOffset;
			_parent.origin = origin;
			_parent.offset = offset;
			_parent.blend = blend == null ? Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied : blend;
			_parent.shader = shader;
			_parent.effect = effect;
			_parent.visible = visible;
			_parent.angle = angle;
			_parent.color = color;
			_parent.scale = scale;
			_parent.scaleX = scaleX;
			_parent.scaleY = scaleY;
			_parent.UseTarget = UseTarget;
			if (frame != -1)
				_parent.render(target);
			// Resets blend and flip so the next user of the shared parent does not inherit them.
			_parent.blend = Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied;
			_parent.effect = SpriteEffects.None;
		}


		public override void update() {
			base.update();
			_parent.update();
		}
		/// <summary>
		/// Shallow copy: the clone shares the frames array and the parent.
		/// </summary>
		public object Clone() {
			return this.MemberwiseClone();
		}
	}
}
