/*
 * Keeps the client's copy of the player's active rune panels and rune store, and applies changes
 * before the server answers. setRunes edits copies, records a numbered Request, sends the new
 * panels to the server and shows them at once. On a successful reply the change is kept if it is
 * the newest request; otherwise all pending requests are dropped and the caches cleared so the
 * getters reload from the session. Listeners on onUpdatePanelListener fire whenever either cache
 * is replaced, and they carry over when instance creates a manager for a new session. The
 * buy-button widget at the end only binds its price children.
 */
using System.Collections.Generic;
using Logic;
using Gui;
using Common;
using Rune = Runes.Rune;
using ItemDesc = Loot.ItemDesc;
using ItemForCredits2 = SharedTypes.ItemForCredits2;
using Panels = SharedTypes.RunesData.Panels;
using RItem = SharedTypes.RunesData.Item;

namespace Gui
{
	class RunebookManager
	{
		public delegate void onUpdatePanel(RunebookManager manager);
		/// <summary>
		/// Records one pending change under its id: the panels and store before and after it.
		/// </summary>
		public	class	Request
		{
			protected	List<RItem>	lastActiveStore	{ get; private set; }
			protected	List<RItem>	nextActiveStore	{ get; private set; }

			public	Request(uint iRequestId, Panels last, Panels next, List<RItem> lastStore, List<RItem> nextStore)
			{
				this.iRequestId			= iRequestId;
				this.lastActivePanel	= last;
				this.nextActivePanel	= next;
				this.lastActiveStore	= lastStore;
				this.nextActiveStore	= nextStore;
			}

			public	uint	iRequestId		{ get; private set; }
			public	Panels	lastActivePanel	{ get; private set; }
			public	Panels	nextActivePanel	{ get; private set; }
		}

		public event				onUpdatePanel			onUpdatePanelListener;
		public	static	RunebookManager	instance
		{
			get
			{
				// A restart's new session gets a manager of its own; the books attached keep their listeners.
				if (_instance == null || (_instance._session != GameCore.getSession() && GameCore.getSession() != null))
				{
					RunebookManager last = _instance;
					_instance = new RunebookManager();
					// Copying the delegate field moves the old subscribers to the new manager.
					if (last != null)
						_instance.onUpdatePanelListener = last.onUpdatePanelListener;
				}

				return _instance;
			}
		}
		private		static	RunebookManager		_instance	= null;
		private		LogicSession			_session;
		protected		uint					_iRequestCache;
		/// <summary>
		/// Each read increments the counter, so ids start at 1 and every read uses up an id.
		/// </summary>
		protected		uint					iNextRequestId
		{
			get
			{
				this._iRequestCache++;

				return this._iRequestCache;
			}
		}

		public					Panels				currentRunesPanel
		{
			get
			{
				// Loaded lazily from the session; any slot with count 0 gets id uint.MaxValue,
				// which this class uses to mark an empty slot.
				if (this._currentRunesPanel == null)
				{
					this._currentRunesPanel = GameCore.getSession().playerData.description.runesData.activePanels;

					foreach (RItem at in this._currentRunesPanel.attackPanel)
					{
						if (at.count == 0 && at.id != uint.MaxValue)
						{
							at.id = uint.MaxValue;
						}
					}

					foreach (RItem cp in this._currentRunesPanel.castlePanel)
					{
						if (cp.count == 0 && cp.id != uint.MaxValue)
						{
							cp.id = uint.MaxValue;
						}
					}
				}

				return this._currentRunesPanel;
			}
			private set
			{
				// Listeners fire only on a real change; setting null also fires them, and the next
				// read reloads from the session.
				if (this._currentRunesPanel != value)
				{
					this._currentRunesPanel = value;

					if (this.onUpdatePanelListener != null)
					{
						this.onUpdatePanelListener(this);
					}
				}
			}
		}
		protected	Panels					_currentRunesPanel;
		public	Dictionary<uint, ItemDesc>	RuneDescriptions
		{
			get
			{
				// Built once: the rune entries of the item defaults, then the credit offers for
				// those runes, keeping the first offer for each item id.
				if (this._runeDescriptions == null)
				{
					this._runeDescriptions = new Dictionary<uint, ItemDesc>();

					foreach (KeyValuePair<uint, ItemDesc> desc in GameCore.getSession().itemsCollection.dictItemDefaults)
					{
						if (desc.Value.type == Loot.ItemDecl.ItemTypes.Rune)
						{
							uint contId = desc.Value.value;

							this._runeDescriptions.Add(desc.Key, desc.Value);
						}
					}

					this._runeItemForCredits = new Dictionary<uint, ItemForCredits2>();

					foreach (ItemForCredits2 item in GameCore.getSession().playerData.itemsForCredits.items)
					{
						if (this._runeDescriptions.ContainsKey(item.itemId) && !this._runeItemForCredits.ContainsKey(item.itemId))
						{
							this._runeItemForCredits.Add(item.itemId, item);
						}
					}
				}

				return this._runeDescriptions;
			}
		}
		protected	Dictionary<uint, ItemDesc>			_runeDescriptions;
		/// <summary>
		/// Filled only by the RuneDescriptions getter.
		/// </summary>
		protected	Dictionary<uint, ItemForCredits2>	_runeItemForCredits;
		public				List<RItem>					currentRunesStore
		{
			get
			{
				if (this._currentRunesStore == null)
				{
					this._currentRunesStore = GameCore.getSession().playerData.description.runesData.store;
				}

				return this._currentRunesStore;
			}
			set
			{
				if (this._currentRunesStore != value)
				{
					this._currentRunesStore = value;

					if (this.onUpdatePanelListener != null)
					{
						this.onUpdatePanelListener(this);
					}
				}
			}
		}
		protected	List<RItem>			_currentRunesStore;

