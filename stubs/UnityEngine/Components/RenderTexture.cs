// Stand-in for UnityEngine.RenderTexture and Graphics: render textures hold pixels; Blit copies the source (or the material's _MainTex) without running shaders, CopyTexture copies pixel regions.
using System;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32, Depth, Default }

    public class RenderTexture : Texture
    {
        private Color[] m_Pixels;

        /// <summary>
        /// A plain field here; in Unity, setting it changes the current render target.
        /// </summary>
        public static RenderTexture active;

        public int depth;
        public RenderTextureFormat format;
        public bool enableRandomWrite;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public bool Create()
        {
            if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color[Math.Max(0, m_Width * m_Height)];
            return true;
        }

        public void Release() { m_Pixels = null; }

        internal Color GetPixel(int x, int y)
        {
            if (m_Pixels == null || x < 0 || y < 0 || x >= m_Width || y >= m_Height) return Color.clear;
            return m_Pixels[y * m_Width + x];
        }

        internal void SetPixel(int x, int y, Color c)
        {
            Create();
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = c;
        }
    }

    public static class Graphics
    {
        private static Color Read(Texture t, int x, int y) =>
            t is Texture2D t2 ? t2.GetPixel(x, y) : t is RenderTexture rt ? rt.GetPixel(x, y) : Color.clear;

        private static void Write(Texture t, int x, int y, Color c)
        {
            if (t is Texture2D t2) t2.SetPixel(x, y, c);
            else if (t is RenderTexture rt) rt.SetPixel(x, y, c);
        }

        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null);

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            var src = source != null ? source : mat != null ? mat.mainTexture : null;
            if (dest == null || src == null || src.width <= 0 || src.height <= 0) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.SetPixel(x, y, Read(src, x * src.width / dest.width, y * src.height / dest.height));
        }

        /// <summary>
        /// The element and mip arguments are ignored here, so every copy is between base levels;
        /// Unity copies from and to the given slice and mip.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (srcX < 0 || srcY < 0 || srcX + srcWidth > src.width || srcY + srcHeight > src.height ||
                dstX < 0 || dstY < 0 || dstX + srcWidth > dst.width || dstY + srcHeight > dst.height)
            {
                Debug.LogError("Graphics.CopyTexture called with region not fitting in source or destination element");
                return;
            }
            for (int y = 0; y < srcHeight; y++)
                for (int x = 0; x < srcWidth; x++)
                    Write(dst, dstX + x, dstY + y, Read(src, srcX + x, srcY + y));
        }
    }
}
