/*
 * Plain struct for one feed entry: creation time, feed type, player and victim names, weapon
 * texture, flags and an alpha value.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
	public struct NorroFenHitInfo
	{
		public int timeCreated;
		public int typeOfFeed;
		public String feedPlayer;
		public Texture2D feedWeaponTexture;
		public String feedVictim;
		public bool headShot;
		public bool noRealScore;
		public float alpha;
	}
}
