/*
 * Holds one component entry of an item collection, an item id and how many of that item are
 * needed, read from a storage folder. deserialize must succeed before the two flags are
 * meaningful. isAskable and isBuyable look the item up in the session's item collection and decide
 * by its type.
 */
using System;
using Common.Logger;
using Storage;
using Loot;

namespace ItemsCollections
{
	public class ComponentData
	{
		private const string _ITEM_ID = "item_id";
		private const string _COUNT = "count";

		public UInt32 itemId { get; private set; }
		public UInt32 countItems { get; private set; }

		/// <summary>
		/// Starts as unloaded: UInt32.MaxValue is the same sentinel deserialize uses for a missing
		/// item id.
		/// </summary>
		public ComponentData()
		{
			this.countItems = 0;
			this.itemId = UInt32.MaxValue;
		}

		static readonly Logger _log = Logger.get(typeof(ComponentData));

		/// <summary>
		/// Returns false on a missing item id or a zero or missing count. The id is already stored
		/// when the count check fails.
		/// </summary>
		public bool deserialize(CStorageFolder folder)
		{
			this.itemId = folder.GetItemAsUInt(_ITEM_ID, UInt32.MaxValue);
			if (this.itemId == UInt32.MaxValue)
			{
				_log.Error("ItemsCollections.ItemCollectionTemplate.ItemData.deserialize(): Incorrect item id={0} in folder name='{1}'"
					, this.itemId
					, folder.Name
					);
				return false;
			}
			this.countItems = folder.GetItemAsUInt(_COUNT, 0);
			if (this.countItems == 0)
			{
				_log.Error("ItemsCollections.ItemCollectionTemplate.ItemData.deserialize(): Incorrect items count={0} in folder name='{1}'"
					, this.countItems
					, folder.Name
				);
				return false;
			}
			return true;
		}

		/// <summary>
		/// True only when a social network API exists and supports requests, and the item's type is
		/// Rife or Common. Any exception, such as a null lookup result for an unknown id, is logged
		/// and gives false.
		/// </summary>
		public bool isAskable
		{
			get
			{
				try
				{
					var socNetApi = GameCore.getSocialNetworkApi();
					if (null == socNetApi || !socNetApi.IsSupportedRequest())
					{
						return false;
					}
					var item = GameCore.getSession().itemsCollection.getItemDefaults(this.itemId);
					return (item.type == ItemDecl.ItemTypes.Rife || item.type == ItemDecl.ItemTypes.Common);
				}
				catch (System.Exception exc)
				{
					_log.Error("Error occured while trying to process item `{0}`. {1}", this.itemId, exc.Message);
					return false;
				}
			}
		}

		/// <summary>
		/// Accepts five types, Rife through Exceptional, with no social network check; failures are
		/// logged and give false.
		/// </summary>
		public bool isBuyable
		{
			get
			{
				try
				{
					var item = GameCore.getSession().itemsCollection.getItemDefaults(this.itemId);
					return (item.type == ItemDecl.ItemTypes.Rife
					        || item.type == ItemDecl.ItemTypes.Common
					        || item.type == ItemDecl.ItemTypes.Uncommon
					        || item.type == ItemDecl.ItemTypes.Rare
					        || item.type == ItemDecl.ItemTypes.Exceptional);
				}
				catch (System.Exception exc)
				{
					_log.Error("Error occured while trying to process item `{0}`. {1}", this.itemId, exc.Message);
					return false;
				}
			}
		}
	}
}
