/*
 * Builds the player's inventory screen. On push, it sorts the player's items into tools, keys and
 * other items, then clones template header and button controls into a scroll panel, one section
 * per group. Items that share a lowercase name share one button, and a quantity suffix is added to
 * it. Each button carries metadata that points back to its item. When a button gains focus, that
 * metadata fills an info panel with the item's image and localized description. A preset item can
 * be highlighted once when the screen opens.
 */
using UnityEngine;
using PM2;
using K;
using System.Collections.Generic;
using PM2.Inventory;
using K.Gui;

namespace Teldelin.Gui
{
    public class KarGuiScreenLogicInventory : KGuiScreenLogic
    {

        public Texture _IconTools;
        public Texture _IconPlot;
        public Texture _IconKeys;
        protected PM2InventoryHandler _PlayerInventory;
        protected List<PM2InvItemBase> _PlayerTools = new List<PM2InvItemBase>();
        protected List<PM2InvItemBase> _PlayerNonTools = new List<PM2InvItemBase>();
        protected List<PM2InvItemBase> _PlayerKeys = new List<PM2InvItemBase>();
        protected List<PM2InvItemBase> _PlayerAllItems;
        protected dfGUIManager _myGuiManager;
        protected dfScrollPanel _pnlItemlist;
        protected dfButton _TemplateButton;
        protected dfPanel _TemplateHeader;
        protected dfPanel _ItemInfoPanel;
        protected dfTextureSprite _ItemInfoImage;
        protected dfLabel _ItemInfoDescription;
        /// <summary>
        /// Keyed by the item's lowercase game object name; First is the count of items with that
        /// name and Second is their shared button.
        /// </summary>
        protected Dictionary<string, CPair<int, dfButton>> _ItemButtons = new Dictionary<string, CPair<int, dfButton>>();
        /// <summary>
        /// Highlighted right after the buttons are built, then cleared so later pushes do not
        /// highlight it again.
        /// </summary>
        public PM2InvItemBase _ItemToHilightOnStart;
        /// <summary>
        /// Loot amount followed by a currency sprite tag, rebuilt each time the controls are
        /// generated.
        /// </summary>
        public string _DisplayLootAmount = string.Empty;

        [Header("Inventory Stuffs")]
        public float _VerticalSpacing=10;

        /// <summary>
        /// Looks up the button with the same lowercase key that GenerateSection uses; an item
        /// without a button is ignored.
        /// </summary>
        public void HilightItem(PM2InvItemBase inItem)
        {
            string itemID = inItem.gameObject.name.ToLower();
            if (_ItemButtons.ContainsKey(itemID))
            {
                DoButtonSelection(_ItemButtons[itemID].Second);
            }
        }

