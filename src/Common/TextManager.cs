/*
 * Holds localized strings keyed by tag. They are loaded from tab-separated text assets for a
 * language, then overridden or extended by an external XML file fetched through the WWW loader.
 * Lookups return "[key]" for keys that are missing. ParseAndFormat expands markup: "[key]" inserts
 * another text recursively, "[$]" and "[?]" take positional arguments, and "{key}" or
 * "{key:default}" ask a context resolver. A stack of keys already being expanded stops a text from
 * expanding itself.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using Common.Logger;
using System.Xml;

namespace Common
{
	public class TextManager
	{
		public static readonly TextManager Singleton = new TextManager();

		/// <summary>
		/// Every pair is applied to each value from the text files and the XML, so "&lt;br&gt;" in
		/// a value becomes a newline.
		/// </summary>
		protected Dictionary<string, string> mReplacement = new Dictionary<string, string>();

		private readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(TextManager));
		
		/// <summary>
		/// Static and never reset, so it counts tab-less lines across every Load.
		/// </summary>
		public static int numEmtyTags = 0;

		public TextManager()
		{
			_loadReplacements();
		}

		public string ResourcePath { get { return mResourcePath; } set { mResourcePath = value; } }
		public string this[string theKey]
		{
			get
			{
				return GetText(theKey);
			}
		}

		private bool _loadReplacements()
		{
			mReplacement.Add( "<br>", "\n" );
			return true;
		}

		/// <summary>
		/// Clears all texts before loading, so keys from a previous language do not remain. It
		/// returns false only when the resource list is null; a failure of the external XML does
		/// not change its result.
		/// </summary>
		public bool Load(string theLang)
		{
            var res_name = mResourcePath + theLang;
			mTexts.Clear();
			mFiles.Clear();
			bool bLoadEmptyTags = true;
            var textLang = ResourcesEx.LoadAllResources<TextAsset>(res_name, bLoadEmptyTags);
            if (textLang == null)
            {
                return false;
            }
            foreach (var l in textLang)
            {
                if (!l)
                {
                    Debug.Log(res_name + l.name + " file not found!");
                    continue;
                }
                LoadTextFile(l, bLoadEmptyTags);
            }

            // Runs after the text files, so XML values override or add to the keys just loaded.
            LoadExternalXml(theLang);

            return true;
        }

		protected bool LoadExternalXml(string language)
		{
			bool result = false;

            var lWwwLoader = GameCore.getWwwLoader();
            if (null == lWwwLoader)
            {
                return false;
            }

            string filename = "l10n/{0}.xml";
            
            string path = null;
            if (Application.isWebPlayer)
            {
                path = GameCore.gameCanvas + filename;
            }
            else if (Application.isEditor)
            {
                path = "/../" + PlatformDependentDirs.BundlesDir  + "/" + filename;
            }
            else
            {
                path = GameCore.gameCanvas + filename;
            }
            
            var url = String.Format(path, language);

			// result is only changed inside this callback, so LoadExternalXml returns true only if
			// the loader invokes the callback before download returns.
			lWwwLoader.download(url, (data) =>
			                              {
				try
				{
					if (data == null || data.Length < 1)
                    {
                        // Thrown only so that the catch below logs empty data like any other parse
                        // failure.
                        throw new ArgumentNullException("Recieved data is null.");
                    }
					
					var xmlReader = XmlReader.Create(new MemoryStream(data));
					var document = new XmlDocument();
					document.Load(xmlReader);

					var nodes = document.SelectNodes("/localization/tag");
					foreach (XmlNode node in nodes)
					{
						var nameNode = node.SelectSingleNode("name");
						var valueNode = node.SelectSingleNode("value");

						var name = nameNode.InnerText;
						var value = valueNode.InnerText;

						foreach (var kvp in mReplacement)
						{
							value = value.Replace(kvp.Key, kvp.Value);
						}

						// Existing keys are overwritten; unknown keys are added under a file entry
						// named after the language.
						if (!SetText(name, value))
						{
							AddText(name, value, language);
						}
					}
					_log.Debug("External localization loaded succesfully.");
					result = true;
					// The download ends after forms may have shown their texts: they fetch them again.
					Gui.Manager.Singleton.InvalidateAllText();
				}
				catch (Exception ex)
				{
					_log.Error("Failed to load external localization: " + ex.Message);
					result = false;
				}
			});
			return result;
		}

		/// <summary>
		/// Each line is "key&lt;TAB&gt;text"; blank lines and lines starting with "//" are skipped,
		/// and a leading byte order mark is removed from the first line. For example,
		/// "hello\tHi&lt;br&gt;there" stores key "hello" with the text "Hi" and "there" split by a
		/// newline.
		/// </summary>
		protected bool LoadTextFile(TextAsset theAsset, bool bLoadEmptyTags)
		{
			StringReader lReader = new StringReader(theAsset.text);
			if(!mFiles.ContainsKey(theAsset.name))
				mFiles[theAsset.name] = new TextFile();
			TextFile lFile = mFiles[theAsset.name];
			string lLine = lReader.ReadLine();
			if(!string.IsNullOrEmpty(lLine) && lLine[0] == 0xFEFF)
				lLine = lLine.Remove(0, 1);
			while(lLine != null)
			{
				// Length is checked before trimming, so a whitespace-only line gets past here,
				// trims to empty and is then dropped by the empty-key check.
				if(lLine.Length == 0)
				{
					lLine = lReader.ReadLine();
					continue;
				}
				lLine = lLine.Trim();
				if(lLine.StartsWith("//"))
				{
					lLine = lReader.ReadLine();
					continue;
				}
				int lSeporator = lLine.IndexOf("\t");
				int lValue = lSeporator + 1;
				// With empty tags enabled, a line without a tab becomes a key with empty text.
				if(lSeporator == -1 && bLoadEmptyTags)
				{
					lSeporator = lLine.Length;
					lValue = -1;
					
				    numEmtyTags++;
				}
				string lKey = lLine.Substring(0, lSeporator);
				if(string.IsNullOrEmpty(lKey))
				{
					lLine = lReader.ReadLine();
					continue;
				}
				string lText = lValue == -1 ? string.Empty : lLine.Substring(lValue);

				foreach (var kvp in mReplacement)
				{
					lText = lText.Replace(kvp.Key, kvp.Value);
				}

				// The first occurrence of a key wins; later duplicates are only logged.
				if(!mTexts.ContainsKey(lKey))
				{
					mTexts[lKey] = new TextData(lText, lFile);
				}
				else
				{
					Debug.LogError(string.Format("Duplicate aText key={0}, file={1}", lKey, theAsset.name));
				}
				lLine = lReader.ReadLine();
			}
			lReader.Close();
			return true;
		}

		/// <summary>
		/// A null or empty key gives an empty string; an unknown key gives "[key]" so that missing
		/// texts show up on screen.
		/// </summary>
		public string GetText(string theKey)
		{
			if (string.IsNullOrEmpty(theKey)) return string.Empty;

			if (!IsText(theKey)) return string.Format("[{0}]", theKey);

			return mTexts[theKey].Text;
		}

		/// <summary>
		/// Unlike the overload above, this one has no empty-key check, and errorLabel false turns
		/// an unknown key into an empty string.
		/// </summary>
		public string GetText(string theKey, bool errorLabel)
		{
			if (!IsText(theKey)) 
			{
				if(errorLabel == true)
					return string.Format("[{0}]", theKey);
				else
					return string.Empty;
			}

			return mTexts[theKey].Text;
		}

		public bool IsText(string theKey)
		{
			return mTexts.ContainsKey(theKey);
		}
		
		/// <summary>
		/// SetText only changes existing keys and AddText only creates new ones; the XML loader
		/// uses the pair as an upsert.
		/// </summary>
		public bool SetText(string theKey, string theText)
		{
			if (!mTexts.ContainsKey(theKey)) return false;
			
			mTexts[theKey].Text = theText;
			
			return true;
		}
		
		public bool AddText(string theKey, string theText, string theFileName)
		{
			if(mTexts.ContainsKey(theKey)) return false;
			if(!mFiles.ContainsKey(theFileName))
				mFiles[theFileName] = new TextFile();
			mTexts[theKey] = new TextData(theText, mFiles[theFileName]);
			return true;
		}

		/// <summary>
		/// Handles one token starting at theIndex, appends its output to theTextInsert and returns
		/// how many characters it consumed. For example, "[?]" with arguments {5} appends "5" and
		/// moves theArgIndex to 1. "[$]" with arguments {"name"} inserts the text of key "name".
		/// </summary>
		protected int ParseInset(string theText, int theIndex, StringBuilder theTextInsert, Stack<string> theIgnores, object[] theArgs, ref int theArgIndex, ContextKeyResolver theContext)
		{
			char lChar = theText[theIndex];
			int lEndBracket;
			if(lChar == '[')
			{
				// A '[' without a closing ']' falls through to the end and is copied as a single
				// character.
				lEndBracket = theText.IndexOf(']', theIndex);
				if(lEndBracket >= 0)
				{
					string lKey = theText.Substring(theIndex + 1, lEndBracket - theIndex - 1);
					string lParsedText = string.Empty;
					if(mTexts.ContainsKey(lKey))
					{
						lParsedText = GetText(lKey);
					}
					else if(lKey == "$")
					{
						if(theArgs == null || theArgIndex >= theArgs.Length)
						{
							theTextInsert.Append(theText.Substring(theIndex, lEndBracket - theIndex + 1));
							return lEndBracket - theIndex + 1;
						}
						if(theArgs[theArgIndex] != null)
						{
							lKey = theArgs[theArgIndex++].ToString();
						}
						lParsedText = GetText(lKey);
					}
					else if(lKey == "?")
					{
						if(theArgs == null || theArgIndex >= theArgs.Length)
						{
							theTextInsert.Append(theText.Substring(theIndex, lEndBracket - theIndex + 1));
							return lEndBracket - theIndex + 1;
						}
						if(theArgs[theArgIndex] != null)
						{
							lParsedText = theArgs[theArgIndex++].ToString();
						}
						else
						{
							// A null argument is not consumed and prints as "?".
							lParsedText = lKey;
						}

						lKey = string.Empty;
					}
					else
					{
						// Bracketed text that is neither a known key nor "$" or "?" is copied
						// verbatim, brackets included.
						theTextInsert.Append(theText.Substring(theIndex, lEndBracket - theIndex + 1));
						return lEndBracket - theIndex + 1;
					}
					// A key that is already being expanded inserts nothing, so a text that
					// contains "[A]" inside the text of A cannot recurse forever.
					foreach( string lIgnore in theIgnores )
					{
						if( lIgnore == lKey )
						{
							return lEndBracket - theIndex + 1;
						}
					}
					theIgnores.Push(lKey);
					ParseAndFormat(lParsedText, theIgnores, theArgs, ref theArgIndex, theContext, theTextInsert);
					theIgnores.Pop();
					return lEndBracket - theIndex + 1;
				}
			}
			if(lChar == '{')
			{
				
				lEndBracket = theText.IndexOf('}', theIndex);
				if(lEndBracket >= 0)
				{
					int aStartKeyIndex = theIndex + 1;
					// The colon search is limited to the characters inside the braces. With no
					// resolver, "{gold:0}" yields "0" and "{gold}" stays as "{gold}".
					int lColon = theText.IndexOf(":", aStartKeyIndex, lEndBracket - aStartKeyIndex);
					bool lHasColon = lColon >= aStartKeyIndex;
					string lKey;
					if (lHasColon)
					{
						lKey = theText.Substring(aStartKeyIndex, lColon - aStartKeyIndex);
					}
					else
					{
						lKey = theText.Substring(aStartKeyIndex, lEndBracket - aStartKeyIndex);
					}

					if(theContext == null)
					{
						if (lHasColon)
						{
							int lValueOffset = lColon + 1;
							
							theTextInsert.Append(theText.Substring(lValueOffset, lEndBracket - lValueOffset));
						}
						else
						{
							theTextInsert.Append(theText.Substring(theIndex, lEndBracket - theIndex + 1));							
						}
					}
					else
					{
						bool aKnownKey = false;
						string lParsedText = string.Empty;
						theContext(lKey, ref lParsedText, ref aKnownKey);
						// A resolved value that contains its own "{key}" is not re-parsed, which
						// avoids endless recursion; the default or the literal is used in that
						// case.
						if(aKnownKey && !lParsedText.Contains("{" + lKey + "}"))
						{
							ParseAndFormat(lParsedText, theIgnores, theArgs, ref theArgIndex, theContext, theTextInsert);
						}
						else
						{
							if (lHasColon)
							{
								int lValueOffset = lColon + 1;
								
								theTextInsert.Append(theText.Substring(lValueOffset, lEndBracket - lValueOffset));
							}
							else
							{
								theTextInsert.Append(theText.Substring(theIndex, lEndBracket - theIndex + 1));							
							}
						}
					}
					return lEndBracket - theIndex + 1;
				}
			}
			theTextInsert.Append(lChar);
			return 1;
		}
		
		public void ParseAndFormat(string theText, Stack<string> theIgnores, object[] theArgs, ref int theArgIndex, ContextKeyResolver theContext, StringBuilder outText)
		{
			// ParseInset always returns at least 1, so this loop always moves forward.
			for(int aIndex = 0; aIndex < theText.Length; )
			{
				aIndex += ParseInset(theText, aIndex, outText, theIgnores, theArgs, ref theArgIndex, theContext);
			}
		}
		
		public string ParseAndFormat(string theText, Stack<string> theIgnores, object[] theArgs, ref int theArgIndex, ContextKeyResolver theContext)
		{
			int aTextLenght = 0;
			if (theText == null)
			{
				_log.Error("theText is null !");
				theText = string.Empty;
			}
			else
			{
				aTextLenght = theText.Length;
			}
			// Capacity of twice the length plus one only presizes the builder; it is not a limit.
			StringBuilder aTextInsert = new StringBuilder(string.Empty, aTextLenght * 2 + 1);
			ParseAndFormat( theText, theIgnores, theArgs, ref theArgIndex, theContext, aTextInsert );
			
			return aTextInsert.ToString();
		}
		
		public string ParseAndFormat(string theText, Stack<string> theIgnores, ContextKeyResolver theContext)
		{
			int lArgIndex = 0;
			return ParseAndFormat(theText, theIgnores, null, ref lArgIndex, theContext);
		}
		
		/// <summary>
		/// The key is pushed as ignored first, so its own text cannot include itself. A missing key
		/// still gets parsed as "[key]", which comes out unchanged.
		/// </summary>
		public string ParseAndFormat(string theTextKey)
		{
			string lText = GetText(theTextKey);
			if(lText == string.Empty) return string.Empty;
			Stack<string> lIgnores = new Stack<string>();
			lIgnores.Push( theTextKey );
			int lArgIndex = 0;
			return ParseAndFormat(lText, lIgnores, null, ref lArgIndex, null);
		}
		
		public string ParseAndFormat(string theTextKey, ContextKeyResolver theContext)
		{
			string lText = GetText(theTextKey);
			if(lText == string.Empty) return string.Empty;
			Stack<string> lIgnores = new Stack<string>();
			lIgnores.Push( theTextKey );
			int lArgIndex = 0;
			return ParseAndFormat(lText, lIgnores, null, ref lArgIndex, theContext);
		}
		
		public string ParseAndFormat(string theTextKey, ContextKeyResolver theContext, params object[] theArgs)
		{
			string lText = GetText(theTextKey);
			if(lText == string.Empty) return string.Empty;
			Stack<string> lIgnores = new Stack<string>();
			lIgnores.Push( theTextKey );
			int lArgIndex = 0;
			return ParseAndFormat(lText, lIgnores, theArgs, ref lArgIndex, theContext);
		}
		
		public string ParseAndFormat(string theTextKey, params object[] theArgs)
		{
			string lText = GetText(theTextKey);
			if(lText == string.Empty) return string.Empty;
			Stack<string> lIgnores = new Stack<string>();
			lIgnores.Push( theTextKey );
			int lArgIndex = 0;
			return ParseAndFormat(lText, lIgnores, theArgs, ref lArgIndex, null);
		}

		protected string mResourcePath = string.Empty;
		protected Dictionary<string, TextData> mTexts = new Dictionary<string, TextData>();
		protected Dictionary<string, TextFile> mFiles = new Dictionary<string, TextFile>();
	}
}
