/*
 * Describes one vertex with position, normal, color and two texture coordinates, plus a shared
 * format giving each field's byte offset and usage. The static constructor builds that format
 * once, and the interface property returns that same instance for every vertex.
 */
using System;
namespace WaveEngine.Materials.VertexFormats
{
	public struct VertexPositionDualTextureColor : WaveEngine.Common.Graphics.IBasicVertex
	{
		public WaveEngine.Common.Math.Vector3 Position;
		public WaveEngine.Common.Math.Vector3 Normal;
		/// <summary>
		/// Field order must follow the offsets in the static constructor, so Color sits between
		/// Normal and TexCoord.
		/// </summary>
		public WaveEngine.Common.Graphics.Color Color;
		public WaveEngine.Common.Math.Vector2 TexCoord;
		public WaveEngine.Common.Math.Vector2 TexCoord2;
		public static readonly WaveEngine.Common.Graphics.VertexBufferFormat VertexFormat;
		WaveEngine.Common.Graphics.VertexBufferFormat WaveEngine.Common.Graphics.IBasicVertex.VertexFormat
		{
			get
			{
				return WaveEngine.Materials.VertexFormats.VertexPositionDualTextureColor.VertexFormat;
			}
		}
		/// <summary>
		/// Color is the last parameter here but is stored third in memory.
		/// </summary>
		public VertexPositionDualTextureColor(WaveEngine.Common.Math.Vector3 position, WaveEngine.Common.Math.Vector3 normal, WaveEngine.Common.Math.Vector2 texCoord, WaveEngine.Common.Math.Vector2 texCoord2, WaveEngine.Common.Graphics.Color color)
		{
			this.Position = position;
			this.Normal = normal;
			this.TexCoord = texCoord;
			this.TexCoord2 = texCoord2;
			this.Color = color;
		}
		static VertexPositionDualTextureColor()
		{
			// Offsets add up element sizes: Position at 0 and Normal at 12 take 12 bytes each and
			// Color at 24 takes 4. So TexCoord starts at 28 and TexCoord2 at 36, ending at 44.
			// Usage index 1 tells the second texture coordinate apart from the first.
			WaveEngine.Materials.VertexFormats.VertexPositionDualTextureColor.VertexFormat = new WaveEngine.Common.Graphics.VertexBufferFormat(new WaveEngine.Common.Graphics.VertexElementProperties[]
			{
				new WaveEngine.Common.Graphics.VertexElementProperties(0, WaveEngine.Common.Graphics.VertexElementFormat.Vector3, WaveEngine.Common.Graphics.VertexElementUsage.Position, 0),
				new WaveEngine.Common.Graphics.VertexElementProperties(12, WaveEngine.Common.Graphics.VertexElementFormat.Vector3, WaveEngine.Common.Graphics.VertexElementUsage.Normal, 0),
				new WaveEngine.Common.Graphics.VertexElementProperties(24, WaveEngine.Common.Graphics.VertexElementFormat.Color, WaveEngine.Common.Graphics.VertexElementUsage.Color, 0),
				new WaveEngine.Common.Graphics.VertexElementProperties(28, WaveEngine.Common.Graphics.VertexElementFormat.Vector2, WaveEngine.Common.Graphics.VertexElementUsage.TextureCoordinate, 0),
				new WaveEngine.Common.Graphics.VertexElementProperties(36, WaveEngine.Common.Graphics.VertexElementFormat.Vector2, WaveEngine.Common.Graphics.VertexElementUsage.TextureCoordinate, 1)
			});
		}
	}
}
