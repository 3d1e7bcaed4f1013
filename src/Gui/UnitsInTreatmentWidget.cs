/*
 * Lays out a grid of unit slots in rows of three, with optional buttons to pay money to revive a
 * unit's losses. Callers add widgets with setCreature up to the slot capacity and then call
 * showStacks, which fills empty slots with blank widgets and adds a selector frame, a buy button
 * and a death effect to each slot as needed. A buy button click works out how many units the
 * player can afford and opens UnitCountForm. When that form closes with confirmation, a restore
 * request goes to the server, and its answer updates the counts and rebuilds the grid. Selecting a
 * slot only moves a highlight image over the chosen widget.
 */
using System;
using System.Collections.Generic;

namespace Gui
{
	class UnitsInTreatmentWidget : CustomWidget
	{
		/// <summary>
		/// showMoney adds the buy button and warning frame, and showDeath adds a looping death
		/// effect.
		/// </summary>
		private class SlotUnit
		{
			public UnitInfoWidget widget;
			public bool showMoney;
			public bool showBlood;
			public bool showDeath;

			public SlotUnit(UnitInfoWidget widget, bool showMoney, bool showBlood, bool showDeath)
			{
				this.widget = widget;
				this.showMoney = showMoney;
				this.showBlood = showBlood;
				this.showDeath = showDeath;
			}
		}

		/// <summary>
		/// The order must match _widgets, whose index gives the mode in the named constructor and
		/// in GetTypeName.
		/// </summary>
		public enum Mode
		{
			Big,
			Normal,
			Small,
			Friend,
			Treatment,
			// количество режимов, добавлять перед Unknown
			Unknown
		};		
		private Mode _mode = Mode.Unknown;

		/// <summary>
		/// Values are slot counts; showStacks places three per row, so Big makes four rows, Normal
		/// two and Small one.
		/// </summary>
		private enum SlotCount 
		{
			Big = 12,
			Normal = 6,
			Small = 3,
			Unknown = 0
		}
		private SlotCount _slotsCount;

		// какой слот выбран: отсчет идет с нуля, -1 - не выбран
		private int _selectedSlot = -1;
		// картинка - подсветка выбранного слота
		private ImageWidget _selectorWidget = null;
		// список юнитов с параметрами
		private List<SlotUnit> _creatures = new List<SlotUnit>();
		// список виджетов юнитов
		private List<UnitInfoWidget> _unitWidgets = new List<UnitInfoWidget>();
		// страница с которой виджеты
		[Widget.BindWidget("panel")]
		protected PanelWidget _unitsPanel;
		// список кнопок
		private List<ButtonWidget> _buttons = new List<ButtonWidget>();
		// виджет для подъема трупов
		private UnitCountForm _unitsRevive = null;

		// параметры
		private string _button_image = "textures/interface/battle_result/btn_buyout";
		private string _selected_image = "textures/interface/battle_result/selector_58x58";
		private string _dead_selector = "textures/interface/battle_result/selector_dead_warning_58x58";


		/// <summary>
		/// Defaults to the small three-slot layout.
		/// </summary>
		public UnitsInTreatmentWidget()
		{
			_mode = Mode.Small;
			_slotsCount = SlotCount.Small;
			if(GetType() == typeof(UnitsInTreatmentWidget))
				Reset();
		}

		/// <summary>
		/// An unknown form name leaves the mode Unknown and the slot count at zero, so showStacks
		/// creates nothing.
		/// </summary>
		public UnitsInTreatmentWidget(string formName)
		{
			for(int i = 0; i < _widgets.Length; ++i)
			{
				if(_widgets[i] == formName)
				{
					_mode = (Mode)i;
					switch(_mode)
					{
						case Mode.Big:
						case Mode.Friend:
						case Mode.Treatment:
							_slotsCount = SlotCount.Big;
							break;
						case Mode.Normal:
							_slotsCount = SlotCount.Normal;
							break;
						case Mode.Small:
							_slotsCount = SlotCount.Small;
							break;
					}
					break;
				}
			}
			if(GetType() == typeof(UnitsInTreatmentWidget))
				Reset();
		}

		private static string[] _widgets = new string[] 
			{
				"unitsInTreatmentBig", 
				"unitsInTreatmentNormal", 
				"unitsInTreatmentSmall", 
				"unitsInTreatmentFriend", 
				"unitsInTreatment"
			};

		/// <summary>
		/// Lets callers check a form name before using the named constructor.
		/// </summary>
		public static bool isSupportedForm(string formName)
		{
			for(int i = 0; i < _widgets.Length; ++i)
			{
				if(_widgets[i] == formName)
				{
					return true;
				}
			}
			return false;
		}

		public override string GetTypeName()
		{
			return GetTypeName(_mode);
		}

		public static string GetTypeName(Mode mode)
		{
			if(mode == Mode.Unknown)
				return String.Empty;

			return _widgets[(int)mode];
		}

