/*
 * Shows the end-of-battle summary for PvE, rated PvP, friend duels and async PvP, and is filled
 * once by ShowBattleResult from a BattleResult and the Arena. ShowBattleResult fills the unit loss
 * and treatment widgets, the experience, gold and rating texts with their tooltips, the enemy
 * name, level and avatar, and the pages of reward items. It then sets isReady and sends statistics
 * events. OnUpdate counts down an auto-close timer. In rated PvP, when the stolen creature belongs
 * to the player, OnUpdate also runs a lottery that steps a selection through the enemy stack
 * widgets. The arrow buttons page through the merged reward item list via _fillRewards. Closing,
 * sharing and the timeout all deactivate the form, and deactivation calls ExitArena, which uses
 * the arena stored by ShowBattleResult.
 */
#region

using System;
using System.Collections.Generic;
using Common;
using DataStructs;
using Geom2d;
using Graphics;
using Logic;
using Shared;
using SharedTypes;
using UnityEngine;

#endregion

namespace Gui
{
	public class BattleResultForm : Form
	{
		/// <summary>
		/// Seconds-like budget before the form closes itself; OnUpdate subtracts each frame delta
		/// from _mShowTime, which starts at this value.
		/// </summary>
		private const float ShowTimeDefault = 300;

		private const float LotteryItemTimeStart = 1.0f;
		/// <summary>
		/// Delay between two lottery selection steps; OnUpdate resets _mLotteryItemTime to this
		/// after every step, and the field also starts at it.
		/// </summary>
		private const float LotteryItemTimeDefault = 0.1f;

		/// <summary>
		/// Number of completed wrap-arounds the lottery selection needs before OnUpdate may stop on
		/// a slot; _mLotteryCycle counts them.
		/// </summary>
		private const int LotteryCycleMaxCount = 2;

		/// <summary>
		/// Its value equals the page size of three that _fillRewards and the creature reward row
		/// use as literals.
		/// </summary>
		public const int MaxVisibleCount = 3;

		#region Widgets

		/// <summary>
		/// Widgets below are bound by name from the form layout through BindWidget.
		/// </summary>
		[BindWidget("BR_status")] private RichTextWidget mStatus;

		[BindWidget("BR_round")] private RichTextWidget mRound;

		[BindWidget("BR_str")] private ImageWidget mStr;

		/// <summary>
		/// The small and big variants are alternatives: ShowBattleResult shows the small one
		/// together with the dead-units widget when any creature has a lostCount above zero, and
		/// otherwise shows the big one alone.
		/// </summary>
		[BindWidget("BR_inTreatment")] private UnitsInTreatmentWidget mInTreatment;

		[BindWidget("BR_inTreatmentBig")] private UnitsInTreatmentWidget mInTreatmentBig;

		/// <summary>
		/// The enemy pair follows the same small/big rule as the player's, and the lottery in
		/// OnUpdate steps through whichever of them is visible.
		/// </summary>
		[BindWidget("BR_enemy_inTreatment")] private UnitsInTreatmentWidget mEnemyInTreatment;

		[BindWidget("BR_enemy_inTreatmentBig")] private UnitsInTreatmentWidget mEnemyInTreatmentBig;

		/// <summary>
		/// Holds the player's creatures counted in lostCount, shown next to mInTreatment.
		/// </summary>
		[BindWidget("BR_hero_dead")] private UnitsInTreatmentWidget mAlliesArmies;
		
		[BindWidget("BR_enemy_dead")] private UnitsInTreatmentWidget mEnemyArmies;

		/// <summary>
		/// Dead-creature panels used only in friend duels, one per side.
		/// </summary>
		[BindWidget("BR_hero_friend")] private UnitsInTreatmentWidget mFriendHero;
		
		[BindWidget("BR_enemy_friend")] private UnitsInTreatmentWidget mFriendEnemy;

		/// <summary>
		/// Stack holding the experience, gold and rating rows; its rich texts are resized and the
		/// stack invalidated at the end of ShowBattleResult.
		/// </summary>
		[BindWidget("rewards")] private StackWidget _rewards;
		[BindWidget("exp_text")] private RichTextWidget _expText;
		[BindWidget("exp_hint")] private HintAreaWidget _expHint;
		[BindWidget("gold_text")] private RichTextWidget _goldText;
		[BindWidget("gold_hint")] private HintAreaWidget _goldHint;
		/// <summary>
		/// Replaces _goldHint for friend PvP, so every gold tooltip line appended later goes to
		/// this widget.
		/// </summary>
		[BindWidget("gold_hint_duel")] private HintAreaWidget _goldHintDuel;
		[BindWidget("rating_text")] private RichTextWidget _ratingText;
		[BindWidget("rating_hint")] private HintAreaWidget _ratingHint;

		[BindWidget("doubledExpEnImg")] private ImageWidget mDoubledExpEnImg;
		[BindWidget("doubledExpDisImg")] private ImageWidget mDoubledExpDisImg;

		/// <summary>
		/// Page mRewardItems one item at a time; _fillRewards sets their enabled state and hides
		/// them when three or fewer items exist.
		/// </summary>
		[BindWidget("arrowLeft")] private ButtonWidget mLeftArrow;
		[BindWidget("arrowRight")] private ButtonWidget mRightArrow;

		[BindWidget("BR_plank")] private ImageWidget mWinLose;

		[BindWidget("BR_no_reward_image")] private ImageWidget mNoRewardImage;

		[BindWidget("BR_hint")] private RichTextWidget mHint;

		[BindWidget("BR_hint_tooltip")] private HintAreaWidget mHintToolTip;

		[BindWidget("BR_hint_loose")] private RichTextWidget mHintLoose;

		[BindWidget("BR_pvp_duel")] private Widget mPvpDuel;

		[BindWidget("BR_pvp_rating")] private Widget mRatedPvp;

		/// <summary>
		/// Lottery outcome widgets: the won unit, the spinning animation, the locked image and fail
		/// hint, and the good and bad particle effects.
		/// </summary>
		[BindWidget("BR_lottery_unit")] private UnitInfoWidget mLotteryUnit;

		[BindWidget("BR_lottery_animation")] private AnimationWidget mLotteryAnimation;

