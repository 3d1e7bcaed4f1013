/*
 * Shows a yes/no confirmation for evolving one inventory item instance. Init finds the item's
 * energy description, works out the evolve direction and its cost, lists gold and crystal in the
 * text, and lays out one component widget per required item or creature. The yes button is enabled
 * only if the player holds every required item and creature; money is not checked until the click.
 * On yes, OnButtonEvent recomputes direction and cost from the current inventory. If gold or
 * crystal is short it opens a minishop and stays open; otherwise it closes and sends the evolve
 * request through the session.
 */
using System.Linq;
using System.Text;
using Gui;
using Graphics;
using Logic;
using Common;
using Common.Statistics.Helpers;
using SharedTypes;

namespace Gui
{
    public sealed class EvolveForm : Form
    {
        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(EvolveForm));

        public const string TypeName = "EvolveForm";

        /// <summary>
        /// Indexed directly by the integer value of InfoMessageForm.BackType, so the entries must
        /// follow that enum's order; a value past the end is logged and ignored by
        /// _setMessageImage.
        /// </summary>
        private static readonly string[] _images = new string[]
		{
			"princess",
			"experience",
			"treasures",
			"metal_anvil",
			"gold_anvil",
		};

        // from _images
        private const string _resFolder = "textures/interface/InfoMessageForm/";

        /// <summary>
        /// Stays Unknown until Init switches it to YesNo; _initButtons and OnButtonEvent both read
        /// it.
        /// </summary>
        private InfoMessageForm.DialogMode _dialogMode = InfoMessageForm.DialogMode.Unknown;

        /// <summary>
        /// Set by Init and read again on a yes click; a yes click with no instance or no energy
        /// description only closes the form.
        /// </summary>
        ItemInstanceDescription _evolvedItemInstance = null;
        uint _evolvedItemid = 0;
        Loot.EnergyItemDesc _evolvedItemEnergyDesc = null;

        [BindWidget("infoImage")]
        ImageWidget _infoImage;

        [BindWidget("title")]
        RichTextWidget _titleText;

        [BindWidget("text")]
        RichTextWidget _infoText;

        /// <summary>
        /// Horizontal step between consecutive component widgets in the components area, read from
        /// the layout attribute.
        /// </summary>
        [BindAttribute("items_offset")]
        public int itemsOffset;

        [BindWidget("components_area")]
        AnchorWidget _componentsArea;

        [BindWidget("globalCloseBtn")]
        ButtonWidget _closeFormBtn;

        [BindWidget("closeButton")]
        ButtonExWidget _closeButton;

        [BindWidget("yesButton")]
        ButtonExWidget _yesButton;

        [BindWidget("noButton")]
        ButtonExWidget _noButton;

