/*
 * Keeps a 2D view position, zoom and rotation, and rebuilds a set of view matrices from them once
 * per Update. Each Update reads input, clamps the position to the level, adds the current shake
 * offset and then decays it, wraps the rotation, and builds every matrix from those same values.
 * Transform maps world points to screen points around a centre of (width/SCALE, height/SCALE), and
 * InverseTransform is its inverse. The other matrices flip the sign of Y or add a depth offset.
 * UnCentered is computed last, so readers get this frame's shaken position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NowherePatrol.Engine;

namespace NowherePatrol
{
    public class Camera
    {


        protected float _zoom; // Camera Zoom
        protected Matrix _transform; // Matrix Transform
        /// <summary>
        /// Built like Transform, but with the Y translation sign flipped and no vertical centring;
        /// it still applies zoom.
        /// </summary>
        protected Matrix _transform_nozoom;
        /// <summary>
        /// Carries a depth offset of -(Z+100), scales Z as well as X and Y, centres on half the
        /// view with Y negated, and has no rotation.
        /// </summary>
        protected Matrix _transform_position_reverse;
        protected Matrix _inverseTransform;
        protected Vector2 _pos; // Camera Position
        protected float _rotation; // Camera Rotation
        protected Viewport _viewport; // Game Window
        protected MouseState _mState; // Current mouse state.
        protected KeyboardState _keyState; // Current keyboard state.
        protected int _scroll; // Mouse scroll
        /// <summary>
        /// These stay 0 until they are assigned through the properties, and Update divides _width
        /// and _height by Game1.SCALE to find the view centre.
        /// </summary>
        protected int _width, _height, _levelWidth, _levelHeight;
        /// <summary>
        /// Static, so every Camera writes the same field and the instance that ran Update last
        /// decides its value; it translates by the fixed centre instead of by the position.
        /// </summary>
        public static Matrix NullCamera;
        public Matrix OrthoCam;

        // Properties
        public float Zoom
        {
            get { return _zoom; }
            set { _zoom = value; }
        }
        public Matrix Transform
        {
            get { return _transform; }
            set { _transform = value; }
        }
        public Matrix TransformNoZoom
        {
            get { return _transform_nozoom; }
            set { _transform_nozoom = value; }
        }
        public Matrix TransformPosReverse
        {
            get { return _transform_position_reverse; }
            set { _transform_position_reverse = value; }
        }
        public Matrix InverseTransform
        {
            get { return _inverseTransform; }
        }
        public Vector2 Pos
        {
            get { return _pos; }
            set { _pos = value; }
        }
        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public int LevelWidth
        {
            get { return _levelWidth; }
            set { _levelWidth = value; }
        }
        public int LevelHeight
        {
            get { return _levelHeight; }
            set { _levelHeight = value; }
        }

        public static bool RestrainCameraToLevelBoundary = true;
        protected bool _pressed = false;
        protected Vector2 _offset = new Vector2();
        protected Vector2 _oldPos = new Vector2();
        public CameraState state = CameraState.Free;

        public Vector2 UnCentered = new Vector2();
        /// <summary>
        /// Left edge of the view in world pixels.
        /// </summary>
        public float x { get { return UnCentered.X; } }
        /// <summary>
        /// Added to the position once per Update and then stepped toward zero by FP.approach with a
        /// step of 1, so a kick of (4,0) adds 4, 3, 2 and then 1 on the following Updates.
        /// </summary>
        public Vector2 Shake = new Vector2(); 
        /// <summary>
        /// Depth constant used only in the two matrices with a Z translation, giving offsets of
        /// -101.5 and -501.5.
        /// </summary>
        float Z = 1.5f;

        /// <summary>
        /// Width, Height and the level size are left at 0, so while the boundary clamp is on, both
        /// bounds are 0 and the position is held at the origin until they are set.
        /// </summary>
        public Camera(Viewport viewport)
        {
            _zoom = 1.0f;
            _scroll = 1;
            _rotation = 0.0f;
            _pos = Vector2.Zero;
            _viewport = viewport;
        }

        public void Update()
        {
            // Runs before the clamp, so any position change made by an override of Input is
            // clamped in the same frame.
            this.Input();

            if (RestrainCameraToLevelBoundary)
            {
                // The lower bound is the half-view size divided by zoom and the upper bound is the
                // level size divided by zoom; with width/SCALE 160 and zoom 2, X stays within [80,
                // levelWidth/2].
                _pos.X = MathHelper.Clamp(_pos.X, _width / Game1.SCALE / _zoom, _levelWidth / _zoom);
                _pos.Y = MathHelper.Clamp(_pos.Y, _height / Game1.SCALE / _zoom, _levelHeight / _zoom);
            }

            // Shake is added after the clamp, so it can push the view past the level edge for that
            // frame.
            _pos += Shake; UnCentered += Shake;
            Shake.X = FP.approach(Shake.X, 0, 1);
            Shake.Y = FP.approach(Shake.Y, 0, 1);

            _rotation = ClampAngle(_rotation);

            // Applied left to right to a world point, for example with pos (200,100), zoom 2 and
            // centre (160,120): (210,100) becomes (10,0), is unrotated at 0, scales to (20,0) and
            // then lands at screen (180,120).
            _transform = Matrix.CreateTranslation(-_pos.X, -_pos.Y, 0) *
                                                Matrix.CreateRotationZ(_rotation) *
                                                Matrix.CreateScale(_zoom, _zoom, 1) *
                                                Matrix.CreateTranslation(_width / Game1.SCALE, _height / Game1.SCALE, 0);

            //CENTERING
            _transform_nozoom = Matrix.CreateTranslation(-_pos.X, +_pos.Y, 0) *
                                                Matrix.CreateRotationZ(_rotation) *
                                                Matrix.CreateScale(_zoom, _zoom, 1) *
                                                Matrix.CreateTranslation(_width / Game1.SCALE, 0, 0);

            _transform_position_reverse = Matrix.CreateTranslation(-_pos.X, _pos.Y, -(Z + 100)) *
                                                Matrix.CreateScale(_zoom, _zoom, _zoom) *
                                                Matrix.CreateTranslation(_width / Game1.SCALE / 2, -_height / Game1.SCALE / 2, 0);

            NullCamera = Matrix.CreateTranslation(-_width / Game1.SCALE , _height / Game1.SCALE, 0) *
                                                Matrix.CreateRotationZ(_rotation) *
                                                Matrix.CreateScale(_zoom, _zoom, 1) *
                                                Matrix.CreateTranslation(_width / Game1.SCALE, 0, 0);

            OrthoCam = Matrix.CreateTranslation(-_pos.X, _pos.Y, -(Z + 500)) *
                                                Matrix.CreateScale(_zoom, _zoom, _zoom) *
                                                Matrix.CreateTranslation(_width / Game1.SCALE, 0, 0);

            // Unlike worldPosition, this inverse also undoes the rotation.
            _inverseTransform = Matrix.Invert(_transform);

            // With pos.X 200, width/SCALE 160 and zoom 2, the left edge is 200 - 80 = 120.
            UnCentered.X = _pos.X - _width / Game1.SCALE / _zoom;
            UnCentered.Y = _pos.Y - _height / Game1.SCALE / _zoom;
        }

        protected virtual void Input()
        {
            _mState = Mouse.GetState(); // Get current mouseState.
            _keyState = Keyboard.GetState(); // Get current keyboardState.
            Vector2 worldPos = worldPosition(new Vector2(_mState.X, _mState.Y), this);
        }

        /// <summary>
        /// Wraps the angle into [-π, π] by whole turns; for example, 4 rad becomes about -2.28 rad.
        /// </summary>
        protected float ClampAngle(float radians)
        {
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }
            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }
            return radians;
        }

        /// <summary>
        /// Undoes Transform without the rotation: screen (180,120) with centre (160,120), zoom 2
        /// and pos (200,100) gives (20/2+200, 0/2+100) = (210,100).
        /// </summary>
        private Vector2 worldPosition(Vector2 ScreenPos, Camera cam)
        {
            float X = ScreenPos.X - cam.Width / Game1.SCALE;
            float Y = ScreenPos.Y - cam.Height / Game1.SCALE;

            return new Vector2(
                (X / cam.Zoom) + cam.Pos.X,
                (Y / cam.Zoom) + cam.Pos.Y
                );
        }
    }

}
