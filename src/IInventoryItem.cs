using UnityEngine;

namespace CALBERIA
{
    public interface IInventoryItem
    {
        string itemName { get; set; }
        string itemDescription { get; set; }
        Sprite itemSprite { get; set; }
        /// <summary>
        /// Selectable items can be picked for a swap and discarded.
        /// </summary>
        bool selectable { get; }
    }
}
