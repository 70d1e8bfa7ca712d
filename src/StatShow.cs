/*
 * Shows a stats panel while joystick button 10 is held and fills its ten labels from
 * PlayerStatManager.instance.playerStats every frame. Key down sets statsActive, key up clears it,
 * and the panel's active state follows the flag. The labels update even while the panel is hidden,
 * and depend on PlayerStatManager having set its instance.
 */
using UnityEngine;
using TMPro;

namespace CALBERIA {
    public class StatShow : MonoBehaviour
    {
        public GameObject statsHolder;
        public bool statsActive;

        // Text

        [SerializeField]
        TextMeshProUGUI healthText;

        [SerializeField]
        TextMeshProUGUI staminaText;

        [SerializeField]
        TextMeshProUGUI healthAlterText;

        [SerializeField]
        TextMeshProUGUI staminaConText;

        [SerializeField]
        TextMeshProUGUI staminRegText;

        [SerializeField]
        TextMeshProUGUI moveSpeedText;

        [SerializeField]
        TextMeshProUGUI jumpForceText;

        [SerializeField]
        TextMeshProUGUI jumpCountText;

        [SerializeField]
        TextMeshProUGUI damageNegationText;

        [SerializeField]
        TextMeshProUGUI damageDealingText;

        private void Update() {
            // GetKeyDown and GetKeyUp are true only on the frame of the change, so statsActive
            // holds its value in between, making the panel a hold-to-show display.
            if (Input.GetKeyDown(KeyCode.JoystickButton10)) {
                statsActive = true;
            }

            if (Input.GetKeyUp(KeyCode.JoystickButton10)) {
                statsActive = false;
            }

            statsHolder.SetActive(statsActive);

            // handle texts

            healthText.text             = "HEALTH : " + PlayerStatManager.instance.playerStats.currentHealth.ToString() + " / " + PlayerStatManager.instance.playerStats.maxHealth.ToString();
            staminaText.text            = "STAMINA : " + PlayerStatManager.instance.playerStats.currentStamina.ToString() + " / " + PlayerStatManager.instance.playerStats.maxStamina.ToString();
            // Shows the raw per-second health rate; 0 means no regeneration or drain.
            healthAlterText.text        = "HEALTH ALTERING (ps) : " + PlayerStatManager.instance.playerStats.healthAlterMultiplier.ToString();
            staminaConText.text         = "STAMINA CONSUMPTION MULTIPLIER : " + PlayerStatManager.instance.playerStats.staminaConsumptionMultiplier.ToString() + " ";
            staminRegText.text          = "STAMINA REGENERATION MULTIPLIER : " + PlayerStatManager.instance.playerStats.staminaRegenMultiplier.ToString() + " ";
            moveSpeedText.text          = "MOVE SPEED MULTIPLIER : " + PlayerStatManager.instance.playerStats.moveSpeedBaseMultiplier.ToString() + " ";
            jumpForceText.text          = "JUMP FORCE MULTIPLIER : " + PlayerStatManager.instance.playerStats.jumpForceBaseMultiplier.ToString() + " ";
            // currentJumpCount is the multiplier times a base of 1, so this equals
            // jumpForceCountMultiplier.
            jumpCountText.text          = "JUMP COUNT : " + (PlayerStatManager.instance.playerStats.currentJumpCount).ToString() + " ";
            // Damage values are built here from base and multiplier, for example 20 * 1.5 gives a
            // damage output of 30.
            damageNegationText.text     = "DAMAGE NEGATION : " + (PlayerStatManager.instance.playerStats.MAX_DAMAGENEGATION * PlayerStatManager.instance.playerStats.damageNegationMultiplier).ToString() + " ";
            damageDealingText.text      = "DAMAGE OUTPUT : " + (PlayerStatManager.instance.playerStats.MAX_DAMAGEDEAL * PlayerStatManager.instance.playerStats.damageDealMultiplier).ToString() + " ";
        }
    }
}
