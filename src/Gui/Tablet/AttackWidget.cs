/*
 * A popup of action buttons for one clicked battle-arena cell. It places itself over the cell on
 * screen and chooses what to offer: a move button, one centred attack button, or up to six
 * direction buttons around the target, each with an arrow image chosen by screen direction and a
 * bonus flag. A state machine in _attackWidgetState advances one step per OnUpdate: a cell click
 * made while idle is replayed two updates later, and showing, hiding and post-attack hiding each
 * take two updates. Button events lay an arena path toward the neighbor on the pressed side, and a
 * click then forwards the target cell to arena.mouseClick. _lastCell is the shared target used by
 * repositioning, tooltip and hit-test code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Battle1;
using UnityEngine;
using KeyCode = UnityEngine.KeyCode;
using Battle;
using RPG;
using Geom2d;
using Object = UnityEngine.Object;

namespace Gui.Tablet
{
	/// <summary>
	/// Implements IToolTipOwner so the nested ToolTipWidget anchor can forward its tooltip queries
	/// to this widget.
	/// </summary>
	public class AttackWidget : CustomWidget, IToolTipOwner
	{
		/// <summary>
		/// Every value except NONE is a step consumed by OnUpdate; *_END values are the second
		/// update of a two-update transition, and CELL_CLICK_ENTER marks the replayed call into
		/// OnCellClick.
		/// </summary>
		public enum AttackWidgetStates : int
		{
			NONE = 0,
			SHOW,
			SHOW_END,
			HIDE,
			HIDE_END,
			ATTACK_EVENT,
			ATTACK_EVENT_END,
			CELL_CLICK,
			CELL_CLICK_END,
			CELL_CLICK_ENTER
		}

		public const string TypeName = "AttackWidget";

		/// <summary>
		/// Buttons bound by name; OnBindWidget subscribes each one to OnButtonEvent. attack1 to
		/// attack6 stand for the LEFT, LEFT_UP, RIGHT_UP, RIGHT, RIGHT_DOWN and LEFT_DOWN sides of
		/// the target, and attack0 is the single centred button used when neither moved-attack
		/// branch of OnCellClick applies.
		/// </summary>
		[BindWidget("move")]
		protected ButtonWidget _move;
		[BindWidget("attack0")]
		protected ButtonWidget _attack0;
		[BindWidget("attack1")]
		protected ButtonWidget _attack1;
		[BindWidget("attack2")]
		protected ButtonWidget _attack2;
		[BindWidget("attack3")]
		protected ButtonWidget _attack3;
		[BindWidget("attack4")]
		protected ButtonWidget _attack4;
		[BindWidget("attack5")]
		protected ButtonWidget _attack5;
		[BindWidget("attack6")]
		protected ButtonWidget _attack6;
		/// <summary>
		/// A 5x5 anchor that ignores the mouse, added in OnAddedToParent; tooltips are shown at it
		/// after _updateToolTipPosition moves it to the highest visible attack button.
		/// </summary>
		protected Widget _tooltipOrientation;

		/// <summary>
		/// Twelve 30-degree screen sectors chosen by _getDirectionByPoints and mapped to images by
		/// _getAttackArrowNameByDir; MAX_VAL is a count with no image of its own.
		/// </summary>
		enum AttackDirections : int
		{
			DIR_0 = 0,
			DIR_30 = 1,
			DIR_60 = 2,
			DIR_90 = 3,
			DIR_120 = 4,
			DIR_150 = 5,
			DIR_180 = 6,
			DIR_210 = 7,
			DIR_240 = 8,
			DIR_270 = 9,
			DIR_300 = 10,
			DIR_330 = 11,

			MAX_VAL = 12
		}

		/// <summary>
		/// Re-entrancy guard: _showTooltip can call OnButtonEvent with MouseMove, which calls
		/// _showTooltip again, and the flag stops that inner call from recursing further.
		/// </summary>
		private bool _bBreakButtonEvent = false;
		
		/// <summary>
		/// One reused instance; the ToolTip getter forces its TextId back to the default on every
		/// read.
		/// </summary>
		private ToolTipData mToolTipData = new ToolTipData();

		/// <summary>
		/// Reset runs only for an exact AttackWidget; a subclass instance skips it here.
		/// </summary>
		public AttackWidget()
		{
			if (GetType() == typeof(AttackWidget))
			{
				Reset();
			}
		}

		ToolTipData IToolTipOwner.ToolTip
		{
			get
			{
				// Writes only on change, but any other TextId set elsewhere is overwritten
				// whenever the tooltip is queried.
				if (mToolTipData.TextId != "AttackWidgetDefault")
				{
					mToolTipData.TextId = "AttackWidgetDefault";
				}
				return mToolTipData;
			}
		}

		bool IToolTipOwner.IsMouseOver
		{
			get
			{
				// Counts as hovered whenever it is visible, regardless of where the pointer is.
				return Visible;
			}
		}

		#region variables

		private ArrayList _attackListWidgets;
		/// <summary>
		/// Built lazily as attack0..attack6 in index order, without _move. The order matters
		/// because OnUpdate and _showTooltip pick the first visible entry, and it must not be read
		/// before binding fills the fields, or the cached list keeps nulls.
		/// </summary>
		private ArrayList AttackListWidgets
		{
			get
			{
				if (_attackListWidgets == null)
				{
					_attackListWidgets = new ArrayList();
					_attackListWidgets.Add(_attack0);
					_attackListWidgets.Add(_attack1);
					_attackListWidgets.Add(_attack2);
					_attackListWidgets.Add(_attack3);
					_attackListWidgets.Add(_attack4);
					_attackListWidgets.Add(_attack5);
					_attackListWidgets.Add(_attack6);
				}
				return _attackListWidgets;
			}
		}

		/// <summary>
		/// The cell the buttons currently belong to, set only in OnCellClick once its guards pass,
		/// and read by the button handler, repositioning, tooltip and hit-test code.
		/// </summary>
		protected Cell		_lastCell		= null;
		protected AttackWidgetStates _attackWidgetState = AttackWidgetStates.NONE;
		#endregion

		#region private

		/// <summary>
		/// Cell recorded by a click made while idle, replayed into OnCellClick two updates later.
		/// </summary>
		private Cell _waitCellClick = null;
		/// <summary>
		/// Bonus flag from the last OnCellClick, reused by UpdateWidgetsPosition so redrawn arrows
		/// keep their _max images.
		/// </summary>
		private bool _isBonus = false;

		private static Dictionary<string, int> arrowImages_;
		private static Dictionary<string, int> arrowImagesMax_;
		#endregion

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			// The anchor is a child, so its Position is in this widget's local coordinates, the
			// same space as the buttons' positions.
			_tooltipOrientation = new ToolTipWidget();
			_tooltipOrientation.Rect = new Geom2d.Rect(0, 0, 5, 5);
			_tooltipOrientation.MouseVisible = false;
			AddChild(_tooltipOrientation);
		}

		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);
			
			ButtonWidget button = theChild as ButtonWidget;
			if (button != null)
			{
				// Every bound ButtonWidget shares this one handler, which dispatches on the
				// button's Name.
				button.Listener += OnButtonEvent;
			}
		}

		/// <summary>
		/// For a direction button, calls tryCreatePath from the selected unit to each neighbor of
		/// _lastCell that lies on that button's side; move paths to _lastCell itself. MouseMove
		/// only previews the path and the tooltip, while Click also passes the target to
		/// arena.mouseClick and starts the ATTACK_EVENT hide sequence.
		/// </summary>
		public void OnButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, System.Object theParam)
		{
			// Any press or release cancels a pending replayed cell click, so pressing a button is
			// not followed by OnCellClick for the cell underneath.
			if (theEvent == ButtonEvent.Click || theEvent == ButtonEvent.MouseDown || theEvent == ButtonEvent.MouseUp)
			{
				if (_attackWidgetState == AttackWidgetStates.CELL_CLICK || _attackWidgetState == AttackWidgetStates.CELL_CLICK_END)
					_attackWidgetState = AttackWidgetStates.NONE;
			}

			// With no target cell there is nothing to path to; the cancellation above has still
			// taken effect.
			if (_lastCell == null)
				return;

			if (theEvent == ButtonEvent.MouseMove)
			{
				// attack0 has no neighbor to path to, so hovering it only shows the tooltip;
				// hovering move does nothing.
				switch(theWidget.Name)
				{
				case "attack0": _showTooltip(theWidget); break;
				case "attack1": 
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack1(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					_showTooltip(theWidget);
					break;
				case "attack2":
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack2(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					_showTooltip(theWidget);
					break;
				case "attack3": 
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack3(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					_showTooltip(theWidget);
					break;
				case "attack4":
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack4(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					_showTooltip(theWidget);
					break;
				case "attack5":
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack5(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					_showTooltip(theWidget);
					break;
				case "attack6":
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack6(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					_showTooltip(theWidget);
					break;
				case "move":
				default: 
					break;
				}
			}
			if (theEvent == ButtonEvent.Click)
			{
				switch (theWidget.Name)
				{
				case "attack0": break;
				case "attack1": 
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack1(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					break;
				case "attack2":
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack2(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					break;
				case "attack3": 
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack3(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					break;
				case "attack4":
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack4(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					break;
				case "attack5":
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack5(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					break;
				case "attack6":
					foreach (CellBase p in _lastCell.cellBase.neighbors)
					{
						if(_isAttack6(_lastCell.cellBase, p))
							_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,p.id, (int)_lastCell.arena.selectedUnit.maxDist);
					}
					break;
				case "move":
					_lastCell.arena.tryCreatePath(_lastCell.arena.selectedUnit.cell.id,_lastCell.id, (int)_lastCell.arena.selectedUnit.maxDist);
					break;
				}
				// Even attack0 and move reach this point; ATTACK_EVENT also makes OnCellClick
				// ignore clicks until OnUpdate returns to NONE.
				_lastCell.arena.mouseClick(_lastCell, true);

				_attackWidgetState = AttackWidgetStates.ATTACK_EVENT;
			}
		}
		#region local event handling
		/// <summary>
		/// Runs in two passes per click. Called while idle, it only stores the cell and enters
		/// CELL_CLICK; OnUpdate moves to CELL_CLICK_END and then replays the call with
		/// CELL_CLICK_ENTER, which does the work. Any other state except the ATTACK_EVENT ones runs
		/// the body at once.
		/// </summary>
		public void OnCellClick(Cell cell)
		{
			if (_attackWidgetState == AttackWidgetStates.NONE)
			{
				_attackWidgetState = AttackWidgetStates.CELL_CLICK;
				_waitCellClick = cell;
				return;
			}

			// Back to NONE, so the replayed call is handled here and a later idle click starts a
			// new deferral.
			if (_attackWidgetState == AttackWidgetStates.CELL_CLICK_ENTER)
				_attackWidgetState = AttackWidgetStates.NONE;

			if (_attackWidgetState == AttackWidgetStates.ATTACK_EVENT
				|| _attackWidgetState == AttackWidgetStates.ATTACK_EVENT_END
				|| cell == null
				|| cell.arena.selectedUnit == null)
				return;
			
			// A selected unit is guaranteed by now, so this branch runs when that unit has no
			// cell; in a tutorial it also starts hiding.
			if (cell.arena.selectedUnit == null || cell.arena.selectedUnit.cell == null)
			{
				if (TutorialManager.Singleton.Started)
				{
					_attackWidgetState = AttackWidgetStates.HIDE;
				}
				return;
			}

			// OnUpdate sets visibility two updates later from whichever buttons this call leaves
			// visible.
			_attackWidgetState = AttackWidgetStates.SHOW;
			
			// Projects the cell origin to screen pixels, scales it to GUI units and flips Y, since
			// screen Y grows upward and GUI Y grows downward; halving Width and Height centres the
			// widget. Example: a 100x100 widget with the cell at scaled (400, 300) on a GUI 768
			// high gives Position (350, 418).
			Vector3 newPos = Camera.main.WorldToScreenPoint(cell.transform.TransformPoint(0f, 0f, 0f)) * Manager.Singleton.ScaleFactor;
			Position = new Geom2d.Vector((int)newPos.x - (Width >> 1), Manager.Singleton.ScaledSize.height - (int)newPos.y - (Height >> 1));


			_lastCell = cell;

			// Every button starts hidden, and at most one branch below reveals any of them.
			_attack0.Visible = false;
			_attack1.Visible = false;
			_attack2.Visible = false;
			_attack3.Visible = false;
			_attack4.Visible = false;
			_attack5.Visible = false;
			_attack6.Visible = false;
			_move.Visible = false;
			// A path straight to the clicked cell means a plain move; when it fails, the arena
			// path is removed.
			bool hasPath = cell.arena.tryCreatePath(cell.arena.selectedUnit.cell.id, cell.id, (int)cell.arena.selectedUnit.maxDist);
			if (!hasPath)
				cell.arena.pathFinding.removePath();
			
			// A cell with no stack cannot be an ability target, which leaves only the move button
			// possible.
			Units.UnitStackBase stack = cell.arena.bl.stackContainer.getStackById(cell.stackId);
			bool isTargetOfAbility = (stack == null) ? false : cell.arena.abilityProcessor.targetIsPresent(stack.unitModel);
			RPG.AbilityBase ab = cell.arena.abilityProcessor.activeAbility;
			var isBonus = false;
			// Bonus arrows apply only to non-spell Damage or Dot abilities and depend on the
			// attacker's and target's unit classes; ab is read only once isTargetOfAbility is
			// true.
			if (isTargetOfAbility && !ab.isSpell)
			{
				if ((ab.classAbility == ClassAbility.Damage) || (ab.classAbility == ClassAbility.Dot))
				{
					isBonus = ArenaHelper.isBonusAttack(cell.arena.selectedUnit.stack.unitStackBase.unitBase.unitClass, stack.unitBase.unitClass);
				}
			}
			_isBonus = isBonus;

			// Moved attack with movement left and the target itself unreachable: one button per
			// neighbor of the target. Each is visible if the unit already stands there or can path
			// there within maxDist, and each probe path is removed right away.
			if (cell.arena.abilityProcessor.activeAbility != null && cell.arena.abilityProcessor.activeAbility.movedAttack && cell.arena.selectedUnit.maxDist > 0 && !hasPath && isTargetOfAbility)
			{
				Cell selectedCell = cell.arena.selectedUnit.cell;
				if (selectedCell != null && cell != null)
				{
					foreach (CellBase p in cell.cellBase.neighbors)
					{
						if (p == null)
							continue;

						bool visible = false;

						if (selectedCell.id == p.id)
						{
							visible = true;
						}
						else
						{
							visible = cell.arena.tryCreatePath(selectedCell.id, p.id, (int)cell.arena.selectedUnit.maxDist);
							cell.arena.pathFinding.removePath();
						}
						
						// The side tests compare world x/z of the target and the neighbor; the
						// first match picks the button and the arrow, and a neighbor matching no
						// side is logged.
						if (_isAttack1(cell.cellBase, p))
						{
							_updateBtnPosAndImage(ref _attack1, p.cellClient, cell, Neighbors.LEFT,isBonus);
							_attack1.Visible = visible;
						}
						else if (_isAttack2(cell.cellBase, p))
						{
							_updateBtnPosAndImage(ref _attack2, p.cellClient, cell, Neighbors.LEFT_UP,isBonus);
							_attack2.Visible = visible;
						}
						else if (_isAttack3(cell.cellBase, p))
						{
							_updateBtnPosAndImage(ref _attack3, p.cellClient, cell, Neighbors.RIGHT_UP,isBonus);
							_attack3.Visible = visible;
						}
						else if (_isAttack4(cell.cellBase, p))
						{
							_updateBtnPosAndImage(ref _attack4, p.cellClient, cell, Neighbors.RIGHT,isBonus);
							_attack4.Visible = visible;
						}
						else if (_isAttack5(cell.cellBase, p))
						{
							_updateBtnPosAndImage(ref _attack5, p.cellClient, cell, Neighbors.RIGHT_DOWN,isBonus);
							_attack5.Visible = visible;
						}
						else if (_isAttack6(cell.cellBase, p))
						{
							_updateBtnPosAndImage(ref _attack6, p.cellClient, cell, Neighbors.LEFT_DOWN, isBonus);
							_attack6.Visible = visible;
						}
						else
							Debug.LogError("element not found");
					}
				}
			}
			else if (cell.arena.abilityProcessor.activeAbility != null && cell.arena.abilityProcessor.activeAbility.movedAttack && cell.arena.selectedUnit.maxDist == 0 && !hasPath && isTargetOfAbility)
			{
				// Moved attack with no movement left: only the side on which the unit already
				// stands, and only when it is adjacent to an occupied target; the button is
				// anchored on the unit's own cell.
				Cell selectedCell = cell.arena.selectedUnit.cell;
				if (selectedCell.cellBase.neighbors.Contains(cell.cellBase) && cell.stackId != 0)
				{

					if (_isAttack1(cell.cellBase, selectedCell.cellBase))
					{
						_updateBtnPosAndImage(ref _attack1, selectedCell, cell, Neighbors.LEFT,isBonus);
						_attack1.Visible = true;
					}
					else if (_isAttack2(cell.cellBase, selectedCell.cellBase))
					{
						_updateBtnPosAndImage(ref _attack2, selectedCell, cell, Neighbors.LEFT_UP,isBonus);
						_attack2.Visible = true;
					}
					else if (_isAttack3(cell.cellBase, selectedCell.cellBase))
					{
						_updateBtnPosAndImage(ref _attack3, selectedCell, cell, Neighbors.RIGHT_UP,isBonus);
						_attack3.Visible = true;
					}
					else if (_isAttack4(cell.cellBase, selectedCell.cellBase))
					{
						_updateBtnPosAndImage(ref _attack4, selectedCell, cell, Neighbors.RIGHT,isBonus);
						_attack4.Visible = true;
					}
					else if (_isAttack5(cell.cellBase, selectedCell.cellBase))
					{
						_updateBtnPosAndImage(ref _attack5, selectedCell, cell, Neighbors.RIGHT_DOWN,isBonus);
						_attack5.Visible = true;
					}
					else if (_isAttack6(cell.cellBase, selectedCell.cellBase))
					{
						_updateBtnPosAndImage(ref _attack6, selectedCell, cell, Neighbors.LEFT_DOWN,isBonus);
						_attack6.Visible = true;
					}
				}
			}
			else if (cell.arena.abilityProcessor.activeAbility != null && !hasPath && isTargetOfAbility)
			{
				// Attack without moving on an occupied target: the centred attack0 button, whose
				// image depends on spell activation or ally targeting, the bonus flag and the
				// distance.
				if (cell.stackId != 0)
				{
					Cell selectedCell = cell.arena.selectedUnit.cell;
					uint distance = cell.arena.arenaHelper.getDistanceBetweenCells(selectedCell, cell);
					// True past maxWithoutPenalty cells, which selects the broken-arrow images.
					// Example: distance 5 with maxWithoutPenalty 3 gives attack_arrow_broken, or
					// attack_arrow_broken_max with a bonus.
					bool isShortRangedAttack = distance > ab.maxWithoutPenalty;

					// Other attack types keep whatever ImageId attack0 last had, and the button is
					// still shown.
					switch (ab.abilityAttackType)
					{
					case AbilityAttackType.Physical:
					case AbilityAttackType.Magical:
					case AbilityAttackType.Alchemical:
						if (cell.arena.abilityProcessor.isActivateSpeel || ab.availableCastTarget == AvailableTarget.Ally)
						{
							_attack0.ImageId = isBonus ? "attack_magicstick_max" : "attack_magicstick";
						}
						else if (isBonus)
						{
							_attack0.ImageId = isShortRangedAttack ? "attack_arrow_broken_max" : "attack_arrow_max";
						}
						else
						{
							_attack0.ImageId = isShortRangedAttack ? "attack_arrow_broken" : "attack_arrow";
						}

						break;
					}

					_attack0.Visible = true;
				}
			}
			else if (hasPath && !isTargetOfAbility)
			{
				// Reached for a cell that has a path and is not a target, so the move button is
				// offered.
				_move.Visible = true;
			}

			// Moves the tutorial on when it waits for this widget by name; an empty wait name
			// never matches.
			if (cell.arena.bl.isTutorialBattle && TutorialBlockerForm.WaitForWidgetName != string.Empty && TutorialBlockerForm.WaitForWidgetName == Name)
				TutorialManager.Singleton.ShowNext();

		}

		/// <summary>
		/// Re-centres the widget over _lastCell, for example after the camera moves, and
		/// repositions only the direction buttons that are already visible, recomputing their
		/// images with the stored _isBonus; attack0 and move keep their positions.
		/// </summary>
		public void  UpdateWidgetsPosition()
		{
			if(null == _lastCell || !Visible)
				return;
			Vector3 newPos = Camera.main.WorldToScreenPoint(_lastCell.transform.TransformPoint(0f, 0f, 0f)) * Manager.Singleton.ScaleFactor;
			Position = new Geom2d.Vector((int)newPos.x - (Width >> 1), Manager.Singleton.ScaledSize.height - (int)newPos.y - (Height >> 1));
			
			// The else-if chain lets each neighbor update at most one button: the first visible
			// one whose side test it passes.
			foreach (CellBase p in _lastCell.cellBase.neighbors)
			{
				if (_attack1.Visible && _isAttack1(_lastCell.cellBase, p))
					_updateBtnPosAndImage(ref _attack1, p.cellClient, _lastCell, Neighbors.LEFT,_isBonus);
				else if (_attack2.Visible && _isAttack2(_lastCell.cellBase, p))
					_updateBtnPosAndImage(ref _attack2, p.cellClient, _lastCell, Neighbors.LEFT_UP,_isBonus);
				else if (_attack3.Visible && _isAttack3(_lastCell.cellBase, p))
					_updateBtnPosAndImage(ref _attack3, p.cellClient, _lastCell, Neighbors.RIGHT_UP,_isBonus);
				else if (_attack4.Visible && _isAttack4(_lastCell.cellBase, p))
					_updateBtnPosAndImage(ref _attack4, p.cellClient, _lastCell, Neighbors.RIGHT,_isBonus);
				else if (_attack5.Visible && _isAttack5(_lastCell.cellBase, p))
					_updateBtnPosAndImage(ref _attack5, p.cellClient, _lastCell, Neighbors.RIGHT_DOWN,_isBonus);
				else if (_attack6.Visible && _isAttack6(_lastCell.cellBase, p))
					_updateBtnPosAndImage(ref _attack6, p.cellClient, _lastCell, Neighbors.LEFT_DOWN,_isBonus);
			}
		}
		
		/// <summary>
		/// Sets the btn pos and image.
		/// </summary>
		/// <param name="attackBtn">Attack btn.</param>
		/// <param name="cell">Cell.</param>
		/// <param name="selectedCell">Selected cell.</param>
		/// <param name="iNeightbor">I neightbor.</param>
		void _updateBtnPosAndImage(ref ButtonWidget attackBtn, Cell cell, Cell selectedCell, Neighbors iNeightbor, bool isBonus)
		{
			// cell is where the attacker would stand, and every caller passes the target as
			// selectedCell. Nothing changes when either cell or the arena camera is missing.
			Camera mCamera = null;
			if (null != cell)
			{
				mCamera = cell.arena.arenaCamera;
			}
			if ((null != mCamera) && (null != selectedCell))
			{
				int MAX_BTN_SIZE = 66;
				int btnSize = MAX_BTN_SIZE;

				Vector2 mousePos = (Vector2)mCamera.WorldToScreenPoint(cell.transform.position) * Manager.Singleton.ScaleFactor;
				// Factor = camera distance / 12, clamped to [1, 1.4], and size = 66 / factor; for
				// example, distance 14 gives a factor of about 1.167 and a size of 56, while 16.8
				// or more gives 47.
				float btnMultiplyFactor = Mathf.Clamp(Vector3.Distance(cell.transform.position, mCamera.transform.position) / 12,1f,1.4f);
				int newBtnSize = (int)((float)btnSize / btnMultiplyFactor);
				
				if(newBtnSize < MAX_BTN_SIZE  - 20)
				{
					newBtnSize = MAX_BTN_SIZE  - 20;
				}
				else if(newBtnSize > btnSize)
				{
					newBtnSize = btnSize;
				}
				attackBtn.Size = new Size(newBtnSize,newBtnSize);
				
				float fromX = 0;
				float fromY = 0;

				fromX = (int)mousePos.x;
				// Flips Y into GUI coordinates as in OnCellClick.
				fromY = Manager.Singleton.ScaledSize.height - (int)mousePos.y;
				
				Vector2 selectedPos = (Vector2)mCamera.WorldToScreenPoint(selectedCell.transform.position) * Manager.Singleton.ScaleFactor;
				float toX = 0;
				float toY = 0;

				toX = (int)selectedPos.x;
				toY = Manager.Singleton.ScaledSize.height - (int)selectedPos.y;
				
				mousePos.Normalize();
				selectedPos.Normalize();

				// The screen vector from the attacker's spot to the target. Example: spot at (300,
				// 400) and target at (400, 400) give an offset of 30, so the button centre lands
				// at x 330, 30% of the way toward the target.
				float normDiffX = (toX - fromX);
				float normDiffY = (toY - fromY);
				
				float normOffsetFactor = 0.3f;

				float normOffsetX = (normDiffX * normOffsetFactor);
				float normOffsetY = (normDiffY * normOffsetFactor);



				// Position is subtracted because button coordinates are local to this widget; half
				// the button size centres it.
				attackBtn.X = (int)(fromX + normOffsetX - Position.X - (attackBtn.Width / 2));
				attackBtn.Y = (int)(fromY + normOffsetY - Position.Y - (attackBtn.Height / 2));

				// a is the target and o the attacker's spot, and they are passed in that order, so
				// inside _getDirectionByPoints gt is true when the attacker's spot lies right of
				// the target on screen.
				Battle1.Point a = new Battle1.Point(toX,toY);
				Battle1.Point o = new Battle1.Point(fromX,fromY);
				AttackDirections dir = _getDirectionByPoints(a, o);
				attackBtn.ImageId = _getAttackArrowNameByDir(dir,isBonus);
			}
		}

		/// <summary>
		/// Buckets the value from Battle1.Geometry.getTgAngleToOX into twelve 30-degree sectors.
		/// Infinite values go straight to DIR_270 or DIR_90 by sign, and finite ones are tested
		/// against the shared thresholds from the top down, with gt choosing between mirrored
		/// sectors. A value exactly on a threshold falls into the lower band: equal to TG_ANGLE_45
		/// gives DIR_330 or DIR_210.
		/// </summary>
		private AttackDirections _getDirectionByPoints(Battle1.Point o, Battle1.Point b)
		{
			float angle = Battle1.Geometry.getTgAngleToOX(o, b);
			if (float.IsPositiveInfinity(angle))
			{
				return AttackDirections.DIR_270;
			}
			else if (float.IsNegativeInfinity(angle))
			{
				return AttackDirections.DIR_90;
			}
			else
			{
				bool gt = (b.x - o.x > 0) ? true : false;

				if (angle > SharedConsts.TG_ANGLE_75) //60+15
				{
					return AttackDirections.DIR_270;
				}
				else if (angle > SharedConsts.TG_ANGLE_45) // 30+15
				{
					return (gt) ? AttackDirections.DIR_300 : AttackDirections.DIR_240;
				}
				else if (angle > SharedConsts.TG_ANGLE_15) // 0+15
				{
					return (gt) ? AttackDirections.DIR_330 : AttackDirections.DIR_210;
				}
				else if (angle > -SharedConsts.TG_ANGLE_15) // -30+15
				{
					return (gt) ? AttackDirections.DIR_0 : AttackDirections.DIR_180;
				}
				else if (angle > -SharedConsts.TG_ANGLE_45) // -60+15
				{
					return (gt) ? AttackDirections.DIR_30 : AttackDirections.DIR_150;
				}
				else if (angle > -SharedConsts.TG_ANGLE_75) // -90+15
				{
					return (gt) ? AttackDirections.DIR_60 : AttackDirections.DIR_120;
				}
				else
				{
					return AttackDirections.DIR_90;
				}
			}
		}

		/// <summary>
		/// Gets the name of the attack arrow name by dir.
		/// </summary>
		/// <returns>The attack arrow name by dir.</returns>
		/// <param name="dir">Dir.</param>
		string _getAttackArrowNameByDir(AttackDirections dir, bool isBonus)
		{
			switch (dir)
			{
			case AttackDirections.DIR_0:
				return isBonus ? "attack_000_max" : "attack_000";
			case AttackDirections.DIR_30:
				return isBonus ? "attack_030_max" : "attack_030";
			case AttackDirections.DIR_60:
				return isBonus ? "attack_060_max" : "attack_060";
			case AttackDirections.DIR_90:
				return isBonus ? "attack_090_max" : "attack_090";
			case AttackDirections.DIR_120:
				return isBonus ? "attack_120_max" : "attack_120";
			case AttackDirections.DIR_150:
				return isBonus ? "attack_150_max" : "attack_150";
			case AttackDirections.DIR_180:
				return isBonus ? "attack_180_max" : "attack_180";
			case AttackDirections.DIR_210:
				return isBonus ? "attack_210_max" : "attack_210";
			case AttackDirections.DIR_240:
				return isBonus ? "attack_240_max" : "attack_240";
			case AttackDirections.DIR_270:
				return isBonus ? "attack_270_max" : "attack_270";
			case AttackDirections.DIR_300:
				return isBonus ? "attack_300_max" : "attack_300";
			case AttackDirections.DIR_330:
				return isBonus ? "attack_330_max" : "attack_330";
		}
			return "attack_move";
		}
		
		/// <summary>
		/// Side of to relative to from in world x/z, matching the Neighbors value each caller
		/// passes: 1 LEFT (smaller x, same z), 2 LEFT_UP, 3 RIGHT_UP, 4 RIGHT (larger x, same z), 5
		/// RIGHT_DOWN, 6 LEFT_DOWN. Same-row tests need exactly equal float z, a neighbor with
		/// equal x matches none, and null cells never match.
		/// </summary>
		protected bool _isAttack1(Battle1.CellBase from, Battle1.CellBase to)
		{
			if (to == null || from == null) return false;
			return from.cellClient.transform.position.x > to.cellClient.transform.position.x
				&& from.cellClient.transform.position.z == to.cellClient.transform.position.z;
		}
		
		protected bool _isAttack2(Battle1.CellBase from, Battle1.CellBase to)
		{
			if (to == null || from == null) return false;
			return from.cellClient.transform.position.x > to.cellClient.transform.position.x
				&& from.cellClient.transform.position.z < to.cellClient.transform.position.z;
		}
		
		protected bool _isAttack3(Battle1.CellBase from, Battle1.CellBase to)
		{
			if (to == null || from == null) return false;
			return from.cellClient.transform.position.x < to.cellClient.transform.position.x
				&& from.cellClient.transform.position.z < to.cellClient.transform.position.z;
		}
		
		protected bool _isAttack4(Battle1.CellBase from, Battle1.CellBase to)
		{
			if (to == null || from == null) return false;
			return from.cellClient.transform.position.x < to.cellClient.transform.position.x
				&& from.cellClient.transform.position.z == to.cellClient.transform.position.z;
		}
		
		protected bool _isAttack5(Battle1.CellBase from, Battle1.CellBase to)
		{
			if (to == null || from == null) return false;
			return from.cellClient.transform.position.x < to.cellClient.transform.position.x
				&& from.cellClient.transform.position.z > to.cellClient.transform.position.z;
		}
		
		protected bool _isAttack6(Battle1.CellBase from, Battle1.CellBase to)
		{
			if (to == null || from == null) return false;
			return from.cellClient.transform.position.x > to.cellClient.transform.position.x
				&& from.cellClient.transform.position.z > to.cellClient.transform.position.z;
		}
		#endregion

		/// <summary>
		/// Walks the Parent chain upward from theWidget; true when this widget is theWidget itself
		/// or any of its ancestors.
		/// </summary>
		private bool isChild(Widget theWidget)
		{
			bool ret = false;

			for (Widget p = theWidget; p != null; p = p.Parent)
			{
				if (p == this) 
				{
					ret = true;
					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// One state step per update, so SHOW, HIDE, ATTACK_EVENT and CELL_CLICK each take two
		/// updates before they finish. Only while idle does it watch input: a single touch, or a
		/// left press on that update, that hits no part of the widget starts HIDE, except during a
		/// tutorial.
		/// </summary>
		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			
			switch(_attackWidgetState)
			{
			case AttackWidgetStates.HIDE:
				_attackWidgetState = AttackWidgetStates.HIDE_END;
				break;
			case AttackWidgetStates.ATTACK_EVENT:
				_attackWidgetState = AttackWidgetStates.ATTACK_EVENT_END;
				break;
			case AttackWidgetStates.HIDE_END:
				_attackWidgetState = AttackWidgetStates.NONE;
				// Both end states reset the arena's mouse-leave state before hiding.
				if (null != _lastCell && null != _lastCell.arena)
				{
					_lastCell.arena.resetForMouseLeave_();
				}
				Visible = false;
				break;
			case AttackWidgetStates.ATTACK_EVENT_END:
				_attackWidgetState = AttackWidgetStates.NONE;
				if (null != _lastCell && null != _lastCell.arena)
				{
					_lastCell.arena.resetForMouseLeave_();
				}
				Visible = false;
				break;
			case AttackWidgetStates.SHOW:
				_attackWidgetState = AttackWidgetStates.SHOW_END;
				break;
			case AttackWidgetStates.SHOW_END:
				// The tooltip goes to the first visible attack button in list order; the widget
				// becomes visible only if some attack button or move is showing.
				bool atBtnVisible = false;
				foreach (ButtonWidget btn in AttackListWidgets)
				{
					if (btn.Visible)
					{
						_showTooltip(btn);
						atBtnVisible = true;
						break;
					}
				}

				Visible = atBtnVisible || _move.Visible;
				_attackWidgetState = AttackWidgetStates.NONE;
				break;
			case AttackWidgetStates.CELL_CLICK:
				_attackWidgetState = AttackWidgetStates.CELL_CLICK_END;
				break;
			case AttackWidgetStates.CELL_CLICK_END:
				// Set before the replay so OnCellClick takes its working path instead of deferring
				// again.
				_attackWidgetState = AttackWidgetStates.CELL_CLICK_ENTER;
				OnCellClick(_waitCellClick);
				break;
			}

			if (_attackWidgetState == AttackWidgetStates.NONE)
			{
				// A single touch is checked on every update while one finger is down, whereas
				// GetKeyDown(Mouse0) fires only on the press; a held middle button suppresses the
				// check.
				if (Input.touches.Length == 1 || Input.GetKeyDown(KeyCode.Mouse0))
				{
					if (!Input.GetMouseButton(2))
					{
						// A touch wins over the mouse whenever one exists; both flip Y and scale
						// to GUI units to match HitTest.
						Vector mpos = (Input.touches.Length > 0)
							? new Vector((int)Input.touches[0].position.x, (int)(UnityEngine.Screen.height - Input.touches[0].position.y)) * Manager.Singleton.ScaleFactor
								: new Vector((int)Input.mousePosition.x, (int)(UnityEngine.Screen.height - Input.mousePosition.y)) * Manager.Singleton.ScaleFactor;
						Widget w = HitTest(mpos);
						if(w == null && !TutorialManager.Singleton.Started)
						{
							_attackWidgetState = AttackWidgetStates.HIDE;
						}
					}
				}
			}
		}

		/// <summary>
		/// Outside tutorial battles the base hit test applies. In a tutorial battle, or with no
		/// _lastCell, only visible buttons count as hits, so the empty space between them does not.
		/// </summary>
		public override bool HitCheck(Vector thePos)
		{
			if (_lastCell != null && !_lastCell.arena.bl.isTutorialBattle)
				return base.HitCheck(thePos);

			return
				Visible &&
					((_attack0.Visible && _attack0.WorldRect.Contains10(thePos)) ||
					 (_attack1.Visible && _attack1.WorldRect.Contains10(thePos)) ||
					 (_attack2.Visible && _attack2.WorldRect.Contains10(thePos)) ||
					 (_attack3.Visible && _attack3.WorldRect.Contains10(thePos)) ||
					 (_attack4.Visible && _attack4.WorldRect.Contains10(thePos)) ||
					 (_attack5.Visible && _attack5.WorldRect.Contains10(thePos)) ||
					 (_attack6.Visible && _attack6.WorldRect.Contains10(thePos)) ||
					 (_move.Visible && _move.WorldRect.Contains10(thePos)));
		}

		/// <summary>
		/// Proceeds on a single touch or during the SHOW_END step, so plain mouse hover is
		/// otherwise ignored, and it needs an occupied _lastCell. After hiding both forms it shows
		/// the pre-damage tooltip if the cell asks for it; otherwise, for moved attacks, it shows
		/// ToolTip2Form for a conical area with more than one button, or simulates a hover on the
		/// first visible button.
		/// </summary>
		private void _showTooltip(ButtonWidget theWidget)
		{
			if (Input.touches.Length != 1 && _attackWidgetState != AttackWidgetStates.SHOW_END)
				return;

			if (_lastCell == null)
				return;

			Units.UnitStackBase stack = _lastCell.arena.bl.stackContainer.getStackById(_lastCell.stackId);
			if (stack == null)
				return;

			// Places the anchor before any form is shown, so the form opens at the updated spot.
			_updateToolTipPosition(theWidget);

			ToolTip.Hide("ToolTip2Form");
			ToolTip.Hide("UnitInfoPreDmgTooltipForm");

			// show attack tooltip
			PreCalcBase preCalcBase;
			if (_lastCell.isNeedShowPreDamageTooltip(stack, out preCalcBase))
			{
				UnitInfoPreDmgTooltipForm tooltipForm = ToolTip.ForceShow(_tooltipOrientation, "UnitInfoPreDmgTooltipForm", 0.5f) as UnitInfoPreDmgTooltipForm;
				if (tooltipForm != null) tooltipForm.initTooltip(preCalcBase);
			}
			// show Attack Ord Mov tooltip
			else if (_lastCell.arena != null && _lastCell.arena.abilityProcessor != null)
			{
                    var ab = _lastCell.arena.abilityProcessor.activeAbility;

                    // Counts the visible attack buttons and keeps the first one in list order.
                    int attackBtnsVisibleCount = 0;
                    ButtonWidget visibleWidget = null;
                    foreach (Widget widget in AttackListWidgets)
                    {
                        if (widget.Visible)
                        {
                            if (visibleWidget == null)
                                visibleWidget = widget as ButtonWidget;

                            attackBtnsVisibleCount++;
                        }
                    }

                    if (ab.areaType == DistribTargetType.Conical && ab.movedAttack)
                    {
                        if (attackBtnsVisibleCount > 1) ToolTip.ForceShow(_tooltipOrientation, "ToolTip2Form", 0.5f);
                    }
                    else if (ab.movedAttack && visibleWidget != null && !_bBreakButtonEvent)
                    {
                        // The nested MouseMove previews that button's path; its own _showTooltip
                        // call stops at the flag check.
                        _bBreakButtonEvent = true;
                        OnButtonEvent(visibleWidget, ButtonEvent.MouseMove, null);
                        _bBreakButtonEvent = false;
                    }
			}
		}

		/// <summary>
		/// The anchor starts at the given widget and then rises to the smallest Y among visible
		/// attack buttons, keeping its X. Example: given (10, 80) with buttons visible at Y 40 and
		/// 120, it ends at (10, 40); the move button is not considered.
		/// </summary>
		private void _updateToolTipPosition(Widget theWidget)
		{
			_tooltipOrientation.Position = theWidget.Position;
			
			foreach (ButtonWidget btnW in AttackListWidgets)
			{
				if (btnW.Visible)
				{
					Vector pos = btnW.Position;
					if (pos.Y < _tooltipOrientation.Position.Y)
					{
						_tooltipOrientation.Position = new Vector(_tooltipOrientation.Position.X, btnW.Position.Y); 
					}
				}
			}

			_tooltipOrientation.UpdateState();
		}

		/// <summary>
		/// Only sets SHOW; visibility follows two updates later from the buttons' current Visible
		/// flags.
		/// </summary>
		public void Show()
		{
			_attackWidgetState = AttackWidgetStates.SHOW;
		}

		/// <summary>
		/// Acts only when visible and idle, so a transition in progress is not interrupted; the
		/// widget hides two updates later in OnUpdate.
		/// </summary>
		public void Hide()
		{
			if (Visible == true && _attackWidgetState == AttackWidgetStates.NONE)
			{
				ToolTip.Hide("ToolTip2Form");
				ToolTip.Hide("UnitInfoPreDmgTooltipForm");
				_attackWidgetState = AttackWidgetStates.HIDE; 
			}
		}

		public override void MouseButtonClick(UnityEngine.KeyCode theKey, Vector thePos, int theClickCount)
		{
			// After the base handling, any click delivered to the widget starts the hide sequence.
			base.MouseButtonClick(theKey, thePos, theClickCount);
			Hide();
		}

		/// <summary>
		/// Anchor child that forwards tooltip data and hover state to its parent; without an
		/// IToolTipOwner parent it has no tooltip and reports no hover.
		/// </summary>
		private class ToolTipWidget : Gui.Widget, IToolTipOwner
		{
			public ToolTipWidget()
			{
				if (GetType() == typeof(ToolTipWidget))
				{
					Reset();
				}
			}

			ToolTipData IToolTipOwner.ToolTip
			{
				get
				{
					IToolTipOwner owner = Parent as IToolTipOwner;
					if (owner != null)
					{
						return owner.ToolTip;
					}
					else
					{
						return null;
					}
				}
			}

			bool IToolTipOwner.IsMouseOver
			{
				get
				{
					IToolTipOwner owner = Parent as IToolTipOwner;
					if (owner != null)
					{
						return owner.IsMouseOver;
					}
					else
					{
						return false;
					}
				}
			}
		}
	}
}
