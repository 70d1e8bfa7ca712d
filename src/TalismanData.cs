/*
 * Serializable data shapes for talismans: a name, a difficulty and a set of effects, each effect
 * stored as an operation name and a value in text. Separate classes hold a talisman's colors, once
 * as text and once as Unity Color values.
 */
using UnityEngine;

namespace CALBERIA {
    [System.Serializable]
     public class TalismanData
     {
         public string name;
         public int difficulty;
         /// <summary>
         /// Each of the ten effects feeds one multiplier in PlayerStatsSO through
         /// PlayerStatManager.UpdatePlayerStats.
         /// </summary>
         public Effects effects;
     }

     [System.Serializable]
     public class TalismanColorData
     {
         /// <summary>
         /// Colors are kept as text here; TalismanColor below holds them as Color values.
         /// </summary>
         public string mainColor;
         public string bgColor;
     }

     [System.Serializable]
     public class TalismanColor
     {
         public Color mainColor;
         public Color bgColor;
     }

     [System.Serializable]
     public class Effects
     {
         public TalismanAttributeValue health_base;
         public TalismanAttributeValue health_alter;

         public TalismanAttributeValue stamina_base;
         public TalismanAttributeValue stamina_consumption;
         public TalismanAttributeValue stamina_regeneration;

         public TalismanAttributeValue movement_speed;
         public TalismanAttributeValue jump_force;
         public TalismanAttributeValue jump_count;

         public TalismanAttributeValue damage_dealing;
         public TalismanAttributeValue damage_negation;
     }

     [System.Serializable]
     public class TalismanAttributeValue
     {
         /// <summary>
         /// PlayerStatManager accepts addition, subtraction, multiplication and division in any
         /// letter case; an empty string skips the effect and other names are ignored.
         /// </summary>
         public string operation;
         /// <summary>
         /// Kept as text and parsed with the invariant culture when applied, so "0.5" always means
         /// one half.
         /// </summary>
         public string value;
     }
}
