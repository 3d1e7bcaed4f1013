namespace Common
{
	/// <summary>
	/// A localized text and the file it was loaded from. Text can be replaced later, e.g. by the
	/// downloaded XML, and the text keeps its original file.
	/// </summary>
	public class TextData
	{
		protected string mText;
		protected TextFile mFile;

		public TextData(string theText, TextFile theFile)
		{
			mText = theText;
			mFile = theFile;
		}

		public string Text
		{
			get { return mText; }
			set { mText = value; }
		}
	}
}
