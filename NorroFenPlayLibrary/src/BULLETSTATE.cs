/*
 * Lists the states a bullet object can be in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
	public enum BULLETSTATE
	{
		NONE,
		SHOOT,
		HIT,
		KILLED
	};
}