		[BindWidget("BR_lottery_locked")] private ImageWidget mLotteryLocked;

		[BindWidget("BR_lottery_fail")] private HintAreaWidget mLotteryFail;

		[BindWidget("BR_lottery_effect_good")] private ParticleEmitterWidget mLotteryEffectGood;

		[BindWidget("BR_lottery_effect_bad")] private ParticleEmitterWidget mLotteryEffectBad;

		/// <summary>
		/// Stored by ShowBattleResult and read by ExitArena, so ExitArena needs ShowBattleResult to
		/// have run first.
		/// </summary>
		private Arena _mArena;

		/// <summary>
		/// Enemy stack widget the lottery selection is currently in; null means the lottery
		/// animation has not started yet.
		/// </summary>
		private UnitsInTreatmentWidget _mLotteryWidget;
		/// <summary>
		/// Counts how many times the lottery selection wrapped back to the first slot of its
		/// starting widget.
		/// </summary>
		private int _mLotteryCycle;

		[BindWidget("BR_duel_icon")] private ImageWidget mDuelIcon;
		[BindWidget("BR_duel_hint")] private RichTextWidget mDuelHint;

		[BindWidget("BR_creature")] private RichTextWidget mCreature;
		[BindWidget("BR_creature_panel")] private PanelWidget mCreaturesPanel;

		[BindWidget("BR_reward")] private RichTextWidget mReward;
		[BindWidget("BR_Rewards")] private PanelWidget mRewardsPanel;

		[BindWidget("BR_avatar")] private ImageWidget mAvatar;
		[BindWidget("BR_enemy_avatar")] private ImageWidget mEnemyAvatar;

		[BindWidget("BR_hero_name")] private RichTextWidget mHeroName;
		[BindWidget("BR_enemy_name")] private RichTextWidget mEnemyName;

		[BindWidget("BR_level")] private RichTextWidget mLevel;
		[BindWidget("BR_enemy_level")] private RichTextWidget mEnemyLevel;

		[BindWidget("BR_share")] private ButtonWidget mShareButton;
		[BindWidget("BR_closeBtn")] private ButtonWidget mCloseButton;
		/// <summary>
		/// Index in mRewardItems of the first item on the current reward page; the arrows move it
		/// by one item, not by a page.
		/// </summary>
		private int mRewardPos;

		/// <summary>
		/// Reward items merged by itemId, so a repeated id adds to the count of the existing entry
		/// instead of adding a new slot.
		/// </summary>
		private List<SharedTypes.InventoryItemDescription> mRewardItems = new List<SharedTypes.InventoryItemDescription>();
		#endregion

		/// <summary>
		/// Layout names; the constructor switches the form to PvP mode when it is given the second
		/// one.
		/// </summary>
		public static string mFormName = "BattleResultForm";
		public static string mPVPFormName = "PVPBattleResultForm";

		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof (BattleResultForm));
		private bool mIsPVP;
		private bool mIsWin;
		/// <summary>
		/// Remaining display time, decreased in OnUpdate; below zero the form deactivates itself.
		/// </summary>
		private float _mShowTime = ShowTimeDefault;
		private float _mLotteryItemTime = LotteryItemTimeDefault;
		/// <summary>
		/// True while the lottery should keep stepping in OnUpdate; set only for rated PvP with a
		/// stolen creature whose rogue is the player.
		/// </summary>
		private bool _mIsLotteryUnit;
		/// <summary>
		/// Set when any creature in an army handled by the armies-widget loop, the player's own
		/// included, has deadCountForClient above zero; without it the lottery fails on its first
		/// step.
		/// </summary>
		private bool _isSomeOneEnemyDead;
		/// <summary>
		/// Stolen creature the lottery must land on; fromDead decides whether it is searched in the
		/// dead-units widget or the treatment widget.
		/// </summary>
		private SharedTypes.BattleResult.StolenCreature _mLotteryCreature;

		public Image playerAvatarImage;

		/// <summary>
		/// Reset runs only for this exact type, and mIsPVP is set after it, because Reset clears
		/// mIsPVP.
		/// </summary>
		public BattleResultForm(string formName)
		{
			isReady = false;
			if (GetType() == typeof (BattleResultForm))
			{
				Reset();
			}
			mIsPVP = formName == mPVPFormName;
		}

		/// <summary>
		/// True only between the end of ShowBattleResult and the next deactivation or ExitArena.
		/// </summary>
		public bool isReady { get; private set; }

		public override string GetTypeName()
		{
			// The name reported depends only on mIsPVP, so a later Reset makes the form report the
			// non-PvP name.
			if (mIsPVP)
				return mPVPFormName;
			return mFormName;
		}

		public static bool isSupportedForm(string formName)
		{
			return mPVPFormName == formName ||
				   mFormName == formName;
		}

		public override void Reset()
		{
			base.Reset();
			mIsPVP = false;
		}

		public override void OnActivate()
		{// sharing always need to be update.
			base.OnActivate();

			// The share button icon comes from the social network API and is refreshed on every
			// activation; without an API the icon is left as it is.
			var api = GameCore.getSocialNetworkApi();
			if (api != null)
				mShareButton.Format(api.GetIcon());
		}

