/*
 * Declares a callback type with no parameters and no return value; any void() method fits it.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanveLio
{
    public delegate void FileSaving_Delegate();
}
