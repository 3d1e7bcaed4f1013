/*
 * Shows the current clan challenge as a countdown to its end plus up to three subchallenges handed
 * to child widgets. The challenge data sits in static fields, so it can be set while no widget is
 * attached. Setting lastChallenge creates clan progress if needed and asks the attached instance,
 * tracked in _instance between OnAddedToParent and OnRemovedFromParent, to refresh. Each frame
 * OnUpdate moves nextChallenge into lastChallenge once it has started, redraws the countdown, and
 * pushes the subchallenges again when the challenge passes its end. Start and end are compared as
 * unix times against the session's server time.
 */
namespace Gui
{

using System;
using System.Linq;
using Common;
using SharedTypes;
using ZENRAVIA.Server.Times;

public sealed class ClanChallengeWidget : CustomWidget
{
	public const string TypeName = "ClanChallengeWidget";

	public ClanChallengeWidget()
	{
		Reset();
	}

	/// <summary>
	/// The setter stores the challenge, then builds clan progress and invalidates the attached
	/// widget; writing _lastChallenge directly skips both steps.
	/// </summary>
	public static ClanPvPChallenge lastChallenge
	{
		get { return _lastChallenge; }
		set
		{
			_lastChallenge = value;
			_invalidateChallengeData();
		}
	}

	/// <summary>
	/// Queued challenge; makeNextChallengeLastIfNextStarted moves it into _lastChallenge once its
	/// startTime is reached. Null means nothing is queued.
	/// </summary>
	public static ClanPvPChallenge nextChallenge = null;

	public override string GetTypeName()
	{
		return TypeName;
	}

	public override void OnUpdate( float theDelta )
	{
		base.OnUpdate( theDelta );

		// Promotion runs before the countdown, so a challenge that has just started is shown in
		// the same frame.
		makeNextChallengeLastIfNextStarted();

		_updateRemainingTime();
		// _challengeIsActive still holds the previous frame's value here, so the parts are pushed
		// again only on the frame where an active challenge passes its end time.
		if( _challengeIsActive && challengeEnded( lastChallenge))
			_updateChallengeParts();

		_challengeIsActive = _challengeStarted( lastChallenge ) && !challengeEnded( lastChallenge );
	}

	public override void OnUpdateData()
	{
		base.OnUpdateData();

		_updateRemainingTime();
		_updateChallengeParts();
	}

	public override void OnAddedToParent()
	{
		base.OnAddedToParent();
		_instance = this;
	}

	public override void OnRemovedFromParent()
	{
		base.OnRemovedFromParent();
		_instance = null;
	}

	private static bool _challengeStarted( ClanPvPChallenge challenge)
	{
		// A null challenge counts as not started; the start is inclusive, so startTime equal to
		// the current unix server time counts as started.
		return challenge != null && challenge.startTime <= TimeManager.convertDateTimeToUnixTime( GameCore.getSession().serverTime );
	}

	public static bool challengeEnded( ClanPvPChallenge challenge)
	{
		// A null challenge counts as ended, so with no challenge every caller sees the ended
		// state.
		return challenge == null || challenge.endTime <= TimeManager.convertDateTimeToUnixTime( GameCore.getSession().serverTime );
	}

	private static void _generateChallengeProgress( bool force)
	{
		var crrSession = GameCore.getSession();
		var clanDescr = crrSession.playerData.clanDescription;
		if( clanDescr != null && _challengeStarted( lastChallenge))
		{
			// Progress is rebuilt when forced, when none exists, or when it belongs to another
			// challenge id; nothing happens without a clan description or before the challenge
			// starts.
			if( force || clanDescr.challengeProgress == null || clanDescr.challengeProgress.id != lastChallenge._id)
			{
				clanDescr.challengeProgress = ClanDescription.ChallengeProgress.create( lastChallenge);
			}
		}
	}

	private static void _invalidateChallengeData()
	{
		_generateChallengeProgress( false);
		if( _instance != null)
			_instance.InvalidateData();
	}

