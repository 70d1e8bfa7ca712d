/*
 * Shows one slot's item on three UI images. A quest item gets a shader material on white tints, a
 * talisman gets its own background and main colours with no material, and both set the icon
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CALBERIA
{
    public class InventoryItem : MonoBehaviour
    {
        public Image BG;
        public Image Main;
        public Image Icon;

        public GameObject Container;

        public GameObject Name;

        public GameObject Description;

        private void Start()
        {

        }

        public void ShowDetails()
        {
        }

        public void HideDetails()
        {
        }

        /// <summary>
        /// A null or unrecognised item matches neither check, so the images keep whatever they
        /// showed before; the manager hides such slots rather than clearing them here.
        /// </summary>
        public void SetItem(IInventoryItem item)
        {
            if (item is QuestItem) 
            {
                QuestItem questItem = item as QuestItem;
                // The colours are reset because a slot that held a talisman would otherwise keep
                // the talisman's tint.
                BG.color = Color.white;
                Main.color = Color.white;
                BG.material = questItem.questItemBGMaterial;
                Icon.sprite = questItem.itemSprite;
            }

            if(item is TalismanItem) 
            {
                TalismanItem talismanItem = item as TalismanItem;
                // Dropping the material keeps a slot that last showed a quest item from keeping
                // its shader background.
                BG.material = null;
                BG.color = talismanItem.itemColorData.bgColor;
                Main.color = talismanItem.itemColorData.mainColor;
                Icon.sprite = talismanItem.itemSprite;
            }
        }
    }
}
