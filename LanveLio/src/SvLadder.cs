/*
 * Lets the camera climb a ladder model. Each Update call tests whether the camera lies inside a
 * box around the ladder and sets climbing. While the camera is inside, W/S or the left stick's Y
 * value moves it 10 units up or down per call. The caller's camera position is changed in place
 * through ref.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#endregion

namespace LanveLio
{
    public class SvLadder : NorroFenObject
    {
        public Boolean climbing;
        public Vector3 ladderposition;

        public SvLadder(ContentManager content, string name, float X, float Y, float Z, float rotationY)
        {
            InitSvLadder(content, name, X, Y, Z, rotationY);
        }
        public void InitSvLadder(ContentManager content, string name, float X, float Y, float Z, float rotationY)
        {
            // Serializes content loading with any other code that locks the same shared object.
            // model, Position and Rotation are fields inherited from NorroFenObject.
            lock (NorroFenLib.lockGDILoadContent)
                model = content.Load<Model>(@"Models\" + name);
            Position = new Vector3(X, Y, Z);
            Rotation = new Vector3(0, rotationY, 0);
        }
        public void Update(ref Vector3 cameraPosition, NorroFenInput gameInput, float leftStickValueY)
        {
            // The box is ±200 in X and Z around Position and 500 to 1500 above it in Y, and
            // ignores the ladder's rotation. For example, with the ladder at Y=0, climbing up from
            // Y=1495 reaches 1505, so the next call sets climbing to false.
            if (cameraPosition.X > (Position.X - 200f) && cameraPosition.X < (Position.X + 200f)
                && cameraPosition.Z > (Position.Z - 200f) && cameraPosition.Z < (Position.Z + 200f)
                && cameraPosition.Y > (Position.Y + 500f) && cameraPosition.Y < (Position.Y + 1500f))
            {
                climbing = true;

                if (gameInput.IsKeyPressed(Keys.W) || leftStickValueY > 0.5f)
                {
                    ClimbUp(ref cameraPosition);
                }

                // This is tested separately from the up case, so pressing both at once adds and
                // subtracts 10 for no net change.
                if (gameInput.IsKeyPressed(Keys.S) || leftStickValueY < -0.5f)
                {
                    ClimbDown(ref cameraPosition);
                }
            }
            else climbing = false;
        }
        public void ClimbUp(ref Vector3 cameraPosition)
        {
            cameraPosition.Y = cameraPosition.Y + 10f;
        }

        public void ClimbDown(ref Vector3 cameraPosition)
        {
            cameraPosition.Y = cameraPosition.Y - 10f;
        }
    }
}
