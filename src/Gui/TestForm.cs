using System;
using System.Collections.Generic;
using UnityEngine;
using Gui;

namespace Gui
{
	/// <summary>
	/// Класс, хранящий информацию о перетаскиваемом предмете
	/// </summary>
	public class ItemDragInfo
	{
				
		/// <summary>
		/// Идентификатор предмета
		/// </summary>
		protected int		mItemId;
		
		/// <summary>
		/// Количество предметов
		/// </summary>
		protected int		mCount;
		
		/// <summary>
		/// Идентификатор иконки предмета
		/// </summary>
		protected string	mIconId	= string.Empty;
		
				
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="theItemId">
		/// Идентификатор предмета <see cref="System.Int32"/>
		/// </param>
		/// <param name="theCount">
		/// Количество предметов <see cref="System.Int32"/>
		/// </param>
		/// <param name="theIconId">
		/// Идентификатор иконки предмета <see cref="System.String"/>
		/// </param>
		public ItemDragInfo(	int		theItemId,
								int		theCount,
								string	theIconId)
		{
			mItemId = theItemId;
			mCount	= theCount;
			mIconId	= theIconId;
		}
		
		/// <summary>
		/// Получить идентификатор предмета
		/// </summary>
		/// <value>
		/// Идентификатор предмета <see cref="System.Int32"/>
		/// </value>
		public int ItemId
		{
			get
			{
				return mItemId;
			}
		}
		
		/// <summary>
		/// Получить количество предметов
		/// </summary>
		/// <value>
		/// Количество предметов <see cref="System.Int32"/>
		/// </value>
		public int Count
		{
			get
			{
				return mCount;
			}
		}
		
		/// <summary>
		/// Получить идентификатор иконки предмета
		/// </summary>
		/// <value>
		/// Идентификатор иконки предмета <see cref="System.String"/>
		/// </value>
		public string IconId
		{
			get
			{
				return mIconId;
			}
		}
	}
	
	
	/// <summary>
	/// Форма тестового окна
	/// </summary>
	public class TestForm : MoveForm
	{
		/// <summary>
		/// Тип тестового окна
		/// </summary>
		public const string TypeName = "TestForm";
		
		/// <summary>
		/// Точка прикрепления к экрану
		/// </summary>
		protected Geom2d.Vector mAnchor = new Geom2d.Vector();
		
		/// <summary>
		/// Список слотов
		/// </summary>
		protected List<SlotWidget> mSlotWidgets = new List<SlotWidget>();
		
		/// <summary>
		/// Конструктор
		/// </summary>
		public TestForm()
		{
			if (GetType() == typeof(TestForm))
			{
				Reset();
			}
		}
		
		/// <summary>
		/// Получить идентификатор типа окна
		/// </summary>
		/// <returns>
		/// Идентификатор типа окна <see cref="System.String"/>
		/// </returns>
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		/// <summary>
		/// Скопировать виджет из текущего виджета
		/// </summary>
		/// <param name="theWidget">
		/// Виджет для копирования информации <see cref="Widget"/>
		/// </param>
		/// <returns>
		/// Скопированный виджет <see cref="Widget"/>
		/// </returns>
		public override Widget Copy(Widget theWidget)
		{			
			base.Copy(theWidget);
			
			TestForm aWidget = theWidget as TestForm;
			if (aWidget != null)
			{
			}
			
			return this;
		}
		
		/// <summary>
		/// Сбросить состояние виджета
		/// </summary>
		public override void Reset()
		{
			base.Reset();
		}
		
		/// <summary>
		/// Клонировать виджет
		/// </summary>
		/// <returns>
		/// Клонированный виджет <see cref="Widget"/>
		/// </returns>
		public override Widget Clone()
		{
			return new TestForm().Copy(this);
		}

		/// <summary>
		/// Функция, срабатывающая при активации формы
		/// </summary>
		public override void OnActivate()
		{
			base.OnActivate();		
			// Subscribed on every activation and never removed in the shown code, so repeated
			// activations add duplicate handlers.
			DragManager.Singleton.Listener		+= OnDragManagerEvent;
		}

		/// <summary>
		/// Функция, срабатывающая при привязке дочернего виджета к родительскому
		/// </summary>
		/// <param name="theChild">
		/// Дочерний виджет <see cref="Widget"/>
		/// </param>
		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);
			
