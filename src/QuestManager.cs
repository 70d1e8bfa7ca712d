/*
 * Runs one kill quest at a time. StartQuest picks a biome from the quest location, draws spawn
 * points from TerrainNoiseGen's filtered biome lists, and spawns scaled quest enemies under the
 * scene instance. Deaths arrive through EnemyEntity.OnEnemyDeath, and each quest kill adds an
 * inventory item and counts toward the NumItems target. Reaching the target starts a delayed
 * coroutine that marks completion, destroys leftover enemies and raises OnQuestCompleted. Quest
 * state is static, so StartQuest works only after Awake has set instance; while a quest is
 * ongoing, Update aims and fades a pointer at the nearest quest enemy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CALBERIA
{
    public class QuestManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last QuestManager to wake is the one the static methods use for the
        /// enemy list and prefab.
        /// </summary>
        public static QuestManager instance;
        public QuestData p_QuestData;             //debug

        /// <summary>
        /// The active quest's targets; StartQuest replaces it, while neither ResetQuest nor
        /// ClearQuests clears it.
        /// </summary>
        public static QuestData currentQuestData = new();
        /// <summary>
        /// Progress record rather than quest data: only its NumItems is used, as the number of
        /// quest kills so far, and it is replaced with a new object whenever a quest starts or is
        /// reset.
        /// </summary>
        static QuestData _currentQuestData = new();
        public static QuestState questState = QuestState.NoQuest;

        /// <summary>
        /// Enemies destroyed elsewhere remain here as null entries until Update or a cleanup
        /// removes them.
        /// </summary>
        [SerializeField] private List<GameObject> EnemyEntities = new();
        [SerializeField] private GameObject EnemyEntityPrefab;
        [SerializeField] private Entity Player;

        [SerializeField] Transform closestQuestEnemyPointer;
        Image closestQuestEnemyImage;

        private void OnEnable()
        {
            // CaptureObjective receives the code of each dying enemy; removing the listener in
            // OnDisable stops calls into a disabled or destroyed manager.
            EnemyEntity.OnEnemyDeath.AddListener(CaptureObjective);
        }
        private void OnDisable()
        {
            EnemyEntity.OnEnemyDeath.RemoveListener(CaptureObjective);
        }

        void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            // Cached once because Update writes the pointer's alpha every frame.
            closestQuestEnemyImage = closestQuestEnemyPointer.GetComponent<Image>();
        }

        private void Update()
        {
            p_QuestData = currentQuestData;           //debug

            //closest quest enemy tracking===============================================================================================================
            Vector3 closestEnemy = Vector3.zero;
            // Start value that any real enemy beats; with no quest running it stays at 10000,
            // which the fade below turns into full opacity on a pointer that is hidden anyway.
            float closestEnemyDistance = 10000;

            if (questState == QuestState.Ongoing && EnemyEntities.Count > 0)
            {
                // Only the first null entry is removed per frame, so several enemies destroyed
                // together are cleared over several frames while the loop below skips the rest.
                int destroyIndex = -1;
                for (int i = 0; i < EnemyEntities.Count; i++)
                {
                    if (EnemyEntities[i] == null)
                    {
                        destroyIndex = i;
                        break;
                    }
                }
                if (destroyIndex != -1) EnemyEntities.RemoveAt(destroyIndex);

                if (EnemyEntities.Count > 0)
                {
                    foreach (var x in EnemyEntities)
                    {
                        if (x == null) continue;
                        float distance = Vector3.Distance(Player.transform.position, x.transform.position);
                        if (distance < closestEnemyDistance)
                        {
                            closestEnemyDistance = distance;
                            closestEnemy = x.transform.position;
                        }
                    }
                }

                // Direction is taken on the ground plane: x and z feed Atan2, so an enemy straight
                // along +x gives 0°, and after the 45° offset the pointer is rotated -45° about
                // the screen axis.
                Vector3 direction = closestEnemy - Player.transform.position;
                float angle = Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg - 45f;
                closestQuestEnemyPointer.transform.rotation = Quaternion.Euler(0, 0, angle);
            }
            // Re-evaluated every frame, so the pointer also hides whenever WorldInfo.inUI is true.
            closestQuestEnemyPointer.gameObject.SetActive(questState == QuestState.Ongoing && !WorldInfo.inUI);

            //fade out the pointer when close to the objective
            float minDistance = 8f;
            float maxDistance = 10f;
            // Maps distances 8 to 10 onto alpha 0 to 1: at 9 units, alpha is (9 - 8) / 2 = 0.5; at
            // 8 or closer the pointer is invisible, and at 10 or more it is opaque.
            float normalizedDistance = (closestEnemyDistance - minDistance) / (maxDistance - minDistance);
            normalizedDistance = Mathf.Clamp01(normalizedDistance);
            Color color = closestQuestEnemyImage.color;
            color.a = normalizedDistance;
            closestQuestEnemyImage.color = color;
            //=====================================================================================================================================================
        }

        //=========================================================================================================================== C01 quest system

        public static void StartQuest(QuestData data)
        {
            //get map type from the quest location
            int mapType;
            // Checks run in this order on the lower-cased location, so a location containing both
            // barren and snow counts as barren; no match picks one of the four biomes at random,
            // because the int overload of Random.Range excludes 4.
            if(data.Location.ToLower().Contains("barren")) mapType = 0;
            else if(data.Location.ToLower().Contains("grass")) mapType = 1;
            else if(data.Location.ToLower().Contains("sand") || data.Location.ToLower().Contains("desert")) mapType = 2;
            else if(data.Location.ToLower().Contains("snow")) mapType = 3;
            else mapType = Random.Range(0, 4);

            //figure out where to spawn EnemyEntities
            var positionsFound = new List<Vector3>();
            // Collects half again as many points as kills required: NumItems 4 needs 6 points, and
            // NumItems 3 needs 5 (count < 4.5). It keeps drawing at random until that many
            // distinct qualifying points exist.
            while(positionsFound.Count < data.NumItems * 1.5f)
            {
                List<Vector3> locations = new();
                //pick a final list
                switch(mapType)
                {
                    case 0:
                        {
                            locations = TerrainNoiseGen.instance.FinalBarrenPositions;
                            int randomIndex = Random.Range(0, locations.Count);
                            // A point qualifies only if it lies strictly between 100 and 200 units
                            // from (256, 10, 256) and is not already chosen; the other three cases
                            // apply the same test to their own biome list.
                            float distance = Vector3.Distance(locations[randomIndex], new Vector3(256, 10, 256));
                            if(distance < 200 && distance > 100 && !positionsFound.Contains(locations[randomIndex]))
                            {
                                positionsFound.Add(locations[randomIndex]);
                            }
                        }
                        break;
                    case 1:
                        {
                            locations = TerrainNoiseGen.instance.FinalGrassPositions;
                            int randomIndex = Random.Range(0, locations.Count);
                            float distance = Vector3.Distance(locations[randomIndex], new Vector3(256, 10, 256));
                            if(distance < 200 && distance > 100 && !positionsFound.Contains(locations[randomIndex]))
                            {
                                positionsFound.Add(locations[randomIndex]);
                            }
                        }
                        break;
                    case 2:
                        {
                            locations = TerrainNoiseGen.instance.FinalSandPositions;
                            int randomIndex = Random.Range(0, locations.Count);
                            float distance = Vector3.Distance(locations[randomIndex], new Vector3(256, 10, 256));
                            if(distance < 200 && distance > 100 && !positionsFound.Contains(locations[randomIndex]))
                            {
                                positionsFound.Add(locations[randomIndex]);
                            }
                        }
                        break;
                    case 3:
                        {
                            locations = TerrainNoiseGen.instance.FinalSnowPositions;
                            int randomIndex = Random.Range(0, locations.Count);
                            float distance = Vector3.Distance(locations[randomIndex], new Vector3(256, 10, 256));
                            if(distance < 200 && distance > 100 && !positionsFound.Contains(locations[randomIndex]))
                            {
                                positionsFound.Add(locations[randomIndex]);
                            }
                        }
                        break;
                }
            }

            //destroy enemy entities
            foreach(var x in instance.EnemyEntities)
            {
                // Enemies from a previous quest are removed at once, before the new set is
                // spawned.
                if(x != null) DestroyImmediate(x);
            }
            instance.EnemyEntities.Clear();

            //spawn EnemyEntities
            foreach(var x in positionsFound)
            {
                var pos = x;
                // Spawned 10 units above the terrain height sampled at the truncated x and z.
                pos.y = TerrainNoiseGen.instance.terrainData.GetHeight((int)x.x, (int)x.z) + 10;
                var temp = Instantiate(instance.EnemyEntityPrefab, pos, Quaternion.identity);
                // Code 1 is the value CaptureObjective counts as a quest kill.
                temp.GetComponent<EnemyEntity>().SetQuestEnemy(1);
                temp.GetComponent<EnemyEntity>().ResetVelocity();
                float difficulty = 1;
                // A difficultyValue of 0 or less keeps difficulty 1 (health x0.1, damage x0.75,
                // negation x1); otherwise it is halved, so 4 gives 2 (health x0.2, damage x1.5,
                // negation x2).
                if(data.difficultyValue > 0)
                {
                    difficulty = (float)data.difficultyValue * 0.5f;
                }
                temp.GetComponent<EnemyEntity>().SetHealthMultiplier(0.1f * difficulty);
                temp.GetComponent<EnemyEntity>().SetDamageMultiplier(1.5f * (difficulty * 0.5f));
                temp.GetComponent<EnemyEntity>().SetMoveSpeedMultiplier(0.85f);
                temp.GetComponent<EnemyEntity>().SetDamageNegationMultiplier(2f * (difficulty * 0.5f));
                temp.GetComponent<EnemyEntity>().currentHealth = temp.GetComponent<EnemyEntity>()._maxHealth;
                // Removes the prefab's second child from quest copies, so the prefab's child order
                // matters here.
                Destroy(temp.transform.GetChild(1).gameObject);
                temp.transform.parent = instance.transform;
                instance.EnemyEntities.Add(temp);
            }

            //start quest with information
            currentQuestData = data;

            _currentQuestData = new();

            questState = QuestState.Ongoing;
        }

        void CaptureObjective(int questEntity)
        {
            // Code 0 marks an ordinary enemy; any code other than 0 or 1 falls through and is
            // ignored silently.
            if (questEntity == 0)
            {
                Debug.Log("Enemy ignored.");
                return;
            }

            //forsaken cultists spawn
            if (questEntity == 1)
            {
                // Every quest kill grants an item, including kills made after the target is
                // reached but before the leftovers are destroyed.
                InventoryManager.instance.AddQuestItem(currentQuestData.ItemName, currentQuestData.ItemDescription);
                _currentQuestData.NumItems++;

                // Equality starts the coroutine once, on the kill that reaches the target, and
                // later kills push the count past it. Because 1.5 times as many enemies spawn, the
                // quest can complete with some still alive.
                if (_currentQuestData.NumItems == currentQuestData.NumItems) StartCoroutine(OnQuestComplete());
            }
        }
        IEnumerator OnQuestComplete()
        {
            // questState stays Ongoing during this two-second delay.
            yield return new WaitForSeconds(2);
            Debug.Log("Quest Completed!!!!");
            questState = QuestState.Completed;

            //destroy all remaining EnemyEntities
            foreach(var x in instance.EnemyEntities)
            {
                // Clears the extra enemies left over from the 1.5x spawn.
                if(x != null) DestroyImmediate(x);
            }
            instance.EnemyEntities.Clear();

            OnQuestCompleted?.Invoke();
        }

        /// <summary>
        /// Static, so listeners subscribe without a QuestManager reference; it fires after the
        /// state is Completed and the enemies are gone.
        /// </summary>
        public static UnityEngine.Events.UnityEvent OnQuestCompleted = new();

        public void ResetQuest(float time)
        {
            // Only resets state and progress after the delay, and leaves spawned enemies in place,
            // unlike ClearQuests.
            StartCoroutine(IResetQuest(time));
        }
        IEnumerator IResetQuest(float time)
        {
            yield return new WaitForSeconds(time);
            questState = QuestState.NoQuest;
            _currentQuestData = new();
        }

        public void ClearQuests()
        {
            // Immediate reset that also destroys every spawned quest enemy; currentQuestData keeps
            // the last quest's values.
            questState = QuestState.NoQuest;
            _currentQuestData = new();
            //destroy all remaining EnemyEntities
            foreach(var x in instance.EnemyEntities)
            {
                if(x != null) DestroyImmediate(x);
            }
            instance.EnemyEntities.Clear();
        }
        //=========================================================================================================================== C01 quest system
    }
}
