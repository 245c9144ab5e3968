// Stand-in for Unity 5's Renderer, SpriteRenderer, ParticleSystemRenderer, TextMesh, Sprite and textures: they keep values, draw nothing.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		int m_SortingOrder;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
		// Unity keeps the order in 16 bits and clamps what is set.
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = Math.Clamp(value, short.MinValue, short.MaxValue); } }
	}

	public sealed class SpriteRenderer : Renderer
	{
		Sprite m_Sprite;
		Color m_Color = Color.white;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}

	public sealed class TextMesh : Component
	{
		string m_Text = "";
		// Getter is host-facing; the game only sets it.
		public string text { get { return m_Text; } set { m_Text = value; } }
	}

	public sealed class Sprite : Object
	{
		internal Sprite() { }
	}

	public enum TextureFormat { RGB24 = 3 }
	public enum TextureWrapMode { Clamp = 1 }

	public class Texture : Object
	{
		TextureWrapMode m_WrapMode;
		public TextureWrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
	}

	public sealed class Texture2D : Texture
	{
		// Host-readable counters of the calls that would copy pixels on a GPU.
		[NonSerialized] public int ReadPixelsCount, ApplyCount;
		internal int m_Width, m_Height;
		internal TextureFormat m_Format;
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = width; m_Height = height; m_Format = format; }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { ReadPixelsCount++; }
		public void Apply() { ApplyCount++; }
	}

	public class RenderTexture : Texture
	{
		int m_Width, m_Height, m_Depth;
		bool m_GenerateMips = true;
		public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; m_Depth = depth; }
		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
		public bool generateMips { get { return m_GenerateMips; } set { m_GenerateMips = value; } }
		public static RenderTexture active { get; set; }
	}
}
