/*
 * Keeps the program's shared registry of images, fonts, cursors, sounds and texture atlases, each
 * in a dictionary keyed by string id, and loads or releases them on request. Registries are filled
 * from resources XML by Load and the Read* methods, from font XML by LoadFonts, and from atlas
 * text assets by LoadAtalses. The Get* methods resolve an id, load the resource on demand and fall
 * back to the entry named "default" when loading fails. Images are looked up in the atlases before
 * their own file, and fonts go through an alias table before the font dictionary. The Upload*
 * methods release loaded data but keep the entries, so a later Get* loads them again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using System.IO;

namespace Gui
{
	/// <summary>
	/// Resource manager.
	/// </summary>
	class ResourceManager
	{
		/// <summary>
		/// One shared instance, so every caller sees the same dictionaries and the same loaded
		/// state.
		/// </summary>
		public static readonly ResourceManager Singleton = new ResourceManager();
		/// <summary>
		/// Each resource dictionary is keyed by the resource's Id, or by its Path when the Id is
		/// already taken (see AddResource).
		/// </summary>
		protected Dictionary<string, ImageResource> mImages = new Dictionary<string, ImageResource>(); // список загруженных изображений
		protected Dictionary<string, FontResource> mFonts = new Dictionary<string, FontResource>(); // список загруженных шрифтов
		protected Dictionary<string, CursorResource> mCursors = new Dictionary<string, CursorResource>(); // список загруженных курсоров
		protected Dictionary<string, SoundResource> mSounds = new Dictionary<string, SoundResource>(); // список загруженных звуков
		protected Dictionary<string, AtlasResource> mAtlases = new Dictionary<string, AtlasResource>(); // список загруженных атласов
		/// <summary>
		/// Maps an alias name to a FontAliasInfo that names a real entry in mFonts and says whether
		/// its border is stripped; filled only by ReadFont.
		/// </summary>
		protected Dictionary<string, FontAliasInfo> mFontAliases = new Dictionary<string, FontAliasInfo>(); // Font aliases
		public bool IsImageResourcesLoaded;
		
		/// <summary>
		/// These properties hand out the live dictionaries, so callers that change them change the
		/// manager's own state.
		/// </summary>
		public Dictionary<string, ImageResource> Images { get { return mImages; } }
		public Dictionary<string, FontResource> Fonts { get { return mFonts; } } 
		public Dictionary<string, CursorResource> Cursors { get { return mCursors; } }
		public Dictionary<string, SoundResource> Sounds { get { return mSounds; } }
		public Dictionary<string, AtlasResource> Atlases { get { return mAtlases; } }

		//-------------------------------------------------------------------
		public ImageResource GetImageResource(string theId)
		{
			// Plain lookup that returns null for an unknown id; unlike GetImage it neither creates
			// nor loads anything.
			ImageResource aResource;
			mImages.TryGetValue(theId, out aResource);
			return aResource;
		}

		//-------------------------------------------------------------------
		public FontResource GetFontResource(string theId)
		{
			FontResource aResource;
			mFonts.TryGetValue(theId, out aResource);
			return aResource;
		}

		//-------------------------------------------------------------------
		public CursorResource GetCursorResource(string theId)
		{
			CursorResource aResource;
			mCursors.TryGetValue(theId, out aResource);
			return aResource;
		}

		//-------------------------------------------------------------------
		public SoundResource GetSoundResource(string theId)
		{
			SoundResource aResource;
			mSounds.TryGetValue(theId, out aResource);
			return aResource;
		}

		//-------------------------------------------------------------------
		public AtlasResource GetAtlasResource(string theId)
		{
			AtlasResource aResource;
			mAtlases.TryGetValue(theId, out aResource);
			return aResource;
		}

		//-------------------------------------------------------------------
		public Graphics.Image GetImage(string theId)
		{
			// Resolves the id to a file name: a known image resource supplies its Path, otherwise
			// the id itself is used. For example, id "btn" with Path "Gui/Btn" is searched in the
			// atlases as "gui/btn".
			ImageResource vImageResource;
			string sName = theId;
			if (mImages.TryGetValue(theId, out vImageResource))
				sName = vImageResource.Path;

			// Only the atlas search below uses the lowercased name; loading the image on its own
			// still uses the resource's own Path.
			sName = sName.ToLower();

			// find image in atlases
			foreach (KeyValuePair<string, AtlasResource> pair in mAtlases)
			{
				if (pair.Value.Atlas.ContainImage(sName))
				{
					bool wasLoaded = pair.Value.IsLoaded();
					// The atlas is loaded on demand before the image is taken from it. If loading
					// fails or the image is missing or invalid, the search goes on to the next
					// atlas.
					if (pair.Value.Load())
					{
						Graphics.Image vImage = pair.Value.Atlas.GetImage(sName);
						if (vImage != null && vImage.IsValid)
						{
							// Frame grid settings from the image's resource entry are copied onto
							// the atlas image, so a sprite sheet keeps its Cols and Rows when it
							// comes from an atlas.
							if (vImageResource != null)
							{
								vImage.Cols = vImageResource.Cols;
								vImage.Rows = vImageResource.Rows;
							}
							return vImage;
						}
					}
				}
			}

			// The image is in no atlas and has no entry, so one is registered with id and path
			// both set to theId, and later calls reuse it. The entry stays registered even if the
			// load below fails.
			if (vImageResource == null)
			{
				vImageResource = new ImageResource(theId, theId);
				AddResource(mImages, vImageResource);
			}

			// When the image itself fails to load, the "default" image takes its place; the result
			// of loading the default is not checked, and its Image is returned as it is.
			if(!vImageResource.Load())
			{
				// Загружаем заглушку
				mImages.TryGetValue("default", out vImageResource);
				if (vImageResource == null)
					return null;
				vImageResource.Load();
			}

			return vImageResource.Image;
		}

		//-------------------------------------------------------------------
		public bool UploadImage(string theId)
		{
			// Returns false for an unknown id, otherwise the resource's own Upload result. The
			// entry stays in the dictionary, so GetImage can load it again.
			Resource aResource = GetImageResource(theId);
			if (aResource == null)
				return false;
			return aResource.Upload();
		}

		//-------------------------------------------------------------------
		public Graphics.Font GetFont(string theId)
		{
			// An empty id stands for "default". The id is first looked up as an alias; an alias
			// supplies the real font name and the border flag, and any other id is used directly
			// as the name with its border kept.
			FontResource aResource = null;
			if (theId == string.Empty)
				theId = "default";
			string sName;
			bool disableBorder;
			if (mFontAliases.ContainsKey(theId))
			{
				var alias = mFontAliases[theId];
				sName = alias.Name;
				disableBorder = alias.DisableBorder;
			}
			else
			{
				sName = theId;
				disableBorder = false;
			}
			if (mFonts.TryGetValue(sName, out aResource))
			{
				// The result of Load is ignored, so the font object is used below whether or not
				// loading succeeded.
				aResource.Load();
			}
				
			// An unresolved id falls back once to "default". The recursion stops there because,
			// for theId "default", a missing font returns null instead of recursing again.
			if(aResource == null && theId != "default")
			{
				Graphics.Font theDefFont = GetFont("default");
				return theDefFont;
			}
			if(aResource == null)
			{
				return null;
			}
			// The border changes and AliasName below are made on the object returned by
			// ShallowClone, not on aResource.Font itself.
			Graphics.Font resultFont = aResource.Font.ShallowClone();
			if (disableBorder)
			{
				// Stripping the border shrinks the metrics by its width. For example, Ascent 20,
				// Descent 6, Height 30 and BorderWidth 2 become 18, 8, 26 and 0.
				resultFont.Ascent -= resultFont.BorderWidth;
				resultFont.Descent += resultFont.BorderWidth;
				resultFont.Height -= resultFont.BorderWidth * 2;
				resultFont.BorderWidth = 0;
			}
			// Records the id that was requested (the alias), not the resolved font name.
			resultFont.AliasName = theId;
			return resultFont;
		}

		//-------------------------------------------------------------------
		public static bool CompareFonts(Graphics.Font font1, Graphics.Font font2)
		{
			// Two nulls are equal and a single null is not. Otherwise only Tag and BorderWidth are
			// compared, so a font and its border-stripped alias compare unequal.
			if (font1 == null && font2 == null)
				return true;
			if (font1 == null || font2 == null)
				return false;
			return font1.Tag == font2.Tag && font1.BorderWidth == font2.BorderWidth;
		}

		//-------------------------------------------------------------------
		public bool UploadFont(string theId)
		{
			Resource aResource = GetFontResource(theId);
			if (aResource == null)
				return false;
			return aResource.Upload();
		}
		//-------------------------------------------------------------------
		public Graphics.Cursor GetCursor(string theId)
		{
			// Same pattern as GetSound and GetAtlas: register an entry with id and path both theId
			// if it is missing, load it, and on failure fall back to the "default" entry, or
			// return null if there is none.
			CursorResource aResource;
			if(!mCursors.TryGetValue(theId, out aResource))
			{
				aResource = new CursorResource(theId, theId);
				AddResource(mCursors, aResource);
			}

            if (!aResource.Load())
            {
                // Загружаем заглушку
                mCursors.TryGetValue("default", out aResource);
                if (aResource == null)
                    return null;
                aResource.Load();
            }

			return aResource.Cursor;
		}

		//-------------------------------------------------------------------
		public bool UploadCursor(string theId)
		{
			Resource aResource = GetCursorResource(theId);
			if (aResource == null)
				return false;
			return aResource.Upload();;
		}

		//-------------------------------------------------------------------
		public Audio.Sound GetSound(string theId)
		{
			// A sound that fails to load is replaced by the "default" sound; its entry keeps the
			// failed path for later attempts.
			SoundResource aResource;
			if(!mSounds.TryGetValue(theId, out aResource))
			{
				aResource = new SoundResource(theId, theId);
				AddResource(mSounds, aResource);
			}

            if (!aResource.Load())
            {
                // Загружаем заглушку
                mSounds.TryGetValue("default", out aResource);
                if (aResource == null)
                    return null;
                aResource.Load();
            }

			return aResource.Sound;
		}

		//-------------------------------------------------------------------
		public bool UploadSound(string theId)
		{
			Resource aResource = GetSoundResource(theId);
			if (aResource == null)
				return false;
			return aResource.Upload();;
		}

		//-------------------------------------------------------------------
		public Graphics.Atlas GetAtlas(string theId)
		{
			// Atlases created here use theId as their path, unlike those from LoadAtalses, whose
			// ids are built from the XML folder.
			AtlasResource aResource;
			if (!mAtlases.TryGetValue(theId, out aResource))
			{
				aResource = new AtlasResource(theId, theId);
				AddResource(mAtlases, aResource);
			}

			if (!aResource.Load())
			{
				// Загружаем заглушку
				mAtlases.TryGetValue("default", out aResource);
				if (aResource == null)
					return null;
				aResource.Load();
			}

			return aResource.Atlas;
		}

		//-------------------------------------------------------------------
		public bool UploadAtlas(string theId)
		{
			Resource aResource = GetAtlasResource(theId);
			if (aResource == null)
				return false;
			return aResource.Upload(); ;
		}

		//-------------------------------------------------------------------
		protected bool AddResource<TResource>(Dictionary<string, TResource> vResourcesList, TResource resource)
															where TResource: Resource
		{
			// Tries to store the resource under its Id and, if that is null or taken, under its
			// Path. For example, with Id "a" taken and Path "p" free, it is stored as "p". Returns
			// false when the resource is null or neither key can be used, and the resource is then
			// dropped without notice.
			bool aResult = false;
			if(resource != null)
			{
				if(resource.Id != null && !vResourcesList.ContainsKey(resource.Id))
				{
					vResourcesList.Add(resource.Id, resource);
					aResult = true;
				}
				else if(resource.Path != null && resource.Path != resource.Id && !vResourcesList.ContainsKey(resource.Path))
				{
					vResourcesList.Add(resource.Path, resource);
					aResult = true;
				}
			}
			return aResult;
		}

		//-------------------------------------------------------------------
		public void LoadImages()
		{
			// Loads every registered image, whatever its group; LoadAllFonts, LoadAllCursors,
			// LoadAllSounds and LoadAllAtlases do the same for their kinds.
			foreach(KeyValuePair<string,ImageResource> anImagePair in mImages)
				anImagePair.Value.Load();
		}

		//-------------------------------------------------------------------
		public void UploadImages()
		{
			foreach (KeyValuePair<string, ImageResource> anImagePair in mImages)
				anImagePair.Value.Upload();
		}

		//-------------------------------------------------------------------
		public void LoadAllFonts()
		{
			foreach(KeyValuePair<string,FontResource> aFontPair in mFonts)
				aFontPair.Value.Load();
		}

		//-------------------------------------------------------------------
		public void UploadFonts()
		{
			foreach(KeyValuePair<string,FontResource> aFontPair in mFonts)
				aFontPair.Value.Upload();
		}

		//-------------------------------------------------------------------
		public void LoadAllCursors()
		{
			foreach (KeyValuePair<string, CursorResource> aCursorPair in mCursors)
				aCursorPair.Value.Load();
		}

		//-------------------------------------------------------------------
		public void UploadCursors()
		{
			foreach (KeyValuePair<string, CursorResource> aCursorPair in mCursors)
				aCursorPair.Value.Upload();
		}

		//-------------------------------------------------------------------
		public void LoadAllSounds()
		{
			foreach(KeyValuePair<string,SoundResource> anSoundPair in mSounds)
				anSoundPair.Value.Load();
		}

		//-------------------------------------------------------------------
		public void UploadSounds()
		{
			foreach(KeyValuePair<string,SoundResource> anSoundPair in mSounds)
				anSoundPair.Value.Upload();
		}
		
		//-------------------------------------------------------------------
		public void LoadAllAtlases()
		{
			foreach (KeyValuePair<string, AtlasResource> anAtlasPair in mAtlases)
				anAtlasPair.Value.Load();
		}

		//-------------------------------------------------------------------
		public void UploadAtlases()
		{
			// Passes a predicate that is always true, so every atlas is released and logged.
			UploadAtlases(x => true);
		}

		//-------------------------------------------------------------------
		public void UploadAtlases(Predicate<AtlasResource> unloadCriteria)
		{
			foreach (KeyValuePair<string, AtlasResource> anAtlasPair in mAtlases)
			{
				// The caller's predicate picks which atlases to release; each one picked is logged
				// with its path before Upload.
				if (unloadCriteria(anAtlasPair.Value))
				{
					Debug.Log("Unload atlas: " + anAtlasPair.Value.Path);
					anAtlasPair.Value.Upload();
				}
			}
		}

		//-------------------------------------------------------------------
		public void LoadImageGroup(string theGroup)
		{
			// Groups are compared without regard to case. Every resource must have a non-null
			// Group, because Equals is called on it.
			foreach(KeyValuePair<string, ImageResource> anImagePair in mImages)
				if(anImagePair.Value.Group.Equals(theGroup, StringComparison.OrdinalIgnoreCase))
					anImagePair.Value.Load();
		}

		//-------------------------------------------------------------------
		public void UploadImageGroup(string theGroup)
		{
			foreach(KeyValuePair<string, ImageResource> anImagePair in mImages)
				if(anImagePair.Value.Group.Equals(theGroup, StringComparison.OrdinalIgnoreCase))
					anImagePair.Value.Upload();
		}

		//-------------------------------------------------------------------
		public void LoadFontGroup(string theGroup)
		{
			foreach(KeyValuePair<string,FontResource> aFontPair in mFonts)
				if(aFontPair.Value.Group.Equals(theGroup, StringComparison.OrdinalIgnoreCase))
					aFontPair.Value.Load();
		}

		//-------------------------------------------------------------------
		public void UploadFontGroup(string theGroup)
		{
			foreach(KeyValuePair<string,FontResource> aFontPair in mFonts)
				if(aFontPair.Value.Group.Equals(theGroup, StringComparison.OrdinalIgnoreCase))
					aFontPair.Value.Upload();
		}

		//-------------------------------------------------------------------
		public void LoadCursorGroup(string theGroup)
		{
			foreach (KeyValuePair<string, CursorResource> aCursorPair in mCursors)
				if (aCursorPair.Value.Group.Equals(theGroup, StringComparison.OrdinalIgnoreCase))
					aCursorPair.Value.Load();
		}

		//-------------------------------------------------------------------
		public void UploadCursorGroup(string theGroup)
		{
			foreach (KeyValuePair<string, CursorResource> aCursorPair in mCursors)
				if (aCursorPair.Value.Group.Equals(theGroup, StringComparison.OrdinalIgnoreCase))
					aCursorPair.Value.Upload();
		}

		//-------------------------------------------------------------------
		public void LoadSoundGroup(string theGroup)
		{
			foreach(KeyValuePair<string,SoundResource> anSoundPair in mSounds)
				if(anSoundPair.Value.Group.Equals(theGroup, StringComparison.OrdinalIgnoreCase))
					anSoundPair.Value.Load();
		}

		//-------------------------------------------------------------------
		public void UploadSoundGroup(string theGroup)
		{
			foreach(KeyValuePair<string,SoundResource> anSoundPair in mSounds)
				if(anSoundPair.Value.Group.Equals(theGroup, StringComparison.OrdinalIgnoreCase))
					anSoundPair.Value.Upload();
		}

		//-------------------------------------------------------------------
		public void LoadAtlasGroup(string theGroup)
		{
			foreach (KeyValuePair<string, AtlasResource> anAtlasPair in mAtlases)
				if (anAtlasPair.Value.Group.Equals(theGroup, StringComparison.OrdinalIgnoreCase))
					anAtlasPair.Value.Load();
		}

		//-------------------------------------------------------------------
		public void UploadAtlasGroup(string theGroup)
		{
			foreach (KeyValuePair<string, AtlasResource> anAtlasPair in mAtlases)
				if (anAtlasPair.Value.Group.Equals(theGroup, StringComparison.OrdinalIgnoreCase))
					anAtlasPair.Value.Upload();
		}	
		
		//-------------------------------------------------------------------
		public void LoadGroup(string theGroup)
		{
			// Loads the group across all five kinds in turn: images, fonts, cursors, sounds, then
			// atlases.
			LoadImageGroup(theGroup);
			LoadFontGroup(theGroup);
			LoadCursorGroup(theGroup);
			LoadSoundGroup(theGroup);
			LoadAtlasGroup(theGroup);
		}

		//-------------------------------------------------------------------
		public void UploadGroup(string theGroup)
		{
			UploadImageGroup(theGroup);
			UploadFontGroup(theGroup);
			UploadCursorGroup(theGroup);
			UploadSoundGroup(theGroup);
			UploadAtlasGroup(theGroup);
		}

		//-------------------------------------------------------------------
		public void Upload()
		{
			// Releases every resource of every kind and keeps all entries registered.
			UploadImages();
			UploadFonts();
			UploadCursors();
			UploadSounds();
			UploadAtlases();
		}

		//-------------------------------------------------------------------
		public void Clear()
		{
			// Drops the entries without calling Upload on them. The font aliases in mFontAliases
			// are kept.
			mImages.Clear();
			mFonts.Clear();
			mCursors.Clear();
			mSounds.Clear();
			mAtlases.Clear();
		}

		//---------------------------------------------------------------------------
		private bool IsValidAtlassName(string sPath)
		{
			// Asks AtlasResourceInfo whether the atlas named by this asset suits the current
			// platform, and logs the choice either way.
			var info = new AtlasResourceInfo(sPath);
			if (info.IsValidForCurrentPlatform())
			{
				Debug.Log("Using atlas: " + sPath);
				return true;
			}
			Debug.Log("Ignoring atlas: " + sPath);
			return false;
		}

		//-------------------------------------------------------------------
		public bool LoadAtalses(string theXMLPath, string thePNGPath)
		{
			// Releases and forgets all current atlases first, so this replaces the whole atlas set
			// rather than adding to it.
			UploadAtlases();
			mAtlases.Clear();
			TextAsset[] resources = ResourcesEx.LoadAll<TextAsset>(theXMLPath);
			if(resources == null)
			{
				Debug.Log(string.Format("Error. Can't load atlases from '{0}'", theXMLPath));
				return false;
			}

			string atlasId = string.Empty;
			foreach(TextAsset atlasProto in resources)
			{
				if(atlasProto == null)
				{
					continue;
				}
                if (!IsValidAtlassName(atlasProto.name))
                {
                    continue;
                }
				// Ids and image paths are built from the two folders and the asset name. For
				// example, folders "Atlases/Xml" and "Atlases/Png" with asset "ui" give
				// "Atlases/Xml/ui" and "Atlases/Png/ui".
				atlasId = string.Format("{0}/{1}", theXMLPath, atlasProto.name);
				string atlasPNGPath = string.Format("{0}/{1}", thePNGPath, atlasProto.name);

				AtlasResource resource = new AtlasResource(atlasId, atlasId);
				AddResource(mAtlases, resource);
				// The atlas data is read at once with both paths, even if AddResource did not
				// store the resource.
				resource.Atlas.Load(atlasId, atlasPNGPath);
			}

			return true;
		}

		//-------------------------------------------------------------------
		public bool LoadFonts(string sPath)
		{
			// Builds a FontResource from each font element in the asset. It returns true even when
			// the asset cannot be loaded.
			TextAsset resource = ResourcesEx.LoadResources<TextAsset>(sPath);
			if (resource != null)
			{
				XmlTextReader aReader = new XmlTextReader(new MemoryStream(resource.bytes, false));
				// A null XmlResolver stops the reader from resolving external DTDs or entities.
				aReader.XmlResolver = null;
				aReader.WhitespaceHandling = WhitespaceHandling.Significant;
				while(aReader.Read())
				{
					if (aReader.NodeType == XmlNodeType.Element && aReader.Name == "font")
					{
						// Every font is given the file path. AddResource then keys it by the Id
						// that Load read from the element, or by that path if the Id is taken.
						FontResource aResource = new FontResource(sPath);
						aResource.Load(aReader);
						AddResource(mFonts, aResource);
					}
				}
				aReader.Close();
			}
			return true;
		}

		//-------------------------------------------------------------------
		public bool Load(string theName)
		{
			// Returns false when the asset is missing or any exception is thrown while parsing.
			// The finally block closes the reader in both outcomes.
			TextAsset resource = ResourcesEx.LoadResources<TextAsset>(theName);
			if (resource == null)
				return false;
			
			XmlTextReader aReader = null;
			try
			{
				aReader = new XmlTextReader(new MemoryStream(resource.bytes, false));
				aReader.XmlResolver = null;
				aReader.WhitespaceHandling = WhitespaceHandling.Significant;
				while(aReader.Read())
				{
					if (aReader.NodeType != XmlNodeType.Element)
						continue;
					// Each element is handed to ReadResources, which ignores any element not named
					// "resources".
					ReadResources(aReader);
				}
			}
			catch(Exception)
			{
				return false;
			}
			finally
			{
				if(aReader != null)
					aReader.Close();
			}
			return true;
		}

		//-------------------------------------------------------------------
		public bool ReadResources(XmlTextReader theReader)
		{
			// Невалидный тэг
			if(theReader.Name != "resources")
				return false;
			// Пустой файл с ресурсами
			if(theReader.IsEmptyElement)
				return true;
			// Reads the children of the resources element. The loop stops at the first node whose
			// depth is not greater, which is the closing resources tag.
			int aDepth = theReader.Depth;
			while(theReader.Read())
			{
				if(aDepth >= theReader.Depth)
					break;
				if(theReader.NodeType != XmlNodeType.Element)
					continue;
				// Every child element is offered to all four readers, and each acts only on its
				// own tag name. Atlases are not read from this file.
				ReadImage(theReader);
				ReadFont(theReader);
				ReadCursor(theReader);
				ReadSound(theReader);
			}
			return true;
		}

		//-------------------------------------------------------------------
		public bool ReadImage(XmlTextReader theReader)
		{
			// The element's attributes fill the new resource through the attribute index interface
			// that the resource implements. A resource whose keys are already taken is dropped.
			if(theReader.Name != "image")
				return false;
			ImageResource anImage = new ImageResource();
			Common.XmlAttributes.ReadAttributes(theReader, anImage);
			bool aResult = AddResource(mImages, anImage);
			return aResult;
		}

		//-------------------------------------------------------------------
		public bool ReadFont(XmlTextReader theReader)
		{
			if (theReader.Name != "font")
				return false;
			// A font element here defines an alias for an already loaded font, not a new
			// FontResource.
			FontAliasInfo alias = new Gui.FontAliasInfo();
			alias.Read(theReader);
			if (!alias.IsValid)
			{
				Debug.LogError("Incorrect font alias");
				return false;
			}
			// A repeated alias is logged as an error but still replaces the earlier definition.
			if (mFontAliases.ContainsKey(alias.Alias))
			{
				Debug.LogError("Font alias redefinition: '" + alias.Alias + "'");
			}
			mFontAliases[alias.Alias] = alias;
			return true;
		}

		//-------------------------------------------------------------------
		public bool ReadCursor(XmlTextReader theReader)
		{
			if(theReader.Name != "cursor")
				return false;
			// Cursor entries are filled from attributes the same way as images, and AddResource
			// drops duplicates.
			CursorResource aCursor = new CursorResource();
			Common.XmlAttributes.ReadAttributes(theReader, aCursor);
			bool aResult = AddResource(mCursors, aCursor);
			return aResult;
		}
		
		//-------------------------------------------------------------------
		public bool ReadSound(XmlTextReader theReader)
		{
			if(theReader.Name != "sound")
				return false;
			// The volume and auto_upload attributes are read through SoundResource's SetAttribute.
			SoundResource sound = new SoundResource();
			Common.XmlAttributes.ReadAttributes(theReader, sound);
			bool aResult = AddResource(mSounds, sound);
			return aResult;
		}
	}
}
