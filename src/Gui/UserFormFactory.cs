/*
 * Maps form type names to new form instances behind the IFactory interface. CreateForm first tries
 * an exact-match switch over constant names. In its default branch it then runs a chain of checks
 * in order, so the first check that accepts a name decides the class. Several checks defer to a
 * form class's own isSupportedForm and pass the name into its constructor, so one class can serve
 * more than one name. Names that nothing accepts give null, and CreateWidget gives null for every
 * input, so this factory produces forms only.
 */
using UnityEngine;

namespace Gui
{
	public class UserFormFactory : IFactory
	{
		/// <summary>
		/// Holds no state, so this one shared instance can serve every caller.
		/// </summary>
		public static readonly UserFormFactory Singleton = new UserFormFactory();
		
		/// <summary>
		/// Ignores both arguments and returns null for any type name, so this factory builds no
		/// widget type.
		/// </summary>
		public Gui.Widget CreateWidget(string theTypeName, string theAlias)
		{
            return null;
		}
		
		/// <summary>
		/// theAlias is never read; only theTypeName picks the class. Matching is exact and
		/// case-sensitive, except for the MigrationGameCenter prefix check near the end. Each call
		/// builds a new instance, so callers get a fresh form every time rather than a cached one.
		/// </summary>
		public Gui.Form CreateForm(string theTypeName, string theAlias)
		{
            // Case labels must be compile-time constants, so only string literals or const fields
            // can appear here. The compiler rejects duplicate labels, so each name in this switch
            // maps to exactly one class. A null theTypeName matches no case and falls to default.
            switch (theTypeName)
            {
                case "ClanMessageForm": return new ClanMessageForm();
                case "AvocadoAppRating": return new AvocadoAppRatingForm();
                case "TextEventForm": return new TextEventForm();
                case "HelpRaidForm": return new HelpRaidForm();
                case "CaptchaForm": return new CaptchaForm();
                case "MinishopGoodsForRealForm": return new MinishopGoodsForRealForm();
                case "GameMoneyMinishopForm": return new GameMoneyMinishopForm();
                case "StaminaMinishopForm": return new StaminaMinishopForm();
                case "TacticBookMinishopForm": return new TacticBookMinishopForm();
                case "LicenseMinishopForm": return new LicenseMinishopForm();
                case "InventoryForm": return new InventoryForm();
                case "BoosterForm": return new BoosterForm();
                case "LotteryBoxForm": return new LotteryBoxForm();
                case "RoyalSupportForm": return new RoyalSupportForm();
                case "LevelUpForm": return new LevelUpForm();
                case "InfoMessageForm": return new InfoMessageForm();
                case "DailyRewardForm": return new DailyRewardForm();
                case "SeekingRatedMatchForm": return new SeekingRatedMatchForm();
                case "StartBattleTimerForm": return new StartBattleTimerForm();
                case "MailForm": return new MailForm();
                case "InviteFriendForm": return new InviteFriendForm();
                case "DungeonFriendsForm": return new DungeonFriendsForm();
                case "WorkshopForm": return new WorkshopForm();
                case "CrystalMinishopForm": return new CrystalMinishopForm();
                case "RateusMessageForm": return new RateusMessageForm();
                case "LoginForm": return new LoginForm();
                case "EulaForm": return new EulaForm();
                case "ArmyInfoForm": return new ArmyInfoForm();
                case "SpecialOfferForm": return new SpecialOfferForm();
                case "PersonalOfferForm": return new PersonalOfferForm();
                case "ClanChallengeMessageForm": return new ClanChallengeMessageForm();
                case "NodeShopForm": return new NodeShopForm();
                // WaitingForm.TypeName is the const "waiting_form", so that is the string matched
                // here, not the class name.
                case WaitingForm.TypeName: return new WaitingForm();
                case "DisconnectDialogForm": return new DisconnectDialogForm();
                case "RedBrilliantForm": return new RedBrilliantForm();
                case "ClanEditForm": return new ClanEditForm();
                case "ClanInfoForm": return new ClanInfoForm();
                case "ClanSettingsForm": return new ClanSettingsForm();

                // These two keys are lower-case and underscore-separated rather than class names;
                // the caller must pass these exact strings, not the names of the classes they
                // create.
                case "premium_license_shop_special": return new PremiumLicenseShopSpecialForm();
                case "premium_license_shop": return new PremiumLicenseShopForm();

                // Names the switch did not match are tested here one by one, top to bottom. Unlike
                // switch labels, these checks may overlap, and the earliest accepting check wins,
                // so moving a check can change which class a shared name produces.
                default:
                {
                    // PackOpen decides which names it accepts and receives the name in its
                    // constructor. Because it is tested first, any name it accepts never reaches
                    // the checks below.
                    if (PackOpen.isSupportedForm(theTypeName))
                        return new PackOpen(theTypeName);

					if (theTypeName == "TestForm")
		                return new TestForm();

                    if (theTypeName == TestScrollForm.TypeName)
                        return new TestScrollForm();

                    if (theTypeName == "TestPanel")
                        return new TestPanel();

                    if (theTypeName == TestPanelForm.TypeName)
                        return new TestPanelForm();

                    if (theTypeName == "TestChatForm")
                        return new TestChatForm();

                    if (theTypeName == "TestListViewForm")
                        return new TestListViewForm();

                    if (theTypeName == "TestAudioForm")
                        return new TestAudioForm();

                    if (theTypeName == "TestParticleEmitterForm")
                        return new TestParticleEmitterForm();

                    if (theTypeName == UnitFullInfoForm.TypeName)
                        return new UnitFullInfoForm();

                    if (theTypeName == UnitInfoTooltipForm.TypeName)
                        return new UnitInfoTooltipForm();

                    if (theTypeName == "UnitInfoSmallTooltipForm")
                        return new UnitInfoSmallTooltipForm();

                    if (theTypeName == "UnitInfoPreDmgTooltipForm")
                        return new UnitInfoPreDmgTooltipForm();

                    if (theTypeName == PawnInfoTooltipForm.TypeName)
                        return new PawnInfoTooltipForm();

                    if (theTypeName == "InviteRequestForm")
                        return new InviteRequestForm();

                    if (theTypeName == "ArenaForm")
                        return new ArenaForm();

                    // BattleResultForm, like PackOpen, is chosen by its own isSupportedForm and
                    // keeps the requested name, so one class can stand behind several type names.
                    if (BattleResultForm.isSupportedForm(theTypeName))
                        return new BattleResultForm(theTypeName);

                    if (theTypeName == "TestWidgetForm")
                        return new TestWidgetForm();

                    if (theTypeName == "BuyForm")
                        return new BuyForm();

                    if (theTypeName == "AdventurePanel")
                        return new AdventurePanel();

                    if (theTypeName == "LoadingForm")
                        return new LoadingForm();

                    if (theTypeName == "SimpleMessageBox")
                        return new SimpleMessageBox();

                    if (theTypeName == "ActorDialogForm")
                        return new ActorDialogForm();

                    if (theTypeName == "QuestJournalForm")
                        return new QuestJournalForm();

                    if (theTypeName == "SpellbookForm")
                        return new SpellbookForm();

                    if (theTypeName == "BuyingByCrystalForm")
                        return new BuyingByCrystalForm();

                    if (theTypeName == "FBActivateForm")
                        return new FBActivateForm();

                    if (theTypeName == "FBSelectAccountForm")
                        return new FBSelectAccountForm();

                    if (theTypeName == "FBSureAccountForm")
                        return new FBSureAccountForm();

                    if (theTypeName == "MovingRunesForm")
                        return new MovingRunesForm();

                    if (theTypeName == "ArmySelectorForm")
                        return new ArmySelectorForm();

                    if (theTypeName == "ArmyManagerForm")
                        return new ArmyManagerForm();

                    if (theTypeName == "GarrisonArmyInfoForm")
                        return new GarrisonArmyInfoForm();

                    if (theTypeName == "UnitCountForm")
                        return new UnitCountForm();

                    if (theTypeName == "StartingBattleForm")
                        return new StartingBattleForm();

                    if (theTypeName == WaitingPvPBattleForm.TypeName)
                        return new WaitingPvPBattleForm();

                    if (theTypeName == "PremiumShopForm")
                        return new PremiumShopForm();

                    if(theTypeName == WaitingLoadBattleForm.TypeName)
                        return new WaitingLoadBattleForm();

                    if (theTypeName == "PatrolModeStartForm")
                        return new PatrolModeStartForm();

                    if (theTypeName == "PatrolModeProcessForm")
                        return new PatrolModeProcessForm();

                    if (theTypeName == "TestFullScreenForm")
                        return new TestFullScreenForm();

                    if (theTypeName == "TutorialToolTipForm")
                        return new TutorialToolTipForm();

                    if (theTypeName == "TutorialBlockerForm")
                        return new TutorialBlockerForm();

                    if (theTypeName == "TutorialArrowForm")
                        return new TutorialArrowForm();

                    if (theTypeName == "TutorialBigForm")
                        return new TutorialBigForm();

                    if (theTypeName == "TutorialDescriptionForm")
                        return new TutorialDescriptionForm();

                    if (theTypeName == "BlockerForm")
                        return new BlockerForm();

                    if (theTypeName == "UpgradeSpellForm")
                        return new UpgradeSpellForm();

                    if (theTypeName == "AwardDialog")
                        return new AwardDialog();

                    // ValorMedalForm accepts "ValorMedalFormSmall" and "ValorMedalFormLarge", and
                    // the name passed in sets the form's mode; for example "ValorMedalFormLarge"
                    // gives Mode.Large with six reward slots.
                    if (ValorMedalForm.isSupportedForm(theTypeName))
                        return new ValorMedalForm(theTypeName);

                    // Same pattern: Invite50FriendsForm's own check decides, and the name is
                    // handed to its constructor.
                    if (Invite50FriendsForm.isSupportedForm(theTypeName))
                        return new Invite50FriendsForm(theTypeName);

                    if (theTypeName == "UpgradeCreatureForm")
                        return new UpgradeCreatureForm();

                    if (theTypeName == "RollCrownForm_test")
                        return new RollCrownForm_test();

					// A prefix match: the bare prefix, or the prefix followed by any suffix,
					// yields a MigrationGameCenter, and the suffix is not passed on. As the last
					// check, it only sees names that every earlier check rejected.
					if (theTypeName.StartsWith("MigrationGameCenter"))
					{
						return new MigrationGameCenter();
					}

                    // Reaching here means no case or check accepted the name; break leaves the
                    // switch and the method falls through to return null.
                    break;
                }
            
			}			
			// Null is the not-found result, so callers receive it for any unrecognized name rather
			// than an exception.
			return null;
		}
	}
}