	public static void makeNextChallengeLastIfNextStarted()
	{
		if( _challengeStarted(nextChallenge))
		{
			// Writes the backing field and forces new progress, so a newly started challenge
			// always gets fresh progress; the unforced pass in _invalidateChallengeData then keeps
			// it because the ids match.
			_lastChallenge = nextChallenge;
			nextChallenge = null;

			_generateChallengeProgress(true);

			_invalidateChallengeData();
		}
	}

	private void _updateRemainingTime()
	{
		if( lastChallenge == null)
		{
			_remainingTime.Text = TextManager.Singleton.ParseAndFormat("CCW_ChallengeFinished");
		}
		else
		{
			// Remaining time is the end time as a DateTime minus the server time, giving a
			// TimeSpan.
			var remainingTime = TimeManager.getDateTimeFromUnixTime( lastChallenge.endTime) - GameCore.getSession().serverTime;
			if( remainingTime <= TimeSpan.Zero)
			{
				_remainingTime.Text = TextManager.Singleton.ParseAndFormat("CCW_ChallengeFinished");
			}
			else
			{
				var time = string.Empty;
				var needAddSeparator = false;
				// Once a larger unit is written, every smaller unit follows even when zero: 1 day
				// 0 h 5 min gives "1 0 5" with unit texts, 2 h 0 min gives "2 0". Seconds are
				// never shown, so under a minute yields an empty time string.
				if( remainingTime.Days > 0)
				{
					time += remainingTime.Days.ToString() + TextManager.Singleton.ParseAndFormat("CCW_TimeDays");
					needAddSeparator = true;
				}
				if( remainingTime.Hours > 0 || needAddSeparator)
				{
					if( needAddSeparator)
						time += " ";
					time += remainingTime.Hours.ToString() + TextManager.Singleton.ParseAndFormat("CCW_TimeHours");
					needAddSeparator = true;
				}
				if( remainingTime.Minutes > 0 || needAddSeparator)
				{
					if( needAddSeparator)
						time += " ";
					time += remainingTime.Minutes.ToString() + TextManager.Singleton.ParseAndFormat("CCW_TimeMinutes");
					needAddSeparator = true;
				}

				_remainingTime.Text = TextManager.Singleton.ParseAndFormat( "CCW_RemainingTime", time);
			}
		}
	}

	private void _updateChallengeParts()
	{
		if( lastChallenge == null || lastChallenge.subchallenges == null)
		{
			_leftChallenge.subchallenge = null;
			_centerChallenge.subchallenge = null;
			_rightChallenge.subchallenge = null;
		}
		else
		{
			// The first three subchallenges by position go left, center and right; missing ones
			// become null and any beyond three are not shown.
			_leftChallenge.subchallenge = lastChallenge.subchallenges.FirstOrDefault();
			_centerChallenge.subchallenge = lastChallenge.subchallenges.Skip( 1).FirstOrDefault();
			_rightChallenge.subchallenge = lastChallenge.subchallenges.Skip( 2).FirstOrDefault();
		}
	}

	[BindWidget( "remainingTime")] private readonly RichTextWidget _remainingTime;
	[BindWidget( "leftChallenge")] private readonly ClanSubchallengeWidget _leftChallenge;
	[BindWidget( "centerChallenge")] private readonly ClanSubchallengeWidget _centerChallenge;
	[BindWidget( "rightChallenge")] private readonly ClanSubchallengeWidget _rightChallenge;

	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get( typeof( ClanChallengeWidget));
	/// <summary>
	/// Set only while a widget is attached; static methods use it to invalidate the visible widget.
	/// </summary>
	private static ClanChallengeWidget _instance = null;
	private static ClanPvPChallenge _lastChallenge = null;
	/// <summary>
	/// Per-instance flag of whether lastChallenge was running on the previous frame.
	/// </summary>
	private bool _challengeIsActive = false;
}

}