		public override void OnDeactivate()
		{
			// Every deactivation, whether from close, share or timeout, ends with ExitArena, which
			// returns the scene to normal.
			isReady = false;
			base.OnDeactivate();
			ExitArena();
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			switch (theEvent)
			{
				case ButtonEvent.Click:
					// Both the form's own close button and the global close button just deactivate
					// the form, which triggers ExitArena.
					if (theButton.Name.Equals("BR_closeBtn") ||
						theButton.Name.Equals("globalCloseBtn"))
					{
						Manager.Singleton.DeactivateForm(this);
					}
					else if (theButton.Name.Equals("BR_share")) // Sharing reward.
					{
						var session = GameCore.getSession();
						// The wall post uses id 1000 and the gift from pvpShareReward in the
						// session coefficients; the title includes the enemy name set by
						// ShowBattleResult.
						var achievementData = new SharedTypes.AchievementData
												{
													id = 1000, // magic-id for pvp sharing data.
													giftId = (uint)session.baseCoefficients.pvpShareReward
												};
						var achievement = session.achievements.GetAchievementInfoByID(achievementData.achievementId);
						var title = Common.TextManager.Singleton.ParseAndFormat("BR_PVP_WallPost_title", mEnemyName.Text);
						var text = Common.TextManager.Singleton.GetText("BR_WallPost_text");
						var description = Common.TextManager.Singleton.ParseAndFormat("BR_PVP_WallPost_description");
						ShowAwardTask.publishAchievement(achievementData, achievement, title, text, description);
						// After publishing, the form closes just as the close button does.
						Manager.Singleton.DeactivateForm(this);
					}
					else
					{
						// Moves the page start by one item, then _fillRewards redraws from the new
						// position and updates which arrows are enabled.
						if (theButton == mLeftArrow)
						{
							if (mRewardPos > 0)
								mRewardPos--;
							_fillRewards();
						}
						else if (theButton == mRightArrow)
						{
							if (mRewardPos < mRewardItems.Count)
								mRewardPos++;
							_fillRewards();
						}
					}
					break;
			}
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			// The timeout is checked before the lottery, so a running lottery is cut off when the
			// show time runs out.
			_mShowTime -= theDelta;
			if (_mShowTime < 0)
			{
				Manager.Singleton.DeactivateForm(this);
				return;
			}
			if (_mIsLotteryUnit)
			{
				// The lottery advances one step each time this timer drops below zero, about every
				// LotteryItemTimeDefault.
				_mLotteryItemTime -= theDelta;
				if (_mLotteryItemTime < 0)
				{
					// With no dead creature recorded, the lottery ends at once as a failure:
					// locked image, fail hint and bad effect, without starting the animation.
					if (!_isSomeOneEnemyDead)
					{
						mLotteryLocked.Visible = true;
						mLotteryFail.Visible = true;
						mLotteryEffectBad.StartEffectEx();
						_mIsLotteryUnit = false;
						return;
					}

					// First step: start the animation and begin in the small enemy treatment
					// widget if it is visible, otherwise in the big one.
					if (_mLotteryWidget == null)
					{
						mLotteryAnimation.Visible = true;
						mLotteryAnimation.Start();
						_mLotteryWidget = mEnemyInTreatment.Visible ? mEnemyInTreatment : mEnemyInTreatmentBig;
					}
					else if (_mLotteryWidget.getSelectedSlot() + 1 < _mLotteryWidget.getSlotsCount())
					{
						_mLotteryWidget.setSelectedSlot(_mLotteryWidget.getSelectedSlot() + 1);
					}
					else if (_mLotteryWidget == mEnemyInTreatmentBig)
					{	
						_mLotteryWidget.setSelectedSlot(0);
						++_mLotteryCycle;
					}
					else if (_mLotteryWidget == mEnemyInTreatment)
					{
						// Clearing the old widget's selection with -1 keeps only one highlighted
						// slot across the two widgets.
						_mLotteryWidget.setSelectedSlot(-1);
						_mLotteryWidget = mEnemyArmies;
						_mLotteryWidget.setSelectedSlot(0);
					}
					else if (_mLotteryWidget == mEnemyArmies)
					{
						_mLotteryWidget.setSelectedSlot(-1);
						_mLotteryWidget = mEnemyInTreatment;
						_mLotteryWidget.setSelectedSlot(0);
						++_mLotteryCycle;
					}
					_mLotteryItemTime = LotteryItemTimeDefault;

					// The timer is reset before the stop checks, so a lottery that does not stop
					// simply waits for the next step.
					var unitInfoWidget = _mLotteryWidget.getUnitInfoWidget(_mLotteryWidget.getSelectedSlot());
					// Stop checks begin only after LotteryCycleMaxCount wraps, and only in the
					// widget that matches fromDead; the big widget always qualifies because it is
					// used alone.
					if (_mLotteryCycle >= LotteryCycleMaxCount)
					{
						if ((_mLotteryCreature.fromDead && _mLotteryWidget == mEnemyArmies) ||
							(!_mLotteryCreature.fromDead && _mLotteryWidget == mEnemyInTreatment) ||
								_mLotteryWidget == mEnemyInTreatmentBig)
						{
							// An occupied slot ends the lottery only when its creature uid equals
							// the stolen creature id; that success shows the unit with the stolen
							// count and the good effect.
							if (unitInfoWidget != null && unitInfoWidget.creatureUid != uint.MaxValue)
							{
								if (unitInfoWidget.creatureUid == _mLotteryCreature.creatureId)
								{
									mLotteryUnit.initStoreItem(_mLotteryCreature.creatureId, (int) _mLotteryCreature.count,
									                           false, true, false);
									mLotteryAnimation.Stop();
									mLotteryAnimation.Visible = false;
									mLotteryEffectGood.StartEffectEx();
									_mIsLotteryUnit = false;
								}
							}
							else
							{
								// On an empty slot the fail chance grows with the slot index. If
								// the empty slots follow the used ones, for example 3 used and 2
								// empty, slot 3 gives (3+1-3)/2 = 0.5 and slot 4 gives 1.0, so the
								// fail is certain by the last empty slot. The chance is compared
								// against RandomStatic.NextDouble().
								float probability = (_mLotteryWidget.getSelectedSlot() + 1 -
								                     _mLotteryWidget.getUsedSlotsCount())
													 * 1f /
													(_mLotteryWidget.getEmptySlotsCount());

								if (SharedTypes.RandomStatic.NextDouble() < probability)
								{
									mLotteryLocked.Visible = true;
									mLotteryFail.Visible = true;
									mLotteryAnimation.Stop();
									mLotteryAnimation.Visible = false;
									mLotteryEffectBad.StartEffectEx();
									_mIsLotteryUnit = false;
								}
							}
						}
					}
				}
			}
		}

		/**
		 * Here are widget initialization
		 */
		private void _onPlayerFaceImageLoaded(object param, Image texture)
		{
			_setPlayerFace(texture);
		}

