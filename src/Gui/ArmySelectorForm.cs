/*
 * Shows the player's rated PvP standing (wins, losses, rating, legion, title), their five active
 * army stacks and a rating table, and lets them request a rated battle. Show opens the form if
 * none is open and closes it otherwise. OnActivate subscribes to session events and runs _init,
 * which decides the level lock and fills every widget. OnUpdate then re-evaluates the start button
 * every half second until OnDeactivate clears the static reference and unsubscribes. Tooltip
 * placeholders are resolved by the static OnContextParam from the session's PvP info.
 */
namespace Gui
{

	public class ArmySelectorForm : Form
	{
		public const string TypeName = "ArmySelectorForm";
		/// <summary>
		/// Single open instance: Show sets it, OnDeactivate nulls it, and the static helpers read
		/// it.
		/// </summary>
		private static ArmySelectorForm _form = null;
		/// <summary>
		/// Starting at float.Epsilon means the first OnUpdate with any positive delta drops below
		/// the threshold and refreshes the start button at once.
		/// </summary>
		private float _updateStartButtonRemainTime = float.Epsilon;
		internal const float _deltaUpdateStartButtonstate = 0.5f;
		// tab PvP
		[Widget.BindWidget("myWinsCountText")]
		private RichTextWidget _myWinsCountText;
		[Widget.BindWidget("myLosesCountText")]
		private RichTextWidget _myLosesCountText;
		[Widget.BindWidget("myRatingText")]
		private RichTextWidget _myRatingText;
		[Widget.BindWidget("myRatingTooltip")]
		private HintAreaWidget _myRatingTooltip;
		[Widget.BindWidget("myLegionImage")]
		private ImageWidget _myLegionImage;
		[Widget.BindWidget("myTitleImage")]
		private ImageWidget _myTitleImage;
		[Widget.BindWidget("myArmyPanel")]
		private PanelWidget _myArmyPanel;
		[Widget.BindWidget("fillMyArmyButton")]
		private ButtonWidget _fillMyArmyButton;

		[Widget.BindWidget("hintPvPTitleTooltip")]
		private HintAreaWidget _hintPvPTitleTooltip;
		[Widget.BindWidget("hintLegionTooltip")]
		private HintAreaWidget _hintLegionTooltip;
		[Widget.BindWidget("rating_table")]
		private RatingTableWidget _ratingTable;

		// Binded main TittleName if AI/PvP (main tab)
		[Widget.BindWidget("title")]
		private RichTextWidget _title;
		[Widget.BindWidget("startBtn")]
		private ButtonWidget _startButton;
		/// <summary>
		/// Captured once when the form object is built; several methods instead fetch the current
		/// session again through GameCore.getSession.
		/// </summary>
		private Logic.LogicSession _session = GameCore.getSession();
		private double _searchTimer = 0;
		/// <summary>
		/// True while the player's level is below the minimum PvP level; for example, a minimum of
		/// 10 locks a level 7 player, while a level 10 player is not locked.
		/// </summary>
		private bool bLockPvP = false;
		/// <summary>
		/// A remaining wait of one second or less counts as ready, so tiny leftovers do not keep
		/// the button locked.
		/// </summary>
		internal static readonly System.TimeSpan _smallestTimeForCompareAccessRatingPvpBattle = new System.TimeSpan(0, 0, 1);
		private int _minPVPlevel;

		/// <summary>
		/// Текущая форма
		/// </summary>
		public static ArmySelectorForm Form
		{
			get { return _form; }
			private set { _form = value; }
		}

		public IBlinker startBlinker
		{
			get { return _startButton; }
		}

		/// <summary>
		/// Создаем необходимые параметры
		/// </summary>
		public ArmySelectorForm()
		{
			// Derived form types skip this Reset call and only the exact ArmySelectorForm type
			// runs it.
			if (GetType() == typeof(ArmySelectorForm))
			{
				Reset();
			}
		}

