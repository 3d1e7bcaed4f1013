/*
 * Caches one asynchronous PvP opponent from the session's server location and reuses it until its
 * lifetime, set in minutes in the base coefficients, runs out. GetOpponent either answers at once
 * from the cache or asks the server and fills the cache in the reply callback, clearing it when
 * the request fails. Discard empties the cache and raises the discarded event.
 */
using System;
using Common.Logger;
using ZENRAVIA.Server.Times;
using Logic;
using SharedTypes;

public sealed class APvpCache
{
    private static readonly Logger _log = Logger.@get<APvpCache>();

    /// <summary>
    /// Called when cache is discarded.
    /// </summary>
    public event Action discarded;
    
    private void _raiseDiscardedEvent()
    {
        if (discarded != null)
        {
            discarded();
        }
    }
    
    private BattleHeroDescription _opponent;
    
    /// <summary>
    /// Unix time in seconds when _opponent was stored; 0 together with a null opponent means
    /// nothing is cached.
    /// </summary>
    public int _timestamp;

    private LogicSession _session;

    public void Discard()
    {
        _opponent = null;
        _timestamp = 0;
        
        _raiseDiscardedEvent();
    }
    
    /// <summary>
    /// Gets the opponent. Callback is called with result or null if it is not available.
    /// </summary>
    public void GetOpponent(Action<BattleHeroDescription> callback)
    {
        // Minutes are turned into seconds here: with a lifetime of 10 and a value stored at 1000,
        // the entry counts as stale once the current time passes 1600.
        if (_opponent == null || _timestamp + GameCore.getSession().baseCoefficients.asyncPvPCacheLifeTime * 60 < TimeManager.getUnixTime())
        {
            _session.serverLocation.getApvpOpponent(
                delegate(BattleHeroDescription result, int status)
            {
                if (status == 0)
                {
                    // The request time is not stored; the lifetime starts when the reply arrives.
                    _timestamp = TimeManager.getUnixTime();
                    _opponent = result;
                }
                else
                {
                    _log.Error("Failed to get APvP opponent: callback status is {0}.", status);
                    _timestamp = 0;
                    _opponent = null;
                }
                
                if (callback != null)
                {
                    // On a failed reply the callback gets null, because the cache was cleared just
                    // above.
                    callback(_opponent);
                }
            }
                );
        }
        else
        {
            if (callback != null)
            {
                callback(_opponent);
            }
        }
    }

    public APvpCache(LogicSession session)
    {
        if (session == null)
            throw new ArgumentNullException("session");

        _session = session;
    }
}
