/*
 * Plain data records describing a starting army stack and a starting item.
 */
namespace Logic
{
	public class StartupArmyStackDescription
	{
		public uint stackId;
		public uint count;
		public string tag = string.Empty;
	}

	public class StartupItemDescription
	{
		public uint itemId;
		public uint count;
	}
}
