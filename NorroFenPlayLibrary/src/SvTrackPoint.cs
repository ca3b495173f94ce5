/*
 * Struct storing one track point as a position with tangent and normal vectors.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using LanveLio;

using SkinnedModel;

namespace NorroFenPlayLibrary
{
	public struct SvTrackPoint
	{
		public Vector3 position;
		public Vector3 tangent;
		public Vector3 normal;
	}
}
