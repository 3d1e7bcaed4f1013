/*
 * Shows one frame of a grid-sliced image and steps through the frames as the user drags
 * horizontally or clicks the two side buttons. Drags and clicks feed the same scroll path. That
 * path turns horizontal movement into an integer step count for the Listener, carrying small
 * movements over in _cacheChange, and into a new frame index iState. Image and buttons are built
 * lazily from the bound attributes, so those attributes must be set before the first state update
 * creates the buttons.
 */
namespace Gui
{
	using System;
	using UnityEngine;

	/// <summary>
	/// Drum widget.
	/// <para>A nice v-axis scroller</para>
	/// </summary>
	public class DrumWidget : Widget, Interfaces.ITouchScrollWidget
	{
		/// <summary>
		/// The type name.
		/// </summary>
		public new const string TypeName = "drum";

		#region Bind attributes

		/// <summary>
		/// Setting a different id drops the cached image, so the next mImage access reloads it.
		/// </summary>
		[Widget.BindAttribute("image")]
		public string imageId
		{
			get { return _imageId; }
			protected set
			{
				if (_imageId != value)
				{
					_imageId = value;
					_mImage = null;
				}
			}
		}
		protected string _imageId;

		[Widget.BindAttribute("image_cols")]
		public ushort imageCols
		{
			get { return _imageCols.HasValue ? _imageCols.Value : (ushort)1; }
			protected set
			{
				if (!_imageCols.HasValue || _imageCols.Value != value)
				{
					_imageCols = value;
				}
			}
		}
		/// <summary>
		/// The nullable backing fields tell an unset attribute from an explicit one. Getters report
		/// 1 when unset, and only explicit grid values override the resource image's own grid.
		/// </summary>
		protected ushort? _imageCols;

		[Widget.BindAttribute("image_rows")]
		public ushort imageRows
		{
			get { return _imageRows.HasValue ? _imageRows.Value : (ushort)1; }
			protected set
			{
				if (!_imageRows.HasValue || _imageRows.Value != value)
				{
					_imageRows = value;
				}
			}
		}
		protected ushort? _imageRows;

		[Widget.BindAttribute("inc_image")]
		public string incImageId
		{
			get { return _incImageId; }
			protected set
			{
				if (_incImageId != value)
				{
					_incImageId = value;
				}
			}
		}
		protected string _incImageId;

		[Widget.BindAttribute("inc_image_cols")]
		public ushort incImageCols
		{
			get { return _incImageCols.HasValue ? _incImageCols.Value : (ushort)1; }
			protected set
			{
				if (!_incImageCols.HasValue || _incImageCols.Value != value)
				{
					_incImageCols = value;
				}
			}
		}
		protected ushort? _incImageCols;

		[Widget.BindAttribute("inc_image_rows")]
		public ushort incImageRows
		{
			get { return _incImageRows.HasValue ? _incImageRows.Value : (ushort)1; }
			protected set
			{
				if (!_incImageRows.HasValue || _incImageRows.Value != value)
				{
					_incImageRows = value;
				}
			}
		}
		protected ushort? _incImageRows;

		[Widget.BindAttribute("dec_image")]
		public string decImageId
		{
			get { return _decImageId; }
			protected set
			{
				if (_decImageId != value)
				{
					_decImageId = value;
				}
			}
		}
		protected string _decImageId;

		[Widget.BindAttribute("dec_image_cols")]
		public ushort decImageCols
		{
			get { return _decImageCols.HasValue ? _decImageCols.Value : (ushort)1; }
			protected set
			{
				if (!_decImageCols.HasValue || _decImageCols.Value != value)
				{
					_decImageCols = value;
				}
			}
		}
		protected ushort? _decImageCols;

		[Widget.BindAttribute("dec_image_rows")]
		public ushort decImageRows
		{
			get { return _decImageRows.HasValue ? _decImageRows.Value : (ushort)1; }
			protected set
			{
				if (!_decImageRows.HasValue || _decImageRows.Value != value)
				{
					_decImageRows = value;
				}
			}
		}
		protected ushort? _decImageRows;

		[Widget.BindAttribute("image_speed")]
		public ushort imageSpeed
		{
			get { return _imageSpeed.HasValue ? _imageSpeed.Value : (ushort)1; }
			protected set
			{
				if (!_imageSpeed.HasValue || _imageSpeed.Value != value)
				{
					_imageSpeed = value;
				}
			}
		}
		protected ushort? _imageSpeed;

