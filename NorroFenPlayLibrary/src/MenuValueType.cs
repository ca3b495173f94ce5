/*
 * Enumerates the kinds of value a menu entry holds: submenu, list or float.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
	public enum MenuValueType
	{
		Menu,
		List,
		Float
	}
}
