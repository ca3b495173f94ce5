/*
 * Declares two callback delegate types: one takes an integer lobby cause, the other an error
 * message string.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net; 

namespace NorroFenPlayLibrary
{
	public delegate void LoadLobbyCallbackEvent(int lobbyCause);
	public delegate void ShowErrorMessagesCallbackEvent(string message);
}
