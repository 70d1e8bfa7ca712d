/*
 * Inventory data for a quest item: name, description and icon, never selectable, so the manager
 * will not pick it up, swap it or discard it.
 */
using UnityEngine;

namespace CALBERIA
{
    [System.Serializable]
    public class QuestItem : IInventoryItem
    {
        public string itemDescription { get; set; }
        public string itemName { get; set; }
        public Sprite itemSprite { get; set; }
        public bool selectable => false;

        /// <summary>
        /// Each read builds a new Material from the named shader.
        /// </summary>
        public Material questItemBGMaterial => new Material(Shader.Find("CALBERIA/BackgroundShader"));
    }
}