		/// <summary>
		/// Scales how much drag makes one Change step: a step needs imageSpeed / fSpeed units of
		/// movement.
		/// </summary>
		[Widget.BindAttribute("change_speed")]
		protected float fSpeed = 0.5f;

		#endregion Bind attributes

		/// <summary>
		/// Created on first access from the inc_image attributes as they stand then; later
		/// attribute changes do not reach an existing button.
		/// </summary>
		protected ButtonWidget incButton
		{
			get
			{
				if (_incButton == null)
				{
					_incButton = new ButtonWidget();
					_incButton.ImageId = incImageId;
					_incButton.ImageCols = incImageCols;
					_incButton.ImageRows = incImageRows;
					_incButton.SetActualSize();
					_incButton.Listener += OnButtonEvent;
					this.AddChild<ButtonWidget>(_incButton);
				}
				return _incButton;
			}
		}
		protected ButtonWidget _incButton;
		protected ButtonWidget decButton
		{
			get
			{
				if (_decButton == null)
				{
					_decButton = new ButtonWidget();
					_decButton.ImageId = decImageId;
					_decButton.ImageCols = decImageCols;
					_decButton.ImageRows = decImageRows;
					_decButton.SetActualSize();
					_decButton.Listener += OnButtonEvent;
					this.AddChild<ButtonWidget>(_decButton);
				}
				return _decButton;
			}
		}
		protected ButtonWidget _decButton;

		/// <summary>
		/// The m image.
		/// </summary>
		protected global::Graphics.Image mImage
		{
			get
			{
				if (_mImage == null)
				{
					if (_imageId != null)
					{
						_mImage = new global::Graphics.Image();
						_mImage.Copy(ResourceManager.Singleton.GetImage(imageId));

						// Set dynamic grid
						if (_imageCols.HasValue)
						{
							_mImage.Cols = imageCols;
						}
						if (_imageRows.HasValue)
						{
							_mImage.Rows = imageRows;
						}
					}
					Invalidate();
				}
				return _mImage;
			}
		}
		protected global::Graphics.Image _mImage;

		/// <summary>
		/// The state.
		/// </summary>
		protected UInt16 _iState;
		public UInt16 iState
		{
			get { return _iState; }
			protected set
			{
				_iState = value;
				Invalidate();
			}
		}

		public event DrumListener Listener;

		public delegate void DrumListener(DrumWidget theWidget, DrumEvent theEvent, object theParam);

		/// <summary>
		/// Initializes a new instance of the <see cref="Gui.DrumWidget"/> class.
		/// </summary>
		public DrumWidget()
		{
			if (GetType() == typeof(DrumWidget))
				Reset();
		}

		/// <summary>
		/// Gets the name of the type.
		/// </summary>
		/// <returns>The type name.</returns>
		public override string GetTypeName() { return TypeName; }

		/// <summary>
		/// Updates the state.
		/// </summary>
		public override void OnUpdateState()
		{
			base.OnUpdateState();

			UpdateButtons();
		}

		/// <summary>
		/// Raises the sequence update event.
		/// </summary>
		public override void OnUpdateSequence()
		{
			if (mImage != null && mImage.IsValid)
			{
				Geom2d.Rect frameRect = mImage.GetFrameRect(iState);
				Geom2d.Rect pushRect = WorldRect;

				// A frame smaller than the widget is drawn at its own size and centered. A 60-high
				// widget and a 40-high frame give a 40-high rect moved down by (60 - 40) >> 1 =
				// 10.
				if (pushRect.Height > frameRect.Height)
				{
					int offset = pushRect.Height - frameRect.Height;
					offset >>= 1;

					pushRect.Height = frameRect.Height;
					pushRect.Position = new Geom2d.Vector(pushRect.Position.X, pushRect.Position.Y + offset);
				}

				if (pushRect.Width > frameRect.Width)
				{
					int offset = pushRect.Width - frameRect.Width;
					offset >>= 1;

					pushRect.Width = frameRect.Width;
					pushRect.Position = new Geom2d.Vector(pushRect.Position.X + offset, pushRect.Position.Y);
				}

				global::Graphics.Sequencer.PushImage(mSequence, pushRect, mImage, frameRect);
			}

			base.OnUpdateSequence();
		}

		/// <summary>
		/// Reset only this instance.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			WantFocus = true;
		} 

