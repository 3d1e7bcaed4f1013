/*
 * Guides the player to upgrade one fixed spell: first the spellbook button, then that spell's
 * upgrade control, then the upgrade button in the dialog. Callbacks that arrive outside the
 * expected stage are ignored. After the upgrade a statistic is sent and the script waits, and
 * needStartNewScript then reports true only for one named counter once it is complete.
 */
using System.Linq;
using Common.Logger;
using Logic;

namespace Goto
{
	public class SpellUpgrade : ScriptBase
	{
		private enum Stage
		{
			Unknown,

			WaitShowSpellbook,
			WaitShowUpgradeSpellDialog,
			WaitUpgradeSpell,
			WaitNewScriptRequest,
		}

		public SpellUpgrade( CQuest quest, CQuestStage questStage )
			: base( ScriptType.SpellUpgrade, quest, questStage )
		{

		}

		public static SpellUpgrade create( CQuest quest, CQuestStage questStage )
		{
			return new SpellUpgrade( quest, questStage );
		}

		protected override bool _tryStart()
		{
			_blinkingWidget.beginBlink( _session.location.form.spellbookBlinker );
			_currStage = Stage.WaitShowSpellbook;
			return true;
		}

		public override void onShowSpellbookForm( Gui.SpellbookForm form )
		{
			base.onShowSpellbookForm( form );

			if( _currStage != Stage.WaitShowSpellbook )
				return;

			_blinkingWidget.reset();
			// Takes the first spellbook entry whose scroll id equals the fixed spell id, the same
			// value NodeshopPurchase uses for SpellBuy.
			var spellbookWidget = form.spellbookWidget.spellbookItems.FirstOrDefault( widget => widget.scrollItemId == 1999024094 );
			
			if( spellbookWidget == null )
			{
				_log.Error( "Goto.SpellUpgrade: spell widget did not found, spell id = {0}", 1999024094u );
				stop();
				return;
			}

			_blinkingWidget.beginBlink( spellbookWidget.scrollUpgradeBlinker );
			_currStage = Stage.WaitShowUpgradeSpellDialog;
		}

		public override void onShowUpgradeSpellForm( Gui.UpgradeSpellForm form )
		{
			base.onShowUpgradeSpellForm( form );

			if( _currStage != Stage.WaitShowUpgradeSpellDialog )
				return;

			_blinkingWidget.reset();
			_blinkingWidget.beginBlink( form.upgradeBlinker );
			_currStage = Stage.WaitUpgradeSpell;
		}

		public override void onUpgradeSpell()
		{
			base.onUpgradeSpell();

			if( _currStage != Stage.WaitUpgradeSpell )
				return;

			_blinkingWidget.reset();
			_sendStatistic( false );
			// The script does not stop here, so it can still answer needStartNewScript from this
			// stage.
			_currStage = Stage.WaitNewScriptRequest;
		}

		public override bool needStartNewScript( CCounter counter )
		{
			_log.Error( "SpellUpgrade.needStartNewScript {0}", counter.name );
			// True only when all three hold: the upgrade is done, the counter name matches exactly
			// and the counter is complete; every call is logged, whatever the result.
			return _currStage == Stage.WaitNewScriptRequest && counter.name == "param_13_0_6" && counter.isCounterComplete();
		}

		protected override void _onStop()
		{
			_currStage = Stage.Unknown;
		}

		private Stage _currStage;

		private static readonly Logger _log = Logger.get( typeof( SpellUpgrade ) );
	}
}