		private	RunebookManager()
		{
			_session = GameCore.getSession();
			GameCore.getSession().heroDescUpdated	+= this.onUpdateHeroDescriptionFunc;
		}

		public	void	onUpdateHeroDescriptionFunc()
		{
			// With no requests pending, a cache that no longer equals the session's object is set
			// to null, which notifies listeners and makes the next read reload it; while requests
			// are pending, both caches are kept.
			if(this._requestCollection.Count == 0)
			{
				if(this.currentRunesPanel != GameCore.getSession().playerData.description.runesData.activePanels)
				{
					this.currentRunesPanel	= null;
				}
				if(this.currentRunesStore != GameCore.getSession().playerData.description.runesData.store)
				{
					this.currentRunesStore	= null;
				}
			}
		}

		public	uint	createRequest(Panels last, Panels next, List<RItem> lastStore, List<RItem> nextStore)
		{
			// Ids grow by one per request, so the last entry in _requestCollection is the newest.
			uint	iRequestId = this.iNextRequestId;
			Request request = new Request(iRequestId, last, next, lastStore, nextStore);

			this._requestCollection.Add(request);

			return iRequestId;
		}
		protected	List<Request>		_requestCollection = new List<Request>();

		public	ItemDesc		getRuneDescription(uint runeId)
		{
			ItemDesc runeDesc = null;
			Dictionary<uint, ItemDesc> runeDescriptions = this.RuneDescriptions;

			if (runeDescriptions.ContainsKey(runeId))
			{
				runeDesc = runeDescriptions[runeId];
			}

			return runeDesc;
		}
		public	ItemForCredits2	getRuneItemForCredit(uint runeId)
		{
			// Reading RuneDescriptions here ensures _runeItemForCredits has been built.
			if (this.RuneDescriptions == null) return null;

			ItemForCredits2 runeDesc = null;

			if (this._runeItemForCredits.ContainsKey(runeId))
			{
				runeDesc = this._runeItemForCredits[runeId];
			}

			return runeDesc;
		}

