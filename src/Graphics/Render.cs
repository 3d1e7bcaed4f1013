/*
 * Draws screen-space lines through immediate-mode GL by collecting vertices in a fixed buffer and
 * sending them as one batch. The batch is flushed when the primitive type or texture changes, when
 * the buffer nears capacity, or in End. Begin pushes a pixel projection that End pops, so every
 * draw call must sit between one Begin and one End on the shared Singleton. The constructor builds
 * two hidden materials from inline shader source: one modulates a texture by vertex color and one
 * uses vertex color alone. The file also holds Symbol, a small value type pairing an ImageRect
 * with a size, character and integer payload.
 */
using Geom2d;
using UnityEngine;


namespace Graphics
{
	/// <summary>
	/// Use the static Render.Singleton to draw.
	/// Example: Render.Singleton.Begin();
	/// Render.Singleton.DrawRect(theRect, theColor);
	/// Render.Singleton.End();
	/// </summary>
	public class Render
	{
		/// <summary>
		/// The constructor is protected, so outside code reaches the renderer only through this
		/// shared instance, and its batch state is shared by all callers.
		/// </summary>
		public static readonly Render Singleton = new Render();

		public bool ElementVisibility
		{
			get { return mElementVisibility; }
			set { mElementVisibility = value; }
		}

		public void Begin()
		{
			// Pairs with GL.PopMatrix in End; the projection loaded below stays in force until
			// then.
			GL.PushMatrix();
			// With no render texture active the projection matches the screen; otherwise it
			// matches the target's size. The viewport follows the same size.
			if (RenderTexture.active == null)
			{
				GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);
				GL.Viewport(new UnityEngine.Rect(0, 0, Screen.width, Screen.height));
			}
			else
			{
				RenderTexture target = RenderTexture.active;
				GL.LoadPixelMatrix(0, target.width, target.height, 0);
				GL.Viewport(new UnityEngine.Rect(0, 0, target.width, target.height));
			}
		}

		public void End()
		{
			// Flushes the pending batch before the matrix is restored, because vertices still in
			// the buffer are not drawn until BatchRender runs.
			BatchRender(true);
			GL.PopMatrix();
		}

		public void DrawLine(Vector theFrom, Vector theTo, Color theColor)
		{
			// Flushes first when the open batch holds another type or a texture, or when two more
			// vertices would reach capacity. With capacity 8192, a size of 8188 accepts one more
			// line (to 8190), and the next call flushes.
			if (mBatchType != BatchType.Lines || mBatchSize + 2 >= mBatchCapacity || mBatchTexture != null)
			{
				BatchRender(false);
				mBatchType = BatchType.Lines;
				mBatchTexture = null;
			}
			// A line uses two consecutive buffer slots with z and texture coordinates set to zero.
			mBatchBuffer[mBatchSize++].Set(theFrom, 0, theColor);
			mBatchBuffer[mBatchSize++].Set(theTo, 0, theColor);
		}

		public void DrawRect(Geom2d.Rect theRect, Color theColor)
		{
			// An empty rectangle draws nothing and leaves the current batch untouched.
			if (theRect.IsEmpty)
			{
				return;
			}
			// Walks the corners pt00, Pt01, pt11, Pt10 and back to pt00, giving a closed outline
			// of four line segments.
			DrawLine(theRect.pt00, theRect.Pt01, theColor);
			DrawLine(theRect.Pt01, theRect.pt11, theColor);
			DrawLine(theRect.pt11, theRect.Pt10, theColor);
			DrawLine(theRect.Pt10, theRect.pt00, theColor);
		}

		protected const int mBatchCapacity = 8192;
		/// <summary>
		/// Slots 0 to mBatchSize-1 hold the pending batch; the slots are reused after each flush
		/// rather than cleared.
		/// </summary>
		protected Vertex6[] mBatchBuffer = new Vertex6[mBatchCapacity];
		protected Material mFillMaterial;
		protected Material mTexMaterial;
		protected bool mElementVisibility;
		protected int mBatchSize;
		protected Texture mBatchTexture;
		protected BatchType mBatchType;
		/// <summary>
		/// Multiplies the color of a single textured quad, so white (1,1,1,1) becomes
		/// (0.5,0.5,0.5,0.5), the neutral tint that Graphics.DrawTexture expects.
		/// </summary>
		protected readonly Color mGreyColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

