/*
 * Runs the pre-battle setup phase: each player assigns buildings, squads and battle items from an
 * inventory to setup slots on the map and to the item bar before the battle begins. Start builds
 * two inventories from the map's setup slots, the items controller, the saved campaign items and
 * the configured free items, then shows a prepare splash. While setup lasts, Update and the
 * OnClick methods track the cursor, the selected slot and the choice box, and Update holds time
 * scale at 0. SetupSelectedSlot moves quantities between an inventory entry and the selected slot.
 * ReadyAndStart saves the chosen bar items, spawns placed prefabs through ReleaseSlots, removes
 * every setup slot and starts the battle, in network games only once SetupPhaseOpponentIsReady has
 * been called.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using System.Collections.Generic;

using UnityEngine.UI;

/// <summary>
/// Each player's inventory, the selected slot and the selected choice-box entry are shared state
/// here. They are read and changed by the Unity callbacks, the click handlers and the UI button
/// handlers, so the order in which those run decides what the player sees.
/// </summary>
public class ELVONEXMainSetupPhaseController : MonoBehaviour
{
	/// <summary>
	/// Cached instance. Awake sets it, and Get fills it lazily with a scene search. Comparing
	/// against null goes through Unity's overloaded equality, so an instance that has been
	/// destroyed counts as null and triggers a new search.
	/// </summary>
	private static ELVONEXMainSetupPhaseController m_Instance = null;
	/// <summary>
	/// Returns the scene instance, or null. While CanFindInstance is true, it searches the scene
	/// only if no instance is cached. If no instance is found, it hides the in-game setup panel, so
	/// callers that get null also lose that panel.
	/// </summary>
	public static ELVONEXMainSetupPhaseController Get()
	{
		if (CanFindInstance)
		{
			if (m_Instance == null)
			{	
				// Without a world controller, or when a story map controller is present, searching
				// is switched off. Later calls then return null at once until ResetInstance,
				// Awake, OnDestroy or OnApplicationQuit sets the flag back.
				if (!(ELVONEXWorldController.Get()) || (ELVONEXWorldController.Get().StoryMapController))
				{
					CanFindInstance = false;
				}
				else
				{
					m_Instance = (ELVONEXMainSetupPhaseController)FindObjectOfType(typeof(ELVONEXMainSetupPhaseController));
				}
			}
			// This check runs again after the search, so the panel is hidden both when the search
			// finds nothing and when searching has just been switched off.
			if (m_Instance == null)
			{
				if (ELVONEXIngameUI.Get() && ELVONEXIngameUI.Get().SetupPhasePanel)
				{			
					ELVONEXIngameUI.Get().SetupPhasePanel.SetActive(false);
				}
			}
		}
		return m_Instance;
	}
	/// <summary>
	/// Gate for the scene search in Get. It is cleared only when the world has no controller or has
	/// a story map, and set back by ResetInstance, Awake, OnDestroy and OnApplicationQuit.
	/// </summary>
	public static bool CanFindInstance = true;
	/// <summary>
	/// Forgets the cached instance and allows searching again, so the next Get call runs
	/// FindObjectOfType from scratch.
	/// </summary>
	public static void ResetInstance()
	{
		m_Instance = null;
		CanFindInstance = true;
	}
	/// <summary>
	/// Only the gate is reset here. The cached reference becomes Unity-null once the object is
	/// destroyed, so Get searches again on its next call.
	/// </summary>
	void OnDestroy()
	{
		CanFindInstance = true;
	}
	void OnApplicationQuit()
	{
		CanFindInstance = true;
	}
	/// <summary>
	/// Registers this object as the instance before any Start runs. It also hides the choice box,
	/// the ready button, the description and the challenges bar; LateUpdate and Start bring them
	/// back when conditions allow.
	/// </summary>
	void Awake()
	{
		m_Instance = this;
		CanFindInstance = true;
		ChoiceBox.SetActive(false);
		SetupPhaseReadyButton.SetActive(false);
		SetupPhaseDescription.SetActive(false);
		// ELVONEXIngameUI.Get() must already return an object here, because its result is
		// dereferenced without a null check.
		ELVONEXIngameUI.Get().ChallengesBar.SetActive(false);
	}
	
	/// <summary>
	/// Cleared at the start of every LateUpdate, so it only counts for the frame in which other
	/// code sets it. OnClickBegin ignores clicks while it is set.
	/// </summary>
	[HideInInspector]
	public bool IsCurrentlySomeHover = false;
	/// <summary>
	/// Makes the restore of last-used bar items in LateUpdate run on the first LateUpdate only.
	/// </summary>
	bool WasLastUsedItemsReload = false;
	[HideInInspector]
	public bool IsGameStarted = false;
	/// <summary>
	/// Set in Start for network games. While it is true after the local player is ready, Update
	/// keeps time scale at 0 and keeps showing the splash; SetupPhaseOpponentIsReady clears it.
	/// </summary>
	[HideInInspector]
	public bool WaitForOpponent = false;
	#region enter-point Scene-setup
	/// <summary>
	/// World-space cursor position. Update takes it from the mouse when a mouse is present and
	/// visible, and otherwise from the current player's pad cursor. The click handlers overwrite it
	/// with the click position.
	/// </summary>
	private Vector3 CursorPos;
	
	/// <summary>
	/// The player whose slots and inventory are on screen. RebuildUISlotsForPlayer sets it, and
	/// GetInventoryForCurrentPlayer uses it to pick an inventory.
	/// </summary>
	public ELVONEX_PLAYER CurrentPlayer;
	public GameObject SetupPhasePanel;	
	public GameObject SetupPhaseReadyButton;

	/// <summary>
	/// Parent of the UI slot buttons made from UI_SlotPrefab. Every direct child other than the
	/// template is destroyed each time the slots are rebuilt.
	/// </summary>
	public GameObject SlotContainer;
	public GameObject UI_SlotPrefab;
	
	/// <summary>
	/// Popup that lists the inventory entries of one category for the selected slot. It is filled
	/// by ShowChoiceBox, and its boxes are direct children of SetupsInInventory, cloned from
	/// CB_ItemBoxPrefab.
	/// </summary>
	public GameObject ChoiceBox;
	public Text CB_Header;
	public GameObject SetupsInInventory;
	public GameObject CB_ItemBoxPrefab;
	public GameObject CB_InfoBar;
	public Text IB_ChoosenName;
	public GameObject CB_AmountBar;
	public Text AB_ChoosenNumber;
	public Selectable AB_MinusButton;
	public Selectable AB_PlusButton;

	// Shows status old "Choose position" message
	public GameObject SetupPhaseDescription;
	#endregion enter-point
	
    /// <summary>
    /// Set once ReadyAndStart has finished or the setup phase was skipped on the first frame.
    /// LateUpdate then deactivates this GameObject.
    /// </summary>
    [HideInInspector]
    public bool WasReadyAndStart = false;
    /// <summary>
    /// Set in ReadyAndStart just before the final rebuild of the UI slots, and passed to the items
    /// controller's UpdateGamePadIcons during that rebuild.
    /// </summary>
    bool FinalizingReadyAndStart = false;
    /// <summary>
    /// First-frame flags. Update uses the first one to skip the setup phase at once when nothing is
    /// to be set up. LateUpdate uses the second one to hold back the ready button and clear UI
    /// focus on the first frame.
    /// </summary>
    bool WasFirstUpdate = false;
    bool WasFirstLateUpdate = false;

	/// <summary>
	/// Makes HidePrepareSlpash run only once after the game starts; BeginBattle also sets it.
	/// </summary>
	bool WasHidePrepareSlpash = false;

    //Some helpers
    protected ELVONEXSetupPhaseInventory InventoryForCurrentPlayer;

    /// <summary>
    /// Becomes true the first time the EventSystem's current selection differs from its last
    /// selection. Until then, LateUpdate clears focus whenever it sits on the exit button.
    /// </summary>
    bool WasSomeUINavigation = false;
    /// <summary>
    /// True when the map has setup slots and the non-item categories of both players hold at least
    /// one unit to place.
    /// </summary>
    [HideInInspector]
    public bool IsSomeSlotToSetup = false;
    /// <summary>
    /// Number of distinct battle item types each player could put in the item bar, as computed in
    /// Start. When it exceeds the bar's MaxItemsInBar, the matching IsSomeItemToSetupForPlayer flag
    /// is set.
    /// </summary>
    [HideInInspector]
    public int TotalItemsCountForPlayer1 = 0;
    [HideInInspector]
    public int TotalItemsCountForPlayer2 = 0;
    [HideInInspector]
    public bool IsSomeItemToSetupForPlayer1 = false;
    [HideInInspector]
    public bool IsSomeItemToSetupForPlayer2 = false;
    /// <summary>
    /// Read on the first Update. If it is false, the setup phase is finished at once without a
    /// splash.
    /// </summary>
    bool IsSomethingToSetup = false;
	/// <summary>
	/// Each inventory is serializable, so FreeItems can come from the inspector. The other lists
	/// are filled at runtime in Start.
	/// </summary>
	public ELVONEXSetupPhaseInventory InventoryForPlayer1 = new ELVONEXSetupPhaseInventory();
	public ELVONEXSetupPhaseInventory InventoryForPlayer2 = new ELVONEXSetupPhaseInventory();
    int MyTouchId = -1;
	/// <summary>
	/// Category last passed to ShowChoiceBox. If the box is reopened with a different category, the
	/// selected choice-box entry is dropped.
	/// </summary>
	string CurrentGoodsCategory = string.Empty;
	/// <summary>
	/// Choice-box entry the player has picked for the selected slot. Update uses its prefab and
	/// AvailableCount to enable or disable the plus and minus buttons.
	/// </summary>
	public ELVONEXMySetupController CurrentSelectedItemBox;
	/// <summary>
	/// UI slot being edited. Update, OnClickBegin and ClearCurrentSelection change it.
	/// PreviousSelectedSlot holds its value from the start of a click, so OnClickEnd can tell
	/// whether the selection changed.
	/// </summary>
	public ELVONEXSetupPhaseButtonsController CurrentSelectedSlot;
	ELVONEXSetupPhaseButtonsController PreviousSelectedSlot;
    /// <summary>
    /// Input mode for the setup phase, given through SetInputMode. Its OwnerController.OwningPlayer
    /// decides whose input modes are switched when the phase starts and ends.
    /// </summary>
    ELVONEXInputModeSetupPhase InputMode;
	
	/// <summary>
	/// Entry classes
	/// </summary>
	#region types
    [System.Serializable]
	public class ELVONEXSetupPhaseItemData
	{
		// Item
		public GameObject ItemPrefab;
		/// <summary>
		/// Key used to merge duplicate entries in AddNewItemToListByCategory and to match saved and
		/// free items to shop items.
		/// </summary>
		public string NameID;
		/// <summary>
		/// Total is everything the player owns of this entry. Available is what is left after
		/// placing units into slots: SetupSelectedSlot subtracts from it, and
		/// FinalPrepareItemsForPlayer lowers it by the amount already in the item bar.
		/// </summary>
		public int TotalAvailableQuantity;
		public int AvailableQuantity;
		
		/// <summary>
		/// Shop entry used for the display name, the big icon and the shop category. Items from the
		/// items controller get it through a prefab lookup and may have none.
		/// </summary>
		public ELVONEXShopItem ShopItemLink;
		/// <summary>
		/// Choice-box entry that last showed this item. ShowChoiceBox sets it, and its second pass
		/// reads it to grey out or select entries.
		/// </summary>
		public ELVONEXMySetupController MySetupController;
	}
    /// <summary>
    /// Extra quantity granted for the setup phase. It is matched to shop items by NameID in
    /// ReloadFreeItemsForPlayer, and entries with a zero or negative quantity are skipped.
    /// </summary>
    [System.Serializable]
    public class ELVONEXSetupPhaseFreeItemData
	{
		public string NameID;
		public int QuantityToAdd;
	}
    /// <summary>
    /// Groups inventory entries under one category id as returned by GetCategoryByObject;
    /// "items_category" holds the battle items for the bar, the other categories hold map
    /// placements.
    /// </summary>
    [System.Serializable]
	public class ELVONEXSetupPhaseItemCategoryData
	{
		public string CategoryNameID;
		public List<ELVONEXSetupPhaseItemData> Items = new List<ELVONEXSetupPhaseItemData>();
	}
    /// <summary>
    /// Per-player state: the map slots on the player's tiles, the UI slot buttons built for them,
    /// the entries grouped by category, and the configured free items.
    /// </summary>
    [System.Serializable]
	public class ELVONEXSetupPhaseInventory
	{
		/// <summary>
		/// Map slots whose tile belongs to the player. ReloadAvailableSetupSlotsFromWorldForPlayer
		/// refills this list, and RebuildUISlotsForPlayer turns it into UI buttons.
		/// </summary>
		public List<ELVONEXSetupSlotController> AvailableSetupSlotsOnMap = new List<ELVONEXSetupSlotController>();
		/// <summary>
		/// UI buttons built from AvailableSetupSlotsOnMap, one per live map slot. Being non-empty
		/// is the precondition for input-mode changes and clicks; ReleaseSlots clears it.
		/// </summary>
		public List<ELVONEXSetupPhaseButtonsController> AvailableSetupPhaseSlots = new List<ELVONEXSetupPhaseButtonsController>();
		
		public List<ELVONEXSetupPhaseItemCategoryData> ItemsByCategory = new List<ELVONEXSetupPhaseItemCategoryData>();
		public List<ELVONEXSetupPhaseFreeItemData> FreeItems = new List<ELVONEXSetupPhaseFreeItemData>();
		
		/// <summary>
		/// True as soon as any non-item category holds an entry with TotalAvailableQuantity above
		/// zero. Only map-placeable things count, so a player with only battle items gets false and
		/// their map slots are hidden.
		/// </summary>
		public bool IsSomeItemsForSlots()
		{
			foreach (ELVONEXSetupPhaseItemCategoryData ItemCategory in ItemsByCategory)
			{
				if ((ItemCategory != null)
					&& (ItemCategory.CategoryNameID != "items_category")
					&& ( ItemCategory.Items.Count > 0 ))
				{
					foreach (ELVONEXSetupPhaseItemData Item in ItemCategory.Items)
					{
						if (Item.TotalAvailableQuantity > 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Returns the live list of the first category whose id matches, so changes made by callers
		/// go straight into the inventory. Returns null when no category matches.
		/// </summary>
		public List<ELVONEXSetupPhaseItemData> GetItemsByCategory(string category_name_id)
		{
			foreach (ELVONEXSetupPhaseItemCategoryData ItemCategory in ItemsByCategory)
			{
				if ((ItemCategory != null)
					&& (ItemCategory.CategoryNameID == category_name_id))
				{
					return ItemCategory.Items;
				}
			}
			return null;
		}
		/// <summary>
		/// Adds an entry under a category, creating the category if needed. An entry with the same
		/// NameID is merged by summing both quantities: an existing 3/3 plus an added 2/2 gives
		/// 5/5, and the added object is dropped. Otherwise the object itself is stored, not a copy.
		/// </summary>
		public bool AddNewItemToListByCategory(string category_name_id, ELVONEXSetupPhaseItemData item_to_add)
		{
			List<ELVONEXSetupPhaseItemData> Items = GetItemsByCategory(category_name_id);
			if (Items == null)
			{
				ELVONEXSetupPhaseItemCategoryData ItemCategory = new ELVONEXSetupPhaseItemCategoryData();
				ItemCategory.CategoryNameID = category_name_id;
				
				Items = new List<ELVONEXSetupPhaseItemData>();
				ItemCategory.Items = Items;
				
				ItemsByCategory.Add(ItemCategory);
			}
			// The list is never null past the creation step above, so the method returns true in
			// every path.
			if (Items != null)
			{
				bool was_added_by_sum = false;
				foreach (ELVONEXSetupPhaseItemData Item in Items)
				{
					if ((Item != null)
						&& (Item.NameID == item_to_add.NameID))
					{
						Item.AvailableQuantity += item_to_add.AvailableQuantity;
						Item.TotalAvailableQuantity += item_to_add.TotalAvailableQuantity;
						was_added_by_sum = true;
						break;
					}
				}
				if (!(was_added_by_sum))
				{
					Items.Add(item_to_add);
				}
				
				return true;
			}
			return false;
		}
	}
	#endregion types
	
	/// <summary>
	/// Stores the mode. If the current inventory has UI slots, it first puts all of the owning
	/// player's input into NONE, then enters SETUPPHASE and shows the in-game setup panel.
	/// InventoryForCurrentPlayer must already be set by Update, ShowChoiceBox or a click handler,
	/// or nothing switches.
	/// </summary>
	public void SetInputMode(ELVONEXInputModeSetupPhase inputMode)
    {
        InputMode = inputMode;
        if ((InventoryForCurrentPlayer != null) &&
            (InventoryForCurrentPlayer.AvailableSetupPhaseSlots != null) &&
            (InventoryForCurrentPlayer.AvailableSetupPhaseSlots.Count > 0))
        {
            ELVONEXInputController.EnterModeForAllByPlayer(CYEINPUTMODE.NONE, InputMode.OwnerController.OwningPlayer);
            InputMode.OwnerController.EnterMode(CYEINPUTMODE.SETUPPHASE);

			ELVONEXIngameUI.Get().SetupPhasePanel.SetActive(true);
        }
    }
    /// <summary>
    /// Switches the owning player back into SETUPPHASE. Like DisableInputMode, it does nothing
    /// without an input mode or without UI slots for the current player.
    /// </summary>
    public void EnableInputMode()
    {
        if ((InputMode != null) &&
            (InventoryForCurrentPlayer != null) &&
            (InventoryForCurrentPlayer.AvailableSetupPhaseSlots != null) &&
            (InventoryForCurrentPlayer.AvailableSetupPhaseSlots.Count > 0))
        {
            ELVONEXInputController.EnterModeForAllByPlayer(CYEINPUTMODE.NONE, InputMode.OwnerController.OwningPlayer);
            InputMode.OwnerController.EnterMode(CYEINPUTMODE.SETUPPHASE);
        }
    }
    /// <summary>
    /// Resets all of the owning player's input to NONE and then enters GAME. This is the same
    /// two-step switch used when the setup mode is entered.
    /// </summary>
    public void DisableInputMode()
    {
        if ((InputMode != null) &&
            (InventoryForCurrentPlayer != null) &&
            (InventoryForCurrentPlayer.AvailableSetupPhaseSlots != null) &&
            (InventoryForCurrentPlayer.AvailableSetupPhaseSlots.Count > 0))
        {
            ELVONEXInputController.EnterModeForAllByPlayer(CYEINPUTMODE.NONE, InputMode.OwnerController.OwningPlayer);
            InputMode.OwnerController.EnterMode(CYEINPUTMODE.GAME);
        }
	}
	
	/// <summary>
	/// Rebuilds the player's map-slot list from every setup slot in the world, keeping only slots
	/// whose tile belongs to that player. Slots with no tile under them are skipped.
	/// </summary>
	private void ReloadAvailableSetupSlotsFromWorldForPlayer(ELVONEX_PLAYER player)
	{
		ELVONEXSetupPhaseInventory Inventory = GetInventoryForPlayer(player);
		Inventory.AvailableSetupSlotsOnMap.Clear();
		foreach (ELVONEXSetupSlotController APSlot in ELVONEXWorldController.Get().AllSetupSlots)
		{
			ELVONEXTileController tc = ELVONEXWorldController.Get().GetTileControllerAt(APSlot.transform.position);
			if ((tc) && (tc.Player == player))
			{
				Inventory.AvailableSetupSlotsOnMap.Add(APSlot);
			}
		}
	}
	/// <summary>
	/// Maps a prefab to a category id by checking components in a fixed order: building, then
	/// squad, then item. An object with both a building and an item component is filed under
	/// buildings_category. Returns empty for null or unknown objects.
	/// </summary>
	public string GetCategoryByObject(GameObject obj)
	{
		if (!(obj))
		{
			return string.Empty;
		}
		
		if (obj.GetComponent<ELVONEXBuildingController>() != null)
		{
			return "buildings_category";
		}
		if (obj.GetComponent<ELVONEXSquadController>() != null)
		{
			return "squads_category";
		}
		if (obj.GetComponent<ELVONEXItem>() != null)
		{
			return "items_category";
		}
		return string.Empty;
	}
	/// <summary>
	/// Adds saved campaign items to Player 1's inventory only, and returns the number of units
	/// added. In network games it returns 0 without adding anything.
	/// </summary>
	private int ReloadMySetupsFromSave()
	{
		if (ELVONEXNetArmyController.Get() != null)
		{
			return 0;
		}
		
		int ItemsCountAdded = 0;
		// For each saved item, the first shop item with the same NameID is used; the break below
		// ends the shop search even when the match has no prefab.
		foreach (ELVONEXMyItemState MyItemState in ELVONEXGameStateController.Get().CurrentCampaign.MyItems)
		{
			foreach(ELVONEXShopItem ShopItem in ELVONEXShopController.Get().AllShopItems)
			{
				if (MyItemState.NameID == ShopItem.NameID)
				{
					if (ShopItem.ObjectPrefab)
					{
						// Battle items are skipped because
						// UpdateStateOfItemsInventoryInSetupPhaseForPlayer already took them from
						// the items controller. Only buildings and squads come from the save.
						if (ShopItem.ObjectPrefab.GetComponent<ELVONEXItem>())
						{
							continue;
						}
						
						string itemCategory = GetCategoryByObject(ShopItem.ObjectPrefab);
						if (itemCategory != string.Empty)
						{
							ELVONEXSetupPhaseItemData new_df_item = new ELVONEXSetupPhaseItemData();
							new_df_item.ItemPrefab = ShopItem.ObjectPrefab;
							new_df_item.NameID = MyItemState.NameID;
							
							new_df_item.TotalAvailableQuantity = MyItemState.Quantity;
							new_df_item.AvailableQuantity = new_df_item.TotalAvailableQuantity;
							
							new_df_item.ShopItemLink = ShopItem;
							
							if (InventoryForPlayer1.AddNewItemToListByCategory(itemCategory, new_df_item))
							{
								ItemsCountAdded += new_df_item.TotalAvailableQuantity;
							}
							else
							{
								Debug.LogError("Can't AddNewItemToListByCategory - category:" + itemCategory + " NameID:" + new_df_item.NameID);
							}
						}
						else
						{
							Debug.LogError("Can't define shopItem category for " + MyItemState.NameID);
						}
					}
					else
					{
						Debug.LogError("No shopItem.ObjectPrefab for " + ShopItem.NameID);
					}
					break;
				}
			}
		}
		return ItemsCountAdded;
	}
	/// <summary>
	/// Merges the items controller's in-battle items into the player's inventory and returns the
	/// units added. Entries are matched by prefab reference, and each one adds its BeginQuantity to
	/// both quantity fields; unknown prefabs become new entries.
	/// </summary>
	private int UpdateStateOfItemsInventoryInSetupPhaseForPlayer(ELVONEX_PLAYER forPlayer)
	{
		int ItemsCountAdded = 0;
		ELVONEXItemsController ic = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(forPlayer);
		if (ic)
		{
			ELVONEXSetupPhaseInventory Inventory = GetInventoryForPlayer(forPlayer);
			if (Inventory != null)
			{
				foreach (ELVONEXAvailableItemInfoData info in ic.AvailableItemsInBattle)
				{
					if ((info != null) && (info.ItemPrefab))
					{
						string ItemCategory = GetCategoryByObject(info.ItemPrefab);
						if (ItemCategory != string.Empty)
						{
							bool was_sum = false;
							List<ELVONEXSetupPhaseItemData> Items = Inventory.GetItemsByCategory(ItemCategory);
							if ((Items != null) && (Items.Count > 0))
							{
								foreach (ELVONEXSetupPhaseItemData Item in Items)
								{
									if ((Item != null) && (Item.ItemPrefab == info.ItemPrefab))
									{
										was_sum = true;
										
										Item.AvailableQuantity += info.BeginQuantity;
										Item.TotalAvailableQuantity += info.BeginQuantity;
										ItemsCountAdded += info.BeginQuantity;
										break;
									}
								}
							}
							if (!was_sum)
							{
								ELVONEXSetupPhaseItemData new_ip_item = new ELVONEXSetupPhaseItemData();
								new_ip_item.ItemPrefab = info.ItemPrefab;
								
								// NameID is taken from the shop item found for the prefab. If none
								// is found, NameID stays unset, which matters because
								// AddNewItemToListByCategory merges by NameID.
								new_ip_item.ShopItemLink = ELVONEXShopController.Get().GetShopItemByPrefab(info.ItemPrefab);
								if (new_ip_item.ShopItemLink)
								{
									new_ip_item.NameID = new_ip_item.ShopItemLink.NameID;
								}
								
								new_ip_item.TotalAvailableQuantity = info.BeginQuantity;
								new_ip_item.AvailableQuantity = new_ip_item.TotalAvailableQuantity;							
								
								if (Inventory.AddNewItemToListByCategory(ItemCategory, new_ip_item))
								{
									ItemsCountAdded += new_ip_item.TotalAvailableQuantity;
								}
							}
						}
					}
				}
			}
		}
		return ItemsCountAdded;
	}
	/// <summary>
	/// Sums AvailableQuantity over entries with a prefab in every category except items_category,
	/// which gives the number of units still to be placed on the map.
	/// </summary>
	private int GetSlotItemsCountForPlayer(ELVONEX_PLAYER forPlayer)
	{
		int ItemsCountAdded = 0;
		ELVONEXSetupPhaseInventory Inventory = GetInventoryForPlayer(forPlayer);
		if (Inventory != null)
		{
			foreach (ELVONEXSetupPhaseItemCategoryData ItemCategory in Inventory.ItemsByCategory)
			{
				if ((ItemCategory != null) && (ItemCategory.Items.Count >= 0) && ( ItemCategory.CategoryNameID != "items_category" ))
				{
					foreach (ELVONEXSetupPhaseItemData Item in ItemCategory.Items)
					{
						if ((Item != null) && (Item.ItemPrefab))
						{
							ItemsCountAdded += Item.AvailableQuantity;
						}
					}
				}
			}
		}
		return ItemsCountAdded;
	}
	/// <summary>
	/// Counts distinct prefab names among the player's battle items that still have units, plus the
	/// items controller's in-battle items with a positive BeginQuantity. A name in both sources
	/// counts once: items A and B in the inventory plus B and C in the controller give 3.
	/// </summary>
	private int GetTopBarItemsTypeCountForPlayer(ELVONEX_PLAYER forPlayer)
	{
		List<string> item_names = new List<string>();
		
		ELVONEXSetupPhaseInventory Inventory = GetInventoryForPlayer(forPlayer);
		if (Inventory != null)
		{
			foreach (ELVONEXSetupPhaseItemCategoryData ItemCategory in Inventory.ItemsByCategory)
			{
				if ((ItemCategory != null) && (ItemCategory.Items.Count >= 0) && ( ItemCategory.CategoryNameID == "items_category" ))
				{
					foreach (ELVONEXSetupPhaseItemData Item in ItemCategory.Items)
					{
						if ((Item != null) && (Item.ItemPrefab) && (Item.AvailableQuantity > 0) && (!item_names.Contains(Item.ItemPrefab.name)))
						{
							item_names.Add(Item.ItemPrefab.name);
						}
					}
				}
			}
		}
		
		ELVONEXItemsController ic = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(forPlayer);
		if (ic)
		{
			foreach (ELVONEXAvailableItemInfoData info in ic.AvailableItemsInBattle)
			{
				if ((info != null) && (info.ItemPrefab) && (info.BeginQuantity > 0) && (!item_names.Contains(info.ItemPrefab.name)))
				{
					item_names.Add(info.ItemPrefab.name);
				}
			}
		}
		
		return item_names.Count;
	}
	/// <summary>
	/// Adds the inventory's configured free items and returns the units added. Each free item is
	/// matched to the first shop item with the same NameID and a positive quantity, and is either
	/// summed into an existing entry or added as a new one.
	/// </summary>
	private int ReloadFreeItemsForPlayer(ELVONEX_PLAYER forPlayer)
	{
		int ItemsCountAdded = 0;
		ELVONEXSetupPhaseInventory Inventory = GetInventoryForPlayer(forPlayer);
		if ((Inventory != null) && (Inventory.FreeItems != null))
		{
			foreach (ELVONEXSetupPhaseFreeItemData SetupFreeItem in Inventory.FreeItems)
			{
				foreach(ELVONEXShopItem ShopItem in ELVONEXShopController.Get().AllShopItems)
				{
					if ((SetupFreeItem.QuantityToAdd > 0) && (SetupFreeItem.NameID == ShopItem.NameID))
					{
						if (ShopItem.ObjectPrefab)
						{
							string ItemCategory = GetCategoryByObject(ShopItem.ObjectPrefab);
							if (ItemCategory != string.Empty)
							{
								bool was_sum = false;
								List<ELVONEXSetupPhaseItemData> Items = Inventory.GetItemsByCategory(ItemCategory);
								if ((Items != null) && (Items.Count > 0))
								{
									foreach (ELVONEXSetupPhaseItemData Item in Items)
									{
										if ((Item != null) && (Item.NameID == SetupFreeItem.NameID))
										{
											was_sum = true;
											
											Item.AvailableQuantity += SetupFreeItem.QuantityToAdd;
											Item.TotalAvailableQuantity += SetupFreeItem.QuantityToAdd;
											// Summing into an existing entry raises both quantity
											// fields by QuantityToAdd.
											ItemsCountAdded += SetupFreeItem.QuantityToAdd;
											
											// Special case with items (but not setups) because they can potentially add with GPS pick up too
											if (Item.ItemPrefab.GetComponent<ELVONEXItem>())
											{
												// For a battle item, the same amount is also handed
												// to the items controller as a free item, so the
												// bar's own count grows as well.
												ELVONEXItemsController elvonexItemsController = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(forPlayer);
												if (elvonexItemsController)
												{
													List<ELVONEXFreeItemInfoData> NewFreeItems = new List<ELVONEXFreeItemInfoData>();
													ELVONEXFreeItemInfoData FreeIteminfo = new ELVONEXFreeItemInfoData();
													FreeIteminfo.ItemPrefab = Item.ItemPrefab;
													FreeIteminfo.QuantityToAdd = SetupFreeItem.QuantityToAdd;
													NewFreeItems.Add(FreeIteminfo);
													elvonexItemsController.AddNewFreeItemsDuringBattle(forPlayer, NewFreeItems, false);
												}
											}
											break;
										}
									}
								}
								if (!(was_sum))
								{
									// A new entry starts with QuantityToAdd as its total. For a
									// battle item the total is then replaced by the items
									// controller's count for that prefab whenever that count is
									// zero or more.
									ELVONEXSetupPhaseItemData new_df_item = new ELVONEXSetupPhaseItemData();
									new_df_item.ItemPrefab = ShopItem.ObjectPrefab;
									new_df_item.NameID = SetupFreeItem.NameID;
									
									new_df_item.TotalAvailableQuantity = SetupFreeItem.QuantityToAdd;
									
									// Special case with items (but not setups) because they can potentially add with GPS pick up too
									if (ShopItem.ObjectPrefab.GetComponent<ELVONEXItem>())
									{
										ELVONEXItemsController elvonexItemsController = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(forPlayer);
										if (elvonexItemsController)
										{
											// A negative count from the controller leaves
											// QuantityToAdd as the total.
											int item_count = elvonexItemsController.GetAvailableItemsCountByPrefab(ShopItem.ObjectPrefab);
											if (item_count >= 0)
											{
												new_df_item.TotalAvailableQuantity = item_count;
											}
										}
									}
									
									new_df_item.AvailableQuantity = new_df_item.TotalAvailableQuantity;								
									
									new_df_item.ShopItemLink = ShopItem;
									
									if (Inventory.AddNewItemToListByCategory(ItemCategory, new_df_item))
									{
										ItemsCountAdded += new_df_item.TotalAvailableQuantity;
									}
									else
									{
										Debug.LogError("Can't AddNewItemToListByCategory - category:" + ItemCategory + " NameID:" + new_df_item.NameID);
									}
								}
							}
							else
							{
								Debug.LogError("Can't define shopItem category for " + SetupFreeItem.NameID);
							}
						}
						else
						{
							Debug.LogError("No shopItem.ObjectPrefab for " + ShopItem.NameID);
						}
						break;
					}
				}
			}
		}
		return ItemsCountAdded;
	}
	/// <summary>
	/// Shows the UI slots of one player. It makes that player current, closes the choice box,
	/// clears the selection and destroys the old slot buttons. Then it builds one button per live
	/// map slot and records the buttons in AvailableSetupPhaseSlots. Without a container or
	/// template it returns before changing anything.
	/// </summary>
	private void RebuildUISlotsForPlayer(ELVONEX_PLAYER player)
	{
		if (!(SlotContainer))
		{
			return ;
		}
		if (!(UI_SlotPrefab))
		{
			return;
		}
		
		CurrentPlayer = player;
		HideChoiceBox();
		ClearCurrentSelection();
		
		// The template stays in the container but inactive. It is skipped when the old buttons are
		// destroyed and only cloned copies are activated.
		UI_SlotPrefab.SetActive(false);

		// Remove old UI slots
		Transform[] need_to_del_childs = SlotContainer.GetComponentsInChildren<Transform>(true);
		int ChildCount = need_to_del_childs.Length;
		if (ChildCount > 0)
		{
			// Goes backwards over every transform under the container and destroys only direct
			// children that are neither the template nor the container, so grandchildren go along
			// with their parents.
			for(int i = (ChildCount - 1) ; i >= 0 ; i--)
			{
				Transform child = need_to_del_childs[i];
				if (	(child.gameObject != UI_SlotPrefab)
					&&	(child.gameObject != SlotContainer)
					&&	(child.transform.parent == SlotContainer.transform))
				{
					Destroy(child.gameObject);
				}
			}
		}
		
		// The gamepad icons are refreshed with the finalizing flag, which is true only during
		// ReadyAndStart's final rebuilds.
		ELVONEXItemsController ic = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(player);
		if (ic)
		{
			ic.UpdateGamePadIcons(FinalizingReadyAndStart);
		}

		ELVONEXSetupPhaseInventory Inventory = GetInventoryForPlayer(player);
		if (Inventory == null)
		{
			return ;
		}
		// The old buttons were destroyed above, so the list is emptied before new ones are added.
		Inventory.AvailableSetupPhaseSlots.Clear();
		
		int add_slots_count = 0;
		foreach(ELVONEXSetupSlotController SetupSlot in Inventory.AvailableSetupSlotsOnMap)
		{
			if (SetupSlot)
			{
				// Each new button takes its player, its prefab from the map slot and a link back
				// to that map slot. Unset map slots in the list get no button.
				GameObject new_ui_slot = (GameObject) Instantiate(UI_SlotPrefab);
				new_ui_slot.SetActive(true);
				new_ui_slot.transform.SetParent(SlotContainer.transform, false);

				ELVONEXSetupPhaseButtonsController new_ui_elvonexSetupPhaseButton = new_ui_slot.GetComponent<ELVONEXSetupPhaseButtonsController>();
				if (new_ui_elvonexSetupPhaseButton)
				{
					new_ui_elvonexSetupPhaseButton.Player = player;
					new_ui_elvonexSetupPhaseButton.AssignNewPrefab(SetupSlot.GetAssignedPrefab());
					new_ui_elvonexSetupPhaseButton.ConnectedSetupSlotControllerFromMap = SetupSlot;

					// IMPORTANT!
					if (new_ui_elvonexSetupPhaseButton.MyInventoryItemController)
					{
						// The linked inventory item display starts at a count of 0.
						new_ui_elvonexSetupPhaseButton.MyInventoryItemController.SetCount(0);
					}
					
					add_slots_count++;
					Inventory.AvailableSetupPhaseSlots.Add(new_ui_elvonexSetupPhaseButton);
				}
			}
		}
	}
	/// <summary>
	/// For each battle item whose prefab already sits in a slot button under the items controller,
	/// subtracts the controller's available count for that prefab from AvailableQuantity. For
	/// example, 5 available and 2 already in the bar leave 3 for the choice box. It must run after
	/// every source has been merged.
	/// </summary>
	private void FinalPrepareItemsForPlayer(ELVONEX_PLAYER player)
	{
		ELVONEXItemsController ic = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(player);
		ELVONEXSetupPhaseInventory Inventory = GetInventoryForPlayer(player);
		if ((ic)
			&& (Inventory != null))
		{
			List<ELVONEXSetupPhaseItemData> items = Inventory.GetItemsByCategory("items_category");
		
			if (items != null)
			{
				foreach (ELVONEXSetupPhaseItemData item in items)
				{
					if (item != null)
					{
						ELVONEXSetupPhaseButtonsController[] BeforeFillSlots = ic.GetComponentsInChildren<ELVONEXSetupPhaseButtonsController>();
						bool wasAddSameItem = false;
						foreach(ELVONEXSetupPhaseButtonsController Slot in BeforeFillSlots)
						{
							if ((Slot != null) && (Slot.MyInventoryItemController) && (item.ItemPrefab == Slot.MyInventoryItemController.ItemPrefab))
							{
								wasAddSameItem = true;
								break;
							}
						}
						if (wasAddSameItem)
						{
							int item_count = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(player).GetAvailableItemsCountByPrefab(item.ItemPrefab);
							if (item_count >= 0)
							{
								// A negative count from the controller means no subtraction.
								item.AvailableQuantity -= item_count;
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Builds the setup state in a fixed order: map slots, then items from the items controller,
	/// then saved items, then free items, then the leading player's UI slots, then the bar
	/// adjustment. After that it sets the flags used by Update and LateUpdate and shows the prepare
	/// splash.
	/// </summary>
	void Start()
	{
		if (!(SetupPhasePanel))
		{
			Debug.Log("SetupPhasePanel not found!");
		}
		
		// During setup the pause and speed buttons are hidden and the exit button is shown;
		// ReadyAndStart switches them once the battle starts.
		if (ELVONEXIngameUI.Get().PauseButton)
		{
			ELVONEXIngameUI.Get().PauseButton.SetActive(false);
		}
		if (ELVONEXIngameUI.Get().ExitButton)
		{
			ELVONEXIngameUI.Get().ExitButton.SetActive(true);
		}

		if (ELVONEXIngameUI.Get().FasterButton)
		{
			ELVONEXIngameUI.Get().FasterButton.SetActive(false);
		}
		SetupPhaseReadyButton.SetActive(false);
		
		// Get up to date am I placements
		ReloadAvailableSetupSlotsFromWorldForPlayer(ELVONEX_PLAYER.PLAYER1);
		ReloadAvailableSetupSlotsFromWorldForPlayer(ELVONEX_PLAYER.PLAYER2);
		
		// Get up to date am I items
		int add_items_count = 0;
		// The items controller is merged first, so saved and free items that match an existing
		// entry are summed into it instead of creating duplicates. The total of added units is not
		// used afterwards.
		add_items_count += UpdateStateOfItemsInventoryInSetupPhaseForPlayer(ELVONEX_PLAYER.PLAYER1);
		add_items_count += UpdateStateOfItemsInventoryInSetupPhaseForPlayer(ELVONEX_PLAYER.PLAYER2);
		
		// Add my setups in save from my inventory
		add_items_count += ReloadMySetupsFromSave();

		// Add free setup phase items
		add_items_count += ReloadFreeItemsForPlayer(ELVONEX_PLAYER.PLAYER1);
		add_items_count += ReloadFreeItemsForPlayer(ELVONEX_PLAYER.PLAYER2);

		// The leading player's slots are built first; in hot-seat games ReadyAndStart later
		// switches to the other player.
		RebuildUISlotsForPlayer(ELVONEXWorldController.Get().GetLeadingPlayer());

		// Runs after all inventory sources have been merged, because it subtracts from quantities
		// that are only final at this point.
		FinalPrepareItemsForPlayer(ELVONEX_PLAYER.PLAYER1);
		FinalPrepareItemsForPlayer(ELVONEX_PLAYER.PLAYER2);

		IsSomethingToSetup = false;
		
		// For the upper items bar
		int slot_total_item_count = GetSlotItemsCountForPlayer(ELVONEX_PLAYER.PLAYER1);
		// Both players' units still to place are counted together. The phase counts as having
		// slots to set up only if the map also has setup slots.
		slot_total_item_count += GetSlotItemsCountForPlayer(ELVONEX_PLAYER.PLAYER2);

		if ((ELVONEXWorldController.Get().AllSetupSlots.Count > 0) && (slot_total_item_count > 0))
		{
			IsSomeSlotToSetup = true;
			IsSomethingToSetup = true;
		}

		// If the leading player has no building or squad with units, that player's map slots are
		// deactivated so nothing is offered for placement.
		if (!(GetInventoryForPlayer(ELVONEXWorldController.Get().GetLeadingPlayer()).IsSomeItemsForSlots()))
		{
			foreach (ELVONEXSetupPhaseButtonsController SetupButton in GetInventoryForPlayer(ELVONEXWorldController.Get().GetLeadingPlayer()).AvailableSetupPhaseSlots)
			{
				if ((SetupButton) && (SetupButton.ConnectedSetupSlotControllerFromMap))
				{
					SetupButton.ConnectedSetupSlotControllerFromMap.gameObject.SetActive(false);
				}
			}
		}
		
		// A player has items to set up when there are more distinct battle item types than the bar
		// can hold. For example, 5 types with MaxItemsInBar 4 sets the flag.
		TotalItemsCountForPlayer1 = GetTopBarItemsTypeCountForPlayer(ELVONEX_PLAYER.PLAYER1);
		if (TotalItemsCountForPlayer1 > ELVONEXIngameUI.Get().ItemsControllerForPlayer1.MaxItemsInBar)
		{
			IsSomeItemToSetupForPlayer1 = true;
			IsSomethingToSetup = true;
		}
		
		TotalItemsCountForPlayer2 = GetTopBarItemsTypeCountForPlayer(ELVONEX_PLAYER.PLAYER2);
		if (TotalItemsCountForPlayer2 > ELVONEXIngameUI.Get().ItemsControllerForPlayer2.MaxItemsInBar)
		{
			IsSomeItemToSetupForPlayer2 = true;
			IsSomethingToSetup = true;
		}
		
		// The flag is set to true here whatever the checks above found, so the splash block below
		// runs and the first Update does not skip the phase.
		IsSomethingToSetup = true;
		// this is for showing prepare splash to player1 then player 2	
		if (IsSomethingToSetup)
		{
			// With two human players on one device, the splash is shown for CurrentPlayer, which
			// RebuildUISlotsForPlayer just set to the leading player.
			if ((ELVONEXWorldController.Get().IsHumanArmyControllerForPlayer1)
				&& (ELVONEXWorldController.Get().IsHumanArmyControllerForPlayer2))
			{
				ELVONEXIngameUI.Get().ShowPrepareSlpash(CurrentPlayer);
			}
			else
			{
				// We are playing with bot or multiplayer
				if (ELVONEXNetArmyController.Get() != null)
				{
					// In a network game the splash names the leading player. Against a bot it is
					// shown with PLAYER_NONE.
					ELVONEXIngameUI.Get().ShowPrepareSlpash(ELVONEXWorldController.Get().GetLeadingPlayer());
				}
				else
				{
					ELVONEXIngameUI.Get().ShowPrepareSlpash(ELVONEX_PLAYER.NONE);
				}
				
				// A network game starts by waiting for the opponent, and the multiplayer waiting
				// box stays hidden until ReadyAndStart shows it.
				if (ELVONEXNetArmyController.Get() != null)
				{
					WaitForOpponent = true;
					if (ELVONEXNetArmyController.Get().MultiWaitingBox)
					{
						ELVONEXNetArmyController.Get().MultiWaitingBox.gameObject.SetActive(false);
					}
				}
			}
			SetupPhaseDescription.SetActive(true);
		}
	}

	/// <summary>
	/// Flips between the two players by rebuilding the other player's UI slots. Any value other
	/// than PLAYER1 counts as Player 2 here, so NONE switches to Player 1.
	/// </summary>
	public void SwitchCurrentPlayer()
	{
		if (CurrentPlayer == ELVONEX_PLAYER.PLAYER1)
		{
			RebuildUISlotsForPlayer(ELVONEX_PLAYER.PLAYER2);
		}
		else
		{
			RebuildUISlotsForPlayer(ELVONEX_PLAYER.PLAYER1);
		}
	}
	
	/// <summary>
	/// Opens the choice box for one category and rebuilds its entries from the current player's
	/// inventory. Entries for the selected slot's prefab are clicked automatically. Afterwards it
	/// greys out entries that cannot be chosen and places the box next to the selected slot. If no
	/// entry was created, the box is hidden again.
	/// </summary>
	public void ShowChoiceBox(string goodsCategory = "")
	{ 
		if (!((SetupPhasePanel) && (ChoiceBox) && (SetupsInInventory)))
		{
			return ;
		}
		// Reopening the box with another category drops the selected entry; reopening with the
		// same category keeps it.
		if ((GameObjectExtensions.GetActive(ChoiceBox)) && (CurrentGoodsCategory != goodsCategory))
		{
			CurrentSelectedItemBox = null;
		}
		CurrentGoodsCategory = goodsCategory;
		
		ChoiceBox.SetActive(true);
		if (CB_ItemBoxPrefab)
		{
			CB_ItemBoxPrefab.SetActive(false);
		}
		

		// Remove old UI slots
		Transform[] need_to_del_childs = SetupsInInventory.GetComponentsInChildren<Transform>(true);
		// Old entries are removed the same way as in RebuildUISlotsForPlayer: backwards, only
		// direct children, keeping the template and the container.
		int ChildCount = need_to_del_childs.Length;
		if (ChildCount > 0)
		{
			for(int i = (ChildCount - 1) ; i >= 0 ; i--)
			{
				Transform child = need_to_del_childs[i];
				if (	(child.gameObject != CB_ItemBoxPrefab)
					&&	(child.gameObject != SetupsInInventory)
					&&	(child.transform.parent == SetupsInInventory.transform))
				{
					Destroy(child.gameObject);
				}
			}
		}
		
		InventoryForCurrentPlayer = GetInventoryForCurrentPlayer();
		
		bool WasSetupBox = false;
		GameObject CurrentSelectedSlotPrefab = null;

		List<ELVONEXSetupPhaseItemData> Items = null;
		if (InventoryForCurrentPlayer != null)
		{
			// The selected slot's prefab is kept so that the matching entry can be clicked again
			// after the rebuild.
			if ((CurrentSelectedSlot) && (CurrentSelectedSlot.GetAssignedPrefab()))
			{
				CurrentSelectedSlotPrefab = CurrentSelectedSlot.GetAssignedPrefab();
			}
			
			Items = InventoryForCurrentPlayer.GetItemsByCategory(goodsCategory);
			if ((Items != null) && (Items.Count > 0))
			{
				foreach (ELVONEXSetupPhaseItemData Item in Items)
				{
					// Entries the player owns none of get no box at all. Entries with units, but
					// none left to place, still get a box.
					if (Item.TotalAvailableQuantity <= 0)
					{
						continue;
					}
					// Lets create new item box in setup choices
					GameObject NewItemBox = (GameObject) Instantiate(CB_ItemBoxPrefab);
					NewItemBox.SetActive(true);
					
					// The box's component is used without a null check, so the template must carry
					// ELVONEXMySetupController.
					ELVONEXMySetupController elvonexMySetupController = NewItemBox.GetComponent<ELVONEXMySetupController>();
					string NameOfTheItem = Item.ItemPrefab.name;
					bool has_custom_name = ((Item.ShopItemLink) && (Item.ShopItemLink.Name.Length > 0));
					
					// The header is set again for each created box, so it ends up showing the last
					// created item's category id, or its shop category name when it has one.
					CB_Header.text = GetCategoryByObject(Item.ItemPrefab);
					
					if (has_custom_name)
					{
						NameOfTheItem = Item.ShopItemLink.Name;
						
						if (ELVONEXShopController.Get())
						{
							ELVONEXShopCategory shopCategory = ELVONEXShopController.Get().GetShopCategoryFromItemNameID(Item.NameID);
							if (shopCategory)
							{
								string category_name = shopCategory.GetCompiledName();
								if (category_name.Length > 0)
								{
									CB_Header.text = category_name;
								}
							}
						}
					}
					// When the remembered entry has this prefab, the info bar shows its display
					// name.
					if ((CurrentSelectedItemBox) && (CurrentSelectedItemBox.MySetupPrefab == Item.ItemPrefab))
					{
						IB_ChoosenName.text = NameOfTheItem;
					}
					
					// Each box shows the entry's AvailableQuantity, not its total.
					elvonexMySetupController.Ini(NameOfTheItem, Item.AvailableQuantity);
					
					NewItemBox.transform.SetParent(SetupsInInventory.transform, false);
					elvonexMySetupController.MySetupPrefab = Item.ItemPrefab;
					
					// The item remembers its box, and the second pass below uses that link to
					// enable or disable the box.
					Item.MySetupController = elvonexMySetupController;
					if ((has_custom_name) && (elvonexMySetupController.SetupImage))
					{
						elvonexMySetupController.SetupImage.sprite = Item.ShopItemLink.IconBig;
						elvonexMySetupController.SetupImage.SetNativeSize();
					}

					// Clicking the box whose prefab is already in the selected slot makes that
					// entry selected again after the rebuild.
					if ((CurrentSelectedSlotPrefab) && (CurrentSelectedSlotPrefab == Item.ItemPrefab))
					{
						elvonexMySetupController.OnClick();
					}
					WasSetupBox = true;
				}
			}
		}
		// Black or grey non-selected items
		if (Items != null)
		{
			// Second pass over the same list. It disables entries that cannot be chosen and gives
			// UI focus to the first one that stays interactable.
			bool WasFirstItem = false;
			foreach (ELVONEXSetupPhaseItemData Item in Items)
			{
				if (Item == null)
				{
					continue;
				}
				bool WasInSlotItem = false;
				// When a battle item is selected, other item entries whose prefab already sits in
				// one of the bar's slot buttons are greyed out. This keeps the same item from
				// going into two bar slots.
				if ((CurrentSelectedItemBox) && (CurrentSelectedItemBox.MySetupPrefab.GetComponent<ELVONEXItem>() != null))
				{
					if ((Item.MySetupController != null) && ( Item.MySetupController.gameObject != CurrentSelectedItemBox.gameObject))
					{
						ELVONEXItemsController elvonexItemsController = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(CurrentPlayer);
						if (elvonexItemsController)
						{
							ELVONEXSetupPhaseButtonsController[] BeforeFillSlots = elvonexItemsController.GetComponentsInChildren<ELVONEXSetupPhaseButtonsController>();
							foreach(ELVONEXSetupPhaseButtonsController Slot in BeforeFillSlots)
							{
								if (Item.ItemPrefab == Slot.GetAssignedPrefab())
								{
									WasInSlotItem = true;
									break;
								}
							}
						}
					}
				}
				if (Item.MySetupController)
				{
					Selectable MySelectable = Item.MySetupController.GetComponent<Selectable>();
					if (MySelectable)
					{
						// An entry with no units left is also disabled, unless it is the selected
						// entry, so the player can still reduce it.
						if ((WasInSlotItem) || (Item.AvailableQuantity <= 0 && Item.MySetupController != CurrentSelectedItemBox))
						{
							MySelectable.interactable = false;
						}

						if (!(WasFirstItem)
							&& (MySelectable.interactable))
						{
							MySelectable.Select();
							WasFirstItem = true;
						}
					}
				}
			}
		}

		// Select setup item
		if (WasSetupBox)
		{
			// The selected entry is given focus again after the first-interactable pass, provided
			// it is still active in the hierarchy.
			if ((CurrentSelectedItemBox) && (CurrentSelectedItemBox.gameObject.activeInHierarchy))
			{
				Selectable toSelectedObj = CurrentSelectedItemBox.GetComponent<Selectable>();
				if (toSelectedObj)
				{
					Debug.Log(toSelectedObj);
					toSelectedObj.Select();
				}
			}
			
			// Snap box position
			if (CurrentSelectedSlot)
			{
				// Both casts assume the box and the slot are UI objects with RectTransforms.
				RectTransform ChoiceBoxRect = (RectTransform)ChoiceBox.transform;
				RectTransform SlotRect = (RectTransform)CurrentSelectedSlot.transform;
				if (CurrentSelectedSlot.MyInventoryItemController)
				{
					// Horizontaly
					if (CurrentSelectedSlot.MyInventoryItemController.transform.position.x < ELVONEXIngameUI.Get().transform.position.x)
					{
						// An item-bar slot places the box below the slot, 35 units under its
						// bottom, and anchors it by its top-left or top-right corner, depending on
						// which side of the UI root the slot is on. On the left half the box
						// extends rightwards from one slot width to the left of the slot.
						ChoiceBoxRect.pivot = new Vector2(0f, 1f);
						ChoiceBoxRect.position = new Vector2(SlotRect.position.x - SlotRect.rect.width, SlotRect.position.y - SlotRect.rect.height - 35f);
					}
					else if (CurrentSelectedSlot.MyInventoryItemController.transform.position.x >= ELVONEXIngameUI.Get().transform.position.x)
					{
						ChoiceBoxRect.pivot = new Vector2(1f, 1f);
						ChoiceBoxRect.position = new Vector2(SlotRect.position.x + SlotRect.rect.width, SlotRect.position.y - SlotRect.rect.height - 35f);
					}
				}
				else
				{
					// Verticaly
					if (CurrentSelectedSlot.transform.position.y < ELVONEXIngameUI.Get().transform.position.y)
					{
						// Horizontaly
						if (CurrentSelectedSlot.transform.position.x < ELVONEXIngameUI.Get().transform.position.x)
						{
							// A map slot places the box 50 units to the side facing the screen's
							// centre. Slots in the lower half anchor the box by a bottom corner,
							// slots in the upper half by a top corner, so the box grows towards
							// the middle.
							ChoiceBoxRect.pivot = new Vector2(0f, 0f);
							ChoiceBoxRect.position = new Vector2(SlotRect.position.x + SlotRect.rect.width + 50f, SlotRect.position.y - SlotRect.rect.height);
						}
						else if (CurrentSelectedSlot.transform.position.x >= ELVONEXIngameUI.Get().transform.position.x)
						{
							ChoiceBoxRect.pivot = new Vector2(1f, 0f);
							ChoiceBoxRect.position = new Vector2(SlotRect.position.x - SlotRect.rect.width - 50f, SlotRect.position.y - SlotRect.rect.height);
						}
					}
					else if (CurrentSelectedSlot.transform.position.y >= ELVONEXIngameUI.Get().transform.position.y)
					{
						// Horizontaly
						if (CurrentSelectedSlot.transform.position.x < ELVONEXIngameUI.Get().transform.position.x)
						{
							ChoiceBoxRect.pivot = new Vector2(0f, 1f);
							ChoiceBoxRect.position = new Vector2(SlotRect.position.x + SlotRect.rect.width + 50f, SlotRect.position.y + SlotRect.rect.height);
						}
						else if (CurrentSelectedSlot.transform.position.x >= ELVONEXIngameUI.Get().transform.position.x)
						{
							ChoiceBoxRect.pivot = new Vector2(1f, 1f);
							ChoiceBoxRect.position = new Vector2(SlotRect.position.x - SlotRect.rect.width - 50f, SlotRect.position.y + SlotRect.rect.height);
						}
					}
				}
			}
		}
		else
		{
			// No entry with units exists for this category, so the box is not left open and empty.
			HideChoiceBox();
		}
	}
	/// <summary>
	/// On the first frame it can end the phase at once. After the start it only manages the splash.
	/// During setup it freezes time and updates the cursor, the hover and selection flags on the
	/// map slots, cancelling, the visibility of the choice box, and the state of the plus and minus
	/// buttons.
	/// </summary>
	void Update()
	{
		if (!(WasFirstUpdate))
		{
			// With nothing to set up, the phase is finished without a splash, time scale goes back
			// to the configured game speed, and LateUpdate deactivates this object.
			if (!(IsSomethingToSetup))
			{
				Debug.Log("Finish On Start ReadyAndStart");
				ReadyAndStart(false);
				
				SetupPhasePanel.SetActive(false);
				SetupPhaseReadyButton.SetActive(false);
				WasReadyAndStart = true;
                Time.timeScale = ELVONEXMainConfig.Get().GameplaySettings.GameSpeed;
            }
			WasFirstUpdate = true;
		}
		// Once started, a network game that is still waiting keeps time at 0 and shows the splash
		// again every frame. Otherwise the splash is hidden once.
		if (IsGameStarted)
		{
			if (WaitForOpponent)
			{
				Time.timeScale = 0f;
				ELVONEXIngameUI.Get().ShowPrepareSlpash(CurrentPlayer);
				if (ELVONEXNetArmyController.Get() && ELVONEXNetArmyController.Get().MultiWaitingBox)
				{
					ELVONEXNetArmyController.Get().MultiWaitingBox.gameObject.SetActive(false);
				}
			}
			else
			{
				if (!(WasHidePrepareSlpash))
				{
					ELVONEXIngameUI.Get().HidePrepareSlpash();
					WasHidePrepareSlpash = true;
				}
			}
			
			return ;
		}
		// Nothing else runs without the panel, the choice box and its entry container.
		if (!((SetupPhasePanel) && (ChoiceBox) && (SetupsInInventory)))
		{
			return ;
		}
		
		// Get up to date 'am i' for current player
		InventoryForCurrentPlayer = GetInventoryForCurrentPlayer();
		if (InventoryForCurrentPlayer == null)
		{
			return ;
		}
		
		// A visible mouse wins over the gamepad. The pad cursor of the current player is used only
		// while it is active, and otherwise CursorPos keeps its last value.
		if ((Input.mousePresent) && (Cursor.visible))
		{
			CursorPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		}
		else if (ELVONEXIngameUI.Get())
		{
			GameObject padCursor = null;
			if (CurrentPlayer == ELVONEX_PLAYER.PLAYER2)
			{
				padCursor = ELVONEXIngameUI.Get().P2PadCursor;
			}
			else
			{
				padCursor = ELVONEXIngameUI.Get().P1PadCursor;
			}
			if ((padCursor) && (GameObjectExtensions.GetActive(padCursor)))
			{
				CursorPos = Camera.main.ScreenToWorldPoint(padCursor.transform.position);
			}
		}
		
		// Time stays frozen for the whole setup phase and is restored in BeginBattle or on the
		// first-frame skip.
		Time.timeScale = 0f;
		
		// Set hover
		if ((InventoryForCurrentPlayer.AvailableSetupPhaseSlots != null) && (InventoryForCurrentPlayer.AvailableSetupPhaseSlots.Count > 0))
		{
			// Get tile at current mouse position, get setup object on this tile
			ELVONEXTileController tileController = ELVONEXWorldController.Get().GetTileControllerAt(CursorPos);
			// Only a slot on a tile owned by the current player can be hovered. Every UI slot's
			// map slot has its hover flag recomputed and is marked selected only if it belongs to
			// the selected slot.
			ELVONEXSetupSlotController assignedSlot = null;
			if (	(tileController)
				&&	(tileController.Player == CurrentPlayer))
			{
				assignedSlot = tileController.SetupSlotOnTile;
			}
			foreach(ELVONEXSetupPhaseButtonsController ui_slot_controller in InventoryForCurrentPlayer.AvailableSetupPhaseSlots)
			{
				if (ui_slot_controller == null)
				{
					continue;
				}
				if (!(ui_slot_controller.ConnectedSetupSlotControllerFromMap))
				{
					continue;
				}
				
				ui_slot_controller.ConnectedSetupSlotControllerFromMap.isHover = (		(assignedSlot)
																	 		&&	(assignedSlot.gameObject == ui_slot_controller.ConnectedSetupSlotControllerFromMap.gameObject)
																		);
				ui_slot_controller.ConnectedSetupSlotControllerFromMap.isSelected = (ui_slot_controller == CurrentSelectedSlot);
			}
		}
		
		bool plusEnabled = false;
		bool minusEnabled = false;
		// Deselect
		if (	(GameObjectExtensions.GetActive(ChoiceBox))	|| CurrentSelectedSlot)
		{
			// The Cancel button clears the selection only while the box is open or a slot is
			// selected.
			if (Input.GetButtonDown("Cancel"))
			{
				ClearCurrentSelection();
			}
		}
		
		// Hide box if nothing selected
		if (!(CurrentSelectedSlot))
		{
			if (GameObjectExtensions.GetActive(ChoiceBox))
			{
				HideChoiceBox();
			}
		}
		// Show amount bar if item selected on slot
		else if (CurrentSelectedItemBox)
		{
			// A chosen entry shows the info bar. The amount bar is shown only for map slots,
			// because bar slots have an inventory item display.
			if (!(GameObjectExtensions.GetActive(CB_InfoBar)))
			{
				CB_InfoBar.SetActive(true);
			}
			
			if ((!(GameObjectExtensions.GetActive(CB_AmountBar.gameObject)) && (!(CurrentSelectedSlot.MyInventoryItemController))))
			{
				CB_AmountBar.SetActive(true);
			}

			if (CurrentSelectedSlot != null)
			{
				ELVONEXSetupPhaseButtonsController currentSlot = CurrentSelectedSlot;
				if (currentSlot)
				{
					// Plus and minus follow the slot's contents. An empty slot allows plus if the
					// entry has units left. A slot holding another prefab allows neither. A slot
					// holding this prefab allows minus, and plus below the type's cap:
					// PeopleCapPerSquad for squads, MaxQuantityToUsePerBattle for items, none for
					// buildings.
					if (currentSlot.GetQuantity() > 0)
					{
						if (currentSlot.GetAssignedPrefab() == CurrentSelectedItemBox.MySetupPrefab)
						{
							minusEnabled = true;
							if (CurrentSelectedItemBox.MySetupPrefab.GetComponent<ELVONEXSquadController>())
							{
								plusEnabled = ((CurrentSelectedItemBox.AvailableCount > 0)
								                  && (currentSlot.GetQuantity() < ELVONEXMainConfig.Get().GameplaySettings.PeopleCapPerSquad));
							}
							else if (CurrentSelectedItemBox.MySetupPrefab.GetComponent<ELVONEXItem>())
							{
								plusEnabled = ((CurrentSelectedItemBox.AvailableCount > 0)
								                  && (currentSlot.GetQuantity() < CurrentSelectedItemBox.MySetupPrefab.GetComponent<ELVONEXItem>().MaxQuantityToUsePerBattle));
							}
							else
							{
								plusEnabled = false;
							}
						}
						else
						{
							plusEnabled = false ;
						}
					}
					else
					{
						plusEnabled = (CurrentSelectedItemBox.AvailableCount > 0);
					}
				}
			}
		}
		// Zero choosen item number
		else
		{
			// Without a chosen entry, the shown name and amount are blanked.
			if (IB_ChoosenName.text.Length > 0)
			{
				IB_ChoosenName.text = string.Empty;
			}
			if (AB_ChoosenNumber.text.Length > 0)
			{
				AB_ChoosenNumber.text = string.Empty;
			}
		}
		
		if (!(CurrentSelectedItemBox))
		{
			if (GameObjectExtensions.GetActive(CB_InfoBar))
			{
				CB_InfoBar.SetActive(false);
			}
			
			if (GameObjectExtensions.GetActive(CB_AmountBar))
			{
				CB_AmountBar.SetActive(false);
			}
		}
		
		// Hide amount line
		if (GameObjectExtensions.GetActive(CB_AmountBar) && CurrentSelectedSlot)
		{
			// The amount bar is also kept off whenever the selected slot is an item-bar slot.
			if (CurrentSelectedSlot.MyInventoryItemController)
			{
				CB_AmountBar.SetActive(false);
			}
		}
		
		// Setup amount controls
		if (AB_PlusButton)
		{
			AB_PlusButton.interactable = plusEnabled;
		}
		if (AB_MinusButton)
		{
			AB_MinusButton.interactable = minusEnabled;
		}
	}
	/// <summary>
	/// Runs after Update. It deactivates this object once the phase is done, restores the last-used
	/// bar items once, keeps the selected map slot drawn on top, shows the ready button when the
	/// screen is clear, and manages UI focus.
	/// </summary>
	void LateUpdate()
	{
		// The rest of this method still runs in the frame in which the object is deactivated.
		if (WasReadyAndStart)
		{
			gameObject.SetActive(false);
		}

		// The hover flag is cleared so that it only stays set when other code sets it again in the
		// next frame.
		IsCurrentlySomeHover = false;
		if (!WasLastUsedItemsReload)
		{
			WasLastUsedItemsReload = true;
			ELVONEXItemsController ic = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(ELVONEXWorldController.Get().GetLeadingPlayer());
			if (ic)
			{
				// Restores the bar items the leading player chose in the previous battle. Saved
				// items the player still owns are collected, and bar buttons that already show one
				// of them keep it. The remaining saved items are then placed into the other bar
				// buttons, in reverse order.
				int CurrentProcessedSlotIndex = 0;
				List<string> LastUsedItems = new List<string>();
				List<GameObject> FreeSlotsForItems = new List<GameObject>();
				
				bool WasAnyItemSlots = false;
				ELVONEXSetupPhaseInventory Inventory = GetInventoryForPlayer(ELVONEXWorldController.Get().GetLeadingPlayer());
				foreach (ELVONEXSetupPhaseItemCategoryData ItemCategory in Inventory.ItemsByCategory)
				{
					if ((ItemCategory != null) && (ItemCategory.Items.Count > 0) && ( ItemCategory.CategoryNameID == "items_category" ))
					{
						foreach (ELVONEXSetupPhaseItemData Item in ItemCategory.Items)
						{
							if ((Item != null) && (Item.TotalAvailableQuantity > 0))
							{
								// A saved NameID is collected once for every inventory entry with
								// units that has that NameID.
								foreach(string LastUsedItem in ELVONEXGameStateController.Get().GameState.LastChoosedItems)
								{
									if (Item.NameID == LastUsedItem)
									{
										LastUsedItems.Add(LastUsedItem);
									}
								}
							}
						}
					}
				}
				
				List<string> PriorityItems = new List<string>();
				foreach(GameObject go in ic.ItemsButtons)
				{
					ELVONEXInventoryItemController QuickSetupItemController = go.GetComponent<ELVONEXInventoryItemController>();
					if ((QuickSetupItemController) && (QuickSetupItemController.ItemPrefab))
					{
						ELVONEXItem QuickItem = QuickSetupItemController.ItemPrefab.GetComponent<ELVONEXItem>();
						if (QuickItem)
						{
							// Each bar button that already shows a saved item uses up one match,
							// so a later button with the same item becomes free. The list is left
							// at once after Remove, so the loop never continues over a changed
							// list.
							bool WasLastItem = false;
							foreach (string LastUsedItem in LastUsedItems)
							{
								if (LastUsedItem == QuickItem.NameID)
								{
									WasLastItem = true;

									LastUsedItems.Remove(LastUsedItem);
									break;
								}
							}
							if (!(WasLastItem))
							{
								FreeSlotsForItems.Add(go);
							}
						}
					}
				}

				// Copies the unmatched saved items in reverse, so the last saved item fills the
				// first free button.
				for (int i = LastUsedItems.Count - 1 ; i >= 0 ; i--)
				{
					Debug.Log(LastUsedItems[i]);
					PriorityItems.Add(LastUsedItems[i]);
					LastUsedItems.Remove(LastUsedItems[i]);
				}

				for (int i = 0 ; i < PriorityItems.Count ; i++)
				{
					string ItemNameID = PriorityItems[i];
					// Stops once every free button is used. Extra saved items are dropped.
					if (CurrentProcessedSlotIndex < FreeSlotsForItems.Count)
					{
						if (FreeSlotsForItems[CurrentProcessedSlotIndex])
						{
							ELVONEXInventoryItemController QuickSetupItemController = FreeSlotsForItems[CurrentProcessedSlotIndex].GetComponent<ELVONEXInventoryItemController>();
							if (QuickSetupItemController)
							{
								// Clicking the bar button is expected to select it and fill the
								// choice box. The box's entry with the matching item NameID is
								// then clicked.
								QuickSetupItemController.OnClick();
								
								ELVONEXMySetupController[] ChoiceBoxSlots = ChoiceBox.GetComponentsInChildren<ELVONEXMySetupController>();
								if ((ChoiceBoxSlots != null) && (ChoiceBoxSlots.Length > 0))
								{
									foreach(ELVONEXMySetupController MySetup in ChoiceBoxSlots)
									{
										if ((MySetup) && (MySetup.MySetupPrefab))
										{
											ELVONEXItem CurrentItem = MySetup.MySetupPrefab.GetComponent<ELVONEXItem>();
											if ((CurrentItem) && (CurrentItem.NameID == ItemNameID))
											{
												Debug.Log(CurrentItem);
												MySetup.OnClick();
												break;
											}
										}
									}
								}
							}
						}
					}
					else
					{
						break;
					}
					
					CurrentProcessedSlotIndex++;
				}
				
				// Moves the matching bar buttons to the end of their parent in saved order, so the
				// sibling order follows the previous battle's selection.
				foreach(string SelItemNameID in ELVONEXGameStateController.Get().GameState.LastChoosedItems)
				{
					foreach(GameObject go in ic.ItemsButtons)
					{
						ELVONEXInventoryItemController QuickSetupItemController = go.GetComponent<ELVONEXInventoryItemController>();
						if ((QuickSetupItemController) && (QuickSetupItemController.ItemPrefab))
						{
							ELVONEXItem QuickItem = QuickSetupItemController.ItemPrefab.GetComponent<ELVONEXItem>();
							if ((QuickItem) && (QuickItem.NameID == SelItemNameID))
							{
								go.transform.SetAsLastSibling();
								break;
							}
						}
					}
				}
				// The restore clicks leave a selection and an open box behind, so both are
				// cleared.
				ClearCurrentSelection();
			}
		}
		// A selected map slot is moved to the end of its parent so that it draws over the other
		// slots.
		if ((CurrentSelectedSlot) && !(CurrentSelectedSlot.MyInventoryItemController))
		{
			CurrentSelectedSlot.transform.SetAsLastSibling();
		}
		// The ready button appears only after the first frame, while the phase is running and no
		// prepare splash, splash timer or dialogue is active and the game panel is shown. It is
		// checked again every frame until it is active.
		if (WasFirstLateUpdate
            && !(WasReadyAndStart)
            && !(IsGameStarted)
            && (SetupPhaseReadyButton)
            && (!(GameObjectExtensions.GetActive(SetupPhaseReadyButton)))
            && (!(GameObjectExtensions.GetActive(ELVONEXIngameUI.Get().PrepareSplash)))
            && (!(ELVONEXIngameUI.Get().IsPrepareSplashPanelActive()))
			&& (ELVONEXIngameUI.Get().IsGamePanelActive())
			&& (ELVONEXIngameUI.Get().PrepareSplashTimer <= 0f)
			&& !(ELVONEXDialogueUI.Get().IsDialoguePanelActive()))
		{
			// Show ready button after inicialization
			SetupPhaseReadyButton.SetActive(true);
			
            Animator animator = SetupPhaseReadyButton.GetComponent<Animator>();
			if ((animator) && animator.isInitialized)
			{
				// Advances the button's animator by 0.04 seconds so it does not show its
				// pre-animation state on the first visible frame.
				animator.Update(0.04f);
			}
		}
		
		if (EventSystem.current)
		{
			// Focus is cleared on the first frame, while the game panel is hidden or the splash is
			// showing, and while the exit button holds focus before any UI navigation. This keeps
			// the exit button from holding focus until the user has navigated.
			if (!(WasFirstLateUpdate) || (!(ELVONEXIngameUI.Get().IsGamePanelActive())) || (GameObjectExtensions.GetActive(ELVONEXIngameUI.Get().PrepareSplash))
	            || ((EventSystem.current.currentSelectedGameObject == ELVONEXIngameUI.Get().ExitButton) && !(WasSomeUINavigation)))
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
			else
			{
				if (EventSystem.current.currentSelectedGameObject != EventSystem.current.lastSelectedGameObject)
				{
					WasSomeUINavigation = true;
				}
			}
		}
		
		// Set last, so the checks above see false during the first LateUpdate.
		WasFirstLateUpdate = true;
	}
	
	#region events
	// Clicks to button Ready
	public void OnReadyButtonClick()
	{
		// Ignored while the prepare splash is visible.
		if (GameObjectExtensions.GetActive(ELVONEXIngameUI.Get().PrepareSplash))
		{
			return ;
		}
		ReadyAndStart(true);
	}
	// On button click, and in additional places
	public void ReadyAndStart(bool with_prepare_splash = true)
	{
		// Ends the setup for the current player. When the leading player is current, it saves up
		// to MaxItemsInBar bar items. In a hot-seat game called by Player 1 with the splash, it
		// switches to Player 2 and returns. Otherwise it spawns both players' placements, removes
		// all setup slots, updates the buttons and either starts the battle or waits.
		Debug.Log("ReadyAndStart()");
		
		// Remember our last selection
		if (CurrentPlayer == ELVONEXWorldController.Get().GetLeadingPlayer())
		{
			// The saved list is replaced only when the items controller has battle items.
			ELVONEXItemsController ic = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(CurrentPlayer);
			if ((ic) && (ic.AvailableItemsInBattle.Count > 0))
			{
				ELVONEXGameStateController.Get().GameState.LastChoosedItems.Clear();
				
				// Each button found counts against the bar size, even one without an item prefab,
				// so at most MaxItemsInBar buttons are looked at.
				int MaxItemsInBar = ic.MaxItemsInBar;
				ELVONEXInventoryItemController[] ItemsButtons = ic.GetComponentsInChildren<ELVONEXInventoryItemController>();
				foreach(ELVONEXInventoryItemController ButtonCTRL in ItemsButtons)
				{
					if (ButtonCTRL.ItemPrefab)
					{
						ELVONEXItem item_ctrl = ButtonCTRL.ItemPrefab.GetComponent<ELVONEXItem>();
						if (item_ctrl)
						{
							ELVONEXGameStateController.Get().GameState.LastChoosedItems.Add(item_ctrl.NameID);
						}
					}
					MaxItemsInBar--;
					if (MaxItemsInBar <= 0)
					{
						break;
					}
				}
			}
		}
		
		// With two humans, the first call passes the turn to Player 2, shows that player's splash,
		// and hides Player 2's map slots if there is nothing to place. A second call, made while
		// Player 2 is current, finishes the setup for both.
		if ((ELVONEXWorldController.Get().IsHumanArmyControllerForPlayer1)
			&& (ELVONEXWorldController.Get().IsHumanArmyControllerForPlayer2))
		{
			if ((with_prepare_splash)
				&& (CurrentPlayer == ELVONEX_PLAYER.PLAYER1))
			{			
				SwitchCurrentPlayer();
				ELVONEXIngameUI.Get().ShowPrepareSlpash(CurrentPlayer);

				if (!(GetInventoryForPlayer(CurrentPlayer).IsSomeItemsForSlots()))
				{
					foreach (ELVONEXSetupPhaseButtonsController SetupButton in GetInventoryForPlayer(CurrentPlayer).AvailableSetupPhaseSlots)
					{
						if ((SetupButton) && (SetupButton.ConnectedSetupSlotControllerFromMap))
						{
							SetupButton.ConnectedSetupSlotControllerFromMap.gameObject.SetActive(false);
						}
					}
				}
				return ;
			}
		}
		else
		{
			// Games with a bot or a remote player show the challenges bar when the setup ends.
			ELVONEXIngameUI.Get().ChallengesBar.SetActive(true);
		}

		// Both players' UI slots are rebuilt before their placements are spawned, because
		// ReleaseSlots reads the map slots through the UI slot buttons.
		FinalizingReadyAndStart = true;
		
		CurrentPlayer = ELVONEX_PLAYER.PLAYER1;
		RebuildUISlotsForPlayer(CurrentPlayer);
		ReleaseSlots(CurrentPlayer);
		CurrentPlayer = ELVONEX_PLAYER.PLAYER2;
		RebuildUISlotsForPlayer(CurrentPlayer);
		ReleaseSlots(CurrentPlayer);
		
		// Delete old spots
		if (ELVONEXWorldController.Get().AllSetupSlots.Count > 0)
		{
			// Goes backwards over all world setup slots, destroys each live one, and then empties
			// the world's list.
			for (int i = (ELVONEXWorldController.Get().AllSetupSlots.Count - 1) ; i >= 0; i-- )
			{
				if (ELVONEXWorldController.Get().AllSetupSlots[i])
				{
					Destroy(ELVONEXWorldController.Get().AllSetupSlots[i].gameObject);
				}
			}
			ELVONEXWorldController.Get().AllSetupSlots.Clear();
		}
		
		// Both slot references are cleared before the box and the description are hidden.
		CurrentSelectedSlot = null;
		PreviousSelectedSlot = null;
		
		if (ChoiceBox)
		{
			HideChoiceBox();
		}
		if (SetupPhaseDescription)
		{
			SetupPhaseDescription.SetActive(false);
		}
		if (SetupPhaseReadyButton)
		{
			SetupPhaseReadyButton.SetActive(false);
		}

		// Lets LateUpdate deactivate this object.
		WasReadyAndStart = true;
		
		ClearCurrentSelection();
		UpdateChoiceBoxVisibility();
		IsGameStarted = true;
		// Offline games get pause instead of exit. In network games exit stays available and pause
		// stays hidden.
		if (ELVONEXNetArmyController.Get() == null)
		{
			if (ELVONEXIngameUI.Get().PauseButton)
			{
				ELVONEXIngameUI.Get().PauseButton.SetActive(true);
			}
			if (ELVONEXIngameUI.Get().ExitButton)
			{
				ELVONEXIngameUI.Get().ExitButton.SetActive(false);
			}
		}
		else
		{
			if (ELVONEXIngameUI.Get().PauseButton)
			{
				ELVONEXIngameUI.Get().PauseButton.SetActive(false);
			}
			if (ELVONEXIngameUI.Get().ExitButton)
			{
				ELVONEXIngameUI.Get().ExitButton.SetActive(true);
			}
		}

		if (ELVONEXIngameUI.Get().FasterButton)
		{
			ELVONEXIngameUI.Get().FasterButton.SetActive(true);
		}

		// In a network game the waiting box is shown and the net controller is told that this side
		// is ready.
		if (ELVONEXNetArmyController.Get() != null)
		{
			if (ELVONEXNetArmyController.Get().MultiWaitingBox != null)
			{
				ELVONEXNetArmyController.Get().MultiWaitingBox.gameObject.SetActive(true);
			}
			
			ELVONEXNetArmyController.Get().OnSetupPhaseOpponentIsReady();
		}
		// Starts at once unless a network opponent is still setting up; in that case
		// SetupPhaseOpponentIsReady calls BeginBattle later.
		if (!(WaitForOpponent))
		{
			BeginBattle();
		}
	}
	
	/// <summary>
	/// Hides the panel, restores the game speed in offline games, switches the owning player's
	/// input to GAME, and hides the splash. Network games leave time scale unchanged here.
	/// </summary>
	private void BeginBattle()
	{
		if (SetupPhasePanel)
		{
			SetupPhasePanel.SetActive(false);
		}
		if (ELVONEXNetArmyController.Get() == null)
		{
			Time.timeScale = ELVONEXMainConfig.Get().GameplaySettings.GameSpeed;
		}
		if (InputMode != null)
		{
			ELVONEXInputController.EnterModeForAllByPlayer(CYEINPUTMODE.GAME, InputMode.OwnerController.OwningPlayer);
		}
		ELVONEXIngameUI.Get().HidePrepareSlpash();

		WasHidePrepareSlpash = true;
	}
	/// <summary>
	/// Called when the network opponent is ready. It begins the battle at once if this side has
	/// already finished; otherwise it only clears the wait, so ReadyAndStart will begin the battle.
	/// </summary>
	public void SetupPhaseOpponentIsReady()
	{
		WaitForOpponent = false;
		if (IsGameStarted)
		{
			BeginBattle();
		}
	}
	/// <summary>
	/// Syncs the box with the selection. Without a selected slot the box is hidden and the
	/// description comes back until the setup is finished. With one, the box is activated and the
	/// description hidden; the box's entries are not rebuilt here.
	/// </summary>
	private void UpdateChoiceBoxVisibility()
	{
		if (!(ChoiceBox))
		{
			return;
		}
		
		if (CurrentSelectedSlot == null)
		{
			if (GameObjectExtensions.GetActive(ChoiceBox))
			{
				HideChoiceBox();
				if ((SetupPhaseDescription) && !WasReadyAndStart)
				{
					SetupPhaseDescription.SetActive(true);
				}
			}
		}
		else
		{
			if (!(GameObjectExtensions.GetActive(ChoiceBox)))
			{
				ChoiceBox.SetActive(true);
				if (SetupPhaseDescription)
				{
					SetupPhaseDescription.SetActive(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Handles the press of a click on the map. It is ignored without an input mode, while
	/// something is hovered, while the game panel is hidden, without UI slots, or while a slot is
	/// selected with the box open. Clicking the selected slot's tile deselects it, and clicking
	/// another slot's tile selects that slot.
	/// </summary>
	public void OnClickBegin(Vector3 worldPos)
	{
        if ((InputMode == null) || (IsCurrentlySomeHover) || !(ELVONEXIngameUI.Get().IsGamePanelActive()))
		{
			return ;
		}
		
		InventoryForCurrentPlayer = GetInventoryForCurrentPlayer();
		if ((InventoryForCurrentPlayer == null)
			|| (InventoryForCurrentPlayer.AvailableSetupPhaseSlots == null)
			|| (InventoryForCurrentPlayer.AvailableSetupPhaseSlots.Count <= 0))
		{
			return;
		}
		if (!(SetupsInInventory))
		{
			return;
		}
		if ((CurrentSelectedSlot) && (GameObjectExtensions.GetActive(ChoiceBox)))
		{
			return ;
		}
		
		// The selection at the press is stored so that OnClickEnd can tell whether it changed.
		PreviousSelectedSlot = CurrentSelectedSlot;
		CursorPos = worldPos;
		
		ELVONEXTileController tileController = ELVONEXWorldController.Get().GetTileControllerAt(CursorPos);
		ELVONEXSetupSlotController assignedSlot = null;
		if (tileController)
		{
			assignedSlot = tileController.SetupSlotOnTile;
			if (assignedSlot)
			{
				foreach(ELVONEXSetupPhaseButtonsController ui_slot_controller in InventoryForCurrentPlayer.AvailableSetupPhaseSlots)
				{
					// The UI slot linked to the clicked tile's map slot is the one selected.
					if (ui_slot_controller.ConnectedSetupSlotControllerFromMap == assignedSlot)
					{
						// A map slot whose tile does not match any UI slot of the current player
						// leaves the selection unchanged.
						if (CurrentSelectedSlot == ui_slot_controller)
						{
							CurrentSelectedSlot = null;
						}
						else
						{
							CurrentSelectedSlot = ui_slot_controller;
						}
						break;
					}
				}
			}
		}
		// A click on no tile, or on a tile without a map slot, deselects.
		if ((!(tileController)) || (!(assignedSlot)))
		{
			CurrentSelectedSlot = null;
		}
		
		Debug.Log("OnClickBegin CurrentSelectedSlot = " + CurrentSelectedSlot);
	}
	/// <summary>
	/// Updates the cursor position during a drag. It needs the same inventory and container
	/// preconditions as the other click handlers.
	/// </summary>
	public void OnClickMove(Vector3 worldPos)
	{
		InventoryForCurrentPlayer = GetInventoryForCurrentPlayer();
		if ((InventoryForCurrentPlayer == null)
			|| (InventoryForCurrentPlayer.AvailableSetupPhaseSlots == null)
			|| (InventoryForCurrentPlayer.AvailableSetupPhaseSlots.Count <= 0))
		{
			return;
		}
		if (!(SetupsInInventory))
		{
			return;
		}
		
		CursorPos = worldPos;
	}
	public void OnClickEnd(Vector3 worldPos)
	{
		InventoryForCurrentPlayer = GetInventoryForCurrentPlayer();
		if ((InventoryForCurrentPlayer == null)
			|| (InventoryForCurrentPlayer.AvailableSetupPhaseSlots == null)
			|| (InventoryForCurrentPlayer.AvailableSetupPhaseSlots.Count <= 0))
		{
			return;
		}
		if (!(SetupsInInventory))
		{
			return;
		}
		
		// The box is opened or closed on release, and only if the press changed the selected slot.
		if (PreviousSelectedSlot != CurrentSelectedSlot)
		{
			UpdateChoiceBoxVisibility();
		}
	}
	
	/// <summary>
	/// Changes the selected slot's quantity of a prefab by quantity2set and returns the entry's
	/// AvailableQuantity left, or -1 when nothing matched. An entry matches by prefab name only if
	/// the slot is empty or already holds that prefab. Afterwards the slot gets the prefab, its
	/// name and its icon.
	/// </summary>
	public int SetupSelectedSlot(GameObject selected_prefab, int quantity2set)
	{
		InventoryForCurrentPlayer = GetInventoryForCurrentPlayer();
		if (InventoryForCurrentPlayer == null)
		{
			return -1;
		}
		if ((selected_prefab) && (CurrentSelectedSlot != null))
		{
			int quantity_left = 0;
			GameObject assignedContainer = null;
			Sprite assignedObjectSprite = null;
			bool was_item_found = false;
			// Buildings are stored in the buildings container; battle items below use the same
			// container.
			if (selected_prefab.GetComponent<ELVONEXBuildingController>())
			{
				assignedContainer = ELVONEXWorldController.Get().BuildingsContainerObject;


				List<ELVONEXSetupPhaseItemData> Items = InventoryForCurrentPlayer.GetItemsByCategory(GetCategoryByObject(selected_prefab));
				if (Items != null)
				{
					foreach (ELVONEXSetupPhaseItemData Item in Items)
					{
						if (Item.ItemPrefab.name == selected_prefab.name)
						{
							if ((CurrentSelectedSlot.GetQuantity() <= 0) || (CurrentSelectedSlot.GetAssignedPrefab() == selected_prefab))
							{
								CurrentSelectedSlot.AssignedSetupPhaseItemData = Item;
								if (Item.ShopItemLink)
								{
									assignedObjectSprite = Item.ShopItemLink.IconBig;
								}
								else
								{
									assignedObjectSprite = Item.ItemPrefab.GetComponent<ELVONEXBuildingController>().SetupPhaseImage;
								}
								
								// A building slot holds at most one: the change is clamped to
								// -1..1. It is added only to an empty slot with an available unit,
								// and removed only from a slot that holds one.
								quantity2set = Mathf.Clamp(quantity2set, -1, 1);
								
								if ((quantity2set > 0 && CurrentSelectedSlot.GetQuantity() <= 0 && Item.AvailableQuantity > 0)
									|| (quantity2set < 0 && CurrentSelectedSlot.GetQuantity() > 0))
								{
									CurrentSelectedSlot.SetQuantity(CurrentSelectedSlot.GetQuantity() + quantity2set);
									// The compound assignment updates the entry and returns the
									// new value, so one unit placed from 3 available returns 2.
									quantity_left = Item.AvailableQuantity -= quantity2set;									
								}
								else
								{
									quantity_left = Item.AvailableQuantity;
								}
								
								was_item_found = true;
								break;
							}
						}
					}
				}
			}
			else if (selected_prefab.GetComponent<ELVONEXSquadController>())
			{
				assignedContainer = ELVONEXWorldController.Get().SquadsContainerObject;

				List<ELVONEXSetupPhaseItemData> Items = InventoryForCurrentPlayer.GetItemsByCategory(GetCategoryByObject(selected_prefab));
				if (Items != null)
				{
					foreach (ELVONEXSetupPhaseItemData Item in Items)
					{
						if (Item.ItemPrefab.name == selected_prefab.name)
						{
							if ((CurrentSelectedSlot.GetQuantity() <= 0) || (CurrentSelectedSlot.GetAssignedPrefab() == selected_prefab))
							{
								CurrentSelectedSlot.AssignedSetupPhaseItemData = Item;
								if (Item.ShopItemLink)
								{
									assignedObjectSprite = Item.ShopItemLink.IconBig;
								}
								else
								{
									assignedObjectSprite = Item.ItemPrefab.GetComponent<ELVONEXSquadController>().GetComponent<SpriteRenderer>().sprite;
								}
								
								// Squads are clamped and then cut to the room left under
								// PeopleCapPerSquad and to the units available. For example, with
								// a cap of 8, 6 in the slot, 3 available and a step of 5, room
								// gives 2; the slot becomes 8 and 1 is left.
								quantity2set = Mathf.Clamp(quantity2set, -CurrentSelectedSlot.GetQuantity(), (int)ELVONEXMainConfig.Get().GameplaySettings.PeopleCapPerSquad);
								
								// Increase 0-7
								if ((CurrentSelectedSlot.GetQuantity() < ELVONEXMainConfig.Get().GameplaySettings.PeopleCapPerSquad) && (quantity2set > 0)
									&& (CurrentSelectedSlot.GetQuantity() + quantity2set > ELVONEXMainConfig.Get().GameplaySettings.PeopleCapPerSquad))
								{
									quantity2set = Mathf.Min((int)ELVONEXMainConfig.Get().GameplaySettings.PeopleCapPerSquad - CurrentSelectedSlot.GetQuantity(), quantity2set);
								}
								if (quantity2set > 0)
								{
									quantity2set = Mathf.Min(Item.AvailableQuantity, quantity2set);
								}
								// Decrease 0-7
								else if (quantity2set < 0)
								{
									quantity2set = Mathf.Min(CurrentSelectedSlot.GetQuantity(), quantity2set);
								}
								
								// If nothing is left to change, for example a full squad or no
								// units available, the slot stays as it is and the entry's current
								// AvailableQuantity is returned.
								if ((quantity2set > 0 && CurrentSelectedSlot.GetQuantity() + quantity2set <= ELVONEXMainConfig.Get().GameplaySettings.PeopleCapPerSquad)
									|| (quantity2set < 0 && CurrentSelectedSlot.GetQuantity() > 0))
								{
									CurrentSelectedSlot.SetQuantity(CurrentSelectedSlot.GetQuantity() + quantity2set);
									quantity_left = Item.AvailableQuantity -= quantity2set;									
								}
								else
								{
									quantity_left = Item.AvailableQuantity;
								}
								
								was_item_found = true;
								break;
							}
						}
					}
				}
			}
			else if (selected_prefab.GetComponent<ELVONEXItem>())
			{
				// Battle items must have an ELVONEXItem component on their entry prefab as well as
				// a matching name.
				assignedContainer = ELVONEXWorldController.Get().BuildingsContainerObject;

				List<ELVONEXSetupPhaseItemData> Items = InventoryForCurrentPlayer.GetItemsByCategory(GetCategoryByObject(selected_prefab));
				if (Items != null)
				{
					foreach (ELVONEXSetupPhaseItemData Item in Items)
					{
						ELVONEXItem item_controller = null;
						if (Item.ItemPrefab)
						{
							item_controller = Item.ItemPrefab.GetComponent<ELVONEXItem>();
						}
						if ((item_controller) && (Item.ItemPrefab.name == selected_prefab.name))
						{
							if ((CurrentSelectedSlot.GetQuantity() <= 0) || (CurrentSelectedSlot.GetAssignedPrefab() == selected_prefab))
							{
								CurrentSelectedSlot.AssignedSetupPhaseItemData = Item;
								
								if ((CurrentSelectedSlot.MyInventoryItemController) && (CurrentSelectedSlot.MyInventoryItemController.MyItemsController))
								{
									foreach(ELVONEXAvailableItemInfoData info in CurrentSelectedSlot.MyInventoryItemController.MyItemsController.AvailableItemsInBattle)
									{
										if ((info != null) && (info.ItemPrefab == selected_prefab))
										{
											break;
										}
									}
								}
								
								if (Item.ShopItemLink)
								{
									assignedObjectSprite = Item.ShopItemLink.IconBig;
								}
								else
								{
									assignedObjectSprite = Item.ItemPrefab.GetComponent<ELVONEXItem>().ItemBigSprite;
								}
								
								// The limit is the item's MaxQuantityToUsePerBattle, lowered to
								// the bar display's MaxAvailableCount when that count is zero or
								// more, and to 1 for a slot tied to a map slot.
								int maxTotalToSelect = item_controller.MaxQuantityToUsePerBattle;
								if ((CurrentSelectedSlot.MyInventoryItemController) && (CurrentSelectedSlot.MyInventoryItemController.MaxAvailableCount >= 0))
								{
									maxTotalToSelect = Mathf.Min(maxTotalToSelect, CurrentSelectedSlot.MyInventoryItemController.MaxAvailableCount);
								}
								if (CurrentSelectedSlot.ConnectedSetupSlotControllerFromMap)
								{
									maxTotalToSelect = Mathf.Min(maxTotalToSelect, 1);
								}
								
								// After the limit, the change is cut to the room left and to the
								// units available, as for squads.
								quantity2set = Mathf.Clamp(quantity2set, -CurrentSelectedSlot.GetQuantity(), maxTotalToSelect);
								
								// Increase 0-7
								if ((CurrentSelectedSlot.GetQuantity() < maxTotalToSelect)
									&& (quantity2set > 0)
									&& (CurrentSelectedSlot.GetQuantity() + quantity2set > maxTotalToSelect))
								{
									quantity2set = Mathf.Min(maxTotalToSelect - CurrentSelectedSlot.GetQuantity(), quantity2set);
								}
								if (quantity2set > 0)
								{
									quantity2set = Mathf.Min(Item.AvailableQuantity, quantity2set);
								}
								// Decrease 0-7
								else if (quantity2set < 0)
								{
									quantity2set = Mathf.Min(CurrentSelectedSlot.GetQuantity(), quantity2set);
								}
								
								if ((quantity2set > 0 && CurrentSelectedSlot.GetQuantity() + quantity2set <= maxTotalToSelect)
									|| (quantity2set < 0 && CurrentSelectedSlot.GetQuantity() > 0))
								{
									CurrentSelectedSlot.SetQuantity(CurrentSelectedSlot.GetQuantity() + quantity2set);
									
									// live update
									if ((CurrentSelectedSlot.MyInventoryItemController) && (CurrentSelectedSlot.MyInventoryItemController.MyItemsController))
									{
										foreach(ELVONEXAvailableItemInfoData info in CurrentSelectedSlot.MyInventoryItemController.MyItemsController.AvailableItemsInBattle)
										{
											if ((info != null) && (info.ItemPrefab == selected_prefab))
											{
												// Writes the new slot quantity into the items
												// controller's in-battle entry for this prefab, so
												// the bar count follows the setup at once.
												info.BeginQuantity = CurrentSelectedSlot.GetQuantity();
												break;
											}
										}
									}
									
									quantity_left = Item.AvailableQuantity -= quantity2set;
								}
								else
								{
									quantity_left = Item.AvailableQuantity;
								}
								
								was_item_found = true;
								break;
							}
						}
					}
				}
			}
			
			// When no entry matched, the slot keeps its old name, prefab and icon.
			if (!(was_item_found))
			{
				Debug.Log("No Setup changes: " + selected_prefab.name + "on " + CurrentSelectedSlot.transform.position);
				return -1;
			}
			
			// The prefab name is shown first and replaced by the shop item's compiled name when
			// that name is not empty.
			IB_ChoosenName.text = selected_prefab.name;
			CurrentSelectedSlot.SetName(selected_prefab.name);

			if ((CurrentSelectedSlot.AssignedSetupPhaseItemData != null) && (CurrentSelectedSlot.AssignedSetupPhaseItemData.ShopItemLink))
			{
				string custom_name = CurrentSelectedSlot.AssignedSetupPhaseItemData.ShopItemLink.GetCompiledName();
				if (custom_name.Length > 0)
				{
					IB_ChoosenName.text = custom_name;
					CurrentSelectedSlot.SetName(custom_name);
				}
			}
			
			// Setting the quantity to its own value again after assigning the prefab refreshes the
			// slot with the new prefab.
			CurrentSelectedSlot.AssignNewPrefab(selected_prefab);
			CurrentSelectedSlot.SetQuantity(CurrentSelectedSlot.GetQuantity());
			CurrentSelectedSlot.SetNewSprite(assignedObjectSprite);
			
			return quantity_left;
		}
		return -1;
	}

	/// <summary>
	/// Spawns a player's placements and tears down that player's slots. Each map slot holding a
	/// prefab with a quantity above zero gets an instance at its position; a squad is given the
	/// player and that many persons. Every linked map slot is then destroyed, and the UI slot list
	/// is emptied.
	/// </summary>
	public void ReleaseSlots(ELVONEX_PLAYER player)
	{
		Debug.Log("ReleaseSlots for player " + player);
		
		ELVONEXSetupPhaseInventory Inventory = GetInventoryForPlayer(player);

		// The selection is cleared first, so no slot stays selected while the slots are destroyed.
		CurrentSelectedSlot = null;

		if (Inventory != null)
		{
			// Release am I slots, use up items
			foreach(ELVONEXSetupPhaseButtonsController ui_slot_controller in Inventory.AvailableSetupPhaseSlots)
			{
				if (!(ui_slot_controller))
				{
					continue;
				}
				ELVONEXSetupSlotController assignedSlot = ui_slot_controller.ConnectedSetupSlotControllerFromMap;
				if (assignedSlot)
				{
					GameObject ReleaseAssignedPrefab = assignedSlot.GetAssignedPrefab();
					// A slot that was never filled, or that was brought back to zero, spawns
					// nothing.
					if ((ReleaseAssignedPrefab) && (assignedSlot.GetQuantity() > 0))
					{
						GameObject assignedContainer = null;
						// Buildings and squads are placed under their world containers. Any other
						// prefab stays at the scene root.
						if (ReleaseAssignedPrefab.GetComponent<ELVONEXBuildingController>())
						{
							assignedContainer = ELVONEXWorldController.Get().BuildingsContainerObject;
						}
						else if (ReleaseAssignedPrefab.GetComponent<ELVONEXSquadController>())
						{
							assignedContainer = ELVONEXWorldController.Get().SquadsContainerObject;
						}
						GameObject BattleItem = Instantiate(ReleaseAssignedPrefab, assignedSlot.transform.position, ReleaseAssignedPrefab.transform.rotation) as GameObject;

						ELVONEXSquadController squadController = BattleItem.GetComponent<ELVONEXSquadController>();
						if (squadController)
						{
							squadController.SetPlayer(player);
							squadController.IniPersonsByCount(assignedSlot.GetQuantity());
						}
						
						if (assignedContainer)
						{
							BattleItem.transform.SetParent(assignedContainer.transform);
						}
						
						Debug.Log("Spawned Setup " + ReleaseAssignedPrefab.name + " on " + assignedSlot.transform.position);
						
						UpdateChoiceBoxVisibility();
					}
				}
				else
				{
					// UI slots without a map slot are bar slots. Nothing is spawned for them; only
					// the box visibility is refreshed.
					ELVONEXInventoryItemController iic = ui_slot_controller.MyInventoryItemController;
					if (iic)
					{
						ELVONEXItemsController ic = ELVONEXIngameUI.Get().GetItemsControllerForPlayer(ui_slot_controller.Player);
						if (ic)
						{
							Debug.Log("Settuped Items " + assignedSlot.name + "on GUI");
							UpdateChoiceBoxVisibility();
						}
						else
						{
							Debug.Log("No ELVONEXItemsController for player " + ui_slot_controller.Player + " !");
						}
					}
				}
				// The map slot is destroyed even if nothing was spawned on it.
				if (ui_slot_controller.ConnectedSetupSlotControllerFromMap)
				{
					Destroy(ui_slot_controller.ConnectedSetupSlotControllerFromMap.gameObject);
				}
			}
			Inventory.AvailableSetupPhaseSlots.Clear();
		}
	}

	#endregion events
	/// <summary>
	/// Gives focus back to the selected slot's button, closes the box, and forgets both the slot
	/// and the chosen entry.
	/// </summary>
	public void ClearCurrentSelection()
	{
		if (CurrentSelectedSlot)
		{
			Selectable slotSelectable = CurrentSelectedSlot.GetComponent<Selectable>();
			if (slotSelectable)
			{
				slotSelectable.Select();
			}
		}
		if (GameObjectExtensions.GetActive(ChoiceBox))
		{
			HideChoiceBox();
		}
		CurrentSelectedSlot = null;
		Debug.Log("ClearCurrentSelection CurrentSelectedSlot = " + CurrentSelectedSlot);
		CurrentSelectedItemBox = null;
	}
	
	// Range
  	public void UpdateChoosenNumber(float value)
	{
		// The value argument is not used. With an entry assigned, the text shows the slot's
		// quantity over the entry's total, for example "3/10"; otherwise it shows the quantity
		// alone.
		if (!(AB_ChoosenNumber))
		{
			return ;
		}
		
		if (CurrentSelectedSlot)
		{
			if (CurrentSelectedSlot.AssignedSetupPhaseItemData != null)
			{
				AB_ChoosenNumber.text = CurrentSelectedSlot.GetQuantity().ToString() + "/" + CurrentSelectedSlot.AssignedSetupPhaseItemData.TotalAvailableQuantity.ToString();
			}
			else
			{
				AB_ChoosenNumber.text = CurrentSelectedSlot.GetQuantity().ToString();
			}
		}
	}
	/// <summary>
	/// Step used by the plus and minus buttons: 5 for squads, 1 for buildings and items, and 0 when
	/// no entry with a prefab is chosen.
	/// </summary>
	private int GetDiffCount()
	{
		if ((CurrentSelectedItemBox) && (CurrentSelectedItemBox.MySetupPrefab))
		{
			if (CurrentSelectedItemBox.MySetupPrefab.GetComponent<ELVONEXSquadController>())
			{
				// A squad step of 5 is still cut to the room under the cap and to the units
				// available inside SetupSelectedSlot.
				return 5;
			}
			if (CurrentSelectedItemBox.MySetupPrefab.GetComponent<ELVONEXBuildingController>())
			{
				return 1;
			}
			if (CurrentSelectedItemBox.MySetupPrefab.GetComponent<ELVONEXItem>())
			{
				return 1;
			}
		}
		return 0;
	}
  	/// <summary>
  	/// Adds one step of the chosen entry to the selected slot. On success, the entry's box shows
  	/// the count that is left; a -1 result leaves the box unchanged.
  	/// </summary>
  	public void IncreaseOnClick()
	{
		if (CurrentSelectedItemBox)
		{
			int changed = SetupSelectedSlot(CurrentSelectedItemBox.MySetupPrefab, GetDiffCount());
			if (changed >= 0)
			{
				CurrentSelectedItemBox.SetCount(changed);
			}
		}
	}
  	/// <summary>
  	/// Removes one step, using the same path as IncreaseOnClick with a negative amount.
  	/// </summary>
  	public void DecreaseOnClick()
	{
		if (CurrentSelectedItemBox)
		{
			int changed = SetupSelectedSlot(CurrentSelectedItemBox.MySetupPrefab, -GetDiffCount());
			if (changed >= 0)
			{
				CurrentSelectedItemBox.SetCount(changed);
			}
		}
	}
	/// <summary>
	/// Removes a given number of units. Squads and items are limited by the slot's current
	/// quantity; buildings are clamped to one unit.
	/// </summary>
	public void DecreaseByCount(int count)
	{
		if (CurrentSelectedItemBox)
		{
			int changed = SetupSelectedSlot(CurrentSelectedItemBox.MySetupPrefab, -count);
			if (changed >= 0)
			{
				CurrentSelectedItemBox.SetCount(changed);
			}
		}
	}

	/// <summary>
	/// Deactivates the box only when it is active.
	/// </summary>
	private void HideChoiceBox()
	{
		if (GameObjectExtensions.GetActive(ChoiceBox))
		{
			Debug.Log("HideChoiceBox");
			ChoiceBox.SetActive(false);
		}
	}

	#region helpers for player
	/// <summary>
	/// PLAYER2 selects the second inventory. Every other value, NONE included, selects the first.
	/// </summary>
	public ELVONEXSetupPhaseInventory GetInventoryForPlayer(ELVONEX_PLAYER player)
	{
		if (player == ELVONEX_PLAYER.PLAYER2)
		{
			return InventoryForPlayer2;
		}
		return InventoryForPlayer1;
	}
	/// <summary>
	/// Follows CurrentPlayer, so its result changes whenever RebuildUISlotsForPlayer switches
	/// players.
	/// </summary>
	public ELVONEXSetupPhaseInventory GetInventoryForCurrentPlayer()
	{
		return GetInventoryForPlayer(CurrentPlayer);
	}
	#endregion helpers for player
}
