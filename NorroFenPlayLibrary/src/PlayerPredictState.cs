using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
	/// <summary>
	/// A value struct: assigning it copies the whole prediction state.
	/// </summary>
	public struct PlayerPredictState
	{
		public Vector3 playerPos;						// Position of the Player
		public Vector3 playerSpeed;						// Additional force of the Player

		public float cameraLeftRightAngle;				// Richtung der Camera
		public float cameraUpDownAngle;					// Blick der Camera

		public Vector2 playerMoveInput;					// Move Direction of Player
		public Vector2 playerViewInput;					// view direction of Player

		public float animAngle;
		public float throwAngle;
		public float stabAngle;
	};   
}
