/*
 * Lists the stages a menu passes through, from transitioning on to exit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
	public enum MenuState
	{
		TransitionOn,
		Active,
		TransitionOff,
		Exit
	};
}