		/// <summary>
		/// Keeps the avatar width and scales the height to the image's aspect ratio, moving Y so
		/// the bottom edge stays put. For example, a 100-wide, 120-high widget with a 200x300 image
		/// gives p 0.5 and a new height of 150, so Y moves up by 30.
		/// </summary>
		private void _setPlayerFace(Image image)
		{
			playerAvatarImage = new Image();
			playerAvatarImage = image;
			if (mAvatar != null)
			{
				mAvatar.Image = playerAvatarImage;

				float p = (float) mAvatar.Width/mAvatar.Image.Width;
				var newHeight = (int) (p*mAvatar.Image.Height);
				mAvatar.Y += mAvatar.Height - newHeight; //because need to be in lower position
				mAvatar.Height = newHeight;

				mAvatar.Invalidate();
			}
		}

		private void _initPlayerAvatar(HeroDescription desc)
		{
			// The avatar loads asynchronously through _onPlayerFaceImageLoaded; without a social
			// network API the callback runs at once with a null image.
			var socialNetworkApi = GameCore.getSocialNetworkApi();
			if (socialNetworkApi != null)
				socialNetworkApi.LoadAvatar(desc.avatar,
											desc.sex,
											_onPlayerFaceImageLoaded,
											true,
											null);
			else
				_onPlayerFaceImageLoaded(null,null);
		}

