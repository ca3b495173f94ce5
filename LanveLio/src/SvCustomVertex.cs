/*
 * Defines a 36-byte vertex holding a position, a normal, a texture coordinate and a packed color,
 * and publishes the matching VertexDeclaration so XNA can read arrays or buffers of it through
 * IVertexType. The declared byte offsets assume the four fields sit in memory in the order they
 * are written. Reordering the fields or changing a field's type therefore means updating the
 * offsets as well.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanveLio
{
    public struct SvCustomVertex : IVertexType
    {
        public Vector3 vertexPosition;
        public Vector3 vertexNormal;
        public Vector2 vertexTextureCoordinate;
        public Color vertexColor;

        /// <summary>
        /// Only this constructor and the five-float one, which chains to it, set the color to
        /// opaque Color.Black.
        /// </summary>
        public SvCustomVertex(Vector3 pos) {
            vertexPosition = pos;
            vertexNormal = Vector3.Zero;
            vertexTextureCoordinate = Vector2.Zero;
            vertexColor = Color.Black;
        }
        public SvCustomVertex(float X, float Y, float Z, float textureX, float textureY)
            : this(Vector3.Zero) {
            this.vertexPosition.X = X;
            this.vertexPosition.Y = Y;
            this.vertexPosition.Z = Z;
            this.vertexTextureCoordinate.X = textureX;
            this.vertexTextureCoordinate.Y = textureY;
        }
        /// <summary>
        /// Chaining to this() assigns every field before the body runs; the texture coordinate is
        /// left at zero.
        /// </summary>
        public SvCustomVertex(Vector3 pos, Vector3 normal, Color color)
            : this() {
            vertexPosition = pos;
            vertexNormal = normal;
            vertexColor = color;
        }
        /// <summary>
        /// Color stays at its default, with all four bytes zero including alpha, which differs from
        /// the Color.Black set by the first two constructors.
        /// </summary>
        public SvCustomVertex(Vector3 pos, Vector2 textureCoordinate)
            : this() {
            vertexPosition = pos;
            vertexTextureCoordinate = textureCoordinate;
        }

        public Vector3 Position {
            get { return vertexPosition; }
            set { vertexPosition = value; }
        }
        public Vector3 Normal {
            get { return vertexNormal; }
            set { vertexNormal = value; }
        }
        public Vector2 TextureCoordinate {
            get { return vertexTextureCoordinate; }
            set { vertexTextureCoordinate = value; }
        }
        public Color Color {
            get { return vertexColor; }
            set { vertexColor = value; }
        }

        /// <summary>
        /// Offsets 0, 12, 24 and 32 bytes follow three, six and eight floats; the Color element
        /// adds four packed bytes, giving the 36-byte stride.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement[] {   
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                new VertexElement(sizeof(float) * 6, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(sizeof(float) * 8, VertexElementFormat.Color, VertexElementUsage.Color, 0)
            }
        );

        VertexDeclaration IVertexType.VertexDeclaration {
            get { return VertexDeclaration; }
        }
    }
}
