using System;
using System.Globalization;
using System.Xml;

namespace Storage
{
	/// <summary>
	/// Именованный элемент хранилища: папка или значение. Числа и флаги читаются из текстового
	/// вида элемента, так что значение одного типа читается и как другой (int как bool, uint как
	/// int...).
	/// </summary>
	public abstract class CStorageItem
	{
		protected string m_Name;
		protected eStags m_Type;

		protected CStorageItem(eStags type)
		{
			m_Type = type;
		}

		protected CStorageItem(string name, eStags type)
		{
			m_Name = name;
			m_Type = type;
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public eStags Type
		{
			get { return m_Type; }
		}

		// Тег элемента в XML
		public abstract string Datatag();

		// Возвращает копию
		public abstract CStorageItem Clone();

		// Читает элемент из узла XML
		public abstract bool Deserialize(XmlNode node);

		// Имя берётся из атрибута name; без него имя остаётся прежним
		protected void ReadName(XmlNode node)
		{
			XmlAttribute name = node.Attributes != null ? node.Attributes[CStorageSerializer.NameAttribute] : null;
			if (name != null)
			{
				m_Name = name.Value;
			}
		}

		// Текстовый вид значения; у папки его нет
		public virtual string asString()
		{
			return null;
		}

		/// <summary>
		/// Items are equal when name, type and value match.
		/// </summary>
		public virtual bool Equals(CStorageItem other)
		{
			return other != null && other.m_Name == m_Name && other.m_Type == m_Type;
		}

		public int asInt()
		{
			return ToInt32(asString(), 0);
		}

		public uint asUInt()
		{
			return ToUInt32(asString(), 0);
		}

		/// <summary>
		/// "true"/"false", or a number: any nonzero number is true.
		/// </summary>
		public bool asBool()
		{
			return ToBoolean(asString(), false);
		}

		#region Text conversions
		// An empty or absent text gives the default; other text that is not a number of that
		// type throws, as Convert does.
		internal static int ToInt32(string s, int def)
		{
			return string.IsNullOrEmpty(s) ? def : Convert.ToInt32(s, CultureInfo.InvariantCulture);
		}

		internal static uint ToUInt32(string s, uint def)
		{
			return string.IsNullOrEmpty(s) ? def : Convert.ToUInt32(s, CultureInfo.InvariantCulture);
		}

		internal static long ToInt64(string s, long def)
		{
			return string.IsNullOrEmpty(s) ? def : Convert.ToInt64(s, CultureInfo.InvariantCulture);
		}

		internal static ulong ToUInt64(string s, ulong def)
		{
			return string.IsNullOrEmpty(s) ? def : Convert.ToUInt64(s, CultureInfo.InvariantCulture);
		}

		internal static float ToSingle(string s, float def)
		{
			return string.IsNullOrEmpty(s) ? def : Convert.ToSingle(s, CultureInfo.InvariantCulture);
		}

		internal static double ToDouble(string s, double def)
		{
			return string.IsNullOrEmpty(s) ? def : Convert.ToDouble(s, CultureInfo.InvariantCulture);
		}

		internal static bool ToBoolean(string s, bool def)
		{
			if (string.IsNullOrEmpty(s))
			{
				return def;
			}
			bool b;
			if (bool.TryParse(s, out b))
			{
				return b;
			}
			return Convert.ToDouble(s, CultureInfo.InvariantCulture) != 0.0;
		}
		#endregion
	}
}