		/// <summary>
		/// Функция показа формы
		/// </summary>
		internal static ArmySelectorForm Show()
		{
			// Acts as a toggle: a second call while the form is open closes it and returns null to
			// the caller.
			if (_form == null)
			{
				_form = Manager.Singleton.ActivateForm(TypeName, true) as ArmySelectorForm;
				return _form;
			}
			else
			{
				Close();
			}

			return null;
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// Метод который вызывается при показе формы
		/// </summary>
		public override void OnActivate()
		{
			base.OnActivate();
			// The button stays disabled until updateGUIState decides whether a battle can start.
			_startButton.Enabled = false;
			// These subscriptions are removed in OnDeactivate; without that, the session would
			// keep calling into a closed form.
			_session.startBattleFailed += onStartBattleFailed;
			_session.heroDescUpdated += _onUpdateHeroDescription;
			_hintPvPTitleTooltip.ToolTip.Context = OnContextParam;
			_hintLegionTooltip.ToolTip.Context = OnContextParam;
			_init();
		}

		protected void _init()
		{
			if (_session == null)
				return;

			_minPVPlevel = _session.baseCoefficients.minPvPLevel;
			// Computed only on activation, so a level-up while the form is open does not lift the
			// lock.
			bLockPvP = (_minPVPlevel > _session.playerData.description.level);
			_updateData(true);

		}

		private void _updateData(bool bFirst)
		{
			// This local shadows the field and uses the current session; the rejoin flag is
			// cleared on every refresh and again on Close.
			Logic.LogicSession _session = GameCore.getSession();
			if (_session != null)
				_session.tryRejoinToPvPPool = false;

			_fillInfo(bFirst);
			updateGUIState();
		}

		private void _fillInfo(bool bFirst)
		{
			_title.TextId = "AS_PVP_Title";
			update(bFirst);
		}

		public void updateGUIState()
		{
			long _decreaseStamina = 0;

			if (_session == null)
				return;

			_decreaseStamina = _session.baseCoefficients.staminaPerRatedPvPBattle;

			// The absolute value is shown, so a negative stamina coefficient still displays as a
			// positive cost.
			_startButton.Format((float)UnityEngine.Mathf.Abs((float)_decreaseStamina));
			// Disabled on every pass, and only the ready branch enables it again. The checks run
			// in order: level lock, then empty army, then rated cooldown.
			_startButton.Enabled = false;

			if (bLockPvP)
			{
				_startButton.ToolTip.TextId = "AS_StartBattleLittleLevel";
				_startButton.ToolTip.Format(_minPVPlevel);
			}
			else
			{
				if (_session.isEmptyArmy())
				{
					_startButton.ToolTip.TextId = "AS_StartBattleNoArmyTip";
				}
				else
				{

					{
						//all else

						//try start pvp battle; it's ready to be called
						System.TimeSpan timeFromLastPvpBattle = Helper.getTimeRemainToAccessRaitingAsyncPvp(_session, false);
						if (timeFromLastPvpBattle <= _smallestTimeForCompareAccessRatingPvpBattle)
						{
							// user can try start pvp battle
							if (0 == _decreaseStamina)
							{
								_startButton.ToolTip.TextId = "AS_StartBattlePVPTip_NoStamina";
							}
							else
							{
								_startButton.ToolTip.TextId = "AS_StartBattlePVPTip";
								_startButton.ToolTip.Format((float)UnityEngine.Mathf.Abs((float)_decreaseStamina));
							}
							_startButton.Enabled = true;
						}
						else
						{
							_startButton.ToolTip.TextId = "AS_StartBattlePVPTip_Locked";
							_startButton.ToolTip.Format(Common.TimeFormat.round(timeFromLastPvpBattle));
						}
					}
				}
			}
		}

		public override void OnUpdate(float theDelta)
		{
			_searchTimer += theDelta;

			_updateStartButtonRemainTime -= theDelta;
			// Throttles updateGUIState to about twice a second; at 0.016 s per frame it runs
			// roughly every 31 frames.
			if (_updateStartButtonRemainTime < float.Epsilon)
			{
				_updateStartButtonRemainTime = 0.5f;
				updateGUIState();
			}
		}

		/// <summary>
		/// Обработка события при нажатии кнопки
		/// </summary>
		/// <param name="theButton">Имя кнопки</param>
		/// <param name="theEvent">Событие</param>
		/// <param name="theParam">Параметр</param>
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent == ButtonEvent.Click)
			{
				if (theButton.Name == "globalCloseBtn" || theButton.Name == "closeBtn2")
				{
					Close();
				}
				else if (theButton == _startButton)
				{
					_tryStartBattle();
				}
				else if (theButton.Name == "licBtn")
				{
					// If the license is owned, nothing opens and only the GUI refresh below runs.
					// If it is missing, the mini shop opens and the early return skips that
					// refresh.
					bool lic = _session.playerData.checkLicense(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseArmyInspector);
					if (!lic)
					{
						LicenseMinishopForm.show(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseArmyInspector);
						return;
					}
				}
				else if (_fillMyArmyButton == theButton)
				{
					// The army manager handler of the current location form is preferred; without
					// a location form, the army manager form is opened directly.
					if (null != Location.instance && Location.instance.form != null)
					{
						Location.instance.form.onArmyManagerButtonClick();
					}
					else
					{
						Gui.ArmyManagerForm.Show(Gui.ArmyManagerForm.ArmyType.Army);
					}
				}

				updateGUIState();
			}
		}

