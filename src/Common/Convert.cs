using System;
using System.Globalization;
using UnityEngine;
using Geom2d;

namespace Common
{
	/// <summary>
	/// Text forms of the values that GUI and graphics XML attributes carry, both ways. Numbers are
	/// read and written in the invariant culture. Vector and Size are "x;y", Rect is
	/// "x;y;width;height", RectIndent is "left;right;top;bottom" (';', ',' or spaces separate the
	/// numbers), and a colour is hex "RRGGBB" or "AARRGGBB" with an optional leading '#'.
	/// </summary>
	public static class Convert
	{
		/// <summary>
		/// Parses theValue into theType, for members bound to XML attributes. Strings pass as they
		/// are; enums take the member name (any case) or its number; bool takes "true"/"false" or
		/// a number (non-zero is true). Unknown types and malformed text throw.
		/// </summary>
		public static object Parse(Type theType, string theValue)
		{
			if (theType == typeof(string) || theType == typeof(object))
				return theValue;
			if (theType.IsEnum)
				return Enum.Parse(theType, theValue.Trim(), true);
			if (theType == typeof(bool))
				return ToBoolean(theValue);
			if (theType == typeof(Color))
				return ToColor(theValue);
			if (theType == typeof(Geom2d.Vector))
				return ToVector(theValue);
			if (theType == typeof(Geom2d.Size))
				return ToSize(theValue);
			if (theType == typeof(Geom2d.Rect))
				return ToRect(theValue);
			if (theType == typeof(RectIndent))
				return ToRectIndent(theValue);
			if (theType == typeof(Vector2))
				return ToVector2(theValue);
			return System.Convert.ChangeType(theValue.Trim(), theType, CultureInfo.InvariantCulture);
		}

		private static bool ToBoolean(string theValue)
		{
			string aValue = theValue.Trim();
			bool aResult;
			if (bool.TryParse(aValue, out aResult))
				return aResult;
			return double.Parse(aValue, CultureInfo.InvariantCulture) != 0.0;
		}

		/// <summary>
		/// "RRGGBB" is opaque; "AARRGGBB" puts alpha first, so "AA333333" is a dark grey at two
		/// thirds opacity. Other lengths throw FormatException.
		/// </summary>
		public static Color ToColor(string theValue)
		{
			string aValue = theValue.Trim();
			if (aValue.StartsWith("#"))
				aValue = aValue.Substring(1);
			if (aValue.Length != 6 && aValue.Length != 8)
				throw new FormatException(string.Format("Bad color \"{0}\"", theValue));
			uint aArgb = uint.Parse(aValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			if (aValue.Length == 6)
				aArgb |= 0xFF000000;
			return new Color(((aArgb >> 16) & 0xFF) / 255.0f, ((aArgb >> 8) & 0xFF) / 255.0f, (aArgb & 0xFF) / 255.0f, ((aArgb >> 24) & 0xFF) / 255.0f);
		}

		public static Geom2d.Vector ToVector(string theValue)
		{
			int[] aNumbers = ToInts(theValue, 2);
			return new Geom2d.Vector(aNumbers[0], aNumbers[1]);
		}

		public static Geom2d.Size ToSize(string theValue)
		{
			int[] aNumbers = ToInts(theValue, 2);
			return new Geom2d.Size(aNumbers[0], aNumbers[1]);
		}

		public static Geom2d.Rect ToRect(string theValue)
		{
			int[] aNumbers = ToInts(theValue, 4);
			return new Geom2d.Rect(aNumbers[0], aNumbers[1], aNumbers[2], aNumbers[3]);
		}

		public static RectIndent ToRectIndent(string theValue)
		{
			int[] aNumbers = ToInts(theValue, 4);
			return new RectIndent(aNumbers[0], aNumbers[1], aNumbers[2], aNumbers[3]);
		}

		private static Vector2 ToVector2(string theValue)
		{
			string[] aTokens = Split(theValue, 2);
			return new Vector2(float.Parse(aTokens[0], CultureInfo.InvariantCulture), float.Parse(aTokens[1], CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Writes "AARRGGBB", which ToColor reads back.
		/// </summary>
		public static string ToString(Color theColor)
		{
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", ToByte(theColor.a), ToByte(theColor.r), ToByte(theColor.g), ToByte(theColor.b));
		}

		public static string ToString(Geom2d.Vector theVector)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0};{1}", theVector.x, theVector.y);
		}

		public static string ToString(Geom2d.Size theSize)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0};{1}", theSize.width, theSize.height);
		}

		public static string ToString(Geom2d.Rect theRect)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}", theRect.X, theRect.Y, theRect.Width, theRect.Height);
		}

		public static string ToString(RectIndent theIndent)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}", theIndent.left, theIndent.right, theIndent.top, theIndent.bottom);
		}

		private static byte ToByte(float theComponent)
		{
			return (byte)Mathf.Clamp(Mathf.RoundToInt(theComponent * 255.0f), 0, 255);
		}

		private static string[] Split(string theValue, int theCount)
		{
			string[] aTokens = theValue.Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (aTokens.Length != theCount)
				throw new FormatException(string.Format("Expected {0} numbers in \"{1}\"", theCount, theValue));
			return aTokens;
		}

		private static int[] ToInts(string theValue, int theCount)
		{
			string[] aTokens = Split(theValue, theCount);
			int[] aNumbers = new int[theCount];
			for (int i = 0; i < theCount; i++)
				aNumbers[i] = int.Parse(aTokens[i], NumberStyles.Integer, CultureInfo.InvariantCulture);
			return aNumbers;
		}
	}
}