		protected Render()
		{
			string aTexShad = "Shader \"Hidden/GuiTransparent\" {\n" +
			   "   Properties {\n" +
			   "       _MainTex (\"MainTex\", 2D) = \"\" {}\n" +
			   "   }\n" +
			   "   SubShader {\n" +
			   "       Pass{\n" +
			   "           BindChannels { Bind \"Color\", color Bind \"Vertex\", vertex Bind \"TexCoord\", texcoord }" +
			   "           Lighting Off \n" +
			   "           Cull Off \n" +
			   "           ZTest Always \n" +
			   "           ZWrite Off \n" +
			   "           Fog { Mode Off}\n" +
			   "           Blend SrcAlpha OneMinusSrcAlpha\n" +
			   "           SetTexture [_MainTex]{ combine primary*texture}"
			   + "\n" +
			   "       }\n" +
			   "   }\n" +
			   "}"; 

			mTexMaterial = new Material(aTexShad);
			// HideAndDontSave keeps the generated shader and material out of the hierarchy and out
			// of saved scenes, and asset unloading leaves them alone.
			mTexMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
			mTexMaterial.hideFlags = HideFlags.HideAndDontSave;
			mFillMaterial = new Material(
				"Shader \"Hidden/Multiply\" {" +
				"SubShader { " +
				"Pass {   " +
				"BindChannels { Bind \"Color\",color }   " +
				"Blend SrcAlpha OneMinusSrcAlpha   " +
				"ZTest Always ZWrite Off Cull Off Fog { Mode Off }" +
				"} " +
				"} " +
				"}");
			mFillMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
			mFillMaterial.hideFlags = HideFlags.HideAndDontSave;
		}

		/// <summary>
		/// Chooses a material and GL primitive from the batch type, emits every buffered vertex,
		/// then empties the buffer. A call with an empty buffer does nothing.
		/// </summary>
		protected void BatchRender(bool theLast)
		{
			if (mBatchSize > 0)
			{
				switch (mBatchType)
				{
					case BatchType.Quad:
						if (mBatchTexture != null)
						{
							// A textured batch of exactly four vertices skips GL: the screen rect
							// comes from vertex 0 x, vertex 1 y, vertex 2 x and vertex 3 y, and
							// the texture rect comes from the u and v of vertices 0 and 2.
							if (mBatchSize == 4)
							{
								UnityEngine.Rect aRect = UnityEngine.Rect.MinMaxRect(mBatchBuffer[0].x, mBatchBuffer[1].y, mBatchBuffer[2].x, mBatchBuffer[3].y);
								UnityEngine.Rect aTexRect = UnityEngine.Rect.MinMaxRect(mBatchBuffer[0].u0, mBatchBuffer[2].v0, mBatchBuffer[2].u0, mBatchBuffer[0].v0);
								UnityEngine.Graphics.DrawTexture(aRect, mBatchTexture, aTexRect, 0, 0, 0, 0, mBatchBuffer[0].color * mGreyColor);
								mBatchSize = 0;
								return;
							}
							mTexMaterial.mainTexture = mBatchTexture;
							// The whole textured batch is tinted with the color of its first
							// vertex.
							mTexMaterial.color = mBatchBuffer[0].color;
							mTexMaterial.SetPass(0);
						}
						else
						{
							mFillMaterial.SetPass(0);
						}
						GL.Begin(GL.QUADS);
						break;
					case BatchType.Lines:
						mFillMaterial.SetPass(0);
						GL.Begin(GL.LINES);
						break;
					default:
						break;
				}
				// Each vertex sends color and texture coordinate before position, because
				// GL.Vertex3 takes the attributes set before it.
				for (int i = 0; i < mBatchSize; ++i)
				{
					Vertex6 aVert = mBatchBuffer[i];
					GL.Color(aVert.color);
					GL.TexCoord2(aVert.u0, aVert.v0);
					GL.Vertex3(aVert.x, aVert.y, aVert.z);
				}
				GL.End();
				mBatchSize = 0;
			}
		}
	}

	/// <summary>
	/// A value type whose emptiness depends only on its size. Empty and Reset give the same
	/// all-cleared state.
	/// </summary>
	internal struct Symbol
	{
		private ImageRect mRect;
		private Size mSize;
		private char mChar;
		private int mData;

		public static readonly Symbol Empty = new Symbol(ImageRect.Empty, Size.Empty);

		public Symbol(ImageRect theRect, Size theSize)
		{
			mRect = theRect;
			mSize = theSize;
			mChar = '\0';
			mData = 0;
		}

		public ImageRect Rect
		{
			get { return mRect; }
			set { mRect = value; }
		}

		public Size Size
		{
			get { return mSize; }
			set { mSize = value; }
		}

		public char Char
		{
			get { return mChar; }
			set { mChar = value; }
		}

		public int Data
		{
			get { return mData; }
			set { mData = value; }
		}

		public bool IsEmpty
		{
			get { return mSize.IsEmpty; }
		}

		public void Reset()
		{
			mRect = ImageRect.Empty;
			mSize = Size.Empty;
			mChar = '\0';
			mData = 0;
		}
	}
}
