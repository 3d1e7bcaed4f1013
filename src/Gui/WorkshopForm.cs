/*
 * Crafting workshop window, kept as a single open instance in static fields. Show toggles it: the
 * first call loads the tab group order from storage once and activates the form, and the next call
 * closes it. On activation, the templates from ItemsCollections.Manager are sorted into tabs.
 * Filling a tab's panel creates the collection widgets that fit the panel height at once and
 * queues the rest, which are then created one per update. A template id recorded through
 * setNewCollectionItem makes the next activation jump to that collection instead of the first tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Common;
using Common.Statistics;
using Loot;
using ItemsCollections;
using Logic;
using SharedTypes;
using Storage;


namespace Gui
{
  public class WorkshopForm : Form
  {
    public const string TypeName = "WorkshopForm";


    public WorkshopForm()
    {
    }
    ~WorkshopForm()
    {
    }

    static WorkshopForm()
    {
      TEXTURES = "textures/interface/workshop";
      _Log = Common.Logger.Logger.@get(typeof(WorkshopForm));

      _GroupsOrderList = null;
      _Form = null;

      // -1 means no new collection item is waiting to be shown.
      _lastNewCollectionTemplateId = -1;
    }


    private event Action _LockSwitched;

    public void subscribeOnLockSwitchedEvent(Action callback)
    {
      _LockSwitched += callback;
    }

    public void unsubscribeFromLockSwitchedEvent(Action callback)
    {
      _LockSwitched -= callback;
    }


    public override string GetTypeName()
    {
      return TypeName;
    }

    public override void OnActivate()
    {
      base.OnActivate();

      _tabs.tabActivated += _fillCollectionsPanel;
      _closeButton.Listener += OnButtonEvent;

      _arrangeCollectionsTemplates();

      // Queued spawning is off while locating, so any panel fill creates every widget immediately
      // and the searched widget can exist. It is switched back on afterwards, and the pending id
      // is cleared.
      if (hasNewCollectionItem())
      {
        _isQueuedSpawning = false;
        locateCollection(_lastNewCollectionTemplateId);
        _isQueuedSpawning = true;
        clearNewCollectionItem();
      }
      else 
        _activateFirstTab();
    }

    public override void OnDeactivate()
    {
      base.OnDeactivate();

      // Clearing the static reference lets the next Show create the form again; until then
      // IsLocked reads false.
      Form = null;
    }

    public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
    {
      base.OnButtonEvent(theButton, theEvent, theParam);

      if (theEvent == ButtonEvent.Click)
        if (theButton == _closeButton)
          close();
    }

    public override void OnRelease()
    {
      base.OnRelease();
    }


    public override void OnUpdate(float delta)
    {
      base.OnUpdate(delta);

      // Creates at most one queued collection widget per update, spreading the cost over frames.
      if (_isQueuedSpawning)
        if (_collectionsWidgetsSpawnQueue.Count > 0)
        {
          var template = _collectionsWidgetsSpawnQueue.Dequeue();
          var widget = new WorkshopCollectionWidget(template);
          _itemsPanel.AddChild(widget);
        }
    }


    public void close()
    {
      Manager.Singleton.DeactivateForm(this);
    }


    public void showMakeItemNotify(System.UInt32 itemId)
    {
      Statistics.OnItemCraftedEvent(itemId);

      TutorialManager.Singleton.Finish(TutorialPart.Kraft);

      // While a tutorial is still running the crafted notification is skipped, though the
      // statistic and the tutorial step are still recorded.
      if (TutorialManager.Singleton.Started)
        return;

      _workshopNotifier.notifyCrafted(itemId);
    }

    public void locateCollection(System.Int32 templateId)
    {
      if (_tabs == null)
        return;

      // Picks the tab whose content holds the template and activates it. It then marks the
      // collection's widget and forces a layout so its Y position is current before the scroll bar
      // moves there.
      var tabWidget = _tabs.findTab(tab => tab.content.Any(template => template.templateId == templateId));

      if (tabWidget == null)
        return;

      tabWidget.isActive = true;
      
      var widget = _itemsPanel.FindWidget<WorkshopCollectionWidget>(
        widget_ => widget_.collection.templateId == templateId);
      if (widget == null)
        return;

      widget.accented = true;

      _itemsPanel.UpdateState(Widget.UpdateOptions.Force);
      _itemsPanel.VertScrollBar.ScrollPos = widget.Position.Y;
    }


    private void _arrangeCollectionsTemplates()
    {
      try
      {
        // With a stored group order, tabs follow that order, and templates with an unknown group
        // are logged and skipped. Without one, a tab is added for each new group in the order the
        // templates are met.
        _tabs.removeAllTabs();

        if (_GroupsOrderList != null)
          foreach (var group in _GroupsOrderList)
            _tabs.addTab(new WorkshopTabWidget(group));
        else
          _Log.Error("Failed to set up workshop tabs order.");

        foreach (var template in ItemsCollections.Manager.Templates)
        {
          if (template == null)
            continue;

          var tabWidget = _tabs.findTab(t => t.Name == template.group);

          if (tabWidget == null && _GroupsOrderList != null)
          {
            _Log.Error("Template {0} group name {1} is invalid.", template.templateId, template.group);
            continue;
          }

          if (tabWidget == null && _GroupsOrderList == null)
          {
            tabWidget = new WorkshopTabWidget(template.group);
            _tabs.addTab(tabWidget);
          }

          if (tabWidget != null)
            tabWidget.content.Add(template);
        }

      }
      catch (Exception e)
      {
        _Log.Error("Error occured while arranging collection templates. {0}\n", e.ToString());
      }
    }

    private void _activateFirstTab()
    {
      var workshopTab = _tabs.findTab(tab => tab != null);
      if (workshopTab != null)
        workshopTab.isActive = true;
    }

    private void _fillCollectionsPanel(WorkshopTabWidget tab)
    {
      try
      {
        // The panel and the pending queue are emptied first, so widgets from two tabs are never
        // mixed.
        _itemsPanel.RemoveChilds((widget) => true, true);
        _collectionsWidgetsSpawnQueue.Clear();

        var session = GameCore.getSession();
        var playerLevel = session.playerData.description.level;
        var unavailableCollectionsToShow = session.baseCoefficients.unavailableCollectionsToShow;
        uint unavailableCollectionsShowed = 0;

        var panelHeight = _itemsPanel.Height;
        var spawnedHeight = 0;

        var activeTab = _tabs.getActiveTab();
        _tabNameText.Text = TextManager.Singleton.GetText(String.Concat("WS_TabName_", activeTab.Name));

        // Templates are sorted by their position value. Those whose minimum level the player meets
        // are always listed, while locked ones are listed only up to unavailableCollectionsToShow.
        activeTab.content
          .OrderBy(collection => collection.position)
          .ToList()
          .ForEach(template =>
         {
           if (template == null)
           {
             _Log.Error("Collection template is null. {0}\n");
             return;
           }

           if (playerLevel >= template.minPlayerLevel)
           {
             // Once the created widgets reach the panel height, later templates are queued. With a
             // 400 px panel and 150 px widgets, three are made at once (0, 150 and 300 are below
             // 400) and the rest go to the queue.
             if (_isQueuedSpawning && spawnedHeight >= panelHeight)
             {
               _collectionsWidgetsSpawnQueue.Enqueue(template);
             }
             else
             {
               var widget = new WorkshopCollectionWidget(template);
               _itemsPanel.AddChild(widget);

               spawnedHeight += widget.Height;
             }
           }
           else if (unavailableCollectionsToShow > unavailableCollectionsShowed)
           {
             if (_isQueuedSpawning && spawnedHeight >= panelHeight)
             {
               _collectionsWidgetsSpawnQueue.Enqueue(template);
             }
             else
             {
               var widget = new WorkshopCollectionWidget(template);
               _itemsPanel.AddChild(widget);

               spawnedHeight += widget.Height;
             }

             unavailableCollectionsShowed++;
           }
         });

        _itemsPanel.UpdateState(Widget.UpdateOptions.Force);
        _itemsPanel.VertScrollBar.ScrollPos = 0;
        Manager.Singleton.SetFocus(_itemsPanel);
      }
      catch (Exception e)
      {
        _Log.Error("Error occured while filling panel with collections. {0}\n", e.ToString());
      }
    }


    public static Boolean IsLocked
    {
      get
      {
        return _Form != null ? _Form._IsLocked : false;
      }

      // The setter does nothing without an open form. Otherwise it raises _LockSwitched on every
      // set, even when the value is unchanged.
      set
      {
        if (_Form != null)
        {
          _Form._IsLocked = value;
          if (_Form._LockSwitched != null)
            _Form._LockSwitched.Invoke();
        }
      }
    }

    public static WorkshopForm Form
    {
      get
      {
        return _Form;
      }
      private set
      {
        _Form = value;
      }
    }


    public static WorkshopForm Show()
    {
      if (_Form == null)
      {
        if (_GroupsOrderList == null)
          _GroupsOrderList = _GetGroupsOrderList();

        _Form = Manager.Singleton.ActivateForm(TypeName, true) as WorkshopForm;

        return _Form;
      }
      // Calling Show while the form is open closes it and returns null.
      _Form.close();
      return null;
    }

    public static void Close()
    {
      if (_Form != null)
        _Form.close();
    }


    public static void setNewCollectionItem(Int32 templateId)
    {
      _lastNewCollectionTemplateId = templateId;
    }

    public static Boolean hasNewCollectionItem()
    {
      return _lastNewCollectionTemplateId != -1;
    }

    public static void clearNewCollectionItem()
    {
      _lastNewCollectionTemplateId = -1;
    }

    public static ItemDesc getNewCollectionItem()
    {
      if (_lastNewCollectionTemplateId == -1)
        return null;


      var template = ItemsCollections.Manager.getCollectionTemplate(_lastNewCollectionTemplateId);
      if (template == null)
        return null;

      var session = GameCore.getSession();
      if (session == null)
        return null;

      ItemDesc theResult = null;

      // The special item id takes priority. UInt32.MaxValue means unset, and if both ids are unset
      // the result is null.
      var id = template.specialCollectionItemId != UInt32.MaxValue
        ? template.specialCollectionItemId
        : template.collectionItemId;

      if (id != UInt32.MaxValue)
        theResult = session.itemsCollection.getItemDefaults(id);

      return theResult;
    }


    /// <summary>
    /// Collects the non-empty "name" of each subfolder in the collection groups folder. It returns
    /// null when the folder is missing, empty or gives no names, and tabs then come from the
    /// template groups instead.
    /// </summary>
    private static List<String> _GetGroupsOrderList()
    {
      var result = new List<String>();

      CStorageFolder folder = ResourceLoader.getItemCollectionsGroups();
      CStorageFolder groupFolder = null;

      if (folder == null || folder.Count < 1)
        return null;

      for (var i = 0; i < folder.Count; i++)
      {
        groupFolder = folder.GetItem(i) as CStorageFolder;

        if (groupFolder != null)
        {
          var groupName = groupFolder.GetItemAsString("name");

          if (!String.IsNullOrEmpty(groupName))
            result.Add(groupName);
        }
      }

      return result.Count > 0 ? result : null;
    }


    [Widget.BindWidget("tabs")] private WorkshopTabsWidget _tabs;
    [Widget.BindWidget("itemsPanel")] private ContainerWidget _itemsPanel;
    [Widget.BindWidget("collection_notifier")] private WorkshopNotifierWidget _workshopNotifier;
    [Widget.BindWidget("globalCloseBtn")] private ButtonWidget _closeButton;
    [Widget.BindWidget("tabNameText")] private RichTextWidget _tabNameText;

    private Boolean _IsLocked;

    private Queue<ItemCollectionTemplate> _collectionsWidgetsSpawnQueue = new Queue<ItemCollectionTemplate>();
    /// <summary>
    /// True by default; OnActivate turns it off only while locateCollection runs.
    /// </summary>
    private Boolean _isQueuedSpawning = true;

    public static readonly String TEXTURES;
    private static Common.Logger.Logger _Log;
    private static List<String> _GroupsOrderList;
    private static WorkshopForm _Form;
    private static Int32 _lastNewCollectionTemplateId;
  }
}