		/// <summary>
		/// Clicks are handled only for buttons created by showStacks; each sits inside a
		/// UnitInfoWidget, whose creature id and count drive the revive offer.
		/// </summary>
		public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
		{
			if(theEvent == ButtonEvent.Click)
			{
				foreach(ButtonWidget w in _buttons)
				{
					if(theButton == w)
					{
						DataStructs.ArmyUnit desc = DataStructs.ArmyUnit.getDescByCreatureId(((w.Parent as UnitInfoWidget).creatureUid));
						Logic.LogicSession session = GameCore.getSession();
						uint count = 0;
						uint money = (uint)session.playerData.description.GetMoney(SharedTypes.MoneyType.Money);
						// Example: resurrectCost 20 with coefficient 3 gives 60 per unit; 250
						// money affords 4, which is then capped by the slot's units, so with 3
						// dead the form offers 3.
						uint cost = desc.resurrectCost * (uint)session.baseCoefficients.dieCostResurrectCoeff;

						// A zero cost would divide by zero below, so an error message is queued
						// instead.
						if(cost == 0)
						{
							Logic.InfoMessageTask mt = new Logic.InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
							mt.setTitle("MT_Error");
							mt.setText("MT_CostNotSetRes");
							session.addTask(mt);
							return;
						}

						count = money / cost;

						// If the player cannot afford even one unit, the money shop opens.
						if(0 == count)
						{
							GameMoneyMinishopForm.show();
							
							return;
						}

						count = Math.Min((w.Parent as UnitInfoWidget).unitsCount, count);
						_unitsRevive = UnitCountForm.Show();
						_unitsRevive.Listener = unitCountListener;
						_unitsRevive.setReviveData((w.Parent as UnitInfoWidget).creatureUid, UnitCountForm.ObjectType.Unit, count, count, cost, 0, UnitCountForm.BuyType.Money);
						return;
					}
				}

				return;
			}
			else if(theEvent == ButtonEvent.MouseEnter)
			{
				// The tooltip form and delay are taken from the root form.
				if(theButton != null && !String.IsNullOrEmpty(theButton.ToolTip.Text))
				{
					Gui.ToolTip.Show(theButton, ((Root as Form).ToolTipName), ((Root as Form).ToolTipDelay));
				}
			}
			else if(theEvent == ButtonEvent.MouseLeave)
			{
				if(theButton != null)
				{
					Gui.ToolTip.Hide(((Root as Form).ToolTipName));
				}
			}
		}

		public void setCreature(UnitInfoWidget w)
		{
			setCreature(w, false);
		}

		public void setCreature(UnitInfoWidget w, bool isShowBtn)
		{
			// Widgets beyond the slot capacity are dropped without notice.
			if(_creatures.Count < (int)_slotsCount)
				_creatures.Add(new SlotUnit(w, isShowBtn, false, false));
		}

		public void setCreature(UnitInfoWidget w, bool isShowBtn, bool showBlood, bool showDeath)
		{
			if(_creatures.Count < (int)_slotsCount)
				_creatures.Add(new SlotUnit(w, isShowBtn, showBlood, showDeath));
		}

		/// <summary>
		/// Call after the setCreature calls. Slot i goes to row i/3 and column i%3, so slot 4 sits
		/// at row 1, column 1. _unitWidgets is not cleared here, so a rebuild must clear it first,
		/// as onReviveAnswer does.
		/// </summary>
		public void showStacks()
		{
			_buttons = new List<ButtonWidget>();

			for(int i = 0; i < (int)_slotsCount; ++i)
			{
				int row = i / 3;
				int column = i % 3;

				UnitInfoWidget w = null;
				if(i < _creatures.Count)
					w = _creatures[i].widget;
				else
					w = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);

				int height = w.Height;
				int width = w.Width;
				w.Position = new Geom2d.Vector(column * width, row * height);
                _unitsPanel.AddChild(w);

                // Each slot gets a warning frame, shown only when the slot has a buy button.
                ImageWidget selector = new ImageWidget();
				selector.ImageId = _dead_selector;
				selector.Size = new Geom2d.Size(58, 58);
				selector.Position = new Geom2d.Vector(column * width + 1, row * height + 1);
				selector.Visible = false;
				selector.SetAttribute("mouse_visible", "0");
				_unitsPanel.AddChild(selector);

				_unitWidgets.Add(w);
				w.UpdateState();

				if(i < _creatures.Count)
				{
					if(_creatures[i].showMoney)
					{
						ButtonWidget btn = new ButtonWidget();
						btn.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("BR_TreatmentTooltip", DataStructs.ArmyUnit.getDescByCreatureId(_creatures[i].widget.creatureUid).resurrectCost * (uint)GameCore.getSession().baseCoefficients.dieCostResurrectCoeff, GameCore.getSession().playerData.description.GetMoney(SharedTypes.MoneyType.Money));
						btn.ImageId = _button_image;
						btn.SetAttribute("image_cols", "4");
						btn.Size = new Geom2d.Size(27, 27);
						// Places the button in the top right corner of the unit widget.
						btn.Position = new Geom2d.Vector(width - btn.Width - 3, 2);
						btn.Listener += new ButtonListener(OnButtonEvent);
						_buttons.Add(btn);
						w.AddChild(btn);
						selector.Visible = true;
					}
					if(_creatures[i].showDeath)
					{
						ParticleEmitterWidget particle = new ParticleEmitterWidget();
						particle.Position = new Geom2d.Vector(0, 0);
						particle.Size = new Geom2d.Size(60, 60);
						particle.MouseVisible = false;
						particle.PrefabName = "prefabs/gui_effects/fx_unit_death";
						particle.LifeTime = 1.0f;
						particle.Loop = true;

						w.AddChild(particle);

						particle.UpdateState();
						particle.StartEffectEx();
					}
				}
			}
			//выделялка
			_selectorWidget = new ImageWidget();
			_selectorWidget.Visible = false;
			_selectorWidget.ImageId = _selected_image;
			_selectorWidget.Width = 58;
			_selectorWidget.Height = 58;
			_unitsPanel.AddChild(_selectorWidget);
		}