		private void _tryStartBattle()
		{
			// With no network the click does nothing and the button keeps its state.
			if (!global::Tablet.isNetworkAviable)
				return;

			if (_session == null)
				return;

			_searchTimer = 0;
			// The outcome arrives later through session events; a failure reaches
			// onStartBattleFailed, which refreshes the button.
			_session.sendStartBattleWithPlayer(true);
		}

		private string _delabelizate(string tag, params object[] list)
		{
			return Common.TextManager.Singleton.ParseAndFormat(tag, list);
		}

		/// <summary>
		/// Закрытие формы
		/// </summary>
		internal static void Close()
		{
			Logic.LogicSession _session = GameCore.getSession();
			if (_session != null)
				_session.tryRejoinToPvPPool = false;

			// The static reference is not cleared here but in OnDeactivate.
			Manager.Singleton.DeactivateForm(_form);
		}

		/// <summary>
		/// Метод который вызываться при закрытии
		/// формы
		/// </summary>
		public override void OnDeactivate()
		{
			// Cleared first so that the next Show creates a fresh form instead of closing this
			// one.
			_form = null;
			_session.startBattleFailed -= onStartBattleFailed;
			_session.heroDescUpdated -= _onUpdateHeroDescription;
			base.OnDeactivate();
		}

		private void _onUpdateHeroDescription()
		{
			// Passing false refills the stats and army but does not fetch the rating table again.
			_updateData(false);
		}

		internal static void updateGuiState()
		{
			if (_form != null)
			{
				_form.updateGUIState();
			}
		}

		public void onStartBattleFailed(ZalsaRio.UnityClient.BattleStartErrorCodes errorCode)
		{
			updateGUIState();
		}

		public void update(bool bFirst)
		{
			Logic.LogicSession session = GameCore.getSession();
			SharedTypes.HeroDescription theDescription = null;
			// Null-safe chain: without a description or PvP info, only the army slots below are
			// refreshed.
			if (session != null && session.playerData != null && session.playerData.description != null)
			{
				theDescription = session.playerData.description;
			}

			if (theDescription != null && theDescription.pvpHeroInfo != null)
			{
				// The legion comes from the Elo rating and becomes the image frame index. The
				// title comes from rated wins and is appended to the texture path, so title 2
				// loads ".../tit_2".
				int legion = session.ratingsManagerData.getLegion(theDescription.pvpHeroInfo.eloRating);
				int title = session.ratingsManagerData.getTitle(theDescription.pvpHeroInfo.winsRPvp);
				Common.Context heroContext = new Common.HeroContext(theDescription);

				_myWinsCountText.Format((object)theDescription.pvpHeroInfo.winsRPvp);
				_myLosesCountText.Format((object)theDescription.pvpHeroInfo.losesRPvp);
				_myRatingText.Context = heroContext;
				_myRatingText.InvalidateText();
				_myRatingTooltip.ToolTip.Context = heroContext;
				_myLegionImage.ImageFrame = (uint)legion;
				_myTitleImage.ImageId = "textures/interface/army_selector/tit_" + title;

				// Being on the last threshold means top title; with five win counts, title 4 gets
				// the top tooltip.
				if (title + 1 >= session.ratingsManagerData.titleWinCounts.Count)
				{ //hintPvPTitleTooltip
					_hintPvPTitleTooltip.ToolTip.TextId = "AS_PvPTitleTopTooltip";
				}
				else
				{
					_hintPvPTitleTooltip.ToolTip.TextId = "AS_PvPTitleTooltip";
				}

				if (legion + 1 >= session.ratingsManagerData.legionRatingNeed.Count)
				{ // hintLegionTooltip
					_hintLegionTooltip.ToolTip.TextId = "AS_WinsLeftUntilTopLegionTooltip";
				}
				else
				{
					_hintLegionTooltip.ToolTip.TextId = "AS_WinsLeftUntilNextLegionPredictionTooltip";
				}

				// Only the first fill requests the server's top list.
				if (bFirst)
				{
					_updateRatingTable();
				}
			}

			_updateArmySlots();
		}

