/*
 * Delegate type for menu selection callbacks, given the sender, a menu id and the chosen value.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
	public delegate void SelectedMenuCallBack(Object sender, int menuId, int value);
}
