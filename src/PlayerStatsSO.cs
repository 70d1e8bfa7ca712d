/*
 * ScriptableObject holding the player's stats as fixed base values and multipliers; the getters
 * turn them into maxima and current values by multiplying the two. PlayerStatManager writes the
 * multipliers and current health and stamina, and StatShow reads them for display.
 */
using UnityEngine;

namespace CALBERIA {
    [CreateAssetMenu(fileName = "Player Stats", menuName = "Plaeyr Stats")]
    public class PlayerStatsSO : ScriptableObject
    {
        /// <summary>
        /// Readonly fields are not serialized by Unity, so base values can't be changed in the
        /// inspector, only in code.
        /// </summary>
        public readonly float MAX_HEALTH     = 100.0f;
        public float healthBaseMultiplier    = 1.0f;
        public float currentHealth;
        public float healthAlterMultiplier   = 0.0f;

        public readonly float MAX_STAMINA    = 100.0f;
        public float staminaBaseMultiplier   = 1.0f;
        public float staminaConsumptionMultiplier = 1.0f;
        /// <summary>
        /// PlayerStatManager overwrites this default with 10 in Start and on every recalculation.
        /// </summary>
        public float staminaRegenMultiplier  = 1.0f;
        public float currentStamina;

        public readonly float MAX_MOVESPEED  = 5.0f;
        /// <summary>
        /// These multipliers have no initializer and keep their serialized value until
        /// PlayerStatManager.Start sets them to 1.
        /// </summary>
        public float moveSpeedBaseMultiplier;

        public readonly float MAX_JUMPFORCE  = 10.0f;
        public float jumpForceBaseMultiplier;

        public readonly float MAX_JUMPCOUNT  = 1.0f;
        public float jumpForceCountMultiplier;

        public readonly float MAX_DAMAGEDEAL = 20.0f;
        /// <summary>
        /// The damage bases have no getter; StatShow multiplies them by their multipliers itself.
        /// </summary>
        public readonly float MAX_DAMAGENEGATION = 1.0f;
        public float damageDealMultiplier    = 1.0f;
        public float damageNegationMultiplier= 1.0f;

        // manipulation

        public float maxHealth {
            get {
                // For example a base multiplier of 1.5 gives 1.5 * 100 = 150 maximum health.
                return (healthBaseMultiplier * MAX_HEALTH);
            }
        }

        public float maxStamina {
            get {
                return (staminaBaseMultiplier * MAX_STAMINA);
            }
        }

        public float currentMoveSpeed {
            get {
                return (moveSpeedBaseMultiplier * MAX_MOVESPEED);
            }
        }

        public float currentJumpForce {
            get {
                return (jumpForceBaseMultiplier * MAX_JUMPFORCE);
            }
        }

        public float currentJumpCount {
            get {
                return (jumpForceCountMultiplier * MAX_JUMPCOUNT);
            }
        }
    }
}