        public override void HandlePushedOnStack()
        {
            base.HandlePushedOnStack();

            // Find the player's inventory
            if (PM2SceneLogicMain.GetPlayerGO())
            {
                _PlayerInventory = PM2SceneLogicMain.GetPlayerGO().GetComponent<PM2InventoryHandler>();
                if(_PlayerInventory == null)
                {
                    Log.Error("KarGuiScreenLogicInventory: Player has no PM2InventoryHandler!");
                    return;
                }
                _PlayerTools = new List<PM2InvItemBase>();
                _PlayerNonTools = new List<PM2InvItemBase>();
                _PlayerKeys = new List<PM2InvItemBase>();
                // Classification order matters: an item flagged to display as a tool, or equipment
                // that can be equipped, counts as a tool even if it is also a key.
                foreach (PM2InvItemBase rItem in _PlayerInventory.GetItemList())
                {
                    PM2InvItemEquipment tool = rItem as PM2InvItemEquipment;
                    if (rItem._InventoryDisplayAsTool || (tool != null && tool._CanBeEquipped))
                    {
                        _PlayerTools.Add(rItem);
                    }
                    else if (rItem is PM2InvItemKey)
                    {
                        _PlayerKeys.Add(rItem);
                    }
                    else
                    {
                        _PlayerNonTools.Add(rItem);
                    }
                }

                _PlayerAllItems = new List<PM2InvItemBase>();
                if (_PlayerTools.Count > 0)
                {
                    _PlayerAllItems.AddRange(_PlayerTools);
                    _PlayerAllItems.Add(null);
                }
                if (_PlayerNonTools.Count > 0)
                {
                    _PlayerAllItems.AddRange(_PlayerNonTools);
                    _PlayerAllItems.Add(null);
                }
                if (_PlayerKeys.Count > 0)
                {
                    _PlayerAllItems.AddRange(_PlayerKeys);
                    _PlayerAllItems.Add(null);
                }
            }

            _myGuiManager = GetComponent<dfGUIManager>();
            // Without a dfGUIManager on this object, nothing is built and no item is highlighted.
            if (_myGuiManager == null) return;

            // Get a reference to the item list panel.
            _pnlItemlist = Unity.GetChildComponentRecursive<dfScrollPanel>(gameObject, "_pnlItemlist");
            if (_pnlItemlist == null)
            {
                Log.ErrorOnce("KarGuiScreenLogicInventory: failed to find _pnlItemlist");
            }

            // Find our template components.
            _TemplateHeader = Unity.GetChildComponentRecursive<dfPanel>(gameObject, "templateHeader");
            if (_TemplateHeader == null)
            {
                Log.ErrorOnce("KarGuiScreenLogicInventory: failed to find templateHeader");
            }
            _TemplateButton = Unity.GetChildComponentRecursive<dfButton>(gameObject, "templateItem");
            if (_TemplateButton == null)
            {
                Log.ErrorOnce("KarGuiScreenLogicInventory: failed to find templateItem");
            }

            _ItemInfoPanel = Unity.GetChildComponentRecursive<dfPanel>(gameObject, "pnlItemInfo");
            if(_ItemInfoPanel == null)
            {
                Log.Error("KarGuiScreenLogicInventory: GUI doesn't have a panel named pnlItemInfo!");
            }
            if (_ItemInfoPanel)
            {
                // The info panel stays hidden until DoButtonSelection fills it for a selected
                // item.
                _ItemInfoPanel.IsVisible = false;
                _ItemInfoImage = _ItemInfoPanel.Find("txtItemImage") as dfTextureSprite;
                _ItemInfoDescription = _ItemInfoPanel.Find("lblItemDescription") as dfLabel;
                if (_ItemInfoImage == null)
                {
                    Log.Error("KarGuiScreenLogicInventory: Panel pnlItemInfo doesn't havea txtItemImage dfTextureSprite!");
                }
                if (_ItemInfoDescription == null)
                {
                    Log.Error("KarGuiScreenLogicInventory: Panel pnlItemInfo doesn't havea lblItemDescription dfLabel!");
                }
            }

            // Generate the item buttons.
            GenerateUIComponents();

            if (_ItemToHilightOnStart)
            {
                HilightItem(_ItemToHilightOnStart);
                _ItemToHilightOnStart = null;
            }
        }

        protected void GenerateUIComponents()
        {
            // Nothing is generated if the player or the player's inventory was not found on push.
            if (_PlayerInventory == null) return;
            _DisplayLootAmount = _PlayerInventory.GetLootAmount().ToString() + " [sprite icon_currency]";

            _ItemButtons.Clear();
            // Y cursor shared by all three sections; it starts at 0 and decreases as each control
            // is placed below the previous one.
            float curY = 0.0f;

            // Generate our 3 sections and the items within.
            GenerateSection("tools", _IconTools, _PlayerTools, ref curY);
            GenerateSection("items", _IconPlot, _PlayerNonTools, ref curY);
            GenerateSection("keys", _IconKeys, _PlayerKeys, ref curY);

            // Go through all the buttons and add the quantity if more than 1.
            foreach (var rItem in _ItemButtons)
            {
                // Counts are appended only after every section is built, so an item seen three
                // times gets one button reading, for example, "Rope x3".
                if (rItem.Value.First > 1)
                {
                    rItem.Value.Second.Text += " x" + rItem.Value.First;
                }
            }

            // Disable the template controls.
            _TemplateButton.gameObject.SetActive(false);
            _TemplateHeader.gameObject.SetActive(false);

            HandleControlsChanged();
        }