		public static void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			Logic.LogicSession session = GameCore.getSession();
			// Returns without touching theValue or theResult when PvP info is missing; unknown
			// names likewise leave both unchanged.
			if (session == null || session.playerData == null || session.playerData.description == null || session.playerData.description.pvpHeroInfo == null)
				return;

			SharedTypes.PvpHeroInfo thePvpInfo = session.playerData.description.pvpHeroInfo;
			switch (theName)
			{
				case "my_title":
					theValue = Common.TextManager.Singleton.GetText("AS_PvP_Title_" + session.ratingsManagerData.getTitle(thePvpInfo.winsRPvp));
					theResult = true;
					break;
				case "my_legion":
					theValue = Common.TextManager.Singleton.GetText("AS_PvP_Legion_" + session.ratingsManagerData.getLegion(thePvpInfo.eloRating));
					theResult = true;
					break;
				case "my_legion_money_bonus":
					int legion = session.ratingsManagerData.getLegion(thePvpInfo.eloRating);
					float minMoneyBonusCoeff = session.baseCoefficients.getLegionBonusGoldCoeff(legion);
					// The coefficient is scaled and rounded, so 0.15 becomes "15%".
					theValue = string.Format("{0}%", System.Convert.ToInt32(minMoneyBonusCoeff * 100));
					theResult = true;
					break;
				case "wins_left_until_next_title":
					uint winsUntilNextTitle = _getWinsCountUntilNextTitle(session.ratingsManagerData.getTitle(thePvpInfo.winsRPvp));
					// With a next-title threshold of 20 and 13 wins, the text is "7"; if wins
					// already reach the threshold, it is "1".
					if (winsUntilNextTitle > thePvpInfo.winsRPvp)
					{
						theValue = (winsUntilNextTitle - thePvpInfo.winsRPvp).ToString();
					}
					else
					{
						theValue = "1";
					}
					theResult = true;
					break;
				case "wins_until_next_title":
					uint winCount_to_nextTitle = _getWinsCountUntilNextTitle(session.ratingsManagerData.getTitle(thePvpInfo.winsRPvp));
					// At the top title this prints uint.MaxValue, the value returned when no next
					// title exists.
					theValue = winCount_to_nextTitle.ToString();
					theResult = true;
					break;
				case "wins_until_max_title":
					// The last threshold in the list is the win count for the highest title.
					theValue = session.ratingsManagerData.titleWinCounts[session.ratingsManagerData.titleWinCounts.Count - 1].ToString();
					theResult = true;
					break;
				case "eloRatingNextLegion":
					double eloForNextLegion = session.ratingsManagerData.getEloForNextLegion(thePvpInfo.eloRating);
					// The Elo target is rounded to a whole number for display.
					theValue = System.Convert.ToUInt32(eloForNextLegion).ToString();
					theResult = true;
					break;
			}
		}

		private void _updateArmySlots()
		{
			SharedTypes.HeroDescription desc = null;
			Logic.LogicSession session = GameCore.getSession();
			if (session != null && session.playerData != null && session.playerData.description != null)
			{
				desc = session.playerData.description;
			}
			if (desc == null || _myArmyPanel == null)
				return;

			// The panel is rebuilt from scratch on every call, five icons at 61-pixel steps (x =
			// 0, 61, 122, 183, 244). Null or empty stacks pass uint.MaxValue as creature id with
			// count 0, and the stacks list must hold at least five entries.
			_myArmyPanel.RemoveAllChilds();

			for (int i = 0; i < 5; ++i)
			{
				SharedTypes.StackDescription stack = desc.activeArmyDescription.stacks[i];
				UnitInfoWidget armicon = new UnitInfoWidget(UnitInfoWidget.SizeType.Medium);
				armicon.Position = new Geom2d.Vector(i * 61, 0);
				armicon.initStoreItem(stack != null && stack.count > 0 ? stack.creature_id : uint.MaxValue, (int)(stack != null ? stack.count : 0), true, true, true, true);
				_myArmyPanel.AddChild(armicon);
			}
		}

		private void _updateRatingTable()
		{
			Logic.LogicSession session = GameCore.getSession();
			if (session == null)
				return;
			// The server answers asynchronously; the callback removes entries with NaN ratings
			// from both lists before filling the table.
			session.serverLocation.getPvpTop(
				delegate(SharedTypes.PvpTopHeroes result, int status)
				{
					result.topHeroes.RemoveAll(delegate(SharedTypes.PvpTopHeroEntry entry) { return double.IsNaN(entry.heroRating); });
					result.ratingTopValues.RemoveAll(delegate(SharedTypes.RatingTopValue entry) { return double.IsNaN(entry.rating); });
					_fillRatingTable(result);
				}
			);
		}

		private void _fillRatingTable(SharedTypes.PvpTopHeroes pvpTop100)
		{
			if (pvpTop100 == null)
				return;
			Logic.LogicSession session = GameCore.getSession();
			if (session == null)
				return;
			SharedTypes.HeroDescription desc = session.playerData.description;
			var friends = GameCore.getFriendsBarCache().getAllFriends();
			// The main group size counts the top heroes after NaN removal.
			_ratingTable.mainGroupSize = (uint)pvpTop100.topHeroes.Count;
			_ratingTable.groups = pvpTop100.ratingTopValues;
			_ratingTable.entries = new System.Collections.Generic.List<SharedTypes.PvpTopHeroEntry>();
			// Entries go in this order: the player first, then friends other than the player, then
			// top heroes who are neither the player nor a friend, so no hero appears twice.
			_ratingTable.entries.Add(new SharedTypes.PvpTopHeroEntry(desc.heroId, desc.name, desc.pvpHeroInfo.eloRating));
			foreach (Protocol.SimpleHeroDescription friend in friends.Values)
			{
				if (friend.heroId != desc.heroId)
				{
					_ratingTable.entries.Add(new SharedTypes.PvpTopHeroEntry(friend.heroId.value, friend.name, friend.eloRating));
				}
			}
			foreach (SharedTypes.PvpTopHeroEntry entry in pvpTop100.topHeroes)
			{
				if (entry.heroId != desc.heroId && !friends.ContainsKey(new Protocol.ObjectId(entry.heroId)))
				{
					_ratingTable.entries.Add(entry);
				}
			}
			// Both updates are forced before scrolling so that the player's row exists when the
			// table scrolls to it.
			_ratingTable.UpdateData(Widget.UpdateOptions.Force);
			_ratingTable.UpdateState(Widget.UpdateOptions.Force);
			_ratingTable.ScrollToPlayer(desc.heroId);
		}

		/// <summary>
		/// Returns the threshold of the next title, or uint.MaxValue when the list is null or no
		/// next title exists; with counts [0, 5, 20], title 1 gives 20 and title 2 gives
		/// uint.MaxValue.
		/// </summary>
		private static uint _getWinsCountUntilNextTitle(int currentTitle)
		{
			uint value = uint.MaxValue;
			System.Collections.Generic.List<uint> titleWinCounts = GameCore.getSession().ratingsManagerData.titleWinCounts;
			if (titleWinCounts != null && currentTitle + 1 < titleWinCounts.Count)
			{
				value = titleWinCounts[currentTitle + 1];
			}
			return value;
		}
	}
}
