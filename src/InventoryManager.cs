/*
 * Keeps an 18-slot grid of quest items and talismans, builds its UI objects once in Start, and
 * drives the grid from gamepad input each frame while the panel is open. Other code adds items
 * through AddQuestItem and AddTalisman, which fill the first free slot of the lower two lines. The
 * player moves a cursor with the D-pad, swaps two slots with one button and discards talismans
 * with another. Each slot holds its item data next to the InventoryItem object that draws it, and
 * SetItem has to be called on that object after the data changes. Adds, swaps and discards raise
 * the static talismansUpdated event, and completing a quest clears all quest items through the
 * QuestManager subscription.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CALBERIA
{
    public class InventoryManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake with no check for duplicates, so if several managers exist, static callers
        /// reach the one that woke last.
        /// </summary>
        public static InventoryManager instance;

        /// <summary>
        /// Cloned once per slot in Start; the clone must carry an InventoryItem component, because
        /// every SetItem call fetches it with GetComponent.
        /// </summary>
        [SerializeField]
        private GameObject inventoryItemPrefab;

        [SerializeField]
        private Transform inventoryHolderTransform;

        /// <summary>
        /// Moved onto the cursor slot on every open frame; its Image turns red while a slot is
        /// picked for a swap and back to yellow once the swap is done.
        /// </summary>
        [SerializeField]
        private Transform hightlight;

        /// <summary>
        /// Name and effect text for the item under the cursor; both are hidden when that slot is
        /// empty and rebuilt every open frame otherwise.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI itemName;
        [SerializeField]
        private TextMeshProUGUI itemEffects;

        [SerializeField]
        private Transform activeTalismanTip;

        [SerializeField]
        private Transform inventoryTip;

        /// <summary>
        /// Index 0 is the quest-item icon and talismans draw any index at random, so the list must
        /// hold at least one sprite before any item is added.
        /// </summary>
        [SerializeField]
        private List<Sprite> IconSprites = new List<Sprite>();

        public List<InventorySlot> inventorySlots = new List<InventorySlot>();




        private int currentIndex = 7;
        /// <summary>
        /// ROWS is used as the number of slots across one line and COLUMNS as the number of lines,
        /// so the grid is 6 wide and 3 high.
        /// </summary>
        public const int ROWS = 6;
        public const int COLUMNS = 3;
        /// <summary>
        /// Refreshed from FindFirstEmptyInventorySlot on each add; -1 means the lower two lines are
        /// full.
        /// </summary>
        private int firstEmptySlotIndex;

        /// <summary>
        /// D-pad axes cast to int, so only -1, 0 and 1 reach the navigation code.
        /// </summary>
        private int xVal;
        private int yVal;

        /// <summary>
        /// One cursor step per D-pad press: cleared after a step, set again only when both axes
        /// read zero. It starts false, so the first open frame with the pad released arms it.
        /// </summary>
        private bool canTakeInput;

        /// <summary>
        /// True between the first and second swap press; interactIndex holds the picked slot
        /// meanwhile and -1 otherwise.
        /// </summary>
        private bool interacting = false;
        private int interactIndex;

        /// <summary>
        /// Static so other code can read whether the panel is open; only this class can write it.
        /// </summary>
        public static bool inventoryActive { get; private set; }

        /// <summary>
        /// Static, so listeners anywhere can re-read the slots after a talisman is added, moved or
        /// discarded.
        /// </summary>
        public static UnityEvent talismansUpdated = new UnityEvent();

        /// <summary>
        /// Opens or closes the panel without the pending-swap guard that ToggleActive applies.
        /// </summary>
        public void SetInventoryActive(bool _inventoryActive)
        {
            inventoryActive = _inventoryActive;
        }

        public void SetInteractingToFalse() 
        {
            interacting = false;
            interactIndex = -1;
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Paired with OnDisable so a disabled or destroyed manager stops receiving quest
        /// completions.
        /// </summary>
        private void OnEnable()
        {
            QuestManager.OnQuestCompleted.AddListener(RemoveQuestItems);
        }

        private void OnDisable()
        {
            QuestManager.OnQuestCompleted.RemoveListener(RemoveQuestItems);
        }

        private void Start()
        {
            inventoryActive = false;
            // The outer loop walks lines bottom to top and the inner loop slots left to right,
            // which fixes the index = y * ROWS + x layout that Update's navigation relies on.
            for (int y = 0; y < COLUMNS; y++) //negative to positive
            {
                for (int x = 0; x < ROWS; x++) //negative to positive
                {
                    InventorySlot slot = new InventorySlot();

                    // Slots are 120 units apart around this transform: x runs from (0 - 3) * 120 +
                    // 60 = -300 to (5 - 3) * 120 + 60 = 300, and y, with 1.5 as the half-height,
                    // gives -120, 0 and 120. 120 / 2 is integer division, 60.
                    Vector3 position = transform.position + new Vector3((x - (ROWS / 2)) * 120 + (120 / 2), (y - (COLUMNS / 2f)) * 120 + (120 / 2));

                    slot.position = position;
                    slot.inventoryItem = null;
                    

                    GameObject itemObject = Instantiate(inventoryItemPrefab, position, Quaternion.identity);
                    // The slot item is still null here, so SetItem matches neither type and the
                    // clone keeps the prefab's look.
                    itemObject.GetComponent<InventoryItem>().SetItem(slot.inventoryItem);
                    // Setting transform.parent this way keeps the world position computed above.
                    itemObject.transform.parent = inventoryHolderTransform;

                    slot.inventoryItemObject = itemObject;

                    inventorySlots.Add(slot);
                }
            }

            currentIndex = inventorySlots.Count / 2;
        }

        private void Update()
        {
            // While the Questra interaction runs, nothing below happens, not even the toggle, so
            // the panel's visibility and WorldInfo.inUI keep their last values.
            if (Questra.interactingWithQuestra) return;

            if(Input.GetKeyDown(KeyCode.JoystickButton4)) 
            {
                ToggleActive();
            }

            // The holder follows inventoryActive every frame, so SetInventoryActive and
            // ToggleActive both take effect here; inUI is lowered and raised again only while the
            // panel is open.
            inventoryHolderTransform.gameObject.SetActive(inventoryActive);
            WorldInfo.inUI = false;
            if (!inventoryActive) return;
            WorldInfo.inUI = true;


            hightlight.position = inventorySlots[currentIndex].position;
            
            // Empty slots hide their object instead of redrawing it, so removing an item needs
            // only a null in the data, as the discard and both Remove methods do.
            for (int i = 0; i < inventorySlots.Count; i++)
            {
                if(inventorySlots[i].inventoryItem == null)
                {
                    inventorySlots[i].inventoryItemObject.SetActive(false);
                }
                else
                {
                    inventorySlots[i].inventoryItemObject.SetActive(true);
                }
                
            }

            if (inventorySlots[currentIndex].inventoryItem == null)
            {
                itemName.gameObject.SetActive(false);
                itemEffects.gameObject.SetActive(false);
            }
            else
            {
                itemName.gameObject.SetActive(true);
                itemEffects.gameObject.SetActive(true);


                string name = "";
                string text = "";

                // Quest items show their stored description; talismans get an effect summary built
                // from itemData instead, and their description is not shown.
                if (inventorySlots[currentIndex].inventoryItem is QuestItem) 
                {
                    QuestItem item = inventorySlots[currentIndex].inventoryItem as QuestItem;

                    name = item.itemName;
                    text = item.itemDescription;

                }
                else if (inventorySlots[currentIndex].inventoryItem is TalismanItem)
                {
                    TalismanItem item = inventorySlots[currentIndex].inventoryItem as TalismanItem;

                    name = item.itemName;

                    // Each effect block is skipped when its operation is null or empty. Otherwise
                    // it appends a label, a symbol for the operation matched case-insensitively
                    // (an unknown operation adds none) and the first three characters of the
                    // value's text. "Addition" with 1.25 gives " Base Health +1.2", and 100.5
                    // gives "100".
                    if(item.itemData.effects.health_base.operation != null && item.itemData.effects.health_base.operation != "")
                    {
                        text += " Base Health ";
                        switch (item.itemData.effects.health_base.operation.ToLower())
                        {
                            case "addition":
                                text += "+";
                                break;
                            case "subtraction":
                                text += "-";
                                break;
                            case "multiplication":
                                text += "*";
                                break;
                            case "division":
                                text += "/";
                                break;
                        }
                        text += item.itemData.effects.health_base.value.ToString().Substring(0, Mathf.Min(3, item.itemData.effects.health_base.value.ToString().Length));
                    }

                    // Same pattern as the block above; the blocks run in this fixed order and
                    // concatenate, each label starting with a space.
                    if(item.itemData.effects.health_alter.operation  != null  && item.itemData.effects.health_alter.operation != "")
                    {
                        text += " Health Altering ";
                        switch (item.itemData.effects.health_alter.operation.ToLower())
                        {
                            case "addition":
                                text += "+";
                                break;
                            case "subtraction":
                                text += "-";
                                break;
                            case "multiplication":
                                text += "*";
                                break;
                            case "division":
                                text += "/";
                                break;
                        }
                        text += item.itemData.effects.health_alter.value.ToString().Substring(0, Mathf.Min(3, item.itemData.effects.health_alter.value.ToString().Length));
                    }
                    


                    if(item.itemData.effects.stamina_base.operation  != null && item.itemData.effects.stamina_base.operation != "")
                    {
                        text += " Base Stamina ";
                        switch (item.itemData.effects.stamina_base.operation.ToLower())
                        {
                            case "addition":
                                text += "+";
                                break;
                            case "subtraction":
                                text += "-";
                                break;
                            case "multiplication":
                                text += "*";
                                break;
                            case "division":
                                text += "/";
                                break;
                        }
                        text += item.itemData.effects.stamina_base.value.ToString().Substring(0, Mathf.Min(3, item.itemData.effects.stamina_base.value.ToString().Length));
                    }

                    if(item.itemData.effects.stamina_consumption.operation  != null && item.itemData.effects.stamina_consumption.operation != "")
                    {
                        text += " Stamina Consumption ";
                        switch (item.itemData.effects.stamina_consumption.operation.ToLower())
                        {
                            case "addition":
                                text += "+";
                                break;
                            case "subtraction":
                                text += "-";
                                break;
                            case "multiplication":
                                text += "*";
                                break;
                            case "division":
                                text += "/";
                                break;
                        }
                        text += item.itemData.effects.stamina_consumption.value.ToString().Substring(0, Mathf.Min(3, item.itemData.effects.stamina_consumption.value.ToString().Length));
                    }

                    if (item.itemData.effects.stamina_regeneration.operation  != null  && item.itemData.effects.stamina_regeneration.operation != "")
                    {
                        text += " Stamina Regeneration ";
                        switch (item.itemData.effects.stamina_regeneration.operation.ToLower())
                        {
                            case "addition":
                                text += "+";
                                break;
                            case "subtraction":
                                text += "-";
                                break;
                            case "multiplication":
                                text += "*";
                                break;
                            case "division":
                                text += "/";
                                break;
                        }
                        text += item.itemData.effects.stamina_regeneration.value.ToString().Substring(0, Mathf.Min(3, item.itemData.effects.stamina_regeneration.value.ToString().Length));
                    }



                    if (item.itemData.effects.movement_speed.operation  != null && item.itemData.effects.movement_speed.operation != "")
                    {
                        text += " Movement Speed ";
                        switch (item.itemData.effects.movement_speed.operation.ToLower())
                        {
                            case "addition":
                                text += "+";
                                break;
                            case "subtraction":
                                text += "-";
                                break;
                            case "multiplication":
                                text += "*";
                                break;
                            case "division":
                                text += "/";
                                break;
                        }
                        text += item.itemData.effects.movement_speed.value.ToString().Substring(0, Mathf.Min(3, item.itemData.effects.movement_speed.value.ToString().Length));
                    }

                    if(item.itemData.effects.jump_force.operation  != null  && item.itemData.effects.jump_force.operation != "")
                    {
                        text += " Jump Force ";
                        switch (item.itemData.effects.jump_force.operation.ToLower())
                        {
                            case "addition":
                                text += "+";
                                break;
                            case "subtraction":
                                text += "-";
                                break;
                            case "multiplication":
                                text += "*";
                                break;
                            case "division":
                                text += "/";
                                break;
                        }
                        text += item.itemData.effects.jump_force.value.ToString().Substring(0, Mathf.Min(3, item.itemData.effects.jump_force.value.ToString().Length));
                    }

                    if(item.itemData.effects.jump_count.operation  != null  && item.itemData.effects.jump_count.operation != "")
                    {
                        text += " Jump Count ";
                        switch (item.itemData.effects.jump_count.operation.ToLower())
                        {
                            case "addition":
                                text += "+";
                                break;
                            case "subtraction":
                                text += "-";
                                break;
                            case "multiplication":
                                text += "*";
                                break;
                            case "division":
                                text += "/";
                                break;
                        }
                        text += item.itemData.effects.jump_count.value.ToString().Substring(0, Mathf.Min(3, item.itemData.effects.jump_count.value.ToString().Length));
                    }
                    


                    if(item.itemData.effects.damage_dealing.operation  != null && item.itemData.effects.damage_dealing.operation != "")
                    {
                        text += " Damage Dealing ";
                        switch (item.itemData.effects.damage_dealing.operation.ToLower())
                        {
                            case "addition":
                                text += "+";
                                break;
                            case "subtraction":
                                text += "-";
                                break;
                            case "multiplication":
                                text += "*";
                                break;
                            case "division":
                                text += "/";
                                break;
                        }
                        text += item.itemData.effects.damage_dealing.value.ToString().Substring(0, Mathf.Min(3, item.itemData.effects.damage_dealing.value.ToString().Length));
                    }
                    


                    if(item.itemData.effects.damage_negation.operation != null && item.itemData.effects.damage_negation.operation != "") 
                    {
                        text += " Damage Negation ";
                        switch (item.itemData.effects.damage_negation.operation.ToLower())
                        {
                            case "addition":
                                text += "+";
                                break;
                            case "subtraction":
                                text += "-";
                                break;
                            case "multiplication":
                                text += "*";
                                break;
                            case "division":
                                text += "/";
                                break;
                        }
                        text += item.itemData.effects.damage_negation.value.ToString().Substring(0, Mathf.Min(3, item.itemData.effects.damage_negation.value.ToString().Length));
                    }
                }



                itemName.text = "Name: " + name;
                itemEffects.text = "Effects: " + text;
            }

            // The int cast truncates toward zero, so an axis reading between -1 and 1 counts as no
            // input.
            xVal = (int)Input.GetAxisRaw("DPADHorizontal");
            yVal = (int)Input.GetAxisRaw("DPADVertical");

            if(canTakeInput)
            {
                if(xVal != 0 || yVal != 0) 
                {
                    int currentRow = currentIndex / ROWS;

                    currentIndex += ((currentIndex + xVal < (currentRow + 1) * ROWS) && currentIndex + xVal >= currentRow * ROWS) ? xVal : 0;
                    currentIndex += ((currentIndex + yVal * ROWS) < inventorySlots.Count && (currentIndex + yVal * ROWS) >= 0) ? yVal * ROWS : 0;

                    currentIndex = Mathf.Clamp(currentIndex, 0, inventorySlots.Count);

                    for (int i = 0; i < inventorySlots.Count; i++)
                    {
                        if(i == currentIndex)
                        {
                            inventorySlots[i].inventoryItemObject.GetComponent<InventoryItem>().ShowDetails();
                        }
                        else
                        {
                            inventorySlots[i].inventoryItemObject.GetComponent<InventoryItem>().HideDetails();
                        }
                    }
                    canTakeInput = false;
                }
            }
            else
            {
                if(xVal == 0 && yVal == 0) 
                {
                    canTakeInput = true;
                }
            }

            
            
            //Interact / Swap
            if(Input.GetKeyDown(KeyCode.JoystickButton5)) 
            {
                // The first press picks the cursor slot if it is empty or holds a selectable item;
                // a quest item cannot be picked.
                if (!interacting)
                {
                    if (inventorySlots[currentIndex].inventoryItem == null)
                    {
                        interactIndex = currentIndex;
                        interacting = true;
                        hightlight.GetComponent<Image>().color = Color.red;
                    }
                    else
                    {
                        if (inventorySlots[currentIndex].inventoryItem.selectable)
                        {
                            interactIndex = currentIndex;
                            interacting = true;
                            hightlight.GetComponent<Image>().color = Color.red;
                        }
                    }
                }
                else
                {
                    // A second press on the same slot does nothing and the pick stays. On another
                    // slot, the entries swap only if the target is empty or selectable, so quest
                    // items are never moved or displaced; picking an empty slot and then a
                    // talisman pulls the talisman into the empty slot.
                    if (currentIndex != interactIndex)
                    {
                        if (inventorySlots[currentIndex].inventoryItem == null)
                        {
                            IInventoryItem tempitem;
                            tempitem = inventorySlots[currentIndex].inventoryItem;//temp item
                            inventorySlots[currentIndex].inventoryItem = inventorySlots[interactIndex].inventoryItem;//assign new item
                            inventorySlots[interactIndex].inventoryItem = tempitem;//assign old item

                            // Both objects are redrawn because the view does not follow the data
                            // by itself.
                            inventorySlots[currentIndex].inventoryItemObject.GetComponent<InventoryItem>().SetItem(inventorySlots[currentIndex].inventoryItem);
                            inventorySlots[interactIndex].inventoryItemObject.GetComponent<InventoryItem>().SetItem(inventorySlots[interactIndex].inventoryItem);
                            
                            talismansUpdated?.Invoke();
                            interactIndex = -1;
                            interacting = false;
                            hightlight.GetComponent<Image>().color = Color.yellow;
                        }
                        else
                        {
                            if (inventorySlots[currentIndex].inventoryItem.selectable)
                            {
                                IInventoryItem tempitem;
                                tempitem = inventorySlots[currentIndex].inventoryItem;//temp item
                                inventorySlots[currentIndex].inventoryItem = inventorySlots[interactIndex].inventoryItem;//assign new item
                                inventorySlots[interactIndex].inventoryItem = tempitem;//assign old item

                                inventorySlots[currentIndex].inventoryItemObject.GetComponent<InventoryItem>().SetItem(inventorySlots[currentIndex].inventoryItem);
                                inventorySlots[interactIndex].inventoryItemObject.GetComponent<InventoryItem>().SetItem(inventorySlots[interactIndex].inventoryItem);

                                talismansUpdated?.Invoke();

                                interactIndex = -1;
                                interacting = false;
                                hightlight.GetComponent<Image>().color = Color.yellow;
                            }
                        }
                    }
                }




                
            }

            if(inventorySlots[currentIndex].inventoryItem != null)
            {
                // Quest items are not selectable, so the discard button only drops talismans, and
                // only when no swap is pending.
                if(inventorySlots[currentIndex].inventoryItem.selectable && !interacting) 
                {
                    if(Input.GetKeyDown(KeyCode.JoystickButton3)) 
                    {
                        // The slot is only emptied; the Update loop then hides its object.
                        inventorySlots[currentIndex].inventoryItem = null;
                        talismansUpdated?.Invoke();
                    }
                }
                
            }
        }

        public void ToggleActive() 
        {
            // Refusing mid-swap keeps the panel open until the pick is completed or cleared
            // through SetInteractingToFalse.
            if (interacting) return;
            inventoryActive = !inventoryActive;
        }

        /// <summary>
        /// Returns without adding anything when the lower two lines are full. Raises no
        /// talismansUpdated, since no talisman changes.
        /// </summary>
        public void AddQuestItem(string name, string description)
        {
            firstEmptySlotIndex = FindFirstEmptyInventorySlot();
            if (firstEmptySlotIndex == -1) return;

            if(inventorySlots[firstEmptySlotIndex].inventoryItem == null) 
            {
                inventorySlots[firstEmptySlotIndex].inventoryItem = new QuestItem();
                QuestItem item = inventorySlots[firstEmptySlotIndex].inventoryItem as QuestItem;

                item.itemName = name;
                item.itemDescription = description;
                item.itemSprite = QuestItemSprite();

                inventorySlots[firstEmptySlotIndex].inventoryItemObject.GetComponent<InventoryItem>().SetItem(item);

                firstEmptySlotIndex++;
                firstEmptySlotIndex = FindFirstEmptyInventorySlot();
            }
        }




        /// <summary>
        /// Runs on every quest completion and clears every quest item at once. Only the data is
        /// cleared; Update hides the emptied slots on the next open frame.
        /// </summary>
        public void RemoveQuestItems() 
        {
            for (int i = 0; i < inventorySlots.Count; i++)
            {
                if (inventorySlots[i].inventoryItem is QuestItem)
                {
                    inventorySlots[i].inventoryItem = null;
                }
            }
        }






        /// <summary>
        /// Fills the first free slot of the lower two lines, or does nothing when they are full.
        /// The sprite is drawn at random from IconSprites, so it can also be the quest icon at
        /// index 0.
        /// </summary>
        public void AddTalisman(string name, string description, TalismanData data, TalismanColor color) 
        {
            firstEmptySlotIndex = FindFirstEmptyInventorySlot();
            if (firstEmptySlotIndex == -1) return;


            inventorySlots[firstEmptySlotIndex].inventoryItem = new TalismanItem();
            TalismanItem item = inventorySlots[firstEmptySlotIndex].inventoryItem as TalismanItem;

            item.itemName = name;
            item.itemDescription = description;
            item.itemData = data;
            item.itemColorData = color;
            item.itemSprite = RandomSprite();
            


            inventorySlots[firstEmptySlotIndex].inventoryItemObject.GetComponent<InventoryItem>().SetItem(item);

            talismansUpdated?.Invoke();

            firstEmptySlotIndex = FindFirstEmptyInventorySlot();
        }

        /// <summary>
        /// Clears all talismans from the data only, like RemoveQuestItems; Update hides the emptied
        /// slots.
        /// </summary>
        public void RemoveTalismanItems()
        {
            for (int i = 0;i < inventorySlots.Count; i++)
            {
                if (inventorySlots[i].inventoryItem is TalismanItem)
                {
                    inventorySlots[i].inventoryItem = null;
                }
            }
        }

        public Sprite QuestItemSprite() 
        {
            return IconSprites[0];
        }

        public Sprite RandomSprite() 
        {
            // Integer Random.Range excludes the upper bound, so any index from 0 to Count - 1 can
            // be drawn.
            return IconSprites[Random.Range(0, IconSprites.Count)];
        }

        /// <summary>
        /// Scans only ROWS * (COLUMNS - 1) = 12 slots, indices 0-11, so the top line (12-17) is
        /// never filled by the add methods and receives items only through swaps. Returns -1 when
        /// those 12 are all occupied.
        /// </summary>
        private int FindFirstEmptyInventorySlot()
        {
            for (int i = 0; i < ROWS * (COLUMNS - 1); i++)
            {
                if (inventorySlots[i].inventoryItem == null)
                {
                    return i;
                }
            }

            return -1;
        }
    }



    /// <summary>
    /// Pairs a slot's screen position, its item data (null when empty) and the UI object that draws
    /// it; the manager keeps the three in step.
    /// </summary>
    [System.Serializable]
    public class InventorySlot
    {
        public Vector3 position;
        public IInventoryItem inventoryItem;
        public GameObject inventoryItemObject;
    }
}
