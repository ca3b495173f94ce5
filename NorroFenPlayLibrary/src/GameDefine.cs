/*
 * Delegate type for callbacks that receive an asynchronous operation's IAsyncResult.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net; 

namespace NorroFenPlayLibrary
{
	public delegate void ShowMessageInviteAccept(IAsyncResult asyncResult);
}
