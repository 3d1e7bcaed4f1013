/*
 * Logs each loaded Texture2D with its size, format, mip count and Profiler-reported memory, next
 * to an estimate of what it would take if both sides were rounded up to powers of two. The static
 * constructor creates `instance` and fills the bytes-per-pixel table that the estimates read, so
 * the table exists before any TextureInfo is built. getAllTextures builds and sorts the list;
 * showInfo formats it, either whole or limited to textures whose sides are not powers of two.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tools
{
	public class TextureTest
	{
		public static TextureTest instance = null;

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(TextureTest));

		/// <summary>
		/// Indexed by the integer value of TextureFormat; NaN marks formats with no known size.
		/// </summary>
		private static float[] bytePerPixel = null;

		static TextureTest()
		{
			instance = new Tools.TextureTest();
			instance._initTexturesFormat();
		}

		public void showAll()
		{
			var list = getAllTextures();
			showInfo (list, false);
		}

		public void showInfo(List<TextureInfo> list, bool onlyIncorrect)
		{
			if (null == list || list.Count == 0)
			{
				_log.Error ("Textures not found.");
				return;
			}
			System.String commonInfo = string.Empty;
			System.UInt64 totalSize = 0;
			System.UInt64 commonDelta = 0;
			list.ForEach(delegate(TextureInfo d)
            {
                // Every texture counts toward the total, even ones skipped below when
                // `onlyIncorrect` is set; the header's count is also the full list size.
                totalSize += (System.UInt64)d.sMem;
                // Skips textures whose rounded sizes equal the real ones, i.e. both sides already
                // powers of two.
                if (onlyIncorrect && d.w == d.wPof2 && d.h == d.hPof2)
                {
                    return;
                }

                // Only positive deltas are added, so TotalDelta is the sum of the amounts by which
                // measured memory exceeds the estimate.
                if (d.delta > 0)
                {
                    commonDelta += System.Convert.ToUInt64(d.delta);
                }
                commonInfo += System.String.Format("{0} {1}x{2}({7}x{8}) format='{3}' pof2Size={4} realSize={5} delta={6} mipmap={9}{10}", d.name, d.w, d.h, d.format, d.sPof2, d.sMem, d.delta, d.wPof2, d.hPof2, d.mipmapCount, System.Environment.NewLine);
            });
			commonInfo = System.String.Format ("TotalMemory={4} TotalDelta={0} count={1}{2}{3}", commonDelta, list.Count, System.Environment.NewLine, commonInfo, totalSize);
			_log.Error (commonInfo);
		}

		public List<TextureInfo> getAllTextures()
		{
			Profiler.enabled = true;
			List<TextureInfo> res = null;
			UnityEngine.Object[] t = Resources.FindObjectsOfTypeAll (typeof(UnityEngine.Texture2D));
			if (null != t && t.Length > 0)
			{
				res = new List<TextureInfo>(t.Length);
				foreach (var obj in t)
				{
					TextureInfo oi;
					if (_getTextureInfo ((Texture2D)obj, out oi))
					{
						res.Add (oi);
					}
				}
				// Ascending by delta, so the textures most over their power-of-two estimate come
				// last.
				res.Sort(delegate(TextureInfo l, TextureInfo r)
                {
                    if (l.delta > r.delta)
                    {
                        return 1;
                    }
                    else if (l.delta < r.delta)
                    {
                        return -1;
                    }
                    return 0;
                });
			}
			Profiler.enabled = false;
			return res;
		}

		private bool _getTextureInfo(UnityEngine.Texture2D tex, out TextureInfo desc)
		{
			desc = null;
			if (null != tex)
			{
				desc = new TextureInfo(tex);
			}
			return null != desc;
		}

		/// <summary>
		/// Example for a 100x60 RGBA32 texture: wPof2=128, hPof2=64, sPof2=128*64*4=32768; if the
		/// Profiler reports sMem=40000, delta=7232.
		/// </summary>
		public class TextureInfo
		{
			public System.String name = "<notSetName>";
			public int w = 0;
			public int h = 0;
			/// <summary>
			/// Estimate at the actual dimensions; computed but not shown by showInfo.
			/// </summary>
			public int s = 0;
			public int wPof2 = 0;
			public int hPof2 = 0;
			public int sPof2 = 0;
			public TextureFormat format = 0;
			public int delta = 0;
			public int sMem = 0;
			public int mipmapCount = 0;

			public TextureInfo(Texture2D tex)
			{
				if (!string.IsNullOrEmpty(tex.name))
				{
					this.name = tex.name;
				}
				this.w = tex.width;
				this.h = tex.height;
				this.format = tex.format;
				this.s = _calculateTextureSize (tex);
				sPof2 = _calculateTextureSizePowerOf2 (tex, out wPof2, out hPof2);
				sMem = Profiler.GetRuntimeMemorySize (tex);
				delta = sMem - sPof2;
				mipmapCount = tex.mipmapCount;
			}
		}

		private void _initTexturesFormat()
		{
			int TextureFormatSize = 41;
			bytePerPixel = new float[TextureFormatSize];
			for (int i = 0; i < TextureFormatSize; ++i)
			{
				// Every slot starts as NaN so that any format not set below is treated as unknown
				// by _getBytesPerPixel.
				bytePerPixel[i] = Single.NaN;
			}

			// Values are bytes per pixel, so 0.5 means 4 bits and 0.25 means 2 bits per pixel.
			bytePerPixel[(int)TextureFormat.Alpha8] = 1; 		// Alpha8 texture, 8 bpp
			bytePerPixel[(int)TextureFormat.ARGB32] = 4;		// Color with alpha, 32 bpp
			bytePerPixel[(int)TextureFormat.ARGB4444] = 2;		// Colored with alpha channel, 16 bpp 
			bytePerPixel[(int)TextureFormat.ATC_RGB4] = 0.5f;	// Compressed texture (ATC, 4 bpp)
			bytePerPixel[(int)TextureFormat.ATC_RGBA8] = 1;		// Compressed texture (ATC, with alpha, 8 bpp)
			bytePerPixel[(int)TextureFormat.BGRA32] = 4;		// Color (BGRA, 32 bpp)
			bytePerPixel[(int)TextureFormat.DXT1] = 0.5f;		// Compressed color texture, 4 bpp
			bytePerPixel[(int)TextureFormat.DXT5] = 1;			// Compressed color with alpha channel texture, 8 bpp
			bytePerPixel[(int)TextureFormat.ETC_RGB4] = 0.5f;	// ETC (4 bpp) compressed RGB texture
			bytePerPixel[(int)TextureFormat.PVRTC_RGB2] = 0.25f;	// PowerVR (2 bpp) compressed RGB texture
			bytePerPixel[(int)TextureFormat.PVRTC_RGBA2] = 0.25f;	// PowerVR (2 bpp) compressed RGB+A texture
			bytePerPixel[(int)TextureFormat.PVRTC_RGB4] = 0.5f;	// PowerVR (4 bpp) compressed RGB texture
			bytePerPixel[(int)TextureFormat.PVRTC_RGBA4] = 0.5f;	// PowerVR (4 bpp) compressed RGB+A texture
			bytePerPixel[(int)TextureFormat.PVRTC_2BPP_RGB] = 0.25f;
			bytePerPixel[(int)TextureFormat.PVRTC_4BPP_RGB] = 0.5f;
			bytePerPixel[(int)TextureFormat.PVRTC_2BPP_RGBA] = 0.25f;
			bytePerPixel[(int)TextureFormat.PVRTC_4BPP_RGBA] = 0.5f;
			bytePerPixel[(int)TextureFormat.RGB24] = 3;			// Color texture, 24 bpp
			bytePerPixel[(int)TextureFormat.RGB565] = 2;		// 16 bit color texture
			bytePerPixel[(int)TextureFormat.RGBA32] = 4;		// Color with alpha, 32 bpp

		}

		private static int _round(int src)
		{
			uint target = (uint)src;
			// Classic power-of-two test; it is also true for 0, so 0 is returned unchanged.
			if ((target & (target - 1)) == 0)
			{
				return src;
			}
			int i = 0;
			// Counts the bit length of `target`: for 100 (binary 1100100) the loop runs 7 times
			// and returns 1 << 7 = 128.
			do 
			{
				target >>= 1;
				++i;
			} while(target != 0);
			return 1 << i;
		}

		private static float _getBytesPerPixel(TextureFormat format)
		{
			int key = (int)format;
			if (key < 0 || key >= bytePerPixel.Length || Single.IsNaN(bytePerPixel[key]))
			{
				// Unknown formats get the smallest positive float, which makes the int-truncated
				// estimate 0 for any realistic size, so delta then equals the full measured
				// memory.
				return Single.Epsilon;
			}
			return bytePerPixel[key];
		}

		private static int _calculateTextureSize(Texture2D tex)
		{
			float BytesPerPixel = _getBytesPerPixel(tex.format);
			// The result is truncated toward zero: a 3x3 DXT1 texture gives 9 * 0.5 = 4.5, stored
			// as 4.
			return (int)(tex.width * tex.height * BytesPerPixel);
		}

		private static int _calculateTextureSizePowerOf2(Texture2D tex, out int w, out int h)
		{
			float BytesPerPixel = _getBytesPerPixel(tex.format);
			w = _round (tex.width);
			h = _round (tex.height);
			return (int)(w * h * BytesPerPixel);
		}

	}


}
