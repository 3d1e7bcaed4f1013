using System;
using System.IO;
using System.Xml;
using Common.Logger;

namespace Storage
{
	/// <summary>
	/// Reads storage XML files into folders.
	///
	/// Format. Every element is one storage item; its tag is the item's type (the Datatag of the
	/// class), the attribute name="..." its name (optional: items may be unnamed; names may hold
	/// any text, e.g. resource paths with '/'), and its text the value, in invariant culture:
	///   folder  CStorageFolder   child elements are its items, in order; names may repeat
	///   str     CStorageString   text as is ("" when empty)
	///   int     CStorageInt      Int32          uint    CStorageUInt    UInt32
	///   int64   CStorageInt64    Int64          uint64  CStorageUInt64  UInt64
	///   float   CStorageFloat    Single, '.'    double  CStorageDouble  Double, '.'
	///   bin     CStorageBinary   bytes in base64
	/// Empty numeric text reads as 0. Any value is read by the GetItemAs... getters through its text,
	/// so an int 1 reads as bool true, a uint as int, and so on.
	/// The document element is the file's root folder; its own tag is not checked (folder is usual):
	///   &lt;?xml version="1.0" encoding="utf-8"?&gt;
	///   &lt;folder name="exp_level"&gt;
	///     &lt;folder name="1"&gt;&lt;int name="level"&gt;1&lt;/int&gt;&lt;uint name="exp"&gt;0&lt;/uint&gt;&lt;/folder&gt;
	///   &lt;/folder&gt;
	/// The file's root folder is read into the caller's folder (which takes the root's name and
	/// children), or with addRoot into a new subfolder of it, so that several files can be kept
	/// side by side. ResourceLoader.LoadFromXML reads Resources text assets the same way; it takes
	/// the node after the document's first one, so those files must start with the XML declaration.
	/// </summary>
	public static class CStorageSerializer
	{
		public const string NameAttribute = "name";

		private static readonly Logger _log = Logger.get(typeof(CStorageSerializer));

		public static bool loadFromFile(string fileName, CStorageFolder folder)
		{
			return loadFromFile(fileName, folder, false, false);
		}

		/// <summary>
		/// With addRoot the file's root becomes a new subfolder of folder; without it folder itself
		/// becomes the root. With rootFilename that folder is then renamed to the file name without
		/// extension. Returns false when the file is missing, is not XML or holds a bad item.
		/// </summary>
		public static bool loadFromFile(string fileName, CStorageFolder folder, bool addRoot, bool rootFilename)
		{
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
			{
				_log.Error("Storage file not found: '{0}'", fileName);
				return false;
			}

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(fileName);
			}
			catch (Exception e)
			{
				_log.Error("Can't read storage file '{0}': {1}", fileName, e.Message);
				return false;
			}

			CStorageFolder target = folder;
			if (addRoot)
			{
				target = new CStorageFolder();
				folder.AddItem(target);
			}
			if (!target.Deserialize(doc.DocumentElement))
			{
				_log.Error("Can't parse storage file '{0}'", fileName);
				return false;
			}
			if (rootFilename)
			{
				target.Name = Path.GetFileNameWithoutExtension(fileName);
			}
			return true;
		}

		// Пустой элемент по тегу XML; null для неизвестного тега
		public static CStorageItem createItem(string tag)
		{
			switch (tag)
			{
				case CStorageFolder.StorageTag:
					return new CStorageFolder();
				case CStorageString.StorageTag:
					return new CStorageString();
				case CStorageInt.StorageTag:
					return new CStorageInt();
				case CStorageUInt.StorageTag:
					return new CStorageUInt();
				case CStorageInt64.StorageTag:
					return new CStorageInt64();
				case CStorageUInt64.StorageTag:
					return new CStorageUInt64();
				case CStorageFloat.StorageTag:
					return new CStorageFloat();
				case CStorageDouble.StorageTag:
					return new CStorageDouble();
				case CStorageBinary.StorageTag:
					return new CStorageBinary();
			}
			return null;
		}
	}
}
