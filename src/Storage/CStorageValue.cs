using System;
using System.Globalization;
using System.Xml;

namespace Storage
{
	/// <summary>
	/// Элемент со значением типа T. В XML значение - текст элемента: &lt;int name="level"&gt;5&lt;/int&gt;.
	/// </summary>
	public abstract class CStorageValue<T> : CStorageItem
	{
		protected T m_Value;

		#region Constructors
		protected CStorageValue(eStags type)
			: base(type)
		{
		}

		protected CStorageValue(eStags type, T value)
			: base(type)
		{
			m_Value = value;
		}

		protected CStorageValue(string name, eStags type)
			: base(name, type)
		{
		}

		protected CStorageValue(string name, eStags type, T value)
			: base(name, type)
		{
			m_Value = value;
		}
		#endregion

		// Сравнивает значения
		protected abstract bool IsEqualValues(T Val1, T Val2);

		// Преобразует текст в значение
		protected abstract T FromString(string val);

		public override string asString()
		{
			object v = m_Value;
			if (v == null)
			{
				return null;
			}
			IFormattable f = v as IFormattable;
			if (f != null)
			{
				return f.ToString(null, CultureInfo.InvariantCulture);
			}
			return v.ToString();
		}

		public override bool Equals(CStorageItem other)
		{
			CStorageValue<T> o = other as CStorageValue<T>;
			return o != null && base.Equals(other) && IsEqualValues(m_Value, o.m_Value);
		}

		/// <summary>
		/// Empty text gives the type's default value (an empty string for strings).
		/// </summary>
		public override bool Deserialize(XmlNode node)
		{
			ReadName(node);
			string text = node.InnerText;
			if (text.Length == 0 && typeof(T) != typeof(string))
			{
				m_Value = default(T);
			}
			else
			{
				m_Value = FromString(text);
			}
			return true;
		}
	}
}
