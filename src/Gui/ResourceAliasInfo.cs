/*
 * Maps an alias to a resource name that can vary with the game language and the GUI HD mode. Read
 * takes the alias and default name from an XML element's attributes and turns each nested element
 * into a Specialization, stored under its locale and HD flag. Name picks the specialization that
 * matches the current GameCore.gameLanguage and GuiSystem.HDMode. It falls back to the locale-free
 * entry for that mode and finally to the default name.
 */
namespace Gui
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using Debug = UnityEngine.Debug;
	using Strings = System.String;
	using Common;
	
	////////////////////////////////////////////////////////////////////////////

	public class ResourceAliasInfo : IAttributes
	{
		public ResourceAliasInfo()
		{
		}

		public Strings Alias
		{
			get;
			set;
		}

		public Strings Name
		{
			get
			{
				Specialization specialized = CurrentSpecialization;

				if(specialized != null)
				{
					return specialized.sName;
				}

				return sDefaultName;
			}
		}
		
		public override bool SetAttribute(Strings theName, Strings theValue)
		{
			if(theName == "alias")
			{
				Alias	= theValue;
				
				return true;
			}
			else if(theName == "name")
			{
				sDefaultName = theValue;
				
				return true;
			}
			
			return false;
		}

		public bool IsValid
		{
			get
			{
				// Name is resolved at call time, so validity can change with the current language
				// or HD mode.
				return !String.IsNullOrEmpty(Alias) && !String.IsNullOrEmpty(Name);
			}
		}

		public void Read(XmlTextReader theReader)
		{
			Common.XmlAttributes.ReadAttributes(theReader, this);

			if(!theReader.IsEmptyElement)
			{
				int currentDepth = theReader.Depth;

				// The loop stops at the first node that is not deeper than the opening element,
				// which is its end tag. Every deeper element, at any level, becomes a
				// specialization, and a repeated key replaces the earlier one.
				while(theReader.Read() && (theReader.Depth > currentDepth))
				{
					if(theReader.NodeType != XmlNodeType.Element)
					{
						continue;
					}

					Specialization specialized = CreateLocaleReader();
					Common.XmlAttributes.ReadAttributes(theReader, specialized);

					vLocaleSpecificNames[specialized.key] = specialized;
				}
			}
		}


		protected virtual Specialization CreateLocaleReader()
		{
			return new Specialization();
		}

		protected Specialization CurrentSpecialization
		{
			get
			{
				Specialization result = null;

				// For example, language "fr" with HD mode on tries ("fr", true), then ("", true);
				// a specialization for the other HD setting is never used.
				if(!Strings.IsNullOrEmpty(GameCore.gameLanguage)
				&& !vLocaleSpecificNames.TryGetValue(new SpecializationKey(GameCore.gameLanguage, GuiSystem.HDMode), out result))
				{
					result = null;
				}

				if((result == null)
				&& !vLocaleSpecificNames.TryGetValue(new SpecializationKey(Strings.Empty, GuiSystem.HDMode), out result))
				{
					result = null;
				}

				return result;
			}
		}

		protected struct SpecializationKey
		{
			public SpecializationKey(Strings locale, bool hd)
			{
				sLocale = locale;
				bHD = hd;
			}

			public Strings sLocale;
			public bool bHD;
		}
		
		protected class Specialization : IAttributes
		{
			public Specialization()
			{
			}

			public override bool SetAttribute(Strings theName, Strings theValue)
			{
				if(theName == "locale_name")
				{
					key.sLocale = theValue;
					return true;
				}
				else if(theName == "hd")
				{
					int iValue = 0;

					// Text that is not an integer leaves the flag unchanged but still counts as
					// handled; "1" sets the flag and "0" clears it.
					if(int.TryParse(theValue, out iValue))
					{
						key.bHD = (iValue != 0);
					}
					return true;
				}
				else if(theName == "name")
				{
					sName = theValue;
					return true;
				}
				
				return false;
			}

			public SpecializationKey key = new SpecializationKey(Strings.Empty, false);
			public Strings sName = Strings.Empty;
		}

		private Strings sDefaultName = Strings.Empty;
		protected Dictionary<SpecializationKey, Specialization> vLocaleSpecificNames = new Dictionary<SpecializationKey,Specialization>();
	}
}
