/*
 * Holds one named GUI description: an alias, a type name and a list of DescriptionItem variants,
 * each giving a file for some platform, social network, resolution and device. Alias and type are
 * set by name through the attribute interface inherited from Common.IAttributes, which XML loading
 * drives. GetFileName picks one variant for the current environment in three passes of decreasing
 * strictness, relying on the item order that DescriptionManager.ReadDescription sets by sorting
 * with DescriptionItem.Compare.
 */
using System;
using System.Collections.Generic;

using Gui;

namespace Gui
{
    public class Description : Common.IAttributes
    {
        protected String                mAlias          = String.Empty;
        protected String                mTypeName       = String.Empty;
        protected List<DescriptionItem> mItems          = new List<DescriptionItem>();

        /// <summary>
        /// Attribute names in index order; GetAttributeIndex and GetAttributeName map between names
        /// and these positions, and anything not listed falls through to the base class.
        /// </summary>
        private static readonly string[]    sAttrNames = { "alias", "type", };

        public String       Alias       { get { return mAlias; } }
        public String       TypeName    { get { return mTypeName; } }

        public List<DescriptionItem>    Items       { get { return mItems; } }

        public DescriptionItem          this[int theIndex]  { get { return mItems[theIndex]; } }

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
        /// The index is cast to DescriptionAttributes: the begin member stores the alias and type
        /// stores the type name, while other indices go to the base class and its result is
        /// returned.
        /// </summary>
        public override bool SetAttribute(int theIndex, string theValue)    
        {
            switch ( (DescriptionAttributes)theIndex )
            {
            case DescriptionAttributes.begin:
                mAlias = theValue;
                break;
            case DescriptionAttributes.type:
                mTypeName = theValue;
                break;
            default:
                return base.SetAttribute(theIndex, theValue);                
            }
            return true;
        }
        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ( (DescriptionAttributes)theIndex )
            {
            case DescriptionAttributes.begin:
                theValue = mAlias;                
                break;
            case DescriptionAttributes.type:
                theValue = mTypeName;                
                break;
            default:
                return base.GetAttribute(theIndex, ref theValue);                
            }
            return true;
        }
        /// <summary>
        /// An attribute counts as default while its string is null or empty, the state both fields
        /// start in.
        /// </summary>
        public override bool IsDefaultAttribute(int theIndex)
        {
            switch ( (DescriptionAttributes)theIndex )
            {
            case DescriptionAttributes.begin:
                return String.IsNullOrEmpty(mAlias);
            case DescriptionAttributes.type:
                return String.IsNullOrEmpty(mTypeName);
            default:
                break;
            }
            return base.IsDefaultAttribute(theIndex);
        }

        /// <summary>
        /// Appends without sorting, so items added after loading sit at the end and are reached
        /// last by GetFileName's Find calls.
        /// </summary>
        public void AddItem(DescriptionItem theItem)
        {
            mItems.Add(theItem);
        }

        /// <summary>
        /// Returns the file name of the first matching item in list order, or an empty string if
        /// none matches; an item's Platform.Any and SocialNetworksNumber act as wildcards for
        /// platform and social network.
        /// </summary>
        public string GetFileName(Platform thePlatform, SocialNetworkApi.SocialNetworkId theSocialNetwork, Resolution theResolution, string theDevice)
        {
            DescriptionItem item = null;
            // we need find exact match (platform, social network, device). i.e. full coincidence
            if ( !String.IsNullOrEmpty(theDevice) )
            {
                // Pass one runs only when a device is given and needs an exact, case-sensitive
                // device match; items store devices lowercased, so a mixed-case argument never
                // matches here.
                item = mItems.Find( (DescriptionItem theItem) => {
                    return (thePlatform == theItem.Platform || 
                        theItem.Platform == Platform.Any) && 
                        (theSocialNetwork == theItem.SocialNetwork 
                         || theItem.SocialNetwork == SocialNetworkApi.SocialNetworkId.SocialNetworksNumber) && 
                        theDevice.Equals(theItem.Device);
                } );
            }
            if ( item != null )
                return item.FileName;
            // next, we search an item without device having greater or equal resolution
            item = mItems.Find( (DescriptionItem theItem) => {
                // Pass two takes device-less items whose resolution is not below the request,
                // compared by enum value; within a group sharing platform and network the list
                // ascends by resolution, so the first hit there is the smallest such resolution.
                return (thePlatform == theItem.Platform || 
                        theItem.Platform == Platform.Any) && 
                        (theSocialNetwork == theItem.SocialNetwork 
                         || theItem.SocialNetwork == SocialNetworkApi.SocialNetworkId.SocialNetworksNumber) &&
                        (theResolution <= theItem.Resolution) && 
                        String.IsNullOrEmpty(theItem.Device);
                } );
            if ( item != null )
                return item.FileName;
            // at last, we search an item without device having less resolution
            item = mItems.Find( (DescriptionItem theItem) => {
                // Pass three falls back to device-less items below the requested resolution; in
                // ascending order the first hit within a group is its lowest resolution, not the
                // closest one.
                return (thePlatform == theItem.Platform || 
                        theItem.Platform == Platform.Any) && 
                        (theSocialNetwork == theItem.SocialNetwork 
                         || theItem.SocialNetwork == SocialNetworkApi.SocialNetworkId.SocialNetworksNumber) &&
                        (theResolution > theItem.Resolution) && 
                        String.IsNullOrEmpty(theItem.Device);
                } );
            if ( item != null )
                return item.FileName;
            return String.Empty;
        }
        /// <summary>
        /// Compares file names case-insensitively with the invariant culture and returns the first
        /// such item or null.
        /// </summary>
        public DescriptionItem  FindByFileName(string theFileName)
        {
            return mItems.Find ( (anItem) => { return anItem.FileName.Equals(theFileName, StringComparison.InvariantCultureIgnoreCase); } );
        }
    }
}
