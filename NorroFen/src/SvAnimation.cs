using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace NorroFen
{
	/// <summary>
	/// A texture drawn at a position, scaled by Scale and faded by alpha; subclasses animate it in
	/// Update. Draw opens its own sprite batch.
	/// </summary>
	public class SvAnimation
	{
		protected Texture2D texture;
		protected Vector2 position;
		protected float alpha = 1.0f;

		public float Alpha
		{
			get { return alpha; }
			set { alpha = value; }
		}

		public float Scale { get; set; } = 1.0f;

		public void LoadContent(ContentManager content, Texture2D texture, string text, Vector2 position)
		{
			this.texture = texture;
			this.position = position;
		}

		public virtual void Update(GameTime gameTime)
		{
		}

		public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			if (texture == null)
				return;
			spriteBatch.Begin();
			spriteBatch.Draw(texture, position, null, Color.White * alpha, 0.0f, Vector2.Zero, Scale, SpriteEffects.None, 0.0f);
			spriteBatch.End();
		}
	}
}
