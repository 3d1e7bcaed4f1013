/*
 * Turns an object's public properties into storage folder items by reflection. Numeric and string
 * properties become typed items named after the property. Other properties become subfolders
 * filled by a recursive call. An object implementing IStorageSerializable can take over any
 * property itself, and items from an optional trash folder are appended last.
 */
using System;
using System.Reflection;

namespace Storage
{
	// Конвертирует объект в папку
	public class ObjectToStorage
	{
		public ObjectToStorage()
		{
		}

		public static void makeStorageFolder(CStorageFolder folder, object obj, bool writeObjects, bool skipNulls,
		                                     CStorageFolder folderTrash)
		{
			IStorageSerializable ios = obj as IStorageSerializable;

			PropertyInfo[] props = obj.GetType().GetProperties();
			foreach (PropertyInfo prop in props)
			{
				if (ios != null)
				{
					// A true return means the object wrote this property itself, so the default
					// handling is skipped.
					if (ios.serialize(prop, folder, obj) == true)
					{
						continue;
					}
				}

				var val = prop.GetValue(obj, null);
				if (prop.PropertyType == typeof(int))
				{
					folder.AddItem(new CStorageInt(prop.Name, (int)val));
				}
				else if (prop.PropertyType == typeof(uint))
				{
					folder.AddItem(new CStorageUInt(prop.Name, (uint)val));
				}
				else if (prop.PropertyType == typeof(float))
				{
					folder.AddItem(new CStorageFloat(prop.Name, (float)val));
				}
				else if (prop.PropertyType == typeof(double))
				{
					folder.AddItem(new CStorageDouble(prop.Name, (double)val));
				}
				else if (prop.PropertyType == typeof(string))
				{
					// A null string is stored as empty rather than skipped.
					var v = val == null ? String.Empty : (string)val;
					folder.AddItem(new CStorageString(prop.Name, v));
				}
				else if (writeObjects)
				{
					if (val == null)
					{
						if (skipNulls == false)
						{
							// With skipNulls, a null object property is left out; otherwise
							// serialization stops with an exception.
							throw new Exception("Property '" + prop.Name + "' must have value to perform serialization.");
						}
					}
					else
					{
						var newFolder = new CStorageFolder(prop.Name);
						CStorageFolder newFolderTrash = null;
						if (folderTrash != null)
						{
							// The trash subfolder with the property's name goes down to the nested
							// call, which always writes objects whatever writeObjects was here.
							newFolderTrash = folderTrash.GetFolder(prop.Name);
						}

						makeStorageFolder(newFolder, val, true, skipNulls, newFolderTrash);
						folder.AddItem(newFolder);
					}
				}
				else
				{
					throw new Exception("Can't serialize prop " + prop.Name + " of object " + obj.ToString());
				}
			}

			// Не сериализованные параметры
			if (folderTrash != null)
			{
				for (int i = 0; i < folderTrash.Items.Count; i++)
				{
					folder.AddItem(folderTrash.GetItem(i));
				}
			}
		}
	}
}
