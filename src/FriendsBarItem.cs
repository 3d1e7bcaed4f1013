/*
 * Holds the display data for one person in a friends bar, together with the ability and state
 * shown on that entry, and loads the person's avatar on demand. UpdateTexture starts at most one
 * avatar load at a time through the social network API and queues callers' callbacks in a delegate
 * chain. When the load finishes, UpdateTextureCallback stores the image, clears the loading flag,
 * then fires and drops the queued callbacks.
 */
using UnityEngine;

public class FriendsBarItem
{
    public enum ItemStatus
    {
        User,
        AppUser,
        Friend,
    }
    
    public enum AbilityState
    {
        Disabled,
        Enabled,
        Active,
        Used,
        UsedAllBattle,
        UsedDay,
        Friend,
        Cooldown,
        EnemyTurn
    }

    public string mSocNetId;
    public int mClientId;

    public ItemStatus mStatus;
    public string mTitle;
    public string mName;
    public string mClanChevron;
    public int mSex;

    public bool mOnline;
    public bool mInBattle;
    public bool mInPatrolMode;

    public uint mLevel;
    public double eloRating;
    public string mPhoto;
    public SharedTypes.DEVICE_TYPE mLastDeviceType;
    public int mLastDeviceSubType;
    public Graphics.Image mTexture;
    public bool mLoading;
    public bool mHasGift;
    public bool mSendingGift;
    public RPG.AbilityBase mAbility;
    public AbilityState mState;
    public Protocol.ObjectId heroId { get; private set; }
    public bool mSpellOnline;
    public int mTest;

    /// <summary>
    /// Callbacks waiting for the current avatar load. The chain is set to null after it runs, so
    /// each queued callback fires once per load.
    /// </summary>
    private updateTextureDelegate _updateTexturefunc;

    public FriendsBarItem(
        string socNetId,
        int clientId,
        ItemStatus status,
        string title,
        string name,
        string clanchevron,
        int   sex,
        bool online,
        bool inBattle,
        bool inPatrolMode,
        uint level,
        double eloRating,
        string photo,
        SharedTypes.DEVICE_TYPE lastDeviceType,
        int lastDeviceSubtype)
    {
        mSocNetId = socNetId;
        mClientId = clientId;
        mStatus = status;
        mTitle = title;
        mName = name;
        mClanChevron = clanchevron;
        mSex = sex;
        mOnline = online;
        mInBattle = inBattle;
        mInPatrolMode = inPatrolMode;
        mLevel = level;
        this.eloRating = eloRating;
        mPhoto = photo;
        mLastDeviceType = lastDeviceType;
        mLastDeviceSubType = lastDeviceSubtype;
        // The texture starts empty, so the first UpdateTexture call loads the avatar.
        mTexture = null;
        mLoading = false;
        mHasGift = false;
        mSendingGift = false;
        mAbility = null;
        mState = AbilityState.Disabled;
        mSpellOnline = false;
    }

    public void setHeroId(Protocol.ObjectId heroId)
    {
        this.heroId = heroId;
    }

    private void _addUpdateTextureCallback(updateTextureDelegate callback)
    {
        // Removing before adding keeps a callback from being queued twice when UpdateTexture is
        // called repeatedly during one load. Removing a delegate that is not in the chain has no
        // effect.
        _updateTexturefunc -= callback;
        _updateTexturefunc += callback;
    }

    /// <summary>
    /// The param argument is not read. The callbacks run after mTexture is set, so they can read
    /// the new image.
    /// </summary>
    public void UpdateTextureCallback(object param, Graphics.Image texture)
    {
        mTexture = texture;
        mLoading = false;

        if (_updateTexturefunc != null)
        {
            _updateTexturefunc();
            _updateTexturefunc = null;
        }
    }

    /// <summary>
    /// While a load is in progress, the callback only joins the queue. When idle, a load starts
    /// only if there is no texture or the current one is invalid. With a valid texture, the
    /// callback is not called at all.
    /// </summary>
    public void UpdateTexture(updateTextureDelegate callback)
    {
        if ( mLoading == false )
        {
            if( mTexture == null || mTexture.IsValid == false )
            {
                SocialNetworkApi api = GameCore.getSocialNetworkApi();
                // Without a social network API no load starts and mLoading stays false, so a later
                // call tries again.
                if( api != null )
                {
                    mLoading = true;
                    _addUpdateTextureCallback( callback );
                    api.LoadAvatar( mPhoto, mSex, new loadAvatarDelegate( UpdateTextureCallback ), true, null );
                }
            }
        }
        else
        {
            _addUpdateTextureCallback(callback);
        }
    }
}
