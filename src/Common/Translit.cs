using System.Collections.Generic;
using System.Text;

namespace Common
{
	/// <summary>
	/// Writes Russian letters in Latin ones, so names show with fonts
	/// that lack Cyrillic glyphs. Other characters are kept; null stays null.
	/// </summary>
	public static class Translit
	{
		private static readonly Dictionary<char, string> _letters = _createLetters();

		public static string translit(string theText)
		{
			if (theText == null)
				return null;
			StringBuilder aResult = new StringBuilder(theText.Length);
			foreach (char c in theText)
			{
				string aLatin;
				if (_letters.TryGetValue(char.ToLowerInvariant(c), out aLatin))
				{
					// Upper case letters keep only their first Latin letter upper: "Щ" gives "Shch".
					if (char.IsUpper(c) && aLatin.Length > 0)
						aLatin = char.ToUpperInvariant(aLatin[0]) + aLatin.Substring(1);
					aResult.Append(aLatin);
				}
				else
				{
					aResult.Append(c);
				}
			}
			return aResult.ToString();
		}

		private static Dictionary<char, string> _createLetters()
		{
			const string aCyrillic = "абвгдеёжзийклмнопрстуфхцчшщъыьэюя";
			string[] aLatin = { "a", "b", "v", "g", "d", "e", "e", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p", "r", "s", "t", "u", "f", "kh", "ts", "ch", "sh", "shch", "", "y", "", "e", "yu", "ya" };
			Dictionary<char, string> aLetters = new Dictionary<char, string>();
			for (int i = 0; i < aCyrillic.Length; i++)
				aLetters[aCyrillic[i]] = aLatin[i];
			return aLetters;
		}
	}
}