		/// <summary>
		/// Fills every part of the form from one battle result. It is meant to be called once after
		/// activation, because the reward list and some widget positions accumulate rather than
		/// reset.
		/// </summary>
		public void ShowBattleResult(Arena arena, BattleResult battleResult)
		{
			if (battleResult.isFriendPvp)
			{
				_goldHint = _goldHintDuel;
			}

			// The rate prompt is tried at most once, on the first reward creature of tier T2.
			if (RateusMessageForm.isNeedRate && battleResult != null && battleResult.rewardArmyes != null)
				foreach (var i in battleResult.rewardArmyes)
				{
					var uni = DataStructs.ArmyUnit.getDescByCreatureId(i.creature_id);
					if (uni.tier == Units.UnitTir.T2)
					{
						RateusMessageForm.tryShow();
						break;
					}
				}

			var socialNetworkApi = GameCore.getSocialNetworkApi();

			bool hasX2ExpSupport = socialNetworkApi != null && socialNetworkApi.IsSupportedExpX2();
			bool isSupportedShare = socialNetworkApi != null && socialNetworkApi.IsSupportedShare();

			_mArena = arena;

			// Only these three end types count as a win; every other end type uses the lose plank,
			// sound and hints.
			mIsWin = battleResult.battleEndType == SharedTypes.BattleEndType.WinHero	||
					 battleResult.battleEndType == SharedTypes.BattleEndType.EscapeEnemy		||
					 battleResult.battleEndType == SharedTypes.BattleEndType.NotActiveEnemy;
			if (mShareButton != null && mCloseButton != null)
			{
				// A share button replaces the close button only for a PvP win when the API
				// supports sharing.
				if (mIsPVP && mIsWin && isSupportedShare)
				{
					mShareButton.Visible = true;
					mCloseButton.Visible = false;
				}
				else
				{
					mShareButton.Visible = false;
					mCloseButton.Visible = true;
				}
			}
			mStatus.Text = Common.TextManager.Singleton.GetText(battleResult.battleEndType.ToString());
			if (mRound != null)
				mRound.Text = Common.TextManager.Singleton.ParseAndFormat("BR_Round", arena.currentRound);

			var session = GameCore.getSession();

			mHeroName.Text = session.playerData.description.name;

			mWinLose.ImageId = mIsWin
								   ? "textures/interface/battle_result/up_victory"
								   : "textures/interface/battle_result/up_lose";

			_initPlayerAvatar(session.playerData.description);

			uint level = session.playerData.description.level;
			mLevel.Text = Common.TextManager.Singleton.ParseAndFormat("BR_Level", level);

			// Builds the treatment and dead-unit stacks for rated PvP, PvE and async PvP; friend
			// duels use the mFriendHero and mFriendEnemy panels instead.
			if (battleResult.isRatedPvp || battleResult.isPve || battleResult.isAsyncPvp) /// create armies widgets
			{
				foreach (var armiesStateDesc in battleResult.armiesState)
				{
					UnitsInTreatmentWidget usedWidget = null;
					UnitsInTreatmentWidget deadWidget = null;
					bool atLeftQueue = false;
					bool drawOffset = false;
					bool hasLostCount = false;
					bool useOffsetY = false;
					// A single creature with lostCount above zero switches a side to the split
					// layout of small treatment widget plus dead-units widget.
					if (armiesStateDesc.creatures != null)
					{
						foreach (var creatureDesc in armiesStateDesc.creatures)
						{
							if (creatureDesc.lostCount > 0)
							{
								hasLostCount = true;
								break;
							}
						}
					}

					// The player's army always goes on the left. The enemy army is handled here
					// only for rated or friend PvP; in other modes it is skipped and filled later
					// into mEnemyArmies.
					if (armiesStateDesc.ownerId == session.playerId)
					{
						if(hasLostCount)
						{
							mInTreatment.Visible = true;
							mInTreatmentBig.Visible = false;
							mAlliesArmies.Visible = true;
							usedWidget = mInTreatment;
							deadWidget = mAlliesArmies;
						}
						else
						{
							mInTreatment.Visible = false;
							mInTreatmentBig.Visible = true;
							mAlliesArmies.Visible = false;
							usedWidget = mInTreatmentBig;
							deadWidget = null;
						}
						atLeftQueue = true;
						drawOffset = true;
						useOffsetY = true;
					}
					else if (battleResult.isRatedPvp || battleResult.isFriendPvp)
					{
						if (hasLostCount)
						{
							mEnemyInTreatment.Visible = true;
							mEnemyInTreatmentBig.Visible = false;
							mEnemyArmies.Visible = true;
							usedWidget = mEnemyInTreatment;
							deadWidget = mEnemyArmies;
						}
						else
						{
							mEnemyInTreatment.Visible = false;
							mEnemyInTreatmentBig.Visible = true;
							mEnemyArmies.Visible = false;
							usedWidget = mEnemyInTreatmentBig;
							deadWidget = null;
						}
						atLeftQueue = false;
						drawOffset = false;
						useOffsetY = false;
					}
					else
					{
						continue;
					}

					if (armiesStateDesc.creatures != null)
					{
						foreach (var creatureDesc in armiesStateDesc.creatures)
						{
							// The treatment widget gets the dead count minus the lost count, and
							// the dead-units widget gets the lost count. For example, 10 dead with
							// 4 lost shows 6 and 4.
							if (creatureDesc.deadCountForClient > 0)
							{
								_isSomeOneEnemyDead = true;
								var creatureNoDead = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
								creatureNoDead.initStoreItem(creatureDesc.creatureId,
															(int)
															(creatureDesc.deadCountForClient - creatureDesc.lostCount),
															false, true, false);
								if (creatureDesc.lostCount > 0)
								{
									var creatureLostCount = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
									creatureLostCount.initStoreItem(creatureDesc.creatureId, (int)creatureDesc.lostCount,
																	false, true, false);
									usedWidget.setCreature(creatureNoDead, false, drawOffset, false);
									deadWidget.setCreature(creatureLostCount, atLeftQueue, false, useOffsetY);
								}
								else
								{
									usedWidget.setCreature(creatureNoDead, false,false,false);
								}
							}
						}
					}
				}
				// Only the player's stacks are finalized here; the enemy stacks are finalized in
				// the PvP branch below.
				if (mInTreatment.Visible)
					mInTreatment.showStacks();
				if (mInTreatmentBig.Visible)
					mInTreatmentBig.showStacks();
				if (mAlliesArmies.Visible)
					mAlliesArmies.showStacks();

				if (battleResult.isAsyncPvp)
				{
					// An async PvP result makes the cached async PvP data stale, so the cache is
					// discarded.
					session.aPvpCache.Discard();
				}
			}

			// The experience gain is split back into base and bonus. For a total of 150, an
			// absolute modifier of 10, a relative bonus of 0.2 and a same-race extra of 20
			// percent, the bonus factor is 0.4. The base is (150-10)/1.4 = 100, and the shown
			// bonus is 50, which includes the absolute part. The cast truncates toward zero.
			double expBonus = 0.0;
			double expBattleMod = session.playerData.description.impacts.expBattleBonusRelModifer;
			int expAbsoluteMod = session.playerData.description.impacts.expBattleBonusAbsModifer;
			bool license = session.playerData.checkLicense(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseNullExperience);
			expBonus = expBattleMod;
			bool isExtraForSameRace = battleResult.goldReward.onlyOneRaceBonusGold != 0;
			if (isExtraForSameRace)
			{
				expBonus += GameCore.getSession().baseCoefficients.sameRaceExtraBattleReward * 0.01;
			}

			int totalExpGain = battleResult.addExp;
			int expBaseValue = (int)((totalExpGain - expAbsoluteMod) / (1.0 + expBonus));
			int expBonusValue = totalExpGain - expBaseValue;

			_expText.Text = Common.TextManager.Singleton.ParseAndFormat("BR_ExpAdd", expBaseValue);

			if(expBonusValue>0)
				_expText.Text += Common.TextManager.Singleton.ParseAndFormat("BR_ExpBonus",expBonusValue);

			_expHint.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("BR_ExpTip", expBaseValue);

			// The license check wins over any bonus text, and the same-race line is added only
			// together with a positive bonus.
			if (license)
				_expHint.ToolTip.Text += Common.TextManager.Singleton.ParseAndFormat("BR_ExpNullBonusTip");
			else if(expBonusValue>0)
			{
				_expHint.ToolTip.Text += Common.TextManager.Singleton.ParseAndFormat("BR_ExpBonusTip", expBonusValue);
				if (isExtraForSameRace)
				{
					_expHint.ToolTip.Text += Common.TextManager.Singleton.ParseAndFormat("LF_Tip_30");
				}
			}
			else
				_expHint.ToolTip.Text += Common.TextManager.Singleton.ParseAndFormat("BR_ExpZeroBonusTip");

			// Base gold is always shown as an absolute value.
			_goldText.Text = Common.TextManager.Singleton.ParseAndFormat("BR_Money", Math.Abs(battleResult.goldReward.baseGold));
			_goldHint.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("BR_MoneyTip", Math.Abs(battleResult.goldReward.baseGold));

			// Bonus gold is shown on any win and in every non-PvE mode, win or lose; the total
			// adds four bonus parts, the legion bonus included.
			if (mIsWin || battleResult.battleMode != Battle1.BattleMode.Pve)
			{
				uint extraGold = battleResult.goldReward.otherBonusGold +
								 battleResult.goldReward.onlyOneRaceBonusGold +
								 battleResult.goldReward.friendBonusGold +
								 battleResult.goldReward.legionBonusGold;

				if (extraGold > 0)
					_goldText.Text += Common.TextManager.Singleton.ParseAndFormat("BR_MoneyBonus",Math.Abs(extraGold));
				
				_goldHint.ToolTip.Text += battleResult.goldReward.otherBonusGold > 0
												? Common.TextManager.Singleton.ParseAndFormat("BR_MoneyBonusTip",
																			Math.Abs(battleResult.goldReward.otherBonusGold))
												: Common.TextManager.Singleton.ParseAndFormat("BR_MoneyZeroBonusTip");

				_goldHint.ToolTip.Text += battleResult.goldReward.onlyOneRaceBonusGold > 0
												? Common.TextManager.Singleton.ParseAndFormat("BR_MoneyOneRaceBonusTip",
																			Math.Abs(battleResult.goldReward.onlyOneRaceBonusGold))
												: Common.TextManager.Singleton.ParseAndFormat("BR_MoneyNoOneRaceBonusTip");
			}

			// The friend bonus line needs a win, doubled-experience support and a mode other than
			// friend PvP.
			if (mIsWin && hasX2ExpSupport && battleResult.battleMode != Battle1.BattleMode.FriendPvp)
			{
				_goldHint.ToolTip.Text += battleResult.goldReward.friendBonusGold > 0
												? Common.TextManager.Singleton.ParseAndFormat("BR_MoneyFriendTip",
																			Math.Abs(battleResult.goldReward.friendBonusGold))
												: Common.TextManager.Singleton.ParseAndFormat("BR_MoneyFriendZeroTip");
			}

			// The legion line is appended in every mode, even when its bonus is zero.
			_goldHint.ToolTip.Text += Common.TextManager.Singleton.ParseAndFormat(
				"BR_MoneyLegionTip",
				Math.Abs(battleResult.goldReward.legionBonusGold)
			);

			if (battleResult.battleMode == Battle1.BattleMode.AsyncPvp)
			{
				// In async PvP a non-negative stolenGold is shown as stolen and a negative one as
				// lost, both as absolute values.
				_goldText.Text += battleResult.goldReward.stolenGold >= 0
									? Common.TextManager.Singleton.ParseAndFormat("BR_MoneyStolen",
																Math.Abs(battleResult.goldReward.stolenGold))
									: Common.TextManager.Singleton.ParseAndFormat("BR_MoneyLost",
																Math.Abs(battleResult.goldReward.stolenGold));

				_goldHint.ToolTip.Text += battleResult.goldReward.stolenGold >= 0
									? Common.TextManager.Singleton.ParseAndFormat("BR_RaidWinMoneyTip",
																Math.Abs(battleResult.goldReward.stolenGold))
									: Common.TextManager.Singleton.ParseAndFormat("BR_RaidLoseMoneyTip",
																Math.Abs(battleResult.goldReward.stolenGold));
			}

			if (mIsPVP)
			{
				// If several armies belong to others, the level of the last one in armiesState is
				// shown.
				var level_player = 0ul;
				foreach (var armiesStateDesc in battleResult.armiesState)
				{
					if (armiesStateDesc.ownerId != session.playerId)
					{
						level_player = armiesStateDesc.level;
					}
				}
				mEnemyLevel.Text = Common.TextManager.Singleton.ParseAndFormat("BR_Level", level_player);
				// When the player is the aggressor, the enemy is the arena's right-hand player;
				// otherwise it is the left-hand one.
				if (arena.currPlayer.isAggressor)
				{
					mEnemyName.Text = arena.arenaForm.GetRightPlayerName();
					mEnemyAvatar.Image = arena.arenaForm.GetRightPlayerFace();
				}
				else
				{
					mEnemyName.Text = arena.arenaForm.GetLeftPlayerName();
					mEnemyAvatar.Image = arena.arenaForm.GetLeftPlayerFace();
				}

				if(mEnemyInTreatment.Visible)
					mEnemyInTreatment.showStacks();
				if(mEnemyInTreatmentBig.Visible)
					mEnemyInTreatmentBig.showStacks();
				if(mEnemyArmies.Visible)
					mEnemyArmies.showStacks();

				// Rated PvP publishes the new score only when the rating changed, and arms the
				// lottery only when the stolen creature's rogue is the player.
				if (battleResult.isRatedPvp)
				{
					mPvpDuel.Visible = false;

					if (battleResult.deltaEloRating != 0 && socialNetworkApi != null)
					{
						socialNetworkApi.PublishScore((int) battleResult.newEloRating, null);
					}

					string eloStringKey = mIsWin ? "BR_RatingWinToolTip" : "BR_RatingLooseToolTip";
					_ratingHint.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat(eloStringKey, battleResult.deltaEloRating);

					string deltaKey;
					string deltaColorKey;
					if (mIsWin)
					{
						deltaKey = "BR_RatingInc";
						// The color key separates a zero change from a positive or negative one,
						// while the text key depends only on win or loss.
						deltaColorKey = (battleResult.deltaEloRating == 0) ? "BR_RatingZeroDeltaColor" : "BR_RatingPositiveDeltaColor";
					}
					else
					{
						deltaKey = "BR_RatingDec";
						deltaColorKey = (battleResult.deltaEloRating == 0) ? "BR_RatingZeroDeltaColor" : "BR_RatingNegtiveDeltaColor";
					}
					_ratingText.Text = Common.TextManager.Singleton.ParseAndFormat(deltaKey, session.ratingsManagerData.getLegion(battleResult.newEloRating), battleResult.newEloRating, deltaColorKey, Math.Abs(battleResult.deltaEloRating));

					if (battleResult.stolenCreature != null && battleResult.stolenCreature.rogue == session.playerId)
					{
						_mLotteryCreature = battleResult.stolenCreature;
						_mIsLotteryUnit = true;
					}
					else
					{
						_mIsLotteryUnit = false;
					}
				}
				else
				{
					// Friend duels hide all treatment widgets and the rewards stack, then show
					// each side's dead counts in the friend panels.
					mRatedPvp.Visible = false;
					mEnemyArmies.Visible = false;
					mEnemyInTreatment.Visible = false;
					mEnemyInTreatmentBig.Visible = false;
					mAlliesArmies.Visible = false;
					mInTreatment.Visible = false;
					mInTreatmentBig.Visible = false;
					mFriendHero.Visible = true;
					mFriendEnemy.Visible = true;
					_rewards.Visible = false;

					foreach (var armiesStateDesc in battleResult.armiesState)
					{
						if (armiesStateDesc.ownerId == session.playerId)
						{
							if (armiesStateDesc.creatures != null)
							{
								foreach (var creatureDesc in armiesStateDesc.creatures)
								{
									var creature = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
									if (creatureDesc.deadCountForClient > 0)
									{
										creature.initStoreItem(creatureDesc.creatureId, (int)creatureDesc.deadCountForClient, true, true, false);
										mFriendHero.setCreature(creature);
									}
								}
							}
						}
						else
						{
							if (armiesStateDesc.creatures != null)
							{
								foreach (var creatureDesc in armiesStateDesc.creatures)
								{
									var creature = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
									if (creatureDesc.deadCountForClient > 0)
									{
										creature.initStoreItem(creatureDesc.creatureId, (int)creatureDesc.deadCountForClient, true, true, false);
										mFriendEnemy.setCreature(creature);
									}
								}
							}
						}
					}
					mFriendHero.showStacks();
					mFriendEnemy.showStacks();
					_rewards.Invalidate();
					_ratingText.DetachSelf();


					// Duel gold adds three bonus parts, without the legion bonus. For the
					// cooldown, TimeSpan reads rewardCooldown as seconds, so 3725 shows as 1, 02,
					// 05. Any other reason hides the duel icon and hint.
					switch ((SharedTypes.BattleResult.AddStaminaReason)battleResult.addStaminaReason)
					{
						case SharedTypes.BattleResult.AddStaminaReason.PvFDuelWin:
						case SharedTypes.BattleResult.AddStaminaReason.PvFDuelLose:
							mDuelIcon.ImageId = "textures/interface/battle_result/duel_coins";
							mDuelHint.Text = Common.TextManager.Singleton.ParseAndFormat("BR_Money", battleResult.goldReward.baseGold);

							var extraGold = battleResult.goldReward.otherBonusGold +
											battleResult.goldReward.onlyOneRaceBonusGold +
											battleResult.goldReward.friendBonusGold;
							if (extraGold > 0)
								mDuelHint.Text += Common.TextManager.Singleton.ParseAndFormat("BR_MoneyBonus",extraGold);
							break;
						case SharedTypes.BattleResult.AddStaminaReason.PvFRewardCooldown:
							mDuelIcon.ImageId = "textures/interface/battle_result/duel_none";
							var cooldown = new TimeSpan(0,0, battleResult.rewardCooldown);
							mDuelHint.Text = Common.TextManager.Singleton.ParseAndFormat("BR_StaminaHintVsFriendCooldown",
																							cooldown.Hours,
																							cooldown.Minutes.ToString("D2"),
																							cooldown.Seconds.ToString("D2"));
							break;
						default:
							mDuelIcon.Visible = false;
							mDuelHint.Visible = false;
							break;
					}
					mPvpDuel.Visible = true;
				}
				// The won unit and the win hint show only on a win; the lose hint replaces them
				// otherwise.
				mHintLoose.Visible = !mIsWin;
				mHint.Visible = mIsWin;
				mHintToolTip.Visible = mIsWin;
				mLotteryUnit.Visible = mIsWin;

				// Only matchmaking PvP lists reward items here; other PvP modes hide the reward
				// label and arrows.
				if (battleResult.battleMode == Battle1.BattleMode.MmPvp && battleResult.addItems != null)
				{
					mReward.Visible = true;
					foreach (InventoryItemDescription item in battleResult.addItems)
					{
						var existed = mRewardItems.FindIndex((SharedTypes.InventoryItemDescription itm) =>
						                                     {
						                                     	return itm.itemId == item.itemId;
						                                     });
						if (existed >= 0)
						{
							mRewardItems[existed].count += item.count;
						}
						else
						{
							mRewardItems.Add(new SharedTypes.InventoryItemDescription(item.itemId, item.count));
						}
					}
					_fillRewards();
				}
				else
				{
					mReward.Visible = false;
					mLeftArrow.Visible = false;
					mRightArrow.Visible = false;
				}
			}
			else
			{
				// Outside PvP only the enemy's dead creatures are listed, and the enemy is always
				// taken from the arena's right-hand side.
				foreach (var armiesStateDesc in battleResult.armiesState)
				{
					if (armiesStateDesc.ownerId != session.playerId)
					{
						if (armiesStateDesc.creatures != null)
						{
							foreach (var creatureDesc in armiesStateDesc.creatures)
							{
								var creature = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
								if (creatureDesc.deadCountForClient > 0)
								{
									creature.initStoreItem(creatureDesc.creatureId, (int)creatureDesc.deadCountForClient, true, true, false);
									mEnemyArmies.setCreature(creature);
								}
							}
						}
					}
				}
				mEnemyArmies.showStacks();
				mEnemyName.Text = arena.arenaForm.GetRightPlayerName();
				mEnemyAvatar.Image = arena.arenaForm.GetRightPlayerFace();

				var level_player = 0ul;
				foreach (var armiesStateDesc in battleResult.armiesState)
				{
					if(armiesStateDesc.ownerId != session.playerId)
					{
						level_player = armiesStateDesc.level;
					}
				}
				mEnemyLevel.Text = Common.TextManager.Singleton.ParseAndFormat("BR_Level", level_player);

				// The enabled and disabled doubled-experience images show only with support,
				// chosen by whether a friend bonus was paid.
				mDoubledExpEnImg.Visible = battleResult.goldReward.friendBonusGold > 0 && hasX2ExpSupport;
				mDoubledExpDisImg.Visible = battleResult.goldReward.friendBonusGold == 0 && hasX2ExpSupport;

				mCreature.Visible = false;

				if (mIsWin)
				{
					// A win with neither reward creatures nor items shows the no-reward image; a
					// loss never shows it.
					if (battleResult.rewardArmyes == null && battleResult.addItems == null)
					{
						mCreature.Visible = false;
						if (mNoRewardImage != null)
							mNoRewardImage.Visible = true;
					}
					else
					{
						if (battleResult.rewardArmyes != null)
							mCreature.Visible = true;
						if (mNoRewardImage != null)
							mNoRewardImage.Visible = false;
					}
				}
				else
				{
					mCreature.Visible = false;
					if (mNoRewardImage != null)
						mNoRewardImage.Visible = false;
				}

				if(battleResult.addItems!=null)
				{
					mReward.Visible = true;
					foreach (InventoryItemDescription item in battleResult.addItems)
					{
						var existed = mRewardItems.FindIndex((SharedTypes.InventoryItemDescription itm) =>
						                                     {
						                                     	return itm.itemId == item.itemId;
						                                     });
						if(existed>=0)
						{
							mRewardItems[existed].count += item.count;
						}
						else
						{
							mRewardItems.Add(new SharedTypes.InventoryItemDescription(item.itemId, item.count));
						}
					}
					_fillRewards();
				}
				else
				{
					mReward.Visible = false;
					mLeftArrow.Visible = false;
					mRightArrow.Visible = false;
				}

				// ------------ creature widget rendering -----------
				int added = 0;
				if (battleResult.rewardArmyes != null)
				{
					foreach (var army in battleResult.rewardArmyes)
					{
						var creatureDescription = DataStructs.ArmyUnit.getDescByCreatureId(army.creature_id);
						if (creatureDescription == null)
						{
							_log.ErrorA("Unknown creature id '{0}' in rewards", army.creature_id);
							return;
						}

						if (added < 3)
						{
							int addedDiv3 = (int)(added / 3);
							int addedMod3 = (int)(added % 3);
							var creature = new UnitInfoWidget(UnitInfoWidget.SizeType.Big);
							int creatureHeight = creature.Height;
							int creatureWidth = creature.Width;

							creature.Position = new Vector(addedMod3 * creatureWidth, addedDiv3 * creatureHeight);
							creature.initStoreItem(creatureDescription.uid, (int)army.count, true, true, true);
							mCreaturesPanel.AddChild(creature);
							added++;
						}
					}
				}

				//Horisontal align widget creature on width
				if (added < 3)
				{
					// Each missing creature shifts the panel 30 units right, so one creature moves
					// it by 60. The shift adds to the current X.
					int delta = (3 - added) * 30;
					mCreaturesPanel.X += delta;
				}

				mStr.Visible = true;
				// ------------ creature widget rendering -----------

				mHint.Visible =
					(battleResult.battleEndType == SharedTypes.BattleEndType.EscapeHero ||
						battleResult.battleEndType == SharedTypes.BattleEndType.LooseHero ||
						battleResult.battleEndType == SharedTypes.BattleEndType.NotActiveHero)
					&& battleResult.fractionReps == null
					&& battleResult.rewardArmyes == null;

				//rating gain.
				if (battleResult.isAsyncPvp)
				{
					string eloStringKey = mIsWin ? "BR_RatingWinToolTip" : "BR_RatingLooseToolTip";
					_ratingHint.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat(eloStringKey, battleResult.deltaEloRating);
					string deltaKey;
					string deltaColorKey;
					if (mIsWin)
					{
						deltaKey = "BR_RatingInc";
						deltaColorKey = (battleResult.deltaEloRating == 0) ? "BR_RatingZeroDeltaColor" : "BR_RatingPositiveDeltaColor";
					}
					else
					{
						deltaKey = "BR_RatingDec";
						deltaColorKey = (battleResult.deltaEloRating == 0) ? "BR_RatingZeroDeltaColor" : "BR_RatingNegtiveDeltaColor";
					}
					_ratingText.Text = Common.TextManager.Singleton.ParseAndFormat(deltaKey,session.ratingsManagerData.getLegion(battleResult.newEloRating),battleResult.newEloRating,deltaColorKey,Math.Abs(battleResult.deltaEloRating));
				}
				else
				{
					_ratingText.DetachSelf();
				}
			}
			//expirience gain.
			foreach (var widget in _rewards.FindWidgets<RichTextWidget>())
			{
				widget.SetActualSize();
			}
			_rewards.Invalidate();
			Audio.SoundManager.Singleton.PlaySound(mIsWin ? "win" : "lose");
			//expirience gain.

			isReady = true;
			if (socialNetworkApi != null)
			{
				string eventType = battleResult.battleEndType.ToString();
				string level_state = session.playerData.description.level.ToString();
				// The statistics payload is a hand-built JSON object; the mode label is PvE, aPvP
				// or PvP, and only rated PvP adds the Rated tag.
				string battleParam = String.Format("{{\"clientId\":{0},\"enemyId\":{1},\"startTime\":{2},\"endTime\":{3},\"eloRating\":{4},\"eloRatingDelta\":{5}}}", battleResult.heroId, battleResult.enemyId, battleResult.startTime, battleResult.endTime, session.playerData.description.pvpHeroInfo.eloRating, battleResult.deltaEloRating);
				socialNetworkApi.SendCustomEventStatisticsJS(eventType, "Fight", battleResult.isPve ? "PvE" : (battleResult.isAsyncPvp ? "aPvP" : "PvP") , battleResult.isRatedPvp ? "Rated" : null, null, level_state, battleParam);
				// The clan event is sent only when clanId differs from UInt64.MaxValue and the
				// clan short name is non-empty.
				if (battleResult.clanId != UInt64.MaxValue && !String.IsNullOrEmpty(battleResult.clanShortName))
				{
					String clanParam = String.Format("{{\"clientId\":{0},\"clanId\":{1},\"clanShortName\":\"{2}\"}}", battleResult.heroId, battleResult.clanId, battleResult.clanShortName);
					socialNetworkApi.SendCustomEventStatisticsJS("ActiveClan", "Clan", null, null, null, null, clanParam);
				}
			}
		}