		public	bool	setRunes(RunebookWidget.RuneTypes iType, uint iItemId, short iRunePos, int iCount)
		{
			// A negative slot position fails at once; RT_BOOK also fails and leaves both panel
			// lists null.
			bool			bResult			= iRunePos >= 0;
			// current and currentStore keep the state before the edit; next and nextStore are
			// edited and sent.
			Panels			next			= (Panels)this._currentRunesPanel.getCopy();
			Panels			current			= (Panels)this._currentRunesPanel.getCopy();
			List<RItem>		currentStore	= Copy.Copy.getListCopy<RItem>(this.currentRunesStore);
			List<RItem>		nextStore		= Copy.Copy.getListCopy<RItem>(this.currentRunesStore);
			List<RItem>		toPanel			= null;
			List<RItem>		panel			= null;

			switch (iType)
			{
				case RunebookWidget.RuneTypes.RT_ATTACK:
				{
					panel					= next.attackPanel;
					toPanel					= next.castlePanel;
					break;
				}
				case RunebookWidget.RuneTypes.RT_BOOK:
				{
					bResult					= false;
					break;
				}
				case RunebookWidget.RuneTypes.RT_CASTLE:
				{
					toPanel					= next.attackPanel;
					panel					= next.castlePanel;
					break;
				}
			}

			if (bResult)
			{
				int newCount				= 0;

				// Removes every copy of the rune from both panels and adds up their counts, so the
				// rune ends up only in the chosen slot.
				foreach (RItem item in toPanel)
				{
					if (item.id == iItemId)
					{
						if (item.count > 0)
						{
							newCount		+= item.count;
						}

						item.count			= 0;
						item.id				= uint.MaxValue;
					}
				}

				foreach (RItem item in panel)
				{
					if (item.id == iItemId)
					{
						if (item.count > 0)
						{
							newCount		+= item.count;
						}

						item.count			= 0;
						item.id				= uint.MaxValue;
					}
				}

				// Example: the store holds 3, the panels held 2 and iCount is 4, so 3 + 2 - 4
				// leaves 1 in the store; with iCount 6 the store would reach -1 and the change is
				// refused. Any other rune in the target slot goes back to its store entry.
				foreach (RItem item in nextStore)
				{
					if (item.id == iItemId)
					{
						item.count			+= newCount;
						item.count			-= iCount;

						if (item.count < 0)
						{
							bResult			= false;
						}
					}
					else if (item.id == panel[iRunePos].id)
					{
						if (panel[iRunePos].count > 0)
						{
							item.count		+= panel[iRunePos].count;
							panel[iRunePos].count	= 0;
							panel[iRunePos].id		= uint.MaxValue;
						}
					}
				}

				// A count of 0 empties the slot.
				if (iCount == 0)
				{
					panel[iRunePos].id		= uint.MaxValue;
					panel[iRunePos].count	= iCount;
				}
				else
				{
					panel[iRunePos].id		= iItemId;
					panel[iRunePos].count	= iCount;
				}
			}

			// Panels.isValid and a count of at least zero must also hold before anything is sent.
			bResult				&= SharedTypes.RunesData.Panels.isValid(next);
			bResult				&= iCount >= 0;

			if (bResult)
			{
				uint	iRequestId				= this.createRequest(current, next, currentStore, nextStore);

				GameCore.getSession().serverLocation.changeActiveRuneRequest(next, iRequestId, delegate(uint result, int status)
				                                                           		 {
					// Status 0 is treated as confirmed, and a result with its top bit clear counts
					// as success.
					if (status == 0)	// Confirmed
					{
						bool isOK = ((result & 0x80000000) == 0);

						if (isOK)
						{
							// If this is still the newest request its state is applied; if a later
							// request exists, all pending requests are dropped and the caches are
							// cleared so they reload from the session.
							if (this._requestCollection.Count > 0 && this._requestCollection[this._requestCollection.Count - 1].iRequestId == iRequestId)
							{
								this.currentRunesPanel		= next;
								this.currentRunesStore		= nextStore;
							}
							else
							{
								this._requestCollection.Clear();
								this.currentRunesPanel		= null;
								this.currentRunesStore		= null;
							}
						}

						// The loop stops right after Remove, so it never continues over the
						// changed list.
						foreach (Request request in this._requestCollection)
						{
							if (request.iRequestId == iRequestId)
							{
								this._requestCollection.Remove(request);

								break;
							}
						}
					}
				});

				// Applied before the reply arrives, so listeners fire and the change shows at
				// once.
				this.currentRunesPanel	= next;
				this.currentRunesStore	= nextStore;
			}

			return bResult;
		}
	}

	/// <summary>
	/// Binds the price image and price text of a rune buy button; its logger is keyed to
	/// RunebookWidget.
	/// </summary>
	public class RunebookWidgetBuyBtn : CustomWidget
	{
		private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof (Gui.RunebookWidget));

		#region Public Methods

		public const string TypeName = "RunebookWidgetBuyBtn";

		public override string GetTypeName()
			{
				return TypeName;
			}

		public RunebookWidgetBuyBtn()
		{
			if ( this.GetType() == typeof( RunebookWidgetBuyBtn ) )
				Reset();
		}
		#endregion

		#region Protected Methods
		[Widget.BindWidget("endPriceImage")]
		protected ImageWidget _endPriceImage;
		[Widget.BindWidget("endPrice")]
		protected RichTextWidget _endPrice;
		#endregion
	}
}
