/*
 * Fans every statistics call out to a list of providers, so game code reports through a single
 * IStatisticProvider while each registered backend, such as the Firebase provider, receives the
 * same call. Providers are created by AddProvider and then invoked in registration order by every
 * forwarding method. With no providers registered, every call does nothing. Nothing catches
 * exceptions, so a provider that throws stops the remaining providers from getting that call, and
 * the exception reaches the caller.
 */
using System;
using System.Collections.Generic;
using Common.Statistics.Helpers;

public class StatisticProviderAggregator : Common.Statistics.IStatisticProvider
{
    /// <summary>
    /// Registration order is call order. Adding a provider from inside a forwarded call changes the
    /// list during that call's foreach, and the enumerator then throws InvalidOperationException.
    /// </summary>
    private readonly List<Common.Statistics.IStatisticProvider> _providers = new List<Common.Statistics.IStatisticProvider>();

    /// <summary>
    /// Creates each provider with its parameterless constructor; registering the same type twice
    /// makes two instances, and every call then reaches both.
    /// </summary>
    public void AddProvider<T>() where T : Common.Statistics.IStatisticProvider, new()
    {
        _providers.Add(new T());
    }

    /// <summary>
    /// The getter returns String.Empty whatever was set. The setter copies the value only to
    /// providers already registered, so a provider added later keeps its own value.
    /// </summary>
    public String SocialNetworkUserId
    {
        get
        {
            return String.Empty;
        }
        set
        {
            foreach (var provider in _providers)
            {
                provider.SocialNetworkUserId = value;
            }
        }
    }

    /// <summary>
    /// Each provider decides what a player-stats report means; the Firebase provider only refreshes
    /// its user properties and sends no event.
    /// </summary>
    public void ReportPlayerStats()
    {
        foreach (var provider in _providers)
        {
            provider.ReportPlayerStats();
        }
    }

    public void CompletedTutorial()
    {
        foreach (var provider in _providers)
        {
            provider.CompletedTutorial();
        }
    }

    public void AchievedLevel(uint level)
    {
        foreach (var provider in _providers)
        {
            provider.AchievedLevel(level);
        }
    }

    /// <summary>
    /// The default of 5 applies only to callers holding the aggregator type. Callers going through
    /// the interface get that interface's default, if it has one, because C# binds optional values
    /// to the static type.
    /// </summary>
    public void Rated(float rating, uint maxRating = 5)
    {
        foreach (var provider in _providers)
        {
            provider.Rated(rating, maxRating);
        }
    }

    public void ReportBattleStarted(BattleStartedEventData data)
    {
        foreach (var provider in _providers)
        {
            provider.ReportBattleStarted(data);
        }
    }

    public void ReportActionStarted(BattleActionStartData data)
    {
        foreach (var provider in _providers)
        {
            provider.ReportActionStarted(data);
        }
    }

    public void ReportBattleAction(BattleActionData data)
    {
        foreach (var provider in _providers)
        {
            provider.ReportBattleAction(data);
        }
    }

    public void ReportBattleCompleted(BattleEndEventData data)
    {
        foreach (var provider in _providers)
        {
            provider.ReportBattleCompleted(data);
        }
    }

    public void ReportBattleVictory(BattleEndEventData data)
    {
        foreach (var provider in _providers)
        {
            provider.ReportBattleVictory(data);
        }
    }

    public void ReportBattleDefeat(BattleEndEventData data)
    {
        foreach (var provider in _providers)
        {
            provider.ReportBattleDefeat(data);
        }
    }

    public void ReportPlayerStatsInited()
    {
        foreach (var provider in _providers)
        {
            provider.ReportPlayerStatsInited();
        }
    }

    public void ReportMapShown(string levelName)
    {
        foreach (var provider in _providers)
        {
            provider.ReportMapShown(levelName);
        }
    }

    public void ReportNodeSelected(uint nodeId)
    {
        foreach (var provider in _providers)
        {
            provider.ReportNodeSelected(nodeId);
        }
    }

    #region Hero movement
    public void ReportTravelStarted(uint startNodeId, uint finishNodeId)
    {
        foreach (var provider in _providers)
        {
            provider.ReportTravelStarted(startNodeId, finishNodeId);
        }
    }

    public void ReportTravelFinished(uint startNodeId, uint finishNodeId, int travelTime)
    {
        foreach (var provider in _providers)
        {
            provider.ReportTravelFinished(startNodeId, finishNodeId, travelTime);
        }
    }
    #endregion

    #region Selection + windows
    /// <summary>
    /// battleType defaults to null here as well; the Firebase provider sends a null as an
    /// empty-string parameter.
    /// </summary>
    public void ReportBattleSelected(uint nodeId, uint battleId, string battleType = null)
    {
        foreach (var provider in _providers)
        {
            provider.ReportBattleSelected(nodeId, battleId, battleType);
        }
    }

    public void ReportArmyWindowOpened(string armyTabId, string windowtabId)
    {
        foreach (var provider in _providers)
        {
            provider.ReportArmyWindowOpened(armyTabId, windowtabId);
        }
    }

    public void ReportSpellbookWindowOpened(string spellbookTabId)
    {
        foreach (var provider in _providers)
        {
            provider.ReportSpellbookWindowOpened(spellbookTabId);
        }
    }

