/*
 * Inventory data for a talisman, selectable so the player can move and discard it. Its effect data
 * and colours start as default instances until AddTalisman replaces them.
 */
using UnityEngine;

namespace CALBERIA
{
    [System.Serializable]
    public class TalismanItem : IInventoryItem
    {
        public string itemDescription { get; set; }
        public string itemName { get; set; }
        public Sprite itemSprite { get; set; }
        public TalismanData itemData = new TalismanData();
        public TalismanColor itemColorData = new TalismanColor();

        public bool selectable => true;
    }
}
