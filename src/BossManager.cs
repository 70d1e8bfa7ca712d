/*
 * Drives one boss at a time: it asks an OpenAI chat model for a boss described as JSON, turns the
 * reply into BossData, spawns the boss prefab at the terrain's boss room and scales its stats from
 * the returned multipliers. Update hides everything while a quest is ongoing, points a guiding
 * light at the room, starts the battle once the player gets close enough, and keeps the health bar
 * in step. When EnemyEntity reports a boss death, OnBossDefeat waits two seconds, removes the
 * boss, and then either requests the next boss or, after the seventh, raises AllBossesDefeated.
 */
using Newtonsoft.Json;
using OpenAI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CALBERIA
{
    public class BossManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so if several managers exist, the last one to wake is the one other code
        /// reaches.
        /// </summary>
        public static BossManager instance;

        [SerializeField] private TerrainNoiseGen terrainNoiseGen;
        [SerializeField] private Questra questra;
        [SerializeField] private GameObject BossCanvas;
        [SerializeField] private Image BossHealthBar;
        [SerializeField] private TextMeshProUGUI BossName;
        [SerializeField] private Transform guidingLightTransform;
        [SerializeField] private Transform Player;
        public GameObject BossPrefab;
        /// <summary>
        /// The live boss object; it is parented under this manager so ClearBoss's child sweep also
        /// catches it.
        /// </summary>
        public GameObject BossRef;
        public BossData currentBossData;
        /// <summary>
        /// Latches true when the player enters the room, so the battle setup in Update runs once
        /// per boss; GenerateBossData clears it for the next boss.
        /// </summary>
        public bool battleBegun;
        /// <summary>
        /// Count of bosses killed this run; 7 is the cap checked in Update and OnBossDefeat.
        /// </summary>
        public int bossDefeated;

        private readonly string API_KEY_CHATGPT40 = "YOUR_OPENAI_API_KEY";


        /// <summary>
        /// The JSON keys requested here are spelled exactly like BossData's public fields, which
        /// lets JsonConvert fill them by name with no attribute mapping.
        /// </summary>
        private readonly string BossGenerationPrompt =

            "Generate a JSON structure for a video game boss with the following attributes:\r\n\r\n" +

            "Name: The boss should have an epic and unique name. Do not reuse or repeat words like eclipse or wyrm. Try to draw inspiration from other games for enemy names. DO NOT repeat names.\r\n" +

            "Multipliers:\r\n" +
            "Include a health_multiplier (float), a damage_multiplier (float), a speed_multiplier (float), and a damage_negation_multiplier (float).\r\n" +
            "All values must be positive, the sum of these four multipliers must equal 6, and the damage_negation_multiplier must be greater than 1.\r\n" +

            "Color Palette:\r\n" +
            "Provide a list of 5 hex code color values.\r\n" +
            "The colors should align with the theme of the boss's name.\r\n" +

            "The output must be formatted as a JSON object in the following structure:\r\n\r\n" +

            "json\r\n" +
            "Copy code\r\n" +
            "{\r\n" +
            "  \"name\": \"<boss_name>\",\r\n" +
            "  \"health_multiplier\": <health_multiplier_value>,\r\n" +
            "  \"damage_multiplier\": <damage_multiplier_value>,\r\n" +
            "  \"speed_multiplier\": <speed_multiplier_value>,\r\n" +
            "  \"damage_negation_multiplier\": <damage_negation_value_greater_than_1>,\r\n" +
            "  \"colors\": [\"<color_1>\", \"<color_2>\", \"<color_3>\", \"<color_4>\", \"<color_5>\"]\r\n" +
            "}" +
            ". Do not include any other characters or the word json in the output. Only output the json format specified.";


        /// <summary>
        /// Static, so listeners survive on the class itself rather than on any one manager
        /// instance.
        /// </summary>
        public static UnityEvent AllBossesDefeated = new UnityEvent();
        /// <summary>
        /// Subscribing and unsubscribing are paired here so a disabled manager ignores enemy
        /// deaths.
        /// </summary>
        private void OnEnable()
        {
            EnemyEntity.OnEnemyDeath.AddListener(DefeatedBoss);
        }
        private void OnDisable()
        {
            EnemyEntity.OnEnemyDeath.RemoveListener(DefeatedBoss);
        }

        private void Awake()
        {
            instance = this;
        }

        // Start is called before the first frame update
        private void Start()
        {
            // Clearing first removes any leftover boss or children before the new request is made.
            ClearBoss();
            GenerateBossData();
            guidingLightTransform.gameObject.SetActive(false);
            BossCanvas.SetActive(false);
            BossHealthBar.fillAmount = 1;
        }

        // Update is called once per frame
        private void Update()
        {
            // Nothing to manage before the first reply arrives, or after all seven bosses are
            // cleared, when both are null.
            if(currentBossData == null && BossRef == null)
            {
                return;
            }
            // During a quest the boss is hidden and the guide is turned off; the return also skips
            // the battle trigger and health-bar update.
            if(QuestManager.questState == QuestState.Ongoing)
            {
                if (BossRef != null)
                {
                    BossRef.SetActive(false);
                }
                guidingLightTransform.gameObject.SetActive(false);
                return;
            }
            if(bossDefeated < 7 && !battleBegun)
            {
                guidingLightTransform.gameObject.SetActive(true);
            }
            if (BossRef != null)
            {
                BossRef.SetActive(true);
            }
            
            // roomPosition is a 2D point whose y is the world z; the terrain height at that point
            // becomes the world y.
            Vector3 BossRoomPos = new Vector3(terrainNoiseGen.roomPosition.x, terrainNoiseGen.terrainData.GetHeight((int)terrainNoiseGen.roomPosition.x, (int)terrainNoiseGen.roomPosition.y), terrainNoiseGen.roomPosition.y);
            // The distance is measured in 3D, so the player's height relative to the terrain
            // sample also counts toward the roomSize threshold.
            if (Vector3.Distance(Player.position, BossRoomPos) < terrainNoiseGen.roomSize && !battleBegun)
            {
                //start battle
                battleBegun = true;
                terrainNoiseGen.CreateBossRoom();
                guidingLightTransform.gameObject.SetActive(false);
                BossCanvas.SetActive(true);
                // currentBossData is assumed set here, because a battle can only start after
                // GenerateBossData has spawned a boss and filled the data.
                BossName.text = currentBossData.name;
            }
            if (BossRef != null)
            {
                // The bar shows current health as a fraction of max health, read fresh every
                // frame.
                BossHealthBar.fillAmount = BossRef.GetComponent<EnemyEntity>().currentHealth / BossRef.GetComponent<EnemyEntity>()._maxHealth;
            }

            if (guidingLightTransform.gameObject.activeSelf)
            {//rotate towards boss
                Vector3 BossRoomPosUp = new Vector3(terrainNoiseGen.roomPosition.x, terrainNoiseGen.terrainData.GetHeight((int)terrainNoiseGen.roomPosition.x, (int)terrainNoiseGen.roomPosition.y) + 15, terrainNoiseGen.roomPosition.y);
                Vector3 lookDir = BossRoomPosUp - Player.transform.position;
                // Flattening the direction keeps the light turning only around the vertical axis.
                lookDir.y = 0;
                // Atan2(x, z) measures the heading from +z toward +x. For example, a target
                // straight along +x gives 90 degrees, and one along -z gives 180.
                float angle = Mathf.Atan2(lookDir.x, lookDir.z) * Mathf.Rad2Deg;
                guidingLightTransform.rotation = Quaternion.Euler(0, angle, 0);
            }
        }
        private void OnApplicationQuit()
        {
            if (BossRef != null)
            {
                // DestroyImmediate is used because delayed Destroy calls may not complete while
                // the application is shutting down.
                DestroyImmediate(BossRef);
                BossRef = null;
            }
        }

        /// <summary>
        /// Async void, so callers such as Start and OnBossDefeat continue without waiting;
        /// everything after the await runs only once the reply comes back.
        /// </summary>
        public async void GenerateBossData()
        {


            var api = new OpenAIApi(API_KEY_CHATGPT40);
            var request = new CreateChatCompletionRequest
            {
                Model = "gpt-4o-mini-2024-07-18",
                Messages = new List<ChatMessage>
                {
                new ChatMessage
                {
                    Role = "system",  // "system" role provides context as a system message
                    Content = BossGenerationPrompt
                }
                }
            };

            var completionResponse = await api.CreateChatCompletion(request);


            // Only the first choice is used, and its text must be bare JSON for the deserialize
            // below to work.
            var response = completionResponse.Choices[0].Message;
            var data = JsonConvert.DeserializeObject<BossData>(response.Content);

            // Converts the hex strings into Color values before the data is shared with the boss
            // entity.
            data.SetColorData();
            currentBossData = data;

            //now that you have data spawn in the boss
            terrainNoiseGen.CalculateBossRoomPosition(0, 0);
            // The spawn point is the same room point as in Update, raised 15 units so the prefab
            // starts above the ground.
            Vector3 BossRoomPosUp = new Vector3(terrainNoiseGen.roomPosition.x, terrainNoiseGen.terrainData.GetHeight((int)terrainNoiseGen.roomPosition.x, (int)terrainNoiseGen.roomPosition.y) + 15, terrainNoiseGen.roomPosition.y);
            BossRef = Instantiate(BossPrefab, BossRoomPosUp, Quaternion.identity);
            BossRef.GetComponent<EnemyEntity>().SetQuestEnemy((int)EnemyTypes.Boss);
            BossRef.GetComponent<EnemyEntity>().SetHealthMultiplier(data.health_multiplier);
            BossRef.GetComponent<EnemyEntity>().SetDamageMultiplier(data.damage_multiplier);
            BossRef.GetComponent<EnemyEntity>().SetMoveSpeedMultiplier(data.speed_multiplier);
            BossRef.GetComponent<EnemyEntity>().SetDamageNegationMultiplier(data.damage_negation_multiplier);
            // Set after the multipliers, so the boss starts at whatever max health they leave.
            BossRef.GetComponent<EnemyEntity>().currentHealth = BossRef.GetComponent<EnemyEntity>()._maxHealth;
            BossRef.GetComponent<EnemyEntity>().FX.material = BossRef.GetComponent<EnemyEntity>().ColorSwap;
            BossRef.GetComponent<EnemyEntity>().bossData = currentBossData;
            var bossTint = BossRef.GetComponent<EnemyEntity>().FX.color;
            // Full red with green and blue at 0.35 tints the boss reddish; alpha is kept from the
            // existing color.
            bossTint.r = 1;
            bossTint.g = 0.35f;
            bossTint.b = 0.35f;
            BossRef.GetComponent<EnemyEntity>().FX.color = bossTint;
            BossRef.transform.parent = this.transform;
            // A fresh boss needs a fresh trigger, so the room check in Update can start its
            // battle.
            battleBegun = false;
            guidingLightTransform.gameObject.SetActive(true);
        }
        public void DefeatedBoss(int enemyType)
        {
            // OnEnemyDeath fires for every enemy, so non-boss deaths are filtered out by their
            // type code.
            if(enemyType != (int)EnemyTypes.Boss)
            {
                return;
            }
            BossCanvas.SetActive(false);
            StartCoroutine(OnBossDefeat());
        }

        private IEnumerator OnBossDefeat()
        {
            // The two-second pause leaves the dead boss in the scene briefly before it is
            // destroyed.
            yield return new WaitForSeconds(2);
            questra.BossDefeated();
            Destroy(BossRef.gameObject);
            BossRef = null;
            bossDefeated++;
            // Called after every kill, including the last one.
            terrainNoiseGen.GetTime();
            // Seven bosses make a full run; after the seventh no new boss is requested, the
            // all-defeated event fires and the battle ends with nothing left to track.
            if(bossDefeated < 7)
            {
                GenerateBossData();
            }
            else
            {
                AllBossesDefeated?.Invoke();
                guidingLightTransform.gameObject.SetActive(false);
                battleBegun = false;
                currentBossData = null;
            }
        }

        public void ClearBoss()
        {

            currentBossData = null;
            if (BossRef != null)
            {
                DestroyImmediate(BossRef.gameObject);
                BossRef = null;
            }
            BossCanvas.SetActive(false);
            // The loop walks backwards because DestroyImmediate removes each child at once, which
            // would shift the indices of the children after it.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
            }
        }
    }


    /// <summary>
    /// Serializable so Unity can show and save it in the inspector. JsonConvert fills the fields by
    /// their names.
    /// </summary>
    [System.Serializable]
    public class BossData
    {
        public string name = "";
        /// <summary>
        /// Hex strings exactly as the model returned them, such as "#FF0000".
        /// </summary>
        public List<string> colors = new List<string>();
        public List<Color> colorsData = new List<Color>();
        public float health_multiplier;
        public float damage_multiplier;
        public float speed_multiplier;
        public float damage_negation_multiplier;

        /// <summary>
        /// Appends to colorsData without clearing it, so a second call on the same object doubles
        /// the list.
        /// </summary>
        public void SetColorData()
        {
            foreach(var colors in colors)
            {
                Color color;
                ColorUtility.TryParseHtmlString(colors, out color);
                colorsData.Add(color);
            }
        }
    }
}
