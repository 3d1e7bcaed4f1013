/*
 * Loads an atlas description from an XML text resource into a dictionary of AtlasElement entries
 * keyed by their path, loads the shared texture separately, and serves Image values that pair that
 * texture with an element's rectangle and grid. Load must run before LoadTexture, because Load is
 * what records the texture path. GetImage hands out whatever texture is held at that moment, which
 * is null until LoadTexture succeeds. Reset releases the texture and forgets all elements.
 */
using System.Xml;
using System.Collections.Generic;
using Common;
using UnityEngine;

namespace Graphics
{
	public class Atlas : IAttributes
	{
		public const string TypeName = "elements";
		protected Texture mTexture;
		protected string mPath = string.Empty;
		/// <summary>
		/// Keyed by each element's path attribute; Load adds to it without clearing it first.
		/// </summary>
		protected Dictionary<string, AtlasElement> mElements
			= new Dictionary<string, AtlasElement>();
		#region atrributes names
        protected static readonly string[] mAttrNames
            = new string[]
            {
				"reserved"
            }; 
        #endregion
        		
		public Atlas()
		{
			// Reset runs only for an exact Atlas; a subclass constructor skips it.
			if ( this.GetType() == typeof( Atlas ) )
				Reset();
		}
		
		public Texture Texture { get{return mTexture;} }
		public bool IsValid { get{ return mTexture != null; } }
		public Dictionary<string, AtlasElement> Elements { get{ return mElements; } }
		
		public virtual void Reset()
		{
			Release();
			mElements.Clear();
		}
		
		/// <summary>
		/// release texture only.
		/// </summary>
		public virtual void Release( )
		{ 
			if( mTexture != null )
			{
				// Unloads the texture through Unity's Resources and drops the reference, so
				// IsValid turns false.
				Resources.UnloadAsset( mTexture );
				mTexture = null;
         	}
		}
		
		public virtual string GetTypeName()
		{
			return TypeName;
		}
		
        #region attribute interface
        public override string GetAttributeName(int theIndex)
        {
            // The upper bound matches the single entry in mAttrNames; other indices go to the base
            // class.
            if (theIndex >= 0 && theIndex < 1)
                return mAttrNames[theIndex];
            else
                return base.GetAttributeName(theIndex);
        }

        public override int GetAttributeIndex(string theName)
        {
            for (int aCnt = 0; aCnt < mAttrNames.Length; aCnt++)
                if (mAttrNames[aCnt] == theName)
                    return aCnt;
            return base.GetAttributeIndex(theName);
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            AtlasAttributes anAttribute = (AtlasAttributes)theIndex;
            switch (anAttribute)
            {
                // Accepts the reserved attribute but stores nothing.
                case AtlasAttributes.begin:
                    return true;
                default:
                    return base.SetAttribute(theIndex, theValue);
            }
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            AtlasAttributes anAttribute = (AtlasAttributes)theIndex;
            switch (anAttribute)
            {
                case AtlasAttributes.begin:
                    return true;
                default:
                    return false;
            }
        }

        public override bool IsDefaultAttribute(int theIndex)
        {
            AtlasAttributes anAttribute = (AtlasAttributes)theIndex;
            switch (anAttribute)
            {
                case AtlasAttributes.begin:
                    return true;
                default:
                    return false;
            }
        }

        public override int GetAttrubuteCount()
        {
            return 1;
        }
        #endregion

		public Image GetImage( string theId )
		{
			AtlasElement aElement;
			if( !mElements.TryGetValue( theId, out aElement ) )
				return null;
			// A new Image is built on each call and shares the atlas texture; an unknown id gives
			// null.
			Image aImage = new Image();
			aImage.Texture = mTexture;
			aImage.Rect = aElement.Rect;
			aImage.Rows = aElement.Rows;
			aImage.Cols = aElement.Cols;
			return aImage;
		}
		
		public bool ContainImage( string theId )
		{
			return mElements.ContainsKey( theId );	
		}
		
		public bool LoadTexture()
		{
			if( string.IsNullOrEmpty( mPath ) )
				return false;
			// Returns true only when a texture came back for the path that Load stored; an empty
			// path returns false without a lookup.
			mTexture = ResourcesEx.LoadResources<Texture>( mPath );
			return ( null != mTexture );
		}

		public bool Load( string theXmlPath, string thePngPath )
		{
			XmlTextReader aXmlTextReader = null;
            TextAsset aFile = ResourcesEx.LoadResources<TextAsset>( theXmlPath );
			if( aFile == null )
            {
                Debug.LogError( string.Format( "Can't load atlas path: {0}", theXmlPath ) );
				return false;
            }
			// Parses the asset's bytes in memory; a null XmlResolver keeps the reader from
			// fetching external resources, and skipping whitespace leaves only meaningful nodes.
			aXmlTextReader = new XmlTextReader( new System.IO.MemoryStream( aFile.bytes, false ) );
			aXmlTextReader.XmlResolver = null;
			aXmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
			while(aXmlTextReader.Read())
			{
				//忽略所有非节点
				if (aXmlTextReader.NodeType != XmlNodeType.Element)
					continue;
				
				// Called for every element node; ReadAtlas ignores any that is not named
				// "elements" and consumes the children of those it handles.
				ReadAtlas(aXmlTextReader);
			}
			if( aXmlTextReader != null )
				aXmlTextReader.Close();
			// Stored even if no elements were found; LoadTexture reads it.
			mPath = thePngPath;
			return true;
		}
		
		private bool ReadAtlas(XmlTextReader theReader)
		{
			if (theReader.Name != TypeName)
				return false;

			XmlAttributes.ReadAttributes(theReader, this);
			if (theReader.IsEmptyElement)
				return true;
			
			int aDepth = theReader.Depth;
			while(theReader.Read())
			{
				// Stops once the reader climbs back to the opening element's depth, at its end
				// tag, so only that element's descendants are read.
				if (aDepth >= theReader.Depth) 
					break;
				if (theReader.NodeType != XmlNodeType.Element)
					continue;
				ReadElement(theReader);
				
			}
			return true;
		}
		
		private bool ReadElement(XmlTextReader theReader)
		{
			if( theReader.Name != "element" )
				return false;
			
			AtlasElement aConfig = new AtlasElement();
            XmlAttributes.ReadAttributes(theReader, aConfig);
			// Dictionary.Add throws ArgumentException on a duplicate path, including when Load
			// runs twice on the same file.
			mElements.Add( aConfig.Path, aConfig );
			return true;
		}
	}
}
