using UnityEngine;

namespace Gui
{
	/// <summary>
	/// Виджет клавиши нестандартной графики.
	/// </summary>
	public class FixedButtonExWidget : ButtonExWidget
	{
		#region Constants

		/// <summary>
		/// Имя класса.
		/// </summary>
		public const string TypeName = "fixed_button";

		#endregion

		#region Fields

		#endregion
	
		#region Constructor

		/// <summary>
		/// Создает экземпляр класса.
		/// </summary>
		public FixedButtonExWidget()
		{
			if (GetType() == typeof(FixedButtonExWidget))
			{			
				Reset();
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Возвращает состояние клавиши.
		/// </summary>
		/// <returns>Состояние клавиши.</returns>
		protected override ButtonState GetState()
		{
			if (!mWorldEnabled)
			{
				return ButtonState.Disable;
			}

			// The button also shows as pressed when toggled on through mPressed, even with no
			// mouse involved.
			if ((mIsMouseDown && mIsMouseOver) || mPressed)
			{
				return ButtonState.Pressed;
			}

			if (mIsMouseOver)
			{
				return ButtonState.Active;
			}

			return ButtonState.Normal;
		}

		/// <summary>
		/// Получить кадр графического объекта для определенного состояния клавиши.
		/// </summary>
		/// <param name="theState">Состояние кнопки.</param>
		/// <returns>Номер кадра.</returns>
		private uint GetStateFrame(ButtonState theState)
		{
			var aResult = 0u;

			// Frames: 0 normal, 1 hover, 2 pressed, 4 disabled. When toggled on, normal and
			// pressed both use 2, and hover uses 3.
			if (!Pressed)
			{
				switch (theState)
				{
					case ButtonState.Active:
						aResult = 1;
						break;
					case ButtonState.Pressed:
						aResult = 2;
						break;
					case ButtonState.Disable:
						aResult = 4;
						break;
				}
			}
			else
			{
				switch (theState)
				{
					case ButtonState.Normal:
						aResult = 2;
						break;
					case ButtonState.Active:
						aResult = 3;
						break;
					case ButtonState.Pressed:
						aResult = 2;
						break;
					case ButtonState.Disable:
						aResult = 4;
						break;
				}
			}
			
			// If the sheet lacks the chosen frame, it falls back to 1 when toggled on, otherwise
			// to 0.
			if(!mImage.HasFrame(aResult))
			{
				aResult = (uint)(Pressed ? 1 : 0);
			}
			
			return aResult;
		}

		/// <summary>
		/// Получает прямоугольник, задающий размер область графического изображения для каждого состояния.
		/// </summary>
		/// <param name="theState">Состояние клавиши.</param>
		/// <returns>Размер связанный с texture atlas.</returns>
		protected override Geom2d.Rect GetStateRect(ButtonState theState)
		{
			if (mImage == null || !mImage.IsValid)
			{
				return Geom2d.Rect.Empty;
			}

			var aSize = mImage.GetFrameRect(GetStateFrame(theState));
			// A frame with zero width or height falls back to frame 0.
			if (aSize.Width == 0 || aSize.Height == 0)
			{
				return mImage.GetFrameRect(0u);
			}

			return aSize;
		}

		#endregion
	}
}
