/*
 * Keeps the player's live health and stamina, stored in a PlayerStatsSO asset, and the multipliers
 * that equipped talismans set. Start resets the multipliers to defaults and fills health and
 * stamina. Update, while no UI is open, applies healthAlterMultiplier per second to health, fires
 * death once at zero and regenerates stamina, then always writes the four values to the HUD.
 * UpdatePlayerStats runs on InventoryManager.talismansUpdated and through PublicUpdateStats,
 * folding every equipped talisman's effects into fresh multipliers. The static refill flags gate
 * the per-frame changes; ResetRefillHealth and ResetRefillStamina pause them for a delay, and
 * death and GameManager also set them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace CALBERIA {
    public class PlayerStatManager : MonoBehaviour
    {
        // this controls the refilling of health on the player
        public static bool refillHealth  = true;
        /// <summary>
        /// Both refill flags are static, so one value is shared by every user, including
        /// GameManager on respawn; Start sets them true again because static values survive a scene
        /// reload.
        /// </summary>
        public static bool refillStamina = true;

        /// <summary>
        /// Assigned in Awake without a check, so the last PlayerStatManager to wake becomes the one
        /// others reach.
        /// </summary>
        public static PlayerStatManager instance;

        public InventoryManager inventoryManager;
        public Entity player;
        /// <summary>
        /// A ScriptableObject asset, so every object referencing the same asset sees the values
        /// written here; in the editor, play-mode changes to it stay in the asset.
        /// </summary>
        public PlayerStatsSO playerStats;
        /// <summary>
        /// Static guard that makes player.Die run once per death; GameManager clears it when the
        /// respawn starts.
        /// </summary>
        public static bool playerDied;

        // UI

        public TextMeshProUGUI healthText;
        public TextMeshProUGUI maxHealthText;
        public TextMeshProUGUI staminaText;
        public TextMeshProUGUI maxStaminaText;

        /// <summary>
        /// Handles to the running delay coroutines, kept so a new delay can stop the previous one.
        /// </summary>
        private Coroutine refillStaminaRoutine;
        private Coroutine refillHealthRoutine;

        private void OnEnable() {
            // Any talisman change triggers a full recalculation of the multipliers.
            InventoryManager.talismansUpdated.AddListener(UpdatePlayerStats);
        }

        private void OnDisable() {
            InventoryManager.talismansUpdated.RemoveListener(UpdatePlayerStats);
        }

        private void Awake() {
            instance = this;
        }

        private void Start() {
            refillHealth   = true;
            refillStamina  = true;

            // Max Values

            float healthBaseMultiplier          = 1.0f;
            float healthAlterMultiplier         = 0.0f;
            float staminaBaseMultiplier         = 1.0f;
            float staminaConsuptionMultiplier   = 1.0f;
            // Stamina regeneration starts at 10 per second here, overriding the asset's field
            // default of 1; these defaults match the starting values in UpdatePlayerStats, so both
            // paths agree when no talisman is equipped.
            float staminaRegenMultiplier        = 10.0f;
            float moveSpeedBaseMultiplier       = 1.0f;
            float jumpForceBaseMultiplier       = 1.0f;
            float jumpForceCountMultiplier      = 1.0f;
            float damageDealMultiplier          = 1.0f;
            float damageNegationMultiplier      = 1.0f;

            playerStats.healthBaseMultiplier        = healthBaseMultiplier;
            playerStats.healthAlterMultiplier       = healthAlterMultiplier;
            playerStats.staminaBaseMultiplier       = staminaBaseMultiplier;
            playerStats.staminaConsumptionMultiplier= staminaConsuptionMultiplier;
            playerStats.staminaRegenMultiplier      = staminaRegenMultiplier;
            playerStats.moveSpeedBaseMultiplier     = moveSpeedBaseMultiplier;
            playerStats.jumpForceBaseMultiplier     = jumpForceBaseMultiplier;
            playerStats.jumpForceCountMultiplier    = jumpForceCountMultiplier;
            playerStats.damageDealMultiplier        = damageDealMultiplier;
            playerStats.damageNegationMultiplier    = damageNegationMultiplier;

            // Fills health and stamina to the maxima derived from the multipliers just written:
            // 1.0 * 100 gives 100 for each.
            playerStats.currentHealth               = playerStats.maxHealth;
            playerStats.currentStamina              = playerStats.maxStamina;
        }

        private void Update() {
            // save some resources if its open
            if (!WorldInfo.inUI) {
                // health handle

                if (refillHealth) {
                    // Health only changes when it is below max or the rate is negative; a positive
                    // rate at full health does nothing. With the default rate of 0 health never
                    // regenerates by itself.
                    if (playerStats.currentHealth < playerStats.maxHealth || playerStats.healthAlterMultiplier < 0.0f) {
                        // The rate is per second: -2 at 60 frames per second takes about 0.033
                        // health each frame, 2 per second in total.
                        playerStats.currentHealth += playerStats.healthAlterMultiplier * Time.deltaTime;

                        if (playerStats.currentHealth >= playerStats.maxHealth) {
                            playerStats.currentHealth     = playerStats.maxHealth;
                        }

                        // The death check sits inside the below-max or draining branch, so only a
                        // negative alter rate or earlier damage leading here can trigger Die.
                        if (playerStats.currentHealth <= 0.0f) {
                            playerStats.currentHealth = 0.0f;

                            // Death fires once; both refill flags go off, freezing health and
                            // stamina until GameManager turns them back on after the respawn.
                            if (!playerDied) {
                                playerDied                  = true;
                                player.Die();
                                refillHealth                = false;
                                refillStamina               = false;
                            }
                        }
                    }

                    if (playerStats.currentHealth <= 0.0f) {
                        playerStats.currentHealth = 0.0f;
                    }
                }

                // stamina regen

                if (refillStamina) {
                    // Stamina regenerates at staminaRegenMultiplier per second: at the default 10
                    // it refills from 0 to 100 in 10 seconds.
                    if (playerStats.currentStamina < playerStats.maxStamina) {
                        playerStats.currentStamina += playerStats.staminaRegenMultiplier * Time.deltaTime;

                        if (playerStats.currentStamina >= playerStats.maxStamina) {
                            playerStats.currentStamina  = playerStats.maxStamina;
                        }
                    }
                }
            }

            // update ui
            healthText.text      = ((int)playerStats.currentHealth).ToString();
            maxHealthText.text   = ((int)playerStats.maxHealth).ToString();
            staminaText.text     = ((int)playerStats.currentStamina).ToString();
            maxStaminaText.text  = ((int)playerStats.maxStamina).ToString();
        }

        /// <summary>
        /// Public entry so other classes, such as GameManager on respawn, can run the private
        /// recalculation.
        /// </summary>
        public void PublicUpdateStats() {
            UpdatePlayerStats();
        }

        private void UpdatePlayerStats() {
            // fetch all active talismans
            List<TalismanData> talismans = new List<TalismanData>();

            // Start of the last row of six slots: with 18 slots, (18 / 6 - 1) * 6 = 12, so slots
            // 12 to 17 are read.
            int decidedIndex = (((inventoryManager.inventorySlots.Count / 6) - 1) * 6);

            for (int i = decidedIndex; i < 18; i++) {
                if (inventoryManager.inventorySlots[i].inventoryItem != null) {
                    // Any item in these slots is treated as a TalismanItem and its itemData is
                    // collected.
                    TalismanItem t = inventoryManager.inventorySlots[i].inventoryItem as TalismanItem;
                    talismans.Add(t.itemData);
                }
            }

            // calculate the stats per talisman

            float healthBaseMultiplier          = 1.0f;
            // The health rate starts at 0, so a multiplication or division effect alone leaves it
            // at 0; only addition or subtraction moves it.
            float healthAlterMultiplier         = 0.0f;
            float staminaBaseMultiplier         = 1.0f;
            float staminaConsuptionMultiplier   = 1.0f;
            float staminaRegenMultiplier        = 10.0f;
            float moveSpeedBaseMultiplier       = 1.0f;
            float jumpForceBaseMultiplier       = 1.0f;
            float jumpForceCountMultiplier      = 1.0f;
            float damageDealMultiplier          = 1.0f;
            float damageNegationMultiplier      = 1.0f;

            // calculate each talisman count

            foreach(TalismanData data in talismans) {
                // if slot is not empty
                if (data.effects.health_base.operation != "") {
                    switch(data.effects.health_base.operation.ToLower()) {
                        case "addition" :
                            // float.Parse reads a decimal point in any culture and throws on text
                            // it can't parse; a value of 0 with division gives infinity.
                            healthBaseMultiplier += float.Parse(data.effects.health_base.value, CultureInfo.InvariantCulture);
                            break;

                        case "subtraction" :
                            healthBaseMultiplier -= float.Parse(data.effects.health_base.value, CultureInfo.InvariantCulture);
                            break;

                        case "multiplication" :
                            healthBaseMultiplier *= float.Parse(data.effects.health_base.value, CultureInfo.InvariantCulture);
                            break;

                        case "division" :
                            healthBaseMultiplier /= float.Parse(data.effects.health_base.value, CultureInfo.InvariantCulture);
                            break;

                        default :
                            break;
                    }
                }

                if (data.effects.health_alter.operation != "") {
                    switch(data.effects.health_alter.operation.ToLower()) {
                        case "addition" :
                            healthAlterMultiplier += float.Parse(data.effects.health_alter.value, CultureInfo.InvariantCulture);
                            break;

                        case "subtraction" :
                            healthAlterMultiplier -= float.Parse(data.effects.health_alter.value, CultureInfo.InvariantCulture);
                            break;

                        case "multiplication" :
                            healthAlterMultiplier *= float.Parse(data.effects.health_alter.value, CultureInfo.InvariantCulture);
                            break;

                        case "division" :
                            healthAlterMultiplier /= float.Parse(data.effects.health_alter.value, CultureInfo.InvariantCulture);
                            break;

                        default :
                            break;
                    }
                }

                if (data.effects.stamina_base.operation != "") {
                    switch(data.effects.stamina_base.operation.ToLower()) {
                        case "addition" :
                            staminaBaseMultiplier += float.Parse(data.effects.stamina_base.value, CultureInfo.InvariantCulture);
                            break;

                        case "subtraction" :
                            staminaBaseMultiplier -= float.Parse(data.effects.stamina_base.value, CultureInfo.InvariantCulture);
                            break;

                        case "multiplication" :
                            staminaBaseMultiplier *= float.Parse(data.effects.stamina_base.value, CultureInfo.InvariantCulture);
                            break;

                        case "division" :
                            staminaBaseMultiplier /= float.Parse(data.effects.stamina_base.value, CultureInfo.InvariantCulture);
                            break;

                        default :
                            break;
                    }
                }

                if (data.effects.stamina_consumption.operation != "") {
                    switch(data.effects.stamina_consumption.operation.ToLower()) {
                        case "addition" :
                            staminaConsuptionMultiplier += float.Parse(data.effects.stamina_consumption.value, CultureInfo.InvariantCulture);
                            break;

                        case "subtraction" :
                            staminaConsuptionMultiplier -= float.Parse(data.effects.stamina_consumption.value, CultureInfo.InvariantCulture);
                            break;

                        case "multiplication" :
                            staminaConsuptionMultiplier *= float.Parse(data.effects.stamina_consumption.value, CultureInfo.InvariantCulture);
                            break;

                        case "division" :
                            staminaConsuptionMultiplier /= float.Parse(data.effects.stamina_consumption.value, CultureInfo.InvariantCulture);
                            break;

                        default :
                            break;
                    }
                }

                if (data.effects.stamina_regeneration.operation != "") {
                    switch(data.effects.stamina_regeneration.operation.ToLower()) {
                        case "addition" :
                            staminaRegenMultiplier += float.Parse(data.effects.stamina_regeneration.value, CultureInfo.InvariantCulture);
                            break;

                        case "subtraction" :
                            staminaRegenMultiplier -= float.Parse(data.effects.stamina_regeneration.value, CultureInfo.InvariantCulture);
                            break;

                        case "multiplication" :
                            staminaRegenMultiplier *= float.Parse(data.effects.stamina_regeneration.value, CultureInfo.InvariantCulture);
                            break;

                        case "division" :
                            staminaRegenMultiplier /= float.Parse(data.effects.stamina_regeneration.value, CultureInfo.InvariantCulture);
                            break;

                        default :
                            break;
                    }
                }

                if (data.effects.movement_speed.operation != "") {
                    switch(data.effects.movement_speed.operation.ToLower()) {
                        case "addition" :
                            moveSpeedBaseMultiplier += float.Parse(data.effects.movement_speed.value, CultureInfo.InvariantCulture);
                            break;

                        case "subtraction" :
                            moveSpeedBaseMultiplier  -= float.Parse(data.effects.movement_speed.value, CultureInfo.InvariantCulture);
                            break;

                        case "multiplication" :
                            moveSpeedBaseMultiplier  *= float.Parse(data.effects.movement_speed.value, CultureInfo.InvariantCulture);
                            break;

                        case "division" :
                            moveSpeedBaseMultiplier  /= float.Parse(data.effects.movement_speed.value, CultureInfo.InvariantCulture);
                            break;

                        default :
                            break;
                    }
                }

                if (data.effects.jump_force.operation != "") {
                    switch(data.effects.jump_force.operation.ToLower()) {
                        case "addition" :
                            jumpForceBaseMultiplier += float.Parse(data.effects.jump_force.value, CultureInfo.InvariantCulture);
                            break;

                        case "subtraction" :
                            jumpForceBaseMultiplier  -= float.Parse(data.effects.jump_force.value, CultureInfo.InvariantCulture);
                            break;

                        case "multiplication" :
                            jumpForceBaseMultiplier  *= float.Parse(data.effects.jump_force.value, CultureInfo.InvariantCulture);
                            break;

                        case "division" :
                            jumpForceBaseMultiplier  /= float.Parse(data.effects.jump_force.value, CultureInfo.InvariantCulture);
                            break;

                        default :
                            break;
                    }
                }

                // The jump count effect feeds jumpForceCountMultiplier, which PlayerStatsSO
                // multiplies by a base of 1, so the multiplier is the jump count itself.
                if (data.effects.jump_count.operation != "") {
                    switch(data.effects.jump_count.operation.ToLower()) {
                        case "addition" :
                            jumpForceCountMultiplier += float.Parse(data.effects.jump_count.value, CultureInfo.InvariantCulture);
                            break;

                        case "subtraction" :
                            jumpForceCountMultiplier  -= float.Parse(data.effects.jump_count.value, CultureInfo.InvariantCulture);
                            break;

                        case "multiplication" :
                            jumpForceCountMultiplier  *= float.Parse(data.effects.jump_count.value, CultureInfo.InvariantCulture);
                            break;

                        case "division" :
                            jumpForceCountMultiplier  /= float.Parse(data.effects.jump_count.value, CultureInfo.InvariantCulture);
                            break;

                        default :
                            break;
                    }
                }

                if (data.effects.damage_dealing.operation != "") {
                    switch(data.effects.damage_dealing.operation.ToLower()) {
                        case "addition" :
                            damageDealMultiplier += float.Parse(data.effects.damage_dealing.value, CultureInfo.InvariantCulture);
                            break;

                        case "subtraction" :
                            damageDealMultiplier  -= float.Parse(data.effects.damage_dealing.value, CultureInfo.InvariantCulture);
                            break;

                        case "multiplication" :
                            damageDealMultiplier  *= float.Parse(data.effects.damage_dealing.value, CultureInfo.InvariantCulture);
                            break;

                        case "division" :
                            damageDealMultiplier  /= float.Parse(data.effects.damage_dealing.value, CultureInfo.InvariantCulture);
                            break;

                        default :
                            break;
                    }
                }

                if (data.effects.damage_negation.operation != "") {
                    switch(data.effects.damage_negation.operation.ToLower()) {
                        case "addition" :
                            damageNegationMultiplier  += float.Parse(data.effects.damage_negation.value, CultureInfo.InvariantCulture);
                            break;

                        case "subtraction" :
                            damageNegationMultiplier  -= float.Parse(data.effects.damage_negation.value, CultureInfo.InvariantCulture);
                            break;

                        case "multiplication" :
                            damageNegationMultiplier  *= float.Parse(data.effects.damage_negation.value, CultureInfo.InvariantCulture);
                            break;

                        case "division" :
                            damageNegationMultiplier  /= float.Parse(data.effects.damage_negation.value, CultureInfo.InvariantCulture);
                            break;

                        default :
                            break;
                    }
                }
            }

            // distribute the values

            playerStats.healthBaseMultiplier        = healthBaseMultiplier;
            playerStats.healthAlterMultiplier       = healthAlterMultiplier;
            playerStats.staminaBaseMultiplier       = staminaBaseMultiplier;
            playerStats.staminaConsumptionMultiplier= staminaConsuptionMultiplier;
            playerStats.staminaRegenMultiplier      = staminaRegenMultiplier;
            playerStats.moveSpeedBaseMultiplier     = moveSpeedBaseMultiplier;
            playerStats.jumpForceBaseMultiplier     = jumpForceBaseMultiplier;
            playerStats.jumpForceCountMultiplier    = jumpForceCountMultiplier;
            playerStats.damageDealMultiplier        = damageDealMultiplier;
            playerStats.damageNegationMultiplier    = damageNegationMultiplier;

            // Lowered maxima also cap the current values.
            playerStats.currentHealth               = Mathf.Min(playerStats.currentHealth, playerStats.maxHealth);
            playerStats.currentStamina              = Mathf.Min(playerStats.currentStamina, playerStats.maxStamina);
        }

        /// <summary>
        /// Stops stamina regeneration for time seconds. A second call stops the earlier delay and
        /// restarts it, so two calls 0.3 s apart with the default 0.5 resume regeneration 0.8 s
        /// after the first.
        /// </summary>
        public void ResetRefillStamina(float time = 0.5f) {
            if (refillStaminaRoutine != null) {
                StopCoroutine(refillStaminaRoutine);
            }
            refillStamina        = false;
            refillStaminaRoutine = StartCoroutine(IResetRefillStamina(time));
        }

        private IEnumerator IResetRefillStamina(float time = 0.5f) {
            // WaitForSeconds follows Time.timeScale, unlike the realtime waits in GameManager.
            yield return new WaitForSeconds(time);
            refillStamina        = true;
        }

        /// <summary>
        /// Same restartable delay for health; while refillHealth is off, Update also skips the
        /// death check.
        /// </summary>
        public void ResetRefillHealth(float time = 0.5f) {
            if (refillHealthRoutine != null) {
                StopCoroutine(refillHealthRoutine);
            }
            refillHealth        = false;
            refillHealthRoutine = StartCoroutine(IResetRefillHealth(time));
        }

        private IEnumerator IResetRefillHealth(float time = 0.5f) {
            yield return new WaitForSeconds(time);
            refillHealth        = true;
        }
    }
}
