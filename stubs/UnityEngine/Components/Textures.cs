// Stand-in for Unity's textures, render textures and sprites (engine not available here).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine {
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 }

	public class Texture : Object {
		public int width, height, anisoLevel = 1;
	}

	public class Texture2D : Texture {
		internal Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
		public void Apply() { }

		/// <summary>
		/// Only width and height are taken, from the PNG header or a JPEG frame marker; Unity also
		/// decodes the pixels into the texture.
		/// </summary>
		public bool LoadImage(byte[] data) {
			if (data.Length > 24 && data[0] == 137 && data[1] == 'P') {
				width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
				height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
				return true;
			}
			for (int i = 2; data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8 && i + 8 < data.Length && data[i] == 0xFF; i += 2 + (data[i + 2] << 8 | data[i + 3])) {
				int marker = data[i + 1];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
					height = data[i + 5] << 8 | data[i + 6];
					width = data[i + 7] << 8 | data[i + 8];
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Every pixel comes out as zero because no pixel data is kept; Unity encodes the texture's
		/// contents.
		/// </summary>
		public byte[] EncodeToPNG() {
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			header[9] = 6;
			chunk(png, "IHDR", header);
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) {
				byte[] row = new byte[1 + width * 4];
				for (int y = 0; y < height; y++) z.Write(row);
			}
			chunk(png, "IDAT", pixels.ToArray());
			chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void chunk(MemoryStream png, string type, byte[] data) {
			byte[] bytes = new byte[data.Length + 12];
			BinaryPrimitives.WriteInt32BigEndian(bytes, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, bytes, 4);
			data.CopyTo(bytes, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < bytes.Length - 4; i++) {
				crc ^= bytes[i];
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (0u - (crc & 1)));
			}
			BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(bytes.Length - 4), ~crc);
			png.Write(bytes);
		}
	}

	public class RenderTexture : Texture {
		public static RenderTexture active;
		public int antiAliasing = 1;
		public bool isPowerOfTwo;

		internal RenderTexture() : this(256, 256, 24) { }
		public RenderTexture(int width, int height, int depth) {
			this.width = width;
			this.height = height;
		}
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }

		/// <summary>
		/// Builds a fresh texture on each call; Unity pools them for reuse after ReleaseTemporary.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer);
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Cubemap : Texture { }

	public class Sprite : Object { }
}
