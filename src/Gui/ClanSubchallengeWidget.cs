/*
 * Card for one subchallenge of the current clan challenge: minimum rating, localized description,
 * three award slots, a status line and action buttons. Setting subchallenge invalidates data;
 * OnUpdateData then finds the player's progress for it in the clan's challenge progress and
 * derives a display state from that progress and whether the challenge has ended. Buttons and
 * status text are chosen from that state. The start button checks entry conditions through
 * ClanChallengeHelper and either sends a start-battle request or opens a message form naming the
 * failed condition. OnUpdate keeps the start button disabled while Helper reports time remaining.
 */
namespace Gui
{

using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Logic;
using SharedTypes;
using UnityEngine;

public sealed class ClanSubchallengeWidget : CustomWidget
{
	public const string TypeName = "ClanSubchallengeWidget";

	public ClanSubchallengeWidget()
	{
		Reset();
	}

	public ClanPvPChallenge.Subchallenge subchallenge
	{
		get { return _subchallenge; }
		set
		{
			_subchallenge = value;
			InvalidateData();
		}
	}

	public override string GetTypeName()
	{
		return TypeName;
	}

	public override void OnAddedToParent()
	{
		base.OnAddedToParent();

		// Language is read once on attach and used by _updateDescription to pick the matching
		// description.
		_playerLanguage = GameCore.getSession().playerData.description.defaultLanguage;

		_btnStartChallenge.Listener += _btnStartChallengeClick;
		_btnShowResult.Listener += _btnShowResultClick;
		// The progress button shares the results handler, so both open the same results form.
		_btnShowProgress.Listener += _btnShowResultClick;
	}

