// Stand-in for the Unity engine's textures: Texture, Texture2D (keeps a real pixel array), RenderTexture, TextureFormat.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14,
        PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ATC_RGB4 = 35, ATC_RGBA8 = 36,
        PVRTC_2BPP_RGB = PVRTC_RGB2, PVRTC_2BPP_RGBA = PVRTC_RGBA2, PVRTC_4BPP_RGB = PVRTC_RGB4, PVRTC_4BPP_RGBA = PVRTC_RGBA4
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] mPixels;
        private int mOwnerId; // instance id of the object whose pixels these are; a clone (Instantiate) copies them on first use

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            base.width = width;
            base.height = height;
            this.format = format;
            mipmapCount = 1;
            if (mipmap)
                for (int size = Math.Max(width, height); size > 1; size /= 2)
                    mipmapCount++;
            mPixels = new Color[width * height];
            mOwnerId = GetInstanceID();
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        public override int width { get { return base.width; } set { } }
        public override int height { get { return base.height; } set { } }

        public Color[] GetPixels(int miplevel)
        {
            // miplevel is ignored here and the whole base level comes back, where Unity returns
            // the smaller array of the mip level asked for.
            return (Color[])Pixels().Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(Pixels(), (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, Pixels(), (y + j) * width + x, blockWidth);
        }

        /// <summary>
        /// Empty in this stub, while in Unity Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        private Color[] Pixels()
        {
            if (mOwnerId != GetInstanceID())
            {
                mPixels = (Color[])mPixels.Clone();
                mOwnerId = GetInstanceID();
            }
            return mPixels;
        }
    }

    // Created (IsCreated) once Create is called or it is set as RenderTexture.active or a camera's targetTexture.
    public class RenderTexture : Texture
    {
        private bool mCreated;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        private static RenderTexture sActive;

        public static RenderTexture active
        {
            get { return sActive; }
            set { sActive = value; if (value != null) value.Create(); }
        }

        public int depth { get; set; }

        public bool isPowerOfTwo { get; set; }

        public bool Create()
        {
            // Only sets the flag and always reports success, whereas Unity's Create allocates the
            // texture on the GPU and can fail.
            mCreated = true;
            return true;
        }

        public bool IsCreated()
        {
            return mCreated;
        }

        public void Release()
        {
            mCreated = false;
        }
    }
}
