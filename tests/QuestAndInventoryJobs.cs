using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CALBERIA.Evaluation;
using CALBERIA.Example;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace CALBERIA.Tests
{
    /// <summary>
    /// One test per job: quests, bosses, inventory, overlays, music and sounds, Questra, the evaluation tool.
    /// </summary>
    public class QuestAndInventoryJobs
    {
        /// <summary>
        /// Indexed by a quest's NumItems, so a sentence may give its count either as digits or as a
        /// word. A count above ten would run past the end of the array.
        /// </summary>
        private static readonly string[] Numbers = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten" };
        /// <summary>
        /// Indexed by a MapType value, so the order must follow those values: barren, grass, sand,
        /// snow.
        /// </summary>
        private static readonly string[] Lands = { "LandBarren", "LandGrass", "LandSand", "LandSnow" };

        /// <summary>
        /// Gives the live list the QuestManager holds, not a copy, so its Count changes as enemies
        /// spawn and are cleared.
        /// </summary>
        internal static List<GameObject> QuestEnemies => Play.Field<List<GameObject>>(QuestManager.instance, "EnemyEntities");

        internal static List<InventorySlot> Slots => InventoryManager.instance.inventorySlots;

        /// <summary>
        /// The biome the stand-in server's place names stand for.
        /// </summary>
        internal static int Biome(string location)
        {
            // The checks run in order: barren, then grass, then desert. Any name without one of
            // these words counts as snow, so "snowlands" gives MapType.snow.
            return location.Contains("barren") ? MapType.barren : location.Contains("grass") ? MapType.grassland : location.Contains("desert") ? MapType.sand : MapType.snow;
        }

        internal static void Kill(EnemyEntity enemy)
        {
            // A rolling enemy takes no damage, so hit it until it is dead.
            Play.Until(() =>
            {
                // Each try hits at the enemy's own position. Play.Until keeps calling this check
                // until health reaches zero or below.
                enemy.TakeDamage(1e9f, enemy.transform.position);
                return enemy.currentHealth <= 0;
            });
        }

        /// <summary>
        /// One D-pad press: held for a frame, then released for a frame.
        /// </summary>
        internal static void Dpad(string axis, int value, int times = 1)
        {
            // Each press takes two frames, so times = 2 moves time on by four. The release between
            // presses makes each one a new press rather than one held axis.
            for (int i = 0; i < times; i++)
            {
                Input.SetAxis(axis, value);
                Engine.Step();
                Input.ReleaseAll();
                Engine.Step();
            }
        }

        internal static void PutPlayer(float x, float z)
        {
            // Height is read at the coordinates cut down to whole numbers, then lifted by 1, so
            // the player starts just above the ground. For example, (300.7, 300.2) reads the cell
            // at (300, 300).
            Play.Find<Entity>().transform.position = new Vector3(x, TerrainNoiseGen.instance.terrainData.GetHeight((int)x, (int)z) + 1f, z);
        }

        /// <summary>
        /// The sounds started since the last screen, with the keys pressed for a frame and the frames after.
        /// </summary>
        private static string Heard(int frames, params KeyCode[] keys)
        {
            // Even Heard(0) runs the one frame in which the keys are held. If no sound line is
            // found, the result is the empty string, so the Assert.Contains on it fails rather
            // than throws.
            Play.Frames(1, keys);
            Engine.RunFrames(frames);
            return TextScreen.Render().Split('\n').FirstOrDefault(line => line.StartsWith("sound ")) ?? "";
        }

        [Fact]
        public void QuestSpawnsEnemiesInItsBiomeAndCompletesAfterNKills()
        {
            Play.NewGame();
            bool completed = false;
            QuestManager.OnQuestCompleted.AddListener(() => completed = true);

            QuestManager.StartQuest(new QuestData { QuestAim = "Collect 3 Frost Shards", ItemName = "Frost Shards", ItemDescription = "Cold shards", NumItems = 3, Location = "snowlands" });

            // This quest asks for 3 items, yet the test expects 5 enemies to spawn.
            Assert.Equal(5, QuestEnemies.Count);
            foreach (GameObject enemy in QuestEnemies)
            {
                Vector3 p = enemy.transform.position;
                Assert.Equal(MapType.snow, TerrainNoiseGen.instance.GetMapType(p));
                // Each enemy must stand in the quest's biome and about 10 units above the terrain
                // beneath it.
                Assert.InRange(p.y - TerrainNoiseGen.instance.terrainData.GetHeight((int)p.x, (int)p.z), 9.9f, 10.1f);
            }
            // The pointer image's arrow is drawn at 45 degrees; turned, it points along (x, z) to the nearest enemy.
            Engine.Step();
            Vector3 player = Play.Find<Entity>().transform.position;
            Vector3 nearest = QuestEnemies.Select(e => e.transform.position).OrderBy(p => Vector3.Distance(p, player)).First() - player;
            // The pointer's rotation turns the drawn arrow direction (1, 1, 0). The enemy's (x, z)
            // offset is set into the screen's x and y to compare with it. A dot product above 0.99
            // allows about 8 degrees of error.
            Vector3 pointing = Play.Field<Transform>(QuestManager.instance, "closestQuestEnemyPointer").rotation * new Vector3(1, 1, 0).normalized;
            Assert.True(Vector3.Dot(pointing, new Vector3(nearest.x, nearest.z, 0).normalized) > 0.99f);
            Assert.Contains("image QuestPointer: fill 1.00, alpha 1.00", TextScreen.Render());

            // A killed quest enemy and a reported quest kill each bring a quest item.
            Kill(QuestEnemies[0].GetComponent<EnemyEntity>());
            // A reported death with argument 1 also counts as a quest kill. Together with the real
            // kill above, that makes 2 shards.
            EnemyEntity.OnEnemyDeath.Invoke(1);
            Assert.Equal(2, Slots.Count(s => s.inventoryItem is QuestItem item && item.itemName == "Frost Shards"));
            EnemyEntity.OnEnemyDeath.Invoke(1);
            // Taken at the third and last item. The check below expects completion about 2 seconds
            // after this time.
            float lastKill = Time.time;
            // Still Ongoing after 100 frames: completion is delayed and does not happen at the
            // third kill.
            Engine.RunFrames(100);
            Assert.Equal(QuestState.Ongoing, QuestManager.questState);
            Assert.Equal(3, Slots.Count(s => s.inventoryItem is QuestItem));

            Play.Until(() => QuestManager.questState == QuestState.Completed);
            Assert.InRange(Time.time - lastKill, 1.99f, 2.1f);
            Assert.True(completed);
            // Completion takes the quest items back and removes the enemies still standing.
            Assert.DoesNotContain(Slots, s => s.inventoryItem is QuestItem);
            Assert.Empty(QuestEnemies);
        }

        [Fact]
        public void BossStandsInItsRoomFightsThereAndSevenEndTheRun()
        {
            Play.NewGame();
            BossManager bosses = BossManager.instance;
            EnemyEntity boss = bosses.BossRef.GetComponent<EnemyEntity>();
            BossData data = bosses.currentBossData;
            Assert.Equal(data.health_multiplier, boss.healthMultiplier);
            Assert.Equal(data.damage_negation_multiplier, boss.damageNegationMultiplier);
            // The four multipliers add up to 6, to two decimal places. Negation alone above 1
            // shows this boss resists damage.
            Assert.Equal(6f, boss.healthMultiplier + boss.damageMultiplier + boss.moveSpeedMultiplier + boss.damageNegationMultiplier, 2);
            Assert.True(boss.damageNegationMultiplier > 1f);
            Assert.Equal(boss.healthMultiplier * EnemyEntity.MAX_HEALTH, boss.currentHealth);
            Assert.Equal(5, boss.bossData.colorsData.Count);
            Vector2 room = TerrainNoiseGen.instance.roomPosition;
            // The boss stands exactly at the room position on the ground plane.
            Assert.Equal(room, new Vector2(boss.transform.position.x, boss.transform.position.z));
            Engine.Step();
            Assert.Contains("sprite Player/GuidingLight", TextScreen.Render());

            // Placing the player at the room centre and running one frame is enough to start the
            // battle and show its name and a full health bar.
            PutPlayer(room.x, room.y);
            Engine.Step();
            string screen = TextScreen.Render();
            Assert.True(bosses.battleBegun);
            Assert.Contains("text  BossName: " + data.name, screen);
            Assert.Contains("image BossHealthBar: fill 1.00", screen);
            TerrainData terrain = TerrainNoiseGen.instance.terrainData;
            float centre = terrain.GetHeight((int)room.x, (int)room.y);
            // Samples 7 points along the diagonal from (-15, +15) to (+15, -15) around the centre.
            // All of them must match the centre height, so the room floor is flat.
            for (int dx = -15; dx <= 15; dx += 5)
                Assert.Equal(centre, terrain.GetHeight((int)room.x + dx, (int)room.y - dx), 3);
            Transform light = Play.Field<Transform>(bosses, "guidingLightTransform");
            // The guiding light stays hidden for every one of 60 frames while the battle runs.
            for (int frame = 0; frame < 60; frame++)
            {
                Engine.Step();
                Assert.False(light.gameObject.activeSelf);
            }

            int allDefeated = 0;
            BossManager.AllBossesDefeated.AddListener(() => allDefeated++);
            // Defeats all seven bosses in turn. Every loop except the seventh waits for the next
            // boss to appear and for a new quest to start.
            for (int defeated = 1; defeated <= 7; defeated++)
            {
                // Questra's quest hides the boss; it is cleared as a finished quest would be.
                QuestManager.instance.ClearQuests();
                Engine.Step();
                GameObject before = bosses.BossRef;
                QuestData questBefore = QuestManager.currentQuestData;
                Kill(bosses.BossRef.GetComponent<EnemyEntity>());
                Play.Until(() => bosses.bossDefeated == defeated && (defeated == 7 || bosses.BossRef != null));
                Play.Until(() => QuestManager.currentQuestData != questBefore && QuestManager.questState == QuestState.Ongoing);
                // Uses == rather than Assert.Null because a destroyed engine object equals null
                // only through the engine's overloaded operator.
                Assert.True(before == null);
                // The all-defeated event fires only with the seventh kill, never before it.
                Assert.Equal(defeated == 7 ? 1 : 0, allDefeated);
            }
            // After 180 more frames no eighth boss has appeared and the event has still fired only
            // once.
            Engine.RunFrames(180);
            Assert.Null(bosses.BossRef);
            Assert.Equal(1, allDefeated);
        }

        [Fact]
        public void InventoryOpensShowsSwapsAndDiscards()
        {
            Play.NewGame();
            InventoryManager inventory = InventoryManager.instance;
            int updates = 0;
            InventoryManager.talismansUpdated.AddListener(() => updates++);
            inventory.AddQuestItem("Frost Shards", "Shards of ice");
            // The talisman has one effect, health_base Addition "1". With it in the active row,
            // max health below reads 200 instead of 100.
            TalismanData data = JsonUtility.FromJson<TalismanData>("{\"name\":\"Ember Crown\",\"difficulty\":2,\"effects\":{\"health_base\":{\"operation\":\"Addition\",\"value\":\"1\"}}}");
            inventory.AddTalisman("Ember Crown", "A reward", data, new TalismanColor());
            Assert.IsType<QuestItem>(Slots[0].inventoryItem);
            Assert.IsType<TalismanItem>(Slots[1].inventoryItem);

            // JoystickButton4 opens and closes the inventory; the highlight shows only while it is
            // open.
            Play.Press(KeyCode.JoystickButton4);
            Assert.True(WorldInfo.inUI);
            Assert.Contains("image Highlight", TextScreen.Render());

            // The cursor starts in the middle slot 9: up a row to 3, then left to the talisman in 1.
            Dpad("DPADVertical", -1);
            Dpad("DPADHorizontal", -1, 2);
            string screen = TextScreen.Render();
            Assert.Contains("text  ItemName: Name: Ember Crown", screen);
            Assert.Contains("text  ItemEffects: Effects:  Base Health +1", screen);

            // The quest item in 0 can't be picked; the talisman in 1 moves to 13, in the active row.
            Dpad("DPADHorizontal", -1);
            Play.Press(KeyCode.JoystickButton5);
            Dpad("DPADHorizontal", 1);
            Play.Press(KeyCode.JoystickButton5);
            // Moving from 9 up one row to 3 shows that rows are six slots wide. So two rows down
            // from 1 is 1 + 6 + 6 = 13.
            Dpad("DPADVertical", 1, 2);
            Play.Press(KeyCode.JoystickButton5);
            Assert.IsType<QuestItem>(Slots[0].inventoryItem);
            Assert.Null(Slots[1].inventoryItem);
            Assert.IsType<TalismanItem>(Slots[13].inventoryItem);
            Assert.Equal(200f, Play.Stats.maxHealth);

            updates = 0;
            // JoystickButton3 throws away the item under the cursor in slot 13. The talisman
            // update fires exactly once and max health drops back to 100.
            Play.Press(KeyCode.JoystickButton3);
            Assert.Null(Slots[13].inventoryItem);
            Assert.Equal(1, updates);
            Assert.Equal(100f, Play.Stats.maxHealth);

            Play.Press(KeyCode.JoystickButton4);
            Assert.False(WorldInfo.inUI);
            Assert.DoesNotContain("image Highlight", TextScreen.Render());

            inventory.AddTalisman("Ember Crown", "A reward", data, new TalismanColor());
            // Each remove call clears only its own kind of item: quest items first, then
            // talismans.
            inventory.RemoveQuestItems();
            Assert.DoesNotContain(Slots, s => s.inventoryItem is QuestItem);
            Assert.Contains(Slots, s => s.inventoryItem is TalismanItem);
            inventory.RemoveTalismanItems();
            Assert.All(Slots, s => Assert.Null(s.inventoryItem));
        }

        [Fact]
        public void OverlaysShowWhileTheirButtonsAreHeld()
        {
            Play.NewGame();
            // The stats overlay shows only while JoystickButton10 is held and is gone within two
            // frames of release.
            Input.SetKey(KeyCode.JoystickButton10, true);
            Engine.RunFrames(3);
            Assert.Contains("text  Stats: HEALTH : 100 / 100", TextScreen.Render());
            Input.ReleaseAll();
            Engine.RunFrames(2);
            Assert.DoesNotContain("HEALTH :", TextScreen.Render());

            Input.SetKey(KeyCode.JoystickButton11, true);
            Engine.RunFrames(2);
            // While JoystickButton11 is held, holding the D-pad up for 10 frames sets the volume
            // shown to 80%. It also sets both the music and the effects AudioSource to 0.8.
            Input.SetAxis("DPADVertical", 1);
            Engine.RunFrames(10);
            string screen = TextScreen.Render();
            Assert.Contains("text  ControlsHelp: CONTROLS", screen);
            Assert.Contains("text  Volume: Volume : 80%", screen);
            Assert.Equal(0.8f, Play.Find<BGMManager>().GetComponent<AudioSource>().volume, 3);
            Assert.Equal(0.8f, Play.Find<SFXManager>().GetComponent<AudioSource>().volume, 3);
            Input.ReleaseAll();
            Engine.RunFrames(2);
            Assert.DoesNotContain("Volume", TextScreen.Render());

            // JoystickButton0 toggles the FPS label; the first press shows it and the second hides
            // it.
            Play.Press(KeyCode.JoystickButton0);
            Assert.Contains("label FPS : 60.00", TextScreen.Render());
            Play.Press(KeyCode.JoystickButton0);
            Assert.DoesNotContain("label FPS", TextScreen.Render());
        }

        [Fact]
        public void MusicAndSoundsFollowThePlay()
        {
            // The screen keeps the sounds of the last game until it is shown.
            TextScreen.Render();
            Play.NewGame();
            Assert.Contains("AmbientTrack", Heard(0));

            // The fight comes first, so that no later spot starts it by chance.
            Vector2 room = TerrainNoiseGen.instance.roomPosition;
            PutPlayer(room.x, room.y);
            // Heard(1) gives the one extra frame needed to enter the room before the boss track is
            // heard.
            Assert.Contains("BossTrack", Heard(1));
            Kill(BossManager.instance.BossRef.GetComponent<EnemyEntity>());
            Assert.Contains("BossKill", Heard(0));
            // The Questra sound comes within the 126 frames after the boss kill, and quest enemies
            // follow.
            Assert.Contains("QuestraManifesting", Heard(125));
            Play.Until(() => QuestEnemies.Count > 0);
            Kill(QuestEnemies[0].GetComponent<EnemyEntity>());
            Assert.Contains("EnemyKill", Heard(0));

            // Snow lies at x and z above 256, sand at x below 256 and z above.
            PutPlayer(300f, 300f);
            // The 60 frames let the player settle on the new ground. Render then clears the sounds
            // heard so far, so that only the landing is checked.
            Engine.RunFrames(60);
            TextScreen.Render();
            // JoystickButton1 jumps. The land sound of the biome underfoot, snow here, is heard
            // within the 121 frames after the jump.
            Assert.Contains(Lands[MapType.snow], Heard(120, KeyCode.JoystickButton1));
            Assert.Contains("PlayerAttack", Heard(0, KeyCode.JoystickButton7));
            Play.Find<Entity>().TakeDamage(1f, Vector3.zero);
            Assert.Contains("PlayerDamage", Heard(0));
            PutPlayer(200f, 300f);
            Engine.RunFrames(60);
            TextScreen.Render();
            Input.SetAxis("Horizontal", 1);
            // The roll on JoystickButton6 needs a held direction and plays the sand land sound in
            // the same frame.
            Assert.Contains(Lands[MapType.sand], Heard(0, KeyCode.JoystickButton6));
        }

        /// <summary>
        /// Waits until Questra has spoken; her quest is a new one, ongoing, with its enemies in its biome.
        /// </summary>
        private static QuestData QuestGiven(QuestData before)
        {
            // Waits until Questra's talk has ended, which is when her quest has been given.
            Play.Until(() => !Questra.interactingWithQuestra);
            QuestData quest = QuestManager.currentQuestData;
            Assert.NotSame(before, quest);
            Assert.Equal(QuestState.Ongoing, QuestManager.questState);
            Assert.NotEmpty(QuestEnemies);
            Assert.All(QuestEnemies, e => Assert.Equal(Biome(quest.Location), TerrainNoiseGen.instance.GetMapType(e.transform.position)));
            return quest;
        }

        [Fact]
        public void QuestraGivesQuestsBlocksTheInventoryAndRewards()
        {
            Play.NewGame();
            Questra.instance.BossDefeated();
            Assert.True(Questra.interactingWithQuestra);
            // The inventory button does nothing while Questra is talking.
            Play.Press(KeyCode.JoystickButton4);
            Assert.False(InventoryManager.inventoryActive);
            QuestData first = QuestGiven(null);
            // A first respawn gives a second quest that is different from the first.
            Questra.instance.PlayerRespawnedFirstTime();
            QuestData quest = QuestGiven(first);

            // Reporting NumItems kills completes the quest. Its talisman reward is described as
            // "Reward for " followed by the quest aim.
            for (int kill = 0; kill < quest.NumItems; kill++)
                EnemyEntity.OnEnemyDeath.Invoke(1);
            Play.Until(() => Slots.Any(s => s.inventoryItem is TalismanItem));
            Assert.Equal("Reward for " + quest.QuestAim, Slots.First(s => s.inventoryItem is TalismanItem).inventoryItem.itemDescription);
            Play.Until(() => QuestManager.questState == QuestState.NoQuest);
        }

        [Fact]
        public void EvaluationWritesQuestRunsClassifiesWordsAndRecords()
        {
            string entries = Path.Combine(Play.DataPath, "QuestEntries_2811.txt");
            string wav = Path.Combine(Play.DataPath, "Assets/PlayerAudio/EvalPlayerAudio.wav");
            // The entries file name is fixed, so the old file is removed first. The test then
            // reads only entries written by this run.
            File.Delete(entries);
            if (File.Exists(wav))
                File.Delete(wav);
            Play.NewGame(false);
            QuestCoherenceEvaluation evaluation = Play.Find<QuestCoherenceEvaluation>();

            // The quest sentences are only logged, so the log is read for them.
            StringWriter log = new StringWriter();
            TextWriter console = System.Console.Out;
            // Console output is swapped out only until the two runs end. The finally puts it back
            // even when the wait fails, so later output does not go into this log.
            System.Console.SetOut(log);
            try
            {
                Assert.Null(Commands.Run("call QuestCoherenceEvaluation.Generate 2"));
                Play.Until(() => evaluation.i == 2 && !evaluation.inProgress);
            }
            finally
            {
                System.Console.SetOut(console);
            }
            List<string> lines = log.ToString().Split('\n').ToList();
            // Every "Quests :" line is followed by four quest sentences. Two runs give 2 × 4 = 8,
            // matched one to one with the 8 entries in the file.
            List<string> sentences = lines.SelectMany((line, k) => line.Trim() == "Quests :" ? lines.Skip(k + 1).Take(4) : new string[0]).ToList();
            // The file holds JSON objects written one after another. SupportMultipleContent lets
            // one reader go through all of them, each Read moving to the next object to
            // deserialize.
            JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(entries))) { SupportMultipleContent = true };
            List<QuestData> quests = new List<QuestData>();
            while (reader.Read())
                quests.Add(new JsonSerializer().Deserialize<QuestData>(reader));
            Assert.Equal(8, sentences.Count);
            Assert.Equal(8, quests.Count);
            for (int k = 0; k < 8; k++)
            {
                Assert.Contains(quests[k].Location, sentences[k]);
                // For NumItems 3 the pattern is \b(3|three)\b, so the count must appear as a whole
                // word.
                Assert.Matches("\\b(" + quests[k].NumItems + "|" + Numbers[quests[k].NumItems] + ")\\b", sentences[k]);
            }

            // Sets the num and inputString fields through the command line. This input is expected
            // to give a talisman of difficulty 5.
            Assert.Null(Commands.Run("set QuestCoherenceEvaluation {\"num\":1,\"inputString\":\"give me a very hard quest\"}"));
            Assert.Null(Commands.Run("call QuestCoherenceEvaluation.Generate 1"));
            Play.Until(() => evaluation.talismans.Count == 1 && !evaluation.inProgress);
            Assert.Equal(5, evaluation.talismans[0].difficulty);

            // Holding Space for 70 frames records the player's voice. When the recording has been
            // turned into words, inputString is empty again and the wav file exists.
            Input.SetKey(KeyCode.Space, true);
            Engine.RunFrames(70);
            Input.ReleaseAll();
            Play.Until(() => Play.Field<string>(evaluation, "inputString") == "");
            Assert.True(File.Exists(wav));

            // A reply in a code fence, to the words or to the talisman, is dropped and the batch goes on.
            foreach (string words in new[] { "should be classified", "create mystical talismans" })
            {
                HttpListener fence = Fence(words);
                try
                {
                    Assert.Null(Commands.Run("call QuestCoherenceEvaluation.Generate 1"));
                    Play.Until(() => evaluation.i == 1 && !evaluation.inProgress);
                    Assert.Single(evaluation.talismans);
                }
                finally
                {
                    fence.Close();
                    Environment.SetEnvironmentVariable("OPENAI_BASE_URL", Play.Server.BaseUrl + "/v1");
                }
            }
        }

        /// <summary>
        /// Points the game at a server that answers as the stand-in does, but wraps the reply to each prompt that
        /// holds the words in a code fence, as a model may.
        /// </summary>
        private static HttpListener Fence(string words)
        {
            HttpListener listener = new HttpListener();
            string url = "http://127.0.0.1:" + StandInServer.FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            // Serves requests in the background until the listener is closed, one request at a
            // time.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    JObject reply = JObject.Parse(StandInServer.Chat(body));
                    if (body.Contains(words))
                        reply["choices"][0]["message"]["content"] = "```json\n" + reply["choices"][0]["message"]["content"] + "\n```";
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString());
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            Environment.SetEnvironmentVariable("OPENAI_BASE_URL", url + "v1");
            return listener;
        }
    }
}