		/// <summary>
		/// Rebuilds the visible reward page of up to three LootItemWidgets starting at mRewardPos,
		/// replacing any previous children.
		/// </summary>
		private void _fillRewards()
		{
			mRewardsPanel.RemoveAllChilds();
			if (mRewardItems.Count <= 3)
			{
				mLeftArrow.Visible = false;
				mRightArrow.Visible = false;
			}
			var rewards = new List<LootItemWidget>();
			// Items sit side by side, each placed at its index times its own width.
			for (int i = 0; i < Math.Min(3, mRewardItems.Count); i++)
			{
				var reward = new LootItemWidget();
				mRewardsPanel.AddChild(reward);

				int width = reward.Width;
				reward.Position = new Vector(i*width, 0);

				reward.setItem(1, mRewardItems[i + mRewardPos].itemId, false, true, true,
																				mRewardItems[i + mRewardPos].count);
				rewards.Add(reward);
			}

			// A short page is centered by half the width of the missing slots; for 2 items 80 wide
			// the shift is (3-2)*80/2 = 40.
			if(rewards.Count < 3 && rewards.Count > 0)
			{
				int w = (3 - rewards.Count)*rewards[0].Width/2;
				for (int i= 0; i < rewards.Count; i++)
				{
					rewards[i].X += w;
				}
			}
			// Left is enabled past the first item, and right while items remain beyond the three
			// shown; for 5 items at position 1, right is enabled because 4 < 5.
			mLeftArrow.Enabled = mRewardPos > 0;
			mRightArrow.Enabled = mRewardPos + 3 < mRewardItems.Count;
		}

		/// <summary>
		/// Returns from the battle scene: clears isReady, shows the arena's exit, and sets the
		/// session scene state back to Normal.
		/// </summary>
		public void ExitArena()
		{
			isReady = false;
			_mArena.arenaHelper.showExitBattle();
			GameCore.getSession().setSceneState(SceneState.Normal);
		}
	}
}