			// слот
			if (theChild.GetTypeName() == "slot")
			{
				SlotWidget aSlot = theChild as SlotWidget;
				aSlot.Listener += OnSlotEvent;
				
				mSlotWidgets.Add(aSlot);
			}
			// текст
			else if (theChild is RichTextWidget)
			{
				RichTextWidget aRichText = theChild as RichTextWidget;
				// Clears the placeholders in every rich text child.
				aRichText.Format("", "", "");
			}
		}
		
		/// <summary>
		/// Функция обновления состояния и перепривязки контекстных функций
		/// </summary>
		public override void OnUpdateState()
		{
			base.OnUpdateState();
		}

		/// <summary>
		/// Функция, отвечающая за обработку нажатия клавиши клавиатуры
		/// </summary>
		/// <param name="theKey">
		/// Код клавиши <see cref="KeyCode"/>
		/// </param>
		public override void KeyDown(KeyCode theKey)
		{
			base.KeyDown(theKey);
			
			if (theKey == KeyCode.Space)
			{
				// Space stops any drag that is in progress.
				DragManager.Singleton.Stop();
			}
		}
		
		/// <summary>
		/// Функция, отвечающая за обработку события кнопки
		/// </summary>
		/// <param name="theButton">
		/// Виджет кнопки <see cref="ButtonWidget"/>
		/// </param>
		/// <param name="theEvent">
		/// Событие от кнопки <see cref="ButtonEvent"/>
		/// </param>
		/// <param name="theParam">
		/// Параметр  события <see cref="System.Object"/>
		/// </param>
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			
			// кнопка закрытия
			if (theButton.Name == "close_button" && theEvent == ButtonEvent.Click)
			{
				// As in the other test forms, the close button must be a direct child of the form.
				Gui.Manager.Singleton.DeactivateForm(theButton.Parent.Name);
			}
			
			switch (theEvent)
			{
				// кнопка нажата
				case ButtonEvent.MouseDown:
					// The MouseDown parameter is expected to be a Geom2d.Vector; the cast throws
					// otherwise.
					Geom2d.Vector aAnchor = (Geom2d.Vector)theParam;
					mAnchor.Set(aAnchor.x, aAnchor.y);
					break;
				
				// кнопка перетаскивается
				case ButtonEvent.MouseDrag:
					Geom2d.Vector aPoint = (Geom2d.Vector)theParam;
					// Moves the button by the offset from the anchor. Example: an anchor of
					// (10,10) and a point of (15,12) move it by (5,2).
					theButton.Position += aPoint - mAnchor;					
					theButton.UpdateState();
					
					Gui.Manager.Singleton.InvalidateLayout();
					break;
			}
		}
		
		/// <summary>
		/// Функция, отвечающая за обработку событий слота
		/// </summary>
		/// <param name="theWidget">
		/// Виджет слота <see cref="SlotWidget"/>
		/// </param>
		/// <param name="theEvent">
		/// Событие от слота <see cref="SlotEvent"/>
		/// </param>
		/// <param name="theParam">
		/// Параметры события <see cref="System.Object"/>
		/// </param>
		public void OnSlotEvent(SlotWidget theWidget, SlotEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				// объект брошен в слот
				case SlotEvent.DragDrop:			
					// On a drop the slot takes the icon and count of the dragged item.
					ItemDragInfo aTarget = theParam as ItemDragInfo;
					
					theWidget.IconId = aTarget.IconId;
					theWidget.Text	= aTarget.Count.ToString();
					break;
					
				// перетаскивание отменено
				case SlotEvent.DragCancel:			
					// On cancel the source slot gets back the icon and count it gave up when the
					// drag started.
					ItemDragInfo aSource = theParam as ItemDragInfo;				
					
					theWidget.IconId = aSource.IconId;
					theWidget.Text	= aSource.Count.ToString();
					break;
					
				// нажатие на слоте
				case SlotEvent.MouseDown:
					// пустой слот
					if (theWidget.Text == string.Empty)
					{
						return;
					}
					
					// запускаем перетаскивание
					if (DragManager.Singleton.Start(theWidget, new ItemDragInfo(0, System.Convert.ToInt32(theWidget.Text), theWidget.IconId), theWidget.IconId, new Geom2d.Size(32, 32), true))
					{
						// The slot is emptied only after a drag actually starts; DragCancel
						// refills it.
						theWidget.Icon = null;
						theWidget.Text = string.Empty;
					}
					
					break;
			}
		}
		
		/// <summary>
		/// Функция, отвечающая за обработку событий менеджера перетаскивания
		/// </summary>
		/// <param name="theEvent">
		/// Событие от менеджера перетаскивания <see cref="DragEvent"/>
		/// </param>
		/// <param name="theData">
		/// Данные перетаскиваемого объекта <see cref="System.Object"/>
		/// </param>
		public void OnDragManagerEvent(DragEvent theEvent, object theData)
		{
			switch (theEvent)
			{
				// перетаскивание начато
				case DragEvent.Start:
					HilightSlots(true, theData);
					break;
					
				// перетаскивание отменено
				case DragEvent.Cancel:
				// перетаскивание закончено
				case DragEvent.Drop:
					HilightSlots(false, theData);
					break;
			}
		}

		/// <summary>
		/// Функция, отвечающая за подсветку слотов
		/// </summary>
		/// <param name="theValue">
		/// Параметр активации\деактивации подсветки слотов <see cref="System.Boolean"/>
		/// </param>
		/// <param name="theData">
		/// Данные перетаскиваемого объекта <see cref="System.Object"/>
		/// </param>
		public void HilightSlots(bool theValue, object theData)
		{
			foreach (SlotWidget aSlot in mSlotWidgets)
			{
				// slot0 never accepts drops and is disabled while a drag is active; every other
				// slot accepts drops and is highlighted during the drag.
				if (aSlot.Name == "slot0")
				{
					aSlot.AllowDrop = false;
					aSlot.Enabled = !theValue;
				}
				else
				{
					aSlot.AllowDrop = true;
					aSlot.Enabled = true;
					aSlot.Hilight = theValue;
				}
			}
		}
	}
}