	private void _btnStartChallengeClick( ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
	{
		if( theEvent == ButtonEvent.Click)
		{
			uint resultDesc;

			var crrChallenge = ClanChallengeWidget.lastChallenge;
			// With no subchallenge the Unknown index is used for both the check and the request.
			var subchallengeId = this.subchallenge == null ? ClanPvPChallenge.Subchallenge.IndexNumber.Unknown : subchallenge.currIndex;
			SharedTypes.TryJoinPvPPoolResult.JoinPoolResult joinResult;
			uint clanLevel = 0;

			if( GameCore.getSession() != null)
			{
				// Clan level comes from the clan's points through the level table; it stays 0 if
				// there is no session.
				clanLevel = GameCore.getSession().baseCoefficients.clanLevelTable.getLevelByPoints( GameCore.getSession().playerData.clanDescription.points);
			}

			uint insufficLeadsPercent;
			// Besides the pass/fail result, the check fills joinResult with the reason, resultDesc
			// with a unit id used in unit messages, and a percent used by two of the messages.
			var res = ClanChallengeHelper.checkConditionStartSubchallenge( crrChallenge, subchallengeId, GameCore.getSession().playerData.description, clanLevel, out joinResult, out resultDesc, out insufficLeadsPercent);
			if( res)
			{
				// With no current challenge the id is sent as uint.MaxValue (-1 as uint).
				GameCore.getSession().sendStartBattleClanPve(
						( crrChallenge == null ? uint.MaxValue : crrChallenge._id),
						subchallengeId
						,false
					);
			}
			else
			{
				object[] formater = null;
				// The unit name is looked up from the text key army_unit_<id>_name for every
				// failure, even for reasons whose message does not use it.
				var unitsName = Common.TextManager.Singleton.GetText(String.Format("army_unit_{0}_name", resultDesc.ToString()));
				// Each failure reason maps to a message key plus arguments; an unlisted reason
				// only logs a warning and leaves formater null, so no form is shown.
				switch( joinResult)
				{
				case SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.RatingLessAllowable:
					formater = new [] { "CCMF_RatingLessAllowable"};
					break;
				case SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.FoundNotAvailableUnits:
					formater = new[] { "CCMF_FoundNotAvailableUnits", unitsName };
					break;
				case SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.NotFoundNecessaryUnits:
					formater = new[] { "CCMF_NotFoundNecessaryUnits", unitsName };
					break;
				case SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.InsufficientLeadershipPercent:
					formater = new object[] { "CCMF_InsufficientLeadershipPercent", unitsName, insufficLeadsPercent };
					break;
				case SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.RatingAboveAllowable:
					formater = new[] { "CCMF_RatingAboveAllowable" };
					break;
				case SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.ClanLevelLessAllowable:
					formater = new[] { "CCMF_ClanLevelLessAllowable" };
					break;
				case SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.ClanLevelAboveAllowable:
					formater = new[] { "CCMF_ClanLevelAboveAllowable" };
					break;
				case SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.PlayerLevelLessAllowable:
					formater = new[] { "CCMF_PlayerLevelLessAllowable" };
					break;
				case SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.PlayerLevelAboveAllowable:
					formater = new[] { "CCMF_PlayerLevelAboveAllowable" };
					break;
				case SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.InsufficientStack:
					formater = new object[] { "CCMF_InsufficientStack", unitsName, insufficLeadsPercent };
					break;
				case SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.InsufficientUnitLevel:
					// The unit is searched in necessaryUnits first and then in availableUnits; its
					// minimum upgrade level is shown, or "N/A" if neither list has it.
					var unit = (subchallenge.necessaryUnits != null ? subchallenge.necessaryUnits.FirstOrDefault( x => x.unitId == resultDesc) : null) ??
										(subchallenge.availableUnits != null ? subchallenge.availableUnits.FirstOrDefault( x => x.unitId == resultDesc) : null);
					formater = new[] { "CCMF_InsufficientUnitLevel", unitsName, (unit != null) ? unit.minUpgradeLevel.ToString() : "N/A"};
					break;
				default:
					UnityEngine.Debug.LogWarning("POOL RESULT::: " + joinResult);
					break;
				}

				if(formater != null)
				{
					var mf = ClanChallengeMessageForm.show();
					mf.setMessage(formater);
				}
			}
		}
	}

	private void _btnShowResultClick( ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
	{
		if( theEvent == ButtonEvent.Click)
		{
			// Passes the player's wins from the current progress, or null when there is none.
			ClanSubchallengeResultsForm.show( _progress == null ? null : _progress.playerWins);
		}
	}

	public override void OnUpdate( float theDelta)
	{
		base.OnUpdate( theDelta);
		// The timer check runs only while the start button is shown, that is, in the Available
		// state.
		if( _btnStartChallenge.Visible)
		{
			var rating = Helper.getTimeRemainToAccessRaitingAsyncPvp(GameCore.getSession(), false);
			// While at least one second remains, the button is disabled and its tooltip shows the
			// rounded time; at zero the tooltip is cleared once, and the IsNullOrEmpty check skips
			// clearing it again every frame.
			if(rating.TotalSeconds >= 1)
			{
				_btnStartChallenge.Enabled = false;
				_btnStartChallenge.ToolTip.TextId = "AS_StartBattlePVPTip_Locked";
				_btnStartChallenge.ToolTip.Format(TimeFormat.round(rating));
			}
			else
			{
				_btnStartChallenge.Enabled = true;
				if(!string.IsNullOrEmpty(_btnStartChallenge.ToolTip.TextId))
				{
					_btnStartChallenge.ToolTip.TextId = string.Empty;
					_btnStartChallenge.ToolTip.Format(new object[] {});
				}
			}
		}
	}

	public override void OnUpdateData()
	{
		base.OnUpdateData();

		// Progress is refreshed first because _currentState, which _updateButton and _updateStatus
		// read, is derived from _progress.
		_refreshProgress();

		if( subchallenge == null)
		{
			_minPlayerRating.Format( "N/A");
		}
		else
		{
			var colVal = TextManager.Singleton.ParseAndFormat( "CCW_RatingGoodColor");
			var session = GameCore.getSession();
			if( session != null)
			{
				// The required rating is shown in the bad color only when the player's elo is
				// strictly below it; the icon comes from the legion for the required rating.
				if( session.playerData.description.pvpHeroInfo.eloRating < subchallenge.eloRating)
				{
					colVal = TextManager.Singleton.ParseAndFormat( "CCW_RatingBadColor");
				}
				_minPlayerRating.Format(
					TextManager.Singleton.ParseAndFormat( "CCW_RatingIcon", session.ratingsManagerData.getLegion( subchallenge.eloRating)),
					colVal +
					subchallenge.eloRating.ToString());
			}
		}

		_updateDescription();
		_updateAwards();

		_updateButton();

		_updateStatus();
	}

	private void _refreshProgress()
	{
		if( subchallenge == null)
		{
			_progress = null;
		}
		else
		{
			var session = GameCore.getSession();
			var clDescr = session.playerData.clanDescription;
			var clProgress = clDescr == null ? null : clDescr.challengeProgress;
			// Progress is used only when its id matches the current lastChallenge; progress for
			// another challenge gives null, which the state treats as Locked.
			if( clProgress == null || clProgress.id != ClanChallengeWidget.lastChallenge._id)
				_progress = null;
			else
				_progress = clProgress.getSubchallenge( subchallenge.currIndex);
		}
	}

	private void _updateDescription()
	{
		// The description must match the player's language exactly; with no match "N/A" is shown.
		var descr = subchallenge == null || subchallenge.descriptions == null ?
					null :
					subchallenge.descriptions.Find( ( ClanPvPChallenge.Subchallenge.Description desc) => desc.language == _playerLanguage);

		_description.Format( descr == null ? "N/A" : descr.description);
	}

	private void _updateAwards()
	{
		if( subchallenge == null)
		{
			_setAward( _bronzeAward, null);
			_setAward( _silverAward, null);
			_setAward( _goldAward, null);
		}
		else
		{
			_setAward( _bronzeAward, subchallenge.bronzeAward);
			_setAward( _silverAward, subchallenge.silverAward);
			_setAward( _goldAward, subchallenge.goldAward);
		}
	}

	private void _setAward( ClanChallengeAwardWidget itemSlot, IEnumerable<ClanPvPChallenge.Subchallenge.AwardDescription> award)
	{
		// Only the first entry of each award tier is shown; an empty or null tier sets item id
		// uint.MaxValue with count 0.
		var reward = award == null ? null : award.FirstOrDefault();
		if( reward == null)
		{
			itemSlot.setBaseItemId( uint.MaxValue, 0);
		}
		else
		{
			itemSlot.setBaseItemId( reward.itemId, reward.count);
		}
	}

	private void _updateButton()
	{
		// All four buttons are hidden first, so only the ones for the current state end up
		// visible.
		_btnStartChallenge.Visible = false;
		_btnShowResult.Visible = false;
		_btnShowProgress.Visible = false;
		_btnDisabled.Visible = false;

		switch( _currentState)
		{
		case State.Available:
			_btnStartChallenge.Visible = true;
			_btnShowProgress.Visible = true;
			break;
		case State.ShowResults:
			_btnShowResult.Visible = true;
			break;
		case State.Locked:
			_btnDisabled.Text = TextManager.Singleton.ParseAndFormat( "CCW_Unavailable");
			_btnDisabled.Visible = true;
			break;
		case State.DidNotParticipate:
			_btnDisabled.Text = TextManager.Singleton.ParseAndFormat( "CCW_DidNotParticipate");
			_btnDisabled.Visible = true;
			break;
		}
	}

	private void _updateStatus()
	{
		switch( _currentState)
		{
		case State.Available:
			// Shows wins so far against the subchallenge's target win count; missing progress
			// counts as 0 wins.
			_status.Format( "CCW_StatusWins", _progress == null ? 0 : _progress.countAllWins(), subchallenge.win);
			break;
		case State.ShowResults:
			_status.Format( "CCW_StatusDone");
			break;
		case State.Locked:
		case State.DidNotParticipate:
			_status.Format( "CCW_StatusWait");
			break;
		}
	}

	private ClanPvPChallenge.Subchallenge _subchallenge;
	private ClanDescription.ChallengeProgress.Subchallenge _progress;
	private string _playerLanguage;

	[BindWidget( "minPlayerRating")] private readonly RichTextWidget _minPlayerRating;
	[BindWidget( "description")] private readonly RichTextWidget _description;
	[BindWidget( "bronzeAward")] private readonly ClanChallengeAwardWidget _bronzeAward;
	[BindWidget( "silverAward")] private readonly ClanChallengeAwardWidget _silverAward;
	[BindWidget( "goldAward")] private readonly ClanChallengeAwardWidget _goldAward;

	[BindWidget( "btnStartChallenge")] private readonly ButtonExWidget _btnStartChallenge;
	[BindWidget( "btnShowResult")] private readonly ButtonExWidget _btnShowResult;
	[BindWidget( "btnShowProgress")] private readonly ButtonExWidget _btnShowProgress;
	[BindWidget( "btnDisabled")] private readonly ButtonExWidget _btnDisabled;
	[BindWidget( "status")] private readonly RichTextWidget _status;

	/// <summary>
	/// No progress gives Locked. Progress Locked gives DidNotParticipate if the challenge ended,
	/// else Locked. Available gives Available while running; after the end it gives ShowResults if
	/// there is any win, else DidNotParticipate. Finished gives ShowResults. Other values stay
	/// Locked.
	/// </summary>
	private State _currentState
	{
		get
		{
			var retVal = State.Locked;
			if( _progress == null)
				return retVal;

			switch( _progress.state)
			{
			case ClanDescription.ChallengeProgress.Subchallenge.State.Locked:
				retVal = ClanChallengeWidget.challengeEnded( ClanChallengeWidget.lastChallenge) ? State.DidNotParticipate : State.Locked;
				break;
			case ClanDescription.ChallengeProgress.Subchallenge.State.Available:
				if( ClanChallengeWidget.challengeEnded( ClanChallengeWidget.lastChallenge))
				{
					retVal = _progress.countAllWins() == 0 ? State.DidNotParticipate : State.ShowResults;
				}
				else
				{
					retVal = State.Available;
				}
				break;
			case ClanDescription.ChallengeProgress.Subchallenge.State.Finished:
				retVal = State.ShowResults;
				break;
			}

			return retVal;
		}
	}

	private enum State
	{
		Locked,
		Available,
		ShowResults,
		DidNotParticipate
	}
}
}
