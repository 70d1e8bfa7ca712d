/*
 * Handles player death and respawn. While enabled it listens to Entity.playerDeath and answers
 * each death with a coroutine that shows the death screen, resets quests, boss and quest or
 * talisman items through the singleton managers, moves the player to the world center and refills
 * health and stamina. The waits use WaitForSecondsRealtime, so they do not depend on
 * Time.timeScale. respawnedCount lets the quest giver react to the first respawn only. Start also
 * adds ManageProbabilityTesseract to this object and hides the death screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CALBERIA {
    public class GameManager : MonoBehaviour
    {
        public Entity Player;

        public GameObject YouDiedScreen;

        private int respawnedCount = 0;

        private void OnEnable() {
            Entity.playerDeath.AddListener(ResetPlayer);
        }

        private void OnDisable() {
            Entity.playerDeath.RemoveListener(ResetPlayer);
        }

        private void Start() {
            gameObject.AddComponent<ManageProbabilityTesseract>();
            YouDiedScreen.SetActive(false);
        }

        public void ResetPlayer() {
            StartCoroutine(IResetPlayer());   
        }

        private IEnumerator IResetPlayer() {
            // Clearing playerDied re-arms the once-per-death guard in PlayerStatManager.Update;
            // health refill, and with it that death check, stays off until the flags are set again
            // below.
            PlayerStatManager.playerDied = false;

            yield return new WaitForSecondsRealtime(0.5f);
            YouDiedScreen.SetActive(true);
            yield return new WaitForSecondsRealtime(2.0f);
            YouDiedScreen.SetActive(false);

            yield return new WaitForSecondsRealtime(0.5f);
            TerrainNoiseGen.instance.GetTime();
            QuestManager.instance.ClearQuests();
            BossManager.instance.ClearBoss();
            BossManager.instance.GenerateBossData();
            InventoryManager.instance.RemoveQuestItems();

            InventoryManager.instance.RemoveTalismanItems();
            yield return new WaitForSecondsRealtime(0.5f);
            Player.transform.position = TerrainNoiseGen.WorldCenterPositioning();
            // Stats are recomputed from the talismans still equipped after the talisman items were
            // removed, so the maximum used for the health refill on the next line reflects the
            // stripped inventory.
            PlayerStatManager.instance.PublicUpdateStats();
            PlayerStatManager.instance.playerStats.currentHealth = PlayerStatManager.instance.playerStats.maxHealth;

            Player.state = State.Idle;
            yield return new WaitForSecondsRealtime(0.5f);

            respawnedCount++;

            // reset stats

            PlayerStatManager.refillHealth = true;
            // Turning both refill flags back on resumes regeneration and the death check; current
            // values are set to max again in case anything changed them during the last wait.
            PlayerStatManager.refillStamina = true;
            PlayerStatManager.instance.playerStats.currentHealth   = PlayerStatManager.instance.playerStats.maxHealth;
            PlayerStatManager.instance.playerStats.currentStamina  = PlayerStatManager.instance.playerStats.maxStamina;

            // questra refresh

            if (respawnedCount <= 1) {
                Questra.instance.PlayerRespawnedFirstTime();
            }
        }
    }
}