    /// <summary>
    /// Parameterless window calls still reach every provider; in the Firebase provider each one
    /// logs an event and also refreshes the user properties.
    /// </summary>
    public void ReportJournalWindowOpened()
    {
        foreach (var provider in _providers)
        {
            provider.ReportJournalWindowOpened();
        }
    }

    public void ReportInventoryWindowOpened(string inventoryTabId)
    {
        foreach (var provider in _providers)
        {
            provider.ReportInventoryWindowOpened(inventoryTabId);
        }
    }

    public void ReportCraftWindowOpened(string craftTabid)
    {
        foreach (var provider in _providers)
        {
            provider.ReportCraftWindowOpened(craftTabid);
        }
    }

    public void ReportQuestDialogOpened(uint nodeId, uint questId)
    {
        foreach (var provider in _providers)
        {
            provider.ReportQuestDialogOpened(nodeId, questId);
        }
    }

    public void ReportDuelWindowOpened()
    {
        foreach (var provider in _providers)
        {
            provider.ReportDuelWindowOpened();
        }
    }

    public void ReportRaidWindowOpened()
    {
        foreach (var provider in _providers)
        {
            provider.ReportRaidWindowOpened();
        }
    }

    public void ReportPatrolWindowOpened()
    {
        foreach (var provider in _providers)
        {
            provider.ReportPatrolWindowOpened();
        }
    }

    public void ReportMailboxWindowOpened()
    {
        foreach (var provider in _providers)
        {
            provider.ReportMailboxWindowOpened();
        }
    }

    public void ReportClanWindowOpened(string clanTabId)
    {
        foreach (var provider in _providers)
        {
            provider.ReportClanWindowOpened(clanTabId);
        }
    }

    public void ReportMarketWindowOpened(string marketTabId)
    {
        foreach (var provider in _providers)
        {
            provider.ReportMarketWindowOpened(marketTabId);
        }
    }

    public void ReportOfferWindowShown(string offerId)
    {
        foreach (var provider in _providers)
        {
            provider.ReportOfferWindowShown(offerId);
        }
    }

    public void ReportSettingsTabClicked()
    {
        foreach (var provider in _providers)
        {
            provider.ReportSettingsTabClicked();
        }
    }

    public void ReportMessagesTabClicked(string messageTabId)
    {
        foreach (var provider in _providers)
        {
            provider.ReportMessagesTabClicked(messageTabId);
        }
    }

    public void ReportFriendsTabClicked()
    {
        foreach (var provider in _providers)
        {
            provider.ReportFriendsTabClicked();
        }
    }

    public void ReportCustomFormShown(string formName)
    {
        foreach (var provider in _providers)
        {
            provider.ReportCustomFormShown(formName);
        }
    }
    #endregion

    #region Purchases
    /// <summary>
    /// Arguments are forwarded in declaration order, with no checks on currency or amounts at this
    /// level.
    /// </summary>
    public void ReportInitiatedCheckout(int paymentInfoAvailable, string contentType, string contentId, int numItems, string currency, float valueToSum)
    {
        foreach (var provider in _providers)
        {
            provider.ReportInitiatedCheckout(paymentInfoAvailable, contentType, contentId, numItems, currency, valueToSum);
        }
    }

    public void ReportPurchase(string contentType, string contentId, int numItems, string currency, float valueToSum)
    {
        foreach (var provider in _providers)
        {
            provider.ReportPurchase(contentType, contentId, numItems, currency, valueToSum);
        }
    }

    public void ReportPurchaseCancelled(string contentType, string contentId, string currency, float valueToSum, string reason)
    {
        foreach (var provider in _providers)
        {
            provider.ReportPurchaseCancelled(contentType, contentId, currency, valueToSum, reason);
        }
    }

    public void ReportGainVirtualCurrency(string virtualCurrencyName, int valueToSum, string source)
    {
        foreach (var provider in _providers)
        {
            provider.ReportGainVirtualCurrency(virtualCurrencyName, valueToSum, source);
        }
    }

    public void ReportItemTaken(string contentType, string contentId, int numItems, string source)
    {
        foreach (var provider in _providers)
        {
            provider.ReportItemTaken(contentType, contentId, numItems, source);
        }
    }
    #endregion

    public void ReportItemEvolved(ItemEvolveData data)
    {
        foreach (var provider in _providers)
        {
            provider.ReportItemEvolved(data);
        }
    }

    /// <summary>
    /// The mail reward object is passed on unchanged; the Firebase provider reads its id, item id
    /// and item count.
    /// </summary>
    public void ReportMailRewardTaken(SharedTypes.MailReward mailReward)
    {
        foreach (var provider in _providers)
        {
            provider.ReportMailRewardTaken(mailReward);
        }
    }

    public void ReportNewUnitTaken(NewUnitTakenData data)
    {
        foreach (var provider in _providers)
        {
            provider.ReportNewUnitTaken(data);
        }
    }

    public void ReportArmySlotFilled(ArmySlotFilledData data)
    {
        foreach (var provider in _providers)
        {
            provider.ReportArmySlotFilled(data);
        }
    }

    /// <summary>
    /// Like the other unit reports, this one leaves it to each provider to turn the data object
    /// into its own format.
    /// </summary>
    public void ReportUnitPromoted(UnitPromotedData data)
    {
        foreach (var provider in _providers)
        {
            provider.ReportUnitPromoted(data);
        }
    }
}
