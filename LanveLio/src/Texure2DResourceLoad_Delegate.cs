/*
 * Declares a callback type that takes a resource name string and returns an XNA Texture2D for it.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanveLio
{
    public delegate Texture2D Texure2DResourceLoad_Delegate(string textureRecourceName);
}
