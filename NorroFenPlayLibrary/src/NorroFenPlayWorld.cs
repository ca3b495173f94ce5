/*
 * Holds one static WORLDSTATE value that the play library shares as the current gameplay world
 * state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using LanveLio;

namespace NorroFenPlayLibrary
{
    public class NorroFenPlayWorld
    {
        public static WORLDSTATE gamePlayWorldState;
    }
}
