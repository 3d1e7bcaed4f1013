using Common.Logger;

namespace Storage
{
	/// <summary>
	/// Общие сообщения читателей элементов (StorageItemReaderBase).
	/// </summary>
	public static class Readers
	{
		private static readonly Logger _log = Logger.get(typeof(Readers));

		// Элемент отсутствует или пуст
		public static void warningFailedToRead(StorageItemReaderBase reader, CStorageItem item)
		{
			_log.Warn("{0} failed to read item '{1}'", reader.GetType().Name, item != null ? item.Name : "<null>");
		}
	}
}
