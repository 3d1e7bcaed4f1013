using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZalsaRio.UnityClient
{
	/// <summary>
	/// Foul words in names the player types (castle, clan) and in names shown to him. The words
	/// come from the TextAsset "data/foul_words", one a line; they match case-insensitively
	/// anywhere in the text.
	/// </summary>
	public class FoulFilter
	{
		private const string WORDS_RESOURCE = "data/foul_words";

		private static FoulFilter _instance;

		private readonly List<string> _words = new List<string>();

		public static FoulFilter Instance
		{
			get
			{
				if (_instance == null)
					_instance = new FoulFilter();
				return _instance;
			}
		}

		private FoulFilter()
		{
			TextAsset asset = Resources.Load(WORDS_RESOURCE, typeof(TextAsset)) as TextAsset;
			if (asset == null)
				return;
			foreach (string line in asset.text.Split('\n'))
			{
				string word = line.Trim();
				if (word.Length > 0)
					_words.Add(word);
			}
		}

		/// <summary>
		/// True when the text holds a foul word.
		/// </summary>
		public bool checkString(string text)
		{
			if (string.IsNullOrEmpty(text))
				return false;
			foreach (string word in _words)
			{
				if (text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The text with each foul word replaced by as many '*'.
		/// </summary>
		public string fixString(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			foreach (string word in _words)
			{
				int pos = text.IndexOf(word, StringComparison.OrdinalIgnoreCase);
				while (pos >= 0)
				{
					text = text.Substring(0, pos) + new string('*', word.Length) + text.Substring(pos + word.Length);
					pos = text.IndexOf(word, pos + word.Length, StringComparison.OrdinalIgnoreCase);
				}
			}
			return text;
		}
	}
}
