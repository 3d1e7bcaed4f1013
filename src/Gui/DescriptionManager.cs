/*
 * Loads form and widget descriptions from an XML text resource into two alias-keyed tables and
 * answers lookups from them. Load walks every element, ReadBody handles body elements, and below
 * each body the form and widget readers each claim elements of their own name, read attributes and
 * item children through ReadDescription, and store the result by alias. Factory and other callers
 * query the single shared instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Common;

namespace Gui
{
    public class DescriptionManager
    {
        protected Dictionary<String, Description>  mWidgetDescriptions = new Dictionary<string, Description>();
        protected Dictionary<String, Description>  mFormDescriptions   = new Dictionary<string, Description>();

        protected DescriptionManager() {}

        public static readonly DescriptionManager Singleton = new DescriptionManager();
        
        public bool Load(String theFileName)
        {
            XmlTextReader    aReader = null;
            // A missing resource makes Load return false with both tables unchanged.
            UnityEngine.TextAsset    anAsset = ResourcesEx.LoadResources<UnityEngine.TextAsset>(theFileName);
            if ( anAsset == null )
                return false;
            aReader = new XmlTextReader(new System.IO.MemoryStream(anAsset.bytes, false));
            // With no resolver, external entities and DTDs are not fetched; whitespace nodes are
            // skipped.
            aReader.XmlResolver = null;
            aReader.WhitespaceHandling = WhitespaceHandling.None;
            while ( aReader.Read() )
            {
                if ( aReader.NodeType != XmlNodeType.Element )
                    continue;
                ReadBody(aReader);
            }
            if ( aReader != null )
                aReader.Close();
            return true;
        }

        private bool ReadBody(XmlTextReader theReader)
        {
            if ( theReader.Name != "body" )
                return false;
            if ( theReader.IsEmptyElement )
                return true;
            // Reading stops at the first node at the body's own depth or shallower, its end tag;
            // form and widget elements anywhere below are read unless a form or widget reader has
            // already consumed them.
            int aDepth = theReader.Depth;
            while ( theReader.Read() )
            {
                if ( aDepth >= theReader.Depth )
                    break;
                if ( theReader.NodeType != XmlNodeType.Element )
                    continue;
                // Both readers see each element and each returns at once unless the name is its
                // own, so only one acts.
                ReadFormDescription(theReader);
                ReadWidgetDescription(theReader);
            }
            return true;
        }

        private bool ReadFormDescription(XmlTextReader theReader)
        {
            if ( theReader.Name != "form" )
                return false;
            Description    aDescription = new Description();
            // ReadDescription always returns true, so every form is stored; Dictionary.Add throws
            // ArgumentException if the alias is already present.
            if ( ReadDescription(theReader, aDescription) )                
                mFormDescriptions.Add(aDescription.Alias, aDescription);
            return true;
        }

        private bool ReadWidgetDescription(XmlTextReader theReader)
        {
            if ( theReader.Name != "widget" )
                return false;
            Description aDescription = new Description();
            if ( ReadDescription(theReader, aDescription) )
                mWidgetDescriptions.Add(aDescription.Alias, aDescription);
            return true;
        }

        public bool ReadDescription(XmlTextReader theReader, Description theDescription)
        {
            XmlAttributes.ReadAttributes(theReader, theDescription);
            if ( theReader.IsEmptyElement )
                return true;
            // Any descendant named item, at any depth, becomes an item; other elements are passed
            // over but their children are still read.
            int aDepth = theReader.Depth;
            while ( theReader.Read() )
            {
                if ( aDepth >= theReader.Depth )
                    break;
                if ( theReader.NodeType != XmlNodeType.Element )
                    continue;
                ReadDescriptionItem(theReader, theDescription);
            }
            // Sorting after all items are read sets the order Description.GetFileName relies on.
            theDescription.Items.Sort(DescriptionItem.Compare);            
            return true;
        }

        public bool ReadDescriptionItem(XmlTextReader theReader, Description theDescription)
        {
            if ( theReader.Name != "item" )
                return false;            
            DescriptionItem aDescriptionItem = new DescriptionItem();
            XmlAttributes.ReadAttributes(theReader, aDescriptionItem);
            theDescription.AddItem(aDescriptionItem);
            return true;
        }

        public Description GetFormDescription(string theAlias)
        {
            Description    aDescription    = null;
            mFormDescriptions.TryGetValue(theAlias, out aDescription);
            return aDescription;
        }

        public Description GetWidgetDescription(string theAlias)
        {
            Description    aDescription    = null;
            mWidgetDescriptions.TryGetValue(theAlias, out aDescription);
            return aDescription;
        }

        /// <summary>
        /// Returns the type name of the first form description holding an item with this file name,
        /// compared case-insensitively, or the file name itself when none does.
        /// </summary>
        public String   GetFormTypeName(String theFileName)
        {
            foreach ( Description aDescription in mFormDescriptions.Values )
            {
                DescriptionItem anItem = aDescription.FindByFileName(theFileName);
                if ( anItem != null )
                    return aDescription.TypeName;
            }
            return theFileName;
        }
    }
}
