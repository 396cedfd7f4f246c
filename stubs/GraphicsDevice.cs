// Stand-in for the SharpDX Toolkit's GraphicsDevice, which no registry serves: Direct3D does not
// run here, so the device renders nothing and writes each call it gets to the console.
using System;
using SharpDX.Direct3D;

namespace SharpDX.Toolkit.Graphics
{
	public enum DepthFormat
	{
		None,
		Depth16,
		Depth24Stencil8,
		Depth32,
		Depth32Stencil8X24
	}

	public enum PrimitiveType
	{
		PointList,
		LineList,
		LineStrip,
		TriangleList,
		TriangleStrip
	}

	public class GraphicsDevice
	{
		public GraphicsDevice(int width, int height, DepthFormat depthFormat, FeatureLevel level)
		{
			Console.WriteLine("Device {0}x{1}, {2}, {3}", width, height, depthFormat, level);
		}

		public void Clear(Color color)
		{
			Console.WriteLine("Clear ({0}, {1}, {2})", color.R, color.G, color.B);
		}

		public void Draw(PrimitiveType primitiveType, int vertexCount)
		{
			Console.WriteLine("Draw {0} {1}", primitiveType, vertexCount);
		}

		internal void Present()
		{
			Console.WriteLine("Present");
		}
	}
}
