/*
 * Describes one file variant of a GUI description and when it applies: platform, social network,
 * resolution and device. Fields are filled by name through the Common.IAttributes interface, with
 * enum text parsed by Enums, and each field's initial value means "any" or "no device", which
 * Description.GetFileName treats as a wildcard. Compare gives the order DescriptionManager sorts
 * each description's items into, and that order decides which item GetFileName's searches find
 * first.
 */
using System;

using Gui;

using Common;

namespace Gui
{
    public class DescriptionItem : IAttributes
    {
        /// <summary>
        /// Defaults double as wildcards: Platform.Any and SocialNetworksNumber match every
        /// requested platform and network in Description.GetFileName, and an empty device makes an
        /// item eligible for its resolution passes.
        /// </summary>
        protected Platform                  mPlatform           = Platform.Any;
        protected SocialNetworkApi.SocialNetworkId mSocialNetwork    = SocialNetworkApi.SocialNetworkId.SocialNetworksNumber;
        protected Resolution                mResolution         = Resolution.RES_ANY;
        protected String                    mFileName           = String.Empty;
        protected String                    mDevice             = String.Empty;

        /// <summary>
        /// Attribute names in index order; GetAttributeIndex returns a position here, and that
        /// index is what SetAttribute, GetAttribute and IsDefaultAttribute receive.
        /// </summary>
        protected static readonly string[]  sAttrNames = { "platform", "socialnetwork", "resolution", "file", "device", };

        public String   FileName            { get { return mFileName; } }
        public Platform Platform            { get { return mPlatform; } }
        public SocialNetworkApi.SocialNetworkId SocialNetwork { get { return mSocialNetwork; } }
        public Resolution  Resolution       { get { return mResolution; } }
        public String      Device           { get { return mDevice; } }

        public override int GetAttributeIndex(string theName)   
        {
            for ( int i = 0; i < sAttrNames.Length; ++i )
                if ( sAttrNames[i] == theName )
                    return i;
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)   
        {
            if ( theIndex >= 0 && theIndex < sAttrNames.Length )
                return sAttrNames[theIndex];
            return base.GetAttributeName(theIndex);
        }
        
        public override int GetAttrubuteCount() 
        {
            return sAttrNames.Length;
        }
        
        /// <summary>
        /// Platform, social network and resolution text is parsed by Enums, where unrecognised text
        /// yields the "any" default; the begin member of DescriptionItemAttributes is the case that
        /// stores the platform.
        /// </summary>
        public override bool SetAttribute(int theIndex, string theValue)    
        {
            switch ( (DescriptionItemAttributes)theIndex )
                {
                case DescriptionItemAttributes.file:
                    mFileName = theValue;
                    break;
                case DescriptionItemAttributes.begin:
                    mPlatform = Enums.ToPlatform(theValue);
                    break;
                case DescriptionItemAttributes.socialnetwork:
                    mSocialNetwork = Enums.ToSocialNetwork(theValue);
                    break;
                case DescriptionItemAttributes.resolution:
                    mResolution =  Enums.ToResolution(theValue);
                    break;
                case DescriptionItemAttributes.device:
                    // Stored lowercased, so Description.GetFileName's exact device comparison only
                    // matches a lowercase argument.
                    mDevice = theValue.ToLower();
                    break;
                default:
                    return base.SetAttribute(theIndex, theValue);                
                }
            return true;
        }

        /// <summary>
        /// Enum fields are formatted through Enums.ToString; for the values Enums names, the text
        /// parses back to the same value, so a read attribute can be written back unchanged.
        /// </summary>
        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ( (DescriptionItemAttributes)theIndex )
            {
            case DescriptionItemAttributes.file:
                theValue = mFileName;                
                break;
            case DescriptionItemAttributes.begin:                
                theValue = Enums.ToString(mPlatform);
                break;
            case DescriptionItemAttributes.socialnetwork:                
                theValue = Enums.ToString(mSocialNetwork);
                break;
            case DescriptionItemAttributes.resolution:
                theValue = Enums.ToString(mResolution);
                break;
            case DescriptionItemAttributes.device:
                theValue = mDevice.ToLower();
                break;
            default:
                return base.GetAttribute(theIndex, ref theValue);                
            }
            return true;
        }

        /// <summary>
        /// True while a field still holds its initial value, so the "any" enum values and empty
        /// strings count as unset.
        /// </summary>
        public override bool IsDefaultAttribute(int theIndex)
        {
            switch ( (DescriptionItemAttributes)theIndex )
            {
            case DescriptionItemAttributes.file:
                return String.IsNullOrEmpty(mFileName);
            case DescriptionItemAttributes.begin:
                return mPlatform == Platform.Any;
            case DescriptionItemAttributes.socialnetwork:
                return mSocialNetwork == SocialNetworkApi.SocialNetworkId.SocialNetworksNumber;
            case DescriptionItemAttributes.resolution:
                return mResolution == Resolution.RES_ANY;
            case DescriptionItemAttributes.device:
                return String.IsNullOrEmpty(mDevice);
            default:
                break;
            }
            return base.IsDefaultAttribute(theIndex);
        }

    /// <summary>
    /// Orders by platform, then social network, then resolution by enum value, then device by
    /// String.CompareTo; file name plays no part, so items differing only in file compare equal,
    /// and a null item sorts before any non-null one. Example: two Pc items with equal network and
    /// resolution and devices "a" and "b" give -1, putting "a" first.
    /// </summary>
    public static int Compare(DescriptionItem theFirst, DescriptionItem theSecond)
    {
        if ( theFirst == null )
        {
            if ( theSecond == null )
                return 0;
            return -1;
        }
        if ( theSecond == null )
            return 1;
        if ( theFirst.mPlatform == theSecond.mPlatform && theFirst.mSocialNetwork == theSecond.mSocialNetwork && 
            theFirst.mResolution == theSecond.mResolution && theFirst.mDevice.CompareTo(theSecond.mDevice) == 0 )
            return 0;
        if ( theFirst.mPlatform > theSecond.mPlatform || 
            theFirst.mPlatform == theSecond.mPlatform && theFirst.mSocialNetwork > theSecond.mSocialNetwork || 
            theFirst.mPlatform == theSecond.mPlatform && theFirst.mSocialNetwork == theSecond.mSocialNetwork && theFirst.mResolution > theSecond.mResolution ||
            theFirst.mPlatform == theSecond.mPlatform && theFirst.mSocialNetwork == theSecond.mSocialNetwork && theFirst.mResolution == theSecond.mResolution && theFirst.mDevice.CompareTo(theSecond.mDevice) > 0 )
            return 1; // move last
        return -1; // move front
    }
}
}
