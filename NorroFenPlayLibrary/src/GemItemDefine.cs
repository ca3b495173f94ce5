/*
 * Defines the states a gem item moves through, and a struct holding its position, rotation,
 * movement and up vectors.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
	public enum GEMITEMSTATE
	{
		NONE,
		ADDED,
		ACTIVE,
		PICKED,
		SHOOT,
		REMOVED,
	};

	public struct GemItemPredictState
	{
		public Vector3 position;
		public Vector3 rotation;
		public Vector3 moveVector;
		public Vector3 upVector;
	};   
}
