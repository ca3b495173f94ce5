/*
 * Free-flying camera that keeps a position plus yaw and pitch, and rebuilds its view matrix
 * whenever they change. Input comes either from mouse and keyboard in UpdateMouseKeyBoard or from
 * an input abstraction in UpdateController. Both turn input into yaw and pitch changes and
 * camera-relative moves through MoveCamera, which rotates each move by the same pitch-then-yaw
 * rotation the view matrix uses. The projection matrix is rebuilt only when the field of view
 * changes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace LanveLio
{
    public class NorroFenCamera : NorroFenMapBase
    {
        public Matrix viewMatrix;
        public Matrix projectionMatrix;
        private Viewport viewPort;
        private float viewAngle;
        public Vector3 cameraPosition;
        public float cameraYaw;
        public float cameraPitch;
        private float cameraRoll;

        /// <summary>
        /// lastMouseState is read right after recentering, so mouse deltas are measured from the
        /// viewport center.
        /// </summary>
        private MouseState mouseState, lastMouseState;

        private const float MOUSE_SENSITIVITY = 0.005f;
        private const float MOUSE_SCROLL_SENSITIVITY = 0.05f;

        public NorroFenCamera(Viewport viewPort)
            : this(viewPort, MathHelper.ToRadians(65.0f), new Vector3(0.0f, 10f, 0.0f), 0.0f, 0f, 0f)
        {
        }


        /// <summary>
        /// Field initializers run before the constructor body, so these planes are in force for the
        /// first projection; changing them later has no effect until the field of view changes.
        /// </summary>
        public float nearPlane = 0.1f;
        public float farPlane = 2000.0f;

        public NorroFenCamera(Viewport viewPort, float viewAngle, Vector3 cameraPosition, float cameraYaw, float cameraPitch, float cameraRoll)
        {
            this.viewPort = viewPort;
            // Stored one radian off so UpdateProjectionMatrix sees a different angle and builds
            // the projection; storing it unchanged would skip the build and leave the matrix zero.
            this.viewAngle = viewAngle + 1f;

            this.cameraPosition = cameraPosition;
            this.cameraYaw = cameraYaw;
            this.cameraPitch = cameraPitch;
            this.cameraRoll = cameraRoll;

            UpdateProjectionMatrix(viewAngle);
            UpdateViewMatrix();
        }

        public bool UpdateMouseKeyBoard(GameTime gameTime, float speedMeterSecond)
        {
            bool play = false;
            // Scales speed by frame time using only the millisecond part of the elapsed time: a 16
            // ms frame at 10 units per second moves 0.16.
            speedMeterSecond *= ((float)gameTime.ElapsedGameTime.Milliseconds) / 1000.0f;
            mouseState = Mouse.GetState();
            if (mouseState.RightButton == ButtonState.Pressed)
            {
                if (mouseState.X != lastMouseState.X || mouseState.Y != lastMouseState.Y)
                {
                    // Each pixel of mouse travel turns 0.005 radians: 100 pixels to the right
                    // lowers yaw by 0.5.
                    cameraYaw -= ((float)mouseState.X - (float)lastMouseState.X) * MOUSE_SENSITIVITY;
                    cameraPitch -= ((float)mouseState.Y - (float)lastMouseState.Y) * MOUSE_SENSITIVITY;
                    UpdateViewMatrix();
                }
                // Recentering while the button is held keeps the cursor off the screen edge; the
                // state read next records the center.
                Mouse.SetPosition(viewPort.Width / 2, viewPort.Height / 2);
                play = true;
            }
            if (mouseState.ScrollWheelValue != lastMouseState.ScrollWheelValue)
            {
                // Scrolling moves along local Z: a wheel gain of 120 gives -6, which is forward
                // since Vector3.Forward is -Z.
                MoveCamera(new Vector3(0.0f, 0.0f, ((float)lastMouseState.ScrollWheelValue - (float)mouseState.ScrollWheelValue) * MOUSE_SCROLL_SENSITIVITY));
            }
            lastMouseState = Mouse.GetState();
            KeyboardState keyboardState = Keyboard.GetState();
            // Movement keys are ignored while a Control or Windows key is held, so shortcuts don't
            // move the camera.
            if (!keyboardState.IsKeyDown(Keys.LeftControl) && !keyboardState.IsKeyDown(Keys.LeftWindows) &&
                !keyboardState.IsKeyDown(Keys.RightControl) && !keyboardState.IsKeyDown(Keys.RightWindows))           // Strg key is pressed e.g. Strg + c (Strg key is up)
            {
                if (keyboardState.IsKeyDown(Keys.Up) || keyboardState.IsKeyDown(Keys.W)) MoveCamera(new Vector3(0.0f, 0.0f, -1.0f) * speedMeterSecond);
                if (keyboardState.IsKeyDown(Keys.Down) || keyboardState.IsKeyDown(Keys.S)) MoveCamera(new Vector3(0.0f, 0.0f, 1.0f) * speedMeterSecond);
                if (keyboardState.IsKeyDown(Keys.Right) || keyboardState.IsKeyDown(Keys.D)) MoveCamera(new Vector3(1.0f, 0.0f, 0.0f) * speedMeterSecond);
                if (keyboardState.IsKeyDown(Keys.Left) || keyboardState.IsKeyDown(Keys.A)) MoveCamera(new Vector3(-1.0f, 0.0f, 0.0f) * speedMeterSecond);
                // Q and Z move along the camera's rotated up axis, not world up.
                if (keyboardState.IsKeyDown(Keys.Q)) MoveCamera(new Vector3(0.0f, 1.0f, 0.0f) * speedMeterSecond);
                if (keyboardState.IsKeyDown(Keys.Z)) MoveCamera(new Vector3(0.0f, -1.0f, 0.0f) * speedMeterSecond);
            }
            return play;
        }


        public void UpdateController(float elapsedTimeSeconds, NorroFenInput gameInput)
        {
            // Full deflection turns 120 degrees per second in yaw and 80 in pitch.
            float yawValue = MathHelper.ToRadians(120.0f);      
            float pitchValue = MathHelper.ToRadians(80.0f);
            Vector3 cameraPositionDelta = Vector3.Zero;
            Vector2 playerViewSelect = gameInput.PlayerViewSelect();    // Returns the camera View position speed
            if (playerViewSelect != Vector2.Zero)                   // Have we changed View position?
            {
                cameraYaw += -playerViewSelect.X * yawValue * elapsedTimeSeconds;
                cameraPitch += -playerViewSelect.Y * pitchValue * elapsedTimeSeconds;
                UpdateViewMatrix();
            }
            Vector2 playerMove = gameInput.PlayerMoveAcc();
            if (playerMove != Vector2.Zero)                         // Have we changed move position?
            {
                // Full deflection moves 4.5 units per second walking or 7 running; the input's Y
                // maps to camera Z.
                if (!gameInput.IsPlayerRunning())
                    playerMove *= 4.5f;
                else
                    playerMove *= 7f;
                cameraPositionDelta.X = playerMove.X;
                cameraPositionDelta.Z = playerMove.Y;
                MoveCamera(cameraPositionDelta * elapsedTimeSeconds);
            }
        }

        private void MoveCamera(Vector3 moveVector)
        {
            // Pitch first, then yaw, the same order as UpdateViewMatrix, so forward moves follow
            // the view direction, including up or down.
            Matrix rotate = Matrix.CreateRotationX(cameraPitch) * Matrix.CreateRotationY(cameraYaw);
            Vector3 movevec = Vector3.Transform(moveVector, rotate);
            cameraPosition += movevec;
            UpdateViewMatrix();
        }


        public void UpdateProjectionMatrix(float viewAngle)
        {
            // Rebuilds only when the angle changes; the aspect ratio comes from the viewport
            // stored at construction.
            if (this.viewAngle != viewAngle)
            {
                this.viewAngle = viewAngle;
                projectionMatrix = Matrix.CreatePerspectiveFieldOfView(viewAngle, viewPort.AspectRatio, nearPlane, farPlane);
            }
        }

        public void UpdateViewMatrix()
        {
            Matrix rotate = Matrix.CreateRotationX(cameraPitch) * Matrix.CreateRotationY(cameraYaw);
            // Looks one unit along the rotated forward axis and uses the rotated up axis, so pitch
            // also tilts the up vector.
            Vector3 vectorRotate = Vector3.Transform(Vector3.Forward, rotate);
            Vector3 target = cameraPosition + vectorRotate;
            Vector3 up = Vector3.Transform(Vector3.Up, rotate);
            viewMatrix = Matrix.CreateLookAt(cameraPosition, target, up);
        }
    }
}
