using System.Xml;

namespace Common
{
	public static class XmlAttributes
	{
		/// <summary>
		/// Hands every attribute of the reader's current element to theAttributes by name, then
		/// moves the reader back to the element, so IsEmptyElement and Depth refer to it again.
		/// Names theAttributes does not know are passed too; it decides what to do with them.
		/// </summary>
		public static void ReadAttributes(XmlTextReader theReader, IAttributes theAttributes)
		{
			if (!theReader.MoveToFirstAttribute())
				return;
			do
			{
				theAttributes.SetAttribute(theReader.Name, theReader.Value);
			}
			while (theReader.MoveToNextAttribute());
			theReader.MoveToElement();
		}
	}
}