        public EvolveForm()
        {
            if (GetType() == typeof(EvolveForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Init must be called on the returned instance to fill it with an item.
        /// </summary>
        public static EvolveForm Show()
        {
            return Manager.Singleton.ActivateForm(TypeName, true) as EvolveForm;
        }

        /// <summary>
        /// Position of the image widget taken at activation and used by _setMessageImage as the
        /// point to centre each picture on.
        /// </summary>
        private Geom2d.Vector IMAGE_CENTER;

        public override void OnActivate()
        {
            base.OnActivate();
            IMAGE_CENTER = _infoImage.Position;
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            // Only clicks matter here; other button events stop after the base class handles them.
            if (theEvent != ButtonEvent.Click)
                return;

            // In CustomButtons mode only the global close button is handled.
            if (_dialogMode == InfoMessageForm.DialogMode.CustomButtons && theButton != _closeFormBtn)
                return;

            // Any clicked button other than the cases below counts as yes, including _yesButton
            // and _closeButton. Because && binds tighter than ||, the global close button means no
            // only in YesNo mode: in YesNo it just closes, while in OkOnly it takes the yes path.
            InfoMessageForm.InfoButton dialogResult = InfoMessageForm.InfoButton.YES;

            if (_noButton == theButton || theButton == _closeFormBtn && _dialogMode == InfoMessageForm.DialogMode.YesNo)
                dialogResult = InfoMessageForm.InfoButton.NO;

            if (dialogResult == InfoMessageForm.InfoButton.NO)
            {
                close();
                return;
            }

            if (dialogResult == InfoMessageForm.InfoButton.YES)
            {
                // Direction and cost are recomputed from the current inventory rather than kept
                // from Init, so the request reflects the item's state at click time.
                LogicSession ls = GameCore.getSession();
                if (ls == null || _evolvedItemInstance == null || _evolvedItemEnergyDesc == null)
                {
                    close();
                    return;
                }

                HeroDescription heroDesc = ls.playerData.description;
                InventoryDescription inventoryDesc = heroDesc.inventory;

                InventoryItemDescription itemDesc = 
                    inventoryDesc.items.FirstOrDefault(
                        i => i.itemId == _evolvedItemid && InventoryItemDescription.CompareInstances(i.inst, _evolvedItemInstance));

                Loot.ItemDecl.EvolveDirection availableEvolveDirection = Loot.EnergyItemDesc.CanEvolve(itemDesc, _evolvedItemEnergyDesc);
                Loot.EnergyItemDesc.EvolveSettingsContainer.EvolveSettings.EvolveCost evolveCost = 
                    _evolvedItemEnergyDesc.GetEvolveCost(availableEvolveDirection);

                // A null cost skips the money checks, and the request is still sent with a null
                // cost.
                if (evolveCost != null)
                {
                    // Gold is checked before crystal, so a player short of both sees only the
                    // money minishop; either way the form stays open for another try.
                    if (heroDesc.GetMoney(MoneyType.Money) < evolveCost.GoldCost)
                    {
                        GameMoneyMinishopForm.show();
                        return;
                    }
                    if (heroDesc.GetMoney(MoneyType.Crystal) < evolveCost.CrystalCost)
                    {
                        CrystalMinishopForm.show();
                        return;
                    }
                }

                close();

                // The request carries the same direction and cost that were just checked against
                // the player's money.
                ItemEvolveData evolveData = new ItemEvolveData(_evolvedItemid, availableEvolveDirection, evolveCost);
                ls.sendEvolveItem(_evolvedItemid, _evolvedItemInstance, evolveData);
            }
        }

        public void Init(uint baseItemId, ItemInstanceDescription inst)
        {
            // Yes stays disabled until component availability is known at the end of Init, so
            // every early return below leaves it unusable.
            _yesButton.Enabled = false;

            _evolvedItemid = baseItemId;
            _evolvedItemInstance = inst;
            // Clears component widgets left by a previous Init before the new ones are laid out.
            _componentsArea.RemoveChilds(widget => true, true);

            // The mode must be set before _initButtons, which derives every button's visibility
            // from it. In YesNo mode the global close, yes and no buttons show, and the close
            // button is hidden.
            _dialogMode = InfoMessageForm.DialogMode.YesNo;
            _initButtons();
            // Relies on IMAGE_CENTER from OnActivate, so the picture is centred correctly only
            // when Init runs after activation.
            _setMessageImage(InfoMessageForm.BackType.MetalAnvil);
            setTitle("InventoryForm_ConfirmEvolveItemFormName");

            Logic.LogicSession ls = GameCore.getSession();
            Loot.ItemDesc itemDesc = ls.itemsCollection.getItemDefaults(baseItemId);
            // Missing defaults, a category other than Equipment, or no energy description each
            // close the form without sending anything.
            if (itemDesc == null)
            {
                _log.Error("Item desription for id {0} is null.", baseItemId);
                close();
                return;
            }

            if (itemDesc.category != Loot.ItemDecl.ItemCategories.Equipment)
            {
                _log.Error("Can not evolve {0} Item category ", itemDesc.category);
                close();
                return;
            }

            ls.itemsCollection.GetEnergyDescription(baseItemId, out _evolvedItemEnergyDesc);
            if (_evolvedItemEnergyDesc == null)
            {
                close();
                return;
            }

            HeroDescription heroDesc = ls.playerData.description;
            InventoryDescription inventoryDesc = heroDesc.inventory;
            InventoryItemDescription itemDescription = 
                inventoryDesc.items.FirstOrDefault(i => i.itemId == _evolvedItemid && InventoryItemDescription.CompareInstances(i.inst, _evolvedItemInstance));

            Loot.ItemDecl.EvolveDirection availableEvolveDirection = Loot.EnergyItemDesc.CanEvolve(itemDescription, _evolvedItemEnergyDesc);
            Loot.EnergyItemDesc.EvolveSettingsContainer.EvolveSettings.EvolveCost evolveCost =
                _evolvedItemEnergyDesc.GetEvolveCost(availableEvolveDirection);

            StringBuilder costString = new StringBuilder();
            bool availableBuying = true;
            // With no cost for the computed direction the loops are skipped, availableBuying stays
            // true, and yes is enabled with no cost listed.
            if (evolveCost != null)
            {
                // Gold and crystal are listed only when above zero and do not affect
                // availableBuying; a shortfall is handled by the minishops on click.
                if (evolveCost.GoldCost > 0)
                {
                    costString.Append(TextManager.Singleton.ParseAndFormat("InventoryForm_EvolveCostCurrency",
                        Helper.GetFormattedMoneyString(evolveCost.GoldCost),
                        "UCF_MoneyImageName"));
                }

                if (evolveCost.CrystalCost > 0)
                {
                    costString.Append(TextManager.Singleton.ParseAndFormat("InventoryForm_EvolveCostCurrency",
                        Helper.GetFormattedMoneyString(evolveCost.CrystalCost),
                        "UCF_CrystalImageName"));
                }

                // The item and creature loops share this offset, so creature widgets continue the
                // same row. With itemsOffset 80, two items sit at X 0 and 80 and the first
                // creature at 160.
                int offsetItem = 0;
                if (evolveCost.ItemsCost != null && evolveCost.ItemsCost.Count > 0)
                {
                    var itemsTemplate = new ItemsCollections.ItemCollectionTemplate();
                    foreach (var item in evolveCost.ItemsCost)
                    {
                        uint itemId = item.Key;
                        uint needItemsCount = item.Value;

                        // One missing item keeps availableBuying false for good, since it is only
                        // combined with &=; the widget is still shown.
                        availableBuying &= ls.playerData.inventoryHelper.inventory.countItems(itemId) >= needItemsCount;

                        var widget = new WorkshopCollectionComponentWidget(itemId, needItemsCount);
                        widget.isEvolveComponent = true;
                        widget.isAvailable = true;
                        _componentsArea.AddChild(widget);
                        widget.X = offsetItem;
                        offsetItem += itemsOffset;
                    }
                }

                if (evolveCost.CreatureCost != null && evolveCost.CreatureCost.Count > 0)
                {
                    foreach (var item in evolveCost.CreatureCost)
                    {
                        uint creatureItemId = item.Key;
                        Loot.ItemDesc creatureItem = ls.itemsCollection.itemDefaults.FirstOrDefault(x => x.uid == creatureItemId);

                        // A creature entry's key is an item id. The creature id is the uid of that
                        // item's first content, and only items in the Creature category yield one.
                        uint creatureId = creatureItem != null && creatureItem.category == Loot.ItemDecl.ItemCategories.Creature
                            ? (uint)creatureItem.itemContents.First().uid
                            : 0;

                        // Unresolved entries are logged and skipped: no widget, no place in the
                        // row and no effect on availableBuying.
                        if (creatureId == 0)
                        {
                            _log.Error($"item`s creature id = {creatureId} not found");
                            continue;
                        }

                        uint needItemCount = item.Value;
                        // The owned total adds the units store to the first matching stack in both
                        // the active and garrison armies. For example, 3 stored + 2 attacking + 0
                        // defending = 5, which meets a need of 4.
                        uint unitsCount = ls.playerData.description.unitsStore.getCreatureCountByCreatureId(creatureId);
                        uint attackStackCount = ls.playerData.description.activeArmyDescription.stacks.FirstOrDefault(x => x.creature_id == creatureId)?.count ?? 0;
                        uint defencerStackCount = ls.playerData.description.garrisonArmyDescription.stacks.FirstOrDefault(x => x.creature_id == creatureId)?.count ?? 0;
                        availableBuying &= unitsCount + attackStackCount + defencerStackCount >= needItemCount;

                        var widget = new WorkshopCollectionComponentWidget(creatureItemId, needItemCount);
                        widget.isEvolveComponent = true;
                        widget.isAvailable = true;
                        _componentsArea.AddChild(widget);
                        widget.X = offsetItem;
                        offsetItem += itemsOffset;
                    }
                }
            }

            _yesButton.Enabled = availableBuying;
            setText("InventoryForm_ConfirmEvolveItem", costString.ToString());
        }

        /// <summary>
        /// This and setText do nothing when their widget is unbound or no arguments are passed.
        /// </summary>
        private void setTitle(params object[] list)
        {
            if (_titleText == null
                || list == null
                || list.Length == 0)
                return;

            _titleText.Format(list);
        }

        private void setText(params object[] list)
        {
            if (_infoText == null
                || list == null
                || list.Length == 0)
                return;

            _infoText.Format(list);
        }

        private void _initButtons()
        {
            if (_closeFormBtn != null)
            {
                // The global close button is hidden only in NoAllButtons mode; _closeButton shows
                // only in OkOnly, and yes/no show only in YesNo.
                _closeFormBtn.Visible = _dialogMode != InfoMessageForm.DialogMode.NoAllButtons;
            }

            if (_closeButton != null)
            {
                if (_dialogMode == InfoMessageForm.DialogMode.NoAllButtons)
                    _closeButton.Visible = false;
                else
                    _closeButton.Visible = _dialogMode == InfoMessageForm.DialogMode.OkOnly;
            }

            if (_yesButton != null)
            {
                _yesButton.Visible = _dialogMode == InfoMessageForm.DialogMode.YesNo;
            }


            if (_noButton != null)
            {
                _noButton.Visible = _dialogMode == InfoMessageForm.DialogMode.YesNo;
            }
        }

        /// <summary>
        /// Deactivates this instance and leaves its fields as they are until the next Init.
        /// </summary>
        public void close()
        {
            Manager.Singleton.DeactivateForm(this);
        }

        private void _setMessageImage(InfoMessageForm.BackType type)
        {
            if (_infoImage == null)
                return;

            // Unknown clears the image and leaves the widget's size and position unchanged.
            if (type == InfoMessageForm.BackType.Unknown)
            {
                _infoImage.ImageId = string.Empty;
                return;
            }

            if (_images.Length <= (int)type)
            {
                _log.Error("Inkorrect Image back type {0}", type);
                return;
            }

            string imageId = _resFolder + _images[(int)type];
            _infoImage.ImageId = imageId;

            // recalculate position
            Image image = _infoImage.Image;

            // The widget takes the image's size and is offset by half of it so its centre lands on
            // IMAGE_CENTER. For example, a centre of (200,150) and a 64x48 image give position
            // (168,126).
            Geom2d.Size imageSize = new Geom2d.Size(image.Rect.Width, image.Rect.Height);
            _infoImage.Size = imageSize;
            _infoImage.Position = new Geom2d.Vector(IMAGE_CENTER.X - imageSize.Width / 2, IMAGE_CENTER.Y - imageSize.Height / 2);
        }
    }
}