        /// <summary>
        /// Adds one header and then one button per distinct item name, moving inCurY down past each
        /// control. A header is added even when inItems is empty.
        /// </summary>
        protected void GenerateSection(string inHeaderTag, Texture inIcon, List<PM2InvItemBase> inItems,ref float inCurY)
        {
             dfPanel newTitlePtr = _pnlItemlist.AddPrefab(_TemplateHeader.gameObject) as dfPanel;
            // Clones are activated explicitly because the templates are deactivated after the
            // first build.
            newTitlePtr.gameObject.SetActive(true);
            dfLabel label = Unity.GetChildComponentRecursive<dfLabel>(newTitlePtr.gameObject,"Title");
            if (label)
            {
                label.Text = Lang.GetStr("gui", inHeaderTag);
            }
            dfTextureSprite icon = Unity.GetChildComponentRecursive<dfTextureSprite>(newTitlePtr.gameObject,"Icon");
            if (icon)
            {
                icon.Texture = inIcon;
            }
            // Position new control.
            newTitlePtr.Position = new Vector3(_TemplateHeader.Position.x, inCurY, _TemplateHeader.Position.y);
            newTitlePtr.Invalidate();
            // Increment everything.
            inCurY -= newTitlePtr.Height + (_VerticalSpacing * 2.0f);

            // Generate the item buttons.
            for (int i = 0; i < inItems.Count; ++i)
            {
                PM2InvItemBase rItem = inItems[i];
                string itemID = rItem.name.ToLower();
                // The key lookup spans all sections, so a same-named item in a later section adds
                // to the earlier button's count.
                if ( _ItemButtons.ContainsKey(itemID))
                {
                    // Already exists! Simply increase quantity.
                    _ItemButtons[itemID].First++;
                }
                else
                {
                    // Create a new button.
                    dfButton newItemPtr = _pnlItemlist.AddPrefab(_TemplateButton.gameObject) as dfButton;
                    newItemPtr.gameObject.SetActive(true);
                    // Set text.
                    newItemPtr.Text = rItem._ItemName.ToString();
                    // Position new control.
                    newItemPtr.Position = new Vector3( _TemplateButton.Position.x, inCurY, _TemplateButton.Position.y);
                    // Focus, not click, drives selection, which shows the item's details.
                    newItemPtr.EnterFocus += OnItemEnterFocus;
                    // Set the click delegate on the new button.
                    KarGuiControlMetadata itemData = newItemPtr.gameObject.AddComponent<KarGuiControlMetadata>();
                    // DoButtonSelection reads this reference back to find the item behind the
                    // button.
                    itemData._DataGameObject1 = rItem.gameObject;
                    newItemPtr.Invalidate();

                    // Store the button.
                    _ItemButtons.Add(rItem.name.ToLower(), new CPair<int, dfButton>(1, newItemPtr));

                    // Increment everything.
                    inCurY -= newItemPtr.Height + _VerticalSpacing;
                }
            }
        }

        protected void OnItemEnterFocus(dfControl control, dfFocusEventArgs mouseEvent)
        {
            DoButtonSelection(control);
        }

        /// <summary>
        /// Same selection as focus, for use as a mouse hover handler.
        /// </summary>
        protected void OnItemHover(dfControl control, dfMouseEventArgs mouseEvent)
        {
            DoButtonSelection(control);
        }

        /// <summary>
        /// Returns quietly if the control has no item metadata or its game object has no inventory
        /// item component.
        /// </summary>
        protected void DoButtonSelection(dfControl control)
        {
            KarGuiControlMetadata itemData = control.GetComponent<KarGuiControlMetadata>();
            if (itemData == null || itemData._DataGameObject1 == null)
            {
                return;
            }

            PM2InvItemBase itemBase = itemData._DataGameObject1.GetComponent<PM2InvItemBase>();
            if (itemBase == null)
            {
                return;
            }

            _ItemInfoPanel.IsVisible = true;
            _ItemInfoImage.Texture = itemBase._ItemImage;
            // The description is tag-localized first, and the money symbol is swapped in the
            // localized text.
            _ItemInfoDescription.Text = PM2GameController.Get().LocalizeTags(itemBase._ItemDescription.ToString());
            _ItemInfoDescription.Text = KarGameController.SwapMoneySymbol(_ItemInfoDescription.Text,true);
        }
    }
}
