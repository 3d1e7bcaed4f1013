namespace Common
{
	/// <summary>
	/// One loaded text file (or the downloaded language XML) that texts come from; TextManager
	/// keeps one per file name and each TextData points at its own.
	/// </summary>
	public class TextFile
	{
	}
}