		/// <summary>
		/// Acts only when the revive form closes; the listener is cleared and the form reference
		/// dropped whether or not the user confirmed.
		/// </summary>
		private void unitCountListener(Form theForm, FormEvent theEvent, System.Object theParam)
		{
			if(theForm == _unitsRevive && theEvent == FormEvent.Deactivate)
			{
				_unitsRevive.Listener = null;
				if(_unitsRevive.isOk && _unitsRevive.mode == UnitCountForm.Mode.Revive)
				{
					_tryRevive(_unitsRevive.Uid, _unitsRevive.count1);
				}
				_unitsRevive = null;
				return;
			}
		}

		/// <summary>
		/// Buttons stay disabled while the request is pending; without a server location no request
		/// is sent and they remain disabled.
		/// </summary>
		private void _tryRevive(uint uid, uint count)
		{
			foreach(ButtonWidget btn in _buttons)
			{
				btn.Enabled = false;
			}
			SharedTypes.ArmyStoreDescription remainCreature = new SharedTypes.ArmyStoreDescription(uid, count);
			if(GameCore.getSession().serverLocation != null)
				GameCore.getSession().serverLocation.restoreCreatureRequest(remainCreature, onReviveAnswer);
		}

		/// <summary>
		/// Subtracts the revived count from each matching slot, for example 5 dead with 3 revived
		/// leaves 2, shown again as a plain store item. A slot left with zero units becomes a blank
		/// widget. The panel is then rebuilt whether or not a result arrived.
		/// </summary>
		private void onReviveAnswer(SharedTypes.ArmyStoreDescription result, int status)
		{
			if(result != null)
			{
				for(int i = 0; i < _creatures.Count; ++i)
				{
					if(_creatures[i].widget.creatureUid == result.creature_id)
					{
						uint unitsAfter = _creatures[i].widget.unitsCount - result.count;

						if(unitsAfter == 0)
						{
							_creatures[i].widget.RemoveAllChilds();
							_creatures[i] = new SlotUnit(new UnitInfoWidget(UnitInfoWidget.SizeType.Big), false, false, false);
						}
						else
						{
							_creatures[i].widget.initStoreItem(result.creature_id, (int)unitsAfter, false, false, false);
						}
					}
				}
			}
			foreach(ButtonWidget btn in _buttons)
			{
				btn.Visible = false;
			}
			_unitsPanel.RemoveAllChilds();
			_unitWidgets.Clear();
			showStacks();
		}

		// получить количество ячеек в гриде
		public int getSlotsCount()
		{
			return (int)_slotsCount;
		}

		// получить количество пустых ячеек
		public int getEmptySlotsCount()
		{
			return (int)_slotsCount - _creatures.Count;
		}

		// получить количество заполненных ячеек
		public int getUsedSlotsCount()
		{
			return _creatures.Count;
		}

		// получить выделенный слот, отсчет с 0.
		// -1 означает, что слот не выделен
		public int getSelectedSlot()
		{
			return _selectedSlot;
		}

		// выделить слот с конкретным индексом, отсчет с 0
		// -1 означает снять выделение
		public void setSelectedSlot(int selectedSlot)
		{
			// Picking the same index returns early; an index outside the grid other than -1 is
			// stored but leaves the highlight where it was.
			if(_selectedSlot == selectedSlot)
				return;

			_selectedSlot = selectedSlot;
			if(_selectedSlot == -1)
			{
				_selectorWidget.Visible = false;
			}
			else if(0 <= _selectedSlot &&  _selectedSlot < _unitWidgets.Count)
			{
				_selectorWidget.Position = new Geom2d.Vector(_unitWidgets[_selectedSlot].X + 1, _unitWidgets[_selectedSlot].Y + 1);
				_selectorWidget.Visible = true;
			}
		}

		// получить виджет юнита по виджету 
		public UnitInfoWidget getUnitInfoWidget(int selectedSlot)
		{
			// Returns null for an index outside the built grid.
			if(0 <= selectedSlot && selectedSlot < _unitWidgets.Count)
				return _unitWidgets[selectedSlot];
			return null;
		}
	}
}