		/// <summary>
		/// Updates the buttons.
		/// </summary>
		public void UpdateButtons()
		{
			incButton.SetActualSize();
			decButton.SetActualSize();

			// Buttons are vertically centered, with a negative difference clamped to 0. With
			// 30-high buttons in a 50-high widget, both land at y = (50 - 30) >> 1 = 10.
			int hOffset = Height - incButton.Height;
			int wOffset = Height - decButton.Height;

			decButton.Position = new Geom2d.Vector(0, hOffset > 0 ? hOffset >> 1 : 0);
			incButton.Position = new Geom2d.Vector(Width - decButton.Width, wOffset > 0 ? wOffset >> 1 : 0);
		}

		private void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theEvent == ButtonEvent.Click)
			{
				// A click scrolls by imageSpeed / fSpeed units, which is exactly one Change step.
				// With imageSpeed 1 and fSpeed 0.5, the inc button sends a delta of -2;
				// OnTouchScroll negates it to dx 2 and computes 0.5 * 2 / 1 = 1.
				if (theButton == incButton)
				{
					// right move
					onScroll(new Geom2d.Vector(Convert.ToInt32(-imageSpeed / fSpeed), 0));
				}
				else if (theButton == decButton)
				{
					// left move
					onScroll(new Geom2d.Vector(Convert.ToInt32(imageSpeed / fSpeed), 0));
				}
			}
		}

		// change cache count
		private int _cacheChange = 0;

		#region IWidgetTouchScroll

		/// <summary>
		/// The delta arrives as previous minus current position, so dx is positive when the pointer
		/// moves right.
		/// </summary>
		void Interfaces.ITouchScrollWidget.OnTouchScroll(Geom2d.Vector thePosDelta)
		{
			if (thePosDelta.X == 0)
				return;

			int dx = -thePosDelta.X;

			if (Listener != null)
			{
				// Movement too small to round to a whole step is kept in _cacheChange and added to
				// the next delta. With fSpeed 0.5 and imageSpeed 10, a dx of 6 gives 0.3, which
				// rounds to 0 and caches 6. A second dx of 6 then gives 0.6, which rounds to 1 and
				// clears the cache. Nothing accumulates while no listener is attached.
				int c = Convert.ToInt32(fSpeed * (dx + _cacheChange) / imageSpeed);

				if (c != 0)
				{
					_cacheChange = 0;
					Listener(this, DrumEvent.Change, c);
				}
				else
				{
					_cacheChange += dx;
				}
			}

			// update the images
			if (dx > 0)
			{
				// right
				float mv = dx % (float)imageSpeed;
				// One imageSpeed of movement cycles through every frame once, and the modulo drops
				// whole turns. With a 4 by 2 grid, imageSpeed 10, iState 3 and dx 6: times = 8 * 6
				// / 10 = 4.8, and (3 + 4.8) % 8 = 7.8, truncated to frame 7.
				float times = mImage.Cols * mImage.Rows * mv / imageSpeed;
				iState = (ushort)((iState + times) % (float)(mImage.Cols * mImage.Rows));
			}
			else
			{
				// left
				float mv = (-dx) % (float)imageSpeed;
				float times = mImage.Cols * mImage.Rows * mv / imageSpeed;
				// Moving left subtracts the truncated frame count and wraps once by adding the
				// frame total. One wrap suffices because times stays below that total.
				int state = iState - (int)times;
				if (state < 0)
				{
					state += (int)(mImage.Cols * mImage.Rows);
				}
				iState = (ushort)state;
			}
		}

		#endregion

		#region IWidgetTouchPosition

		public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
			// Recording the press point makes the first drag measure from it rather than from an
			// earlier gesture.
			lastPos = thePos;
		}

		public override void MouseDrag(Geom2d.Vector thePos)
		{
			base.MouseDrag(thePos);

			if (lastPos != null)
			{
				onScroll(lastPos.Value - thePos);
			}

			lastPos = thePos;
		}

		Geom2d.Vector? lastPos = null;

		/// <summary>
		/// The cast is needed to reach OnTouchScroll, which is implemented explicitly and so is not
		/// visible through this.
		/// </summary>
		private void onScroll(Geom2d.Vector thePos)
		{
			((Interfaces.ITouchScrollWidget)this).OnTouchScroll(thePos);
		}

		#endregion IWidgetTouchPosition
	}
}
