using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CALBERIA.Example;
using Newtonsoft.Json;
using StandIn;
using UnityEngine;
using Xunit;

namespace CALBERIA.Tests
{
    /// <summary>
    /// Jobs 1-7 of the design, one test each, played through the example's scenes.
    /// </summary>
    public class WorldAndPlayerJobs
    {
        /// <summary>
        /// Indexed by GetMapType. Object and material names start with these words followed by Tree
        /// or Rock.
        /// </summary>
        private static readonly string[] Biomes = { "Barren", "Grass", "Sand", "Snow" };

        [Fact]
        public void MenuBlinksPlaysMusicAndStartsTheGame()
        {
            // Resets the engine and starts the scenes directly rather than through Play.NewGame,
            // so the menu scene is the one that runs.
            Engine.Reset();
            Scenes.Start();
            MenuManager menu = Play.Find<MenuManager>();
            AudioSource music = Play.Find<MenuBGMManager>().GetComponent<AudioSource>();
            Engine.RunFrames(5);
            float alpha = menu.PressText.color.a;
            Engine.RunFrames(20);

            // The alpha at frame 5 and at frame 25 must differ, which shows the prompt is
            // blinking.
            Assert.NotEqual(alpha, menu.PressText.color.a);
            Assert.True(music.isPlaying);
            Assert.StartsWith("MenuTrack", music.clip.name);

            // JoystickButton1 on the menu replaces the menu with the game scene, terrain and
            // player.
            Play.Press(KeyCode.JoystickButton1);
            Assert.Null(Play.Find<MenuManager>());
            Assert.NotNull(Play.Find<TerrainNoiseGen>());
            Assert.NotNull(Play.Find<Entity>());
        }

        [Fact]
        public void WorldGrowsFromTheTimeApiSeedWithBiomes()
        {
            Play.NewGame(false);
            // The seed is built from the month, the two-digit day and the year written together.
            // So 2030-07-14 gives HASH(7142030), and 2031-01-02 below gives HASH(1022031).
            Environment.SetEnvironmentVariable("STANDIN_DATE", "2030-07-14");
            Play.Until(() => TerrainNoiseGen.instance.FinalSnowPositions.Count > 0 && BossManager.instance.BossRef != null);
            TerrainNoiseGen world = TerrainNoiseGen.instance;
            Assert.Equal(TerrainNoiseGen.HASH(7142030), world.seed);

            // Samples 16 heights along a line from (0, 500) to (480, 50). A spread above 1 shows
            // the terrain is not flat.
            float[] heights = Enumerable.Range(0, 16).Select(i => world.terrainData.GetHeight(i * 32, 500 - i * 30)).ToArray();
            Assert.True(heights.Max() - heights.Min() > 1f);

            HashSet<string> kinds = new HashSet<string>();
            foreach (GameObject item in world.objects)
            {
                // For example, a tree standing on snow must be named starting with "SnowTree" and
                // use a material named exactly "SnowTree".
                string kind = Biomes[world.GetMapType(item.transform.position)] + (item.name.Contains("Tree") ? "Tree" : "Rock");
                Assert.StartsWith(kind, item.name);
                Assert.Equal(kind, item.GetComponent<MeshRenderer>().material.name);
                kinds.Add(kind);
            }
            // Four biomes times tree and rock gives 8 kinds, and every one of them must appear.
            Assert.Equal(8, kinds.Count);

            List<Vector3>[] spots = { world.FinalBarrenPositions, world.FinalGrassPositions, world.FinalSandPositions, world.FinalSnowPositions };
            // Expected movement speed and friction factors per biome, in the order barren, grass,
            // sand, snow.
            float[] speed = { 1f, 1f, 0.8f, 0.9f };
            float[] friction = { 0.9f, 0.85f, 0.8f, 0.95f };
            for (int biome = 0; biome < 4; biome++)
            {
                Assert.NotEmpty(spots[biome]);
                Assert.All(spots[biome], spot => Assert.Equal(biome, world.GetMapType(spot)));
                Assert.Equal(speed[biome], WorldInfo.instance.GetSurfaceFactor(spots[biome][0]));
                Assert.Equal(friction[biome], WorldInfo.instance.GetSurfaceFrictionFactor(spots[biome][0]));
            }

            Environment.SetEnvironmentVariable("STANDIN_DATE", "2030-07-15");
            ulong seed = world.seed;
            // GetTime asks the time service again. The new seed arrives later, so the test waits
            // for it to change.
            world.GetTime();
            Play.Until(() => world.seed != seed);
            Assert.Equal(TerrainNoiseGen.HASH(7152030), world.seed);

            // Points the request at a free port where nothing answers. The seed then falls back to
            // the fixed value checked below.
            Environment.SetEnvironmentVariable("WEB_REQUEST_HOST", "http://127.0.0.1:" + StandInServer.FreePort());
            seed = world.seed;
            world.GetTime();
            Play.Until(() => world.seed != seed);
            Assert.Equal(TerrainNoiseGen.HASH(576460752303423487), world.seed);
        }

        [Fact]
        public void PlayerMovesJumpsAttacksRollsAndBlinksWhenHurt()
        {
            Entity player = Landed();
            PlayerStatsSO stats = Play.Stats;
            Vector3 start = player.transform.position;
            Input.SetAxis("Horizontal", 1f);
            Play.Until(() => player.state == State.Moving && AnimatorState(player) == PlayerAnimationHolder.Run_Right);
            Engine.RunFrames(20);
            Input.ReleaseAll();
            Assert.True(Vector3.Distance(start, player.transform.position) > 1f);

            Play.Until(() => player.state == State.Idle && stats.currentStamina == 100f);
            float ground = player.transform.position.y;
            Play.Press(KeyCode.JoystickButton1);
            Assert.Equal(State.Jumping, player.state);
            // A jump costs 6 stamina: 100 falls to 94.
            Assert.Equal(94f, stats.currentStamina);
            Engine.RunFrames(10);
            Assert.True(player.transform.position.y > ground + 1f);
            Play.Until(() => player.grounded && player.state == State.Idle);
            Assert.InRange(player.transform.position.y, ground - 0.5f, ground + 0.5f);

            Play.Until(() => stats.currentStamina == 100f);
            Play.Press(KeyCode.JoystickButton7);
            Assert.Equal(State.Attacking, player.state);
            // An attack costs 12 stamina: 100 falls to 88.
            Assert.Equal(88f, stats.currentStamina);
            Assert.Contains(AnimatorState(player), new[] { PlayerAnimationHolder.Attack_Up, PlayerAnimationHolder.Attack_Up_Left,
                PlayerAnimationHolder.Attack_Down_Left, PlayerAnimationHolder.Attack_Down_Right });
            Play.Until(() => player.state == State.Idle);
            // An attack straight after the last one ends is refused: the state stays Idle and
            // stamina stays at 88. After 15 more frames the attack goes through, and 88 falls to
            // 76.
            Play.Press(KeyCode.JoystickButton7);
            Assert.Equal(State.Idle, player.state);
            Assert.Equal(88f, stats.currentStamina);
            Engine.RunFrames(15);
            Play.Press(KeyCode.JoystickButton7);
            Assert.Equal(State.Attacking, player.state);
            Assert.Equal(76f, stats.currentStamina);

            Play.Until(() => player.state == State.Idle);
            Input.SetAxis("Horizontal", 1f);
            Play.Press(KeyCode.JoystickButton6);
            Assert.Equal(State.Rolling, player.state);
            // A roll, which needs a held direction, costs 9 stamina: 76 falls to 67.
            Assert.Equal(67f, stats.currentStamina);

            Play.Until(() => player.state == State.Idle);
            SpriteRenderer look = Play.Field<SpriteRenderer>(player, "PlayerFX");
            player.TakeDamage(10f, player.transform.position + Vector3.right);
            Engine.Step();
            float alpha = look.color.a;
            Engine.Step();
            // After a hit, the sprite's alpha drops below 1 and changes from frame to frame. After
            // 100 frames it is back to 1 and the player is fully shown again.
            Assert.True(alpha < 1f);
            Assert.NotEqual(alpha, look.color.a);
            Assert.Equal(90f, stats.currentHealth);
            Engine.RunFrames(100);
            Assert.Equal(1f, look.color.a);
        }

        [Fact]
        public void StatsRefillShowOnTheHudFollowTalismansAndEndInDeath()
        {
            Entity player = Landed();
            PlayerStatsSO stats = Play.Stats;
            string screen = TextScreen.Render();
            // The trailing newline makes each check match the whole value, so "100" cannot also
            // match "1000".
            Assert.Contains("text  Health: 100\n", screen);
            Assert.Contains("text  MaxHealth: 100\n", screen);
            Assert.Contains("text  Stamina: 100\n", screen);
            Assert.Contains("text  MaxStamina: 100\n", screen);

            stats.currentStamina = 40f;
            Engine.RunFrames(60);
            // Stamina climbs from 40 to about 50 over 60 frames.
            Assert.InRange(stats.currentStamina, 49.9f, 50.1f);
            Assert.Contains("text  Stamina: " + (int)stats.currentStamina + "\n", TextScreen.Render());

            // Health 50 of 50 after the talisman: current values stay within lowered maxima, and a decimal point
            // reads the same where the culture writes a comma.
            InventoryManager inventory = InventoryManager.instance;
            inventory.AddTalisman("Ember", "test", Talisman(Effect("health_base", "multiplication", "0.5"),
                Effect("stamina_base", "subtraction", "0.25"), Effect("health_alter", "addition", "6")), new TalismanColor());
            // The talisman still does nothing because it lies in slot 0. Moving it to slot 12, in
            // the active row, brings its effects in.
            Assert.Equal(1f, stats.healthBaseMultiplier);
            inventory.inventorySlots[12].inventoryItem = inventory.inventorySlots[0].inventoryItem;
            inventory.inventorySlots[0].inventoryItem = null;
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // In de-DE the decimal separator is a comma, so the "0.5" and "0.25" in the
                // effects must still parse as written. The culture is always put back.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                InventoryManager.talismansUpdated.Invoke();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // Max health is 100 × 0.5 = 50 and max stamina is 100 × (1 − 0.25) = 75. Current
            // values are cut down to the new maxima.
            Assert.Equal(50f, stats.maxHealth);
            Assert.Equal(50f, stats.currentHealth);
            Assert.Equal(75f, stats.maxStamina);
            Assert.True(stats.currentStamina <= 75f);
            Engine.Step();
            Assert.Contains("text  MaxHealth: 50\n", TextScreen.Render());

            stats.currentHealth = 20f;
            Engine.RunFrames(60);
            // Health climbs from 20 to 26 over these 60 frames: the 6 of health_alter.
            Assert.InRange(stats.currentHealth, 25.9f, 26.1f);

            // A blow during an attack leaves the player dead once the attack ends.
            Play.Press(KeyCode.JoystickButton7);
            Assert.Equal(State.Attacking, player.state);
            // 100 damage against 50 health leaves the player at 0 and Dead once the attack has
            // ended.
            player.TakeDamage(100f, player.transform.position + Vector3.right);
            Engine.RunFrames(30);
            Assert.Equal(State.Dead, player.state);
            Assert.Equal(0f, stats.currentHealth);
            Assert.Contains("text  Health: 0\n", TextScreen.Render());
        }

        [Fact]
        public void DeathShowsYouDiedThenRespawnsIntoANewWorld()
        {
            Entity player = Landed();
            TerrainNoiseGen world = TerrainNoiseGen.instance;
            QuestManager.StartQuest(new QuestData { QuestAim = "Slay", ItemName = "Fang", NumItems = 2, Location = "snow" });
            List<GameObject> questEnemies = Play.Field<List<GameObject>>(QuestManager.instance, "EnemyEntities").ToList();
            GameObject boss = BossManager.instance.BossRef;
            InventoryManager.instance.AddQuestItem("Fang", "a fang");
            // Placing the talisman straight into slot 12 and firing the update doubles max health
            // to 200. The checks after respawn show it has been cleared.
            InventoryManager.instance.inventorySlots[12].inventoryItem = new TalismanItem { itemData = Talisman(Effect("health_base", "multiplication", "2")) };
            InventoryManager.talismansUpdated.Invoke();
            Assert.Equal(200f, Play.Stats.maxHealth);
            player.transform.position = new Vector3(300f, Ground(new Vector3(300f, 0f, 300f)) + 3f, 300f);
            Environment.SetEnvironmentVariable("STANDIN_DATE", "2031-01-02");

            player.Die();
            Play.Until(() => TextScreen.Render().Contains("text  YouDied: YOU DIED"));
            Play.Until(() => !TextScreen.Render().Contains("YOU DIED"));
            Play.Until(() => QuestManager.questState == QuestState.NoQuest);
            // Uses == rather than Assert.Null, because destroyed engine objects equal null only
            // through the engine's overloaded operator.
            Assert.All(questEnemies, enemy => Assert.True(enemy == null));
            Assert.True(boss == null);
            Assert.DoesNotContain(InventoryManager.instance.inventorySlots, slot => slot.inventoryItem != null);

            Play.Until(() => QuestManager.questState == QuestState.Ongoing && BossManager.instance.BossRef != null);
            Assert.Equal(TerrainNoiseGen.HASH(1022031), world.seed);
            Assert.Equal(1f, Play.Stats.healthBaseMultiplier);
            Assert.Equal(100f, Play.Stats.currentHealth);
            Assert.Equal(100f, Play.Stats.currentStamina);
            Assert.NotEqual(State.Dead, player.state);
            Vector3 position = player.transform.position;
            // The respawned player stands within 1 unit of (256, 256) on the ground plane.
            Assert.True(new Vector2(position.x - 256f, position.z - 256f).magnitude < 1f);
        }

        [Fact]
        public void EnemyChasesHitsOnceThroughNegationDiesAndBossWearsItsColours()
        {
            Entity player = Landed();
            Play.Until(() => Time.time > 2.5f);
            Play.Stats.damageNegationMultiplier = 2f;
            GameObject prefab = Play.Field<GameObject>(QuestManager.instance, "EnemyEntityPrefab");
            // Spawns an enemy 9 units to the side of the player and 2 above, which is far enough
            // that it first rolls in.
            EnemyEntity enemy = UnityEngine.Object.Instantiate(prefab, player.transform.position + new Vector3(9f, 2f, 0f), Quaternion.identity).GetComponent<EnemyEntity>();
            enemy.SetHealthMultiplier(0.016f);
            Play.Until(() => enemy.state == State.Rolling);
            Play.Until(() => Distance(enemy, player) < 7f);
            Play.Until(() => enemy.state == State.Idle && Distance(enemy, player) < 2f);

            // A dead player is missed, and the enemy is free to attack again.
            AttackFromNear(enemy, player);
            player.state = State.Dead;
            Play.Until(() => enemy.state != State.Attacking);
            Assert.False(enemy.begunAttackCoroutine);
            Assert.Equal(100f, Play.Stats.currentHealth);
            player.state = State.Idle;

            // A player who steps back into the roll band ends the pending blow, and the enemy rolls on.
            AttackFromNear(enemy, player);
            // Takes a point 10 units from the enemy, in level ground-plane direction toward the
            // player, and sets it at ground height plus 1.
            Vector3 away = enemy.transform.position + Vector3.ProjectOnPlane(player.transform.position - enemy.transform.position, Vector3.up).normalized * 10f;
            player.transform.position = new Vector3(away.x, Ground(away) + 1f, away.z);
            // For all 40 frames the enemy stays in Rolling; the pending blow is not landed.
            for (int frame = 0; frame < 40; frame++)
            {
                Engine.Step();
                Assert.Equal(State.Rolling, enemy.state);
            }

            // Full damage 30 from the enemy, divided once by the player's negation of 2.
            AttackFromNear(enemy, player);
            Play.Until(() => Play.Stats.currentHealth < 100f);
            // 100 − 30 / 2 = 85.
            Assert.Equal(85f, Play.Stats.currentHealth);

            // Two blows of 20 / 5 once the knockback has faded.
            List<int> deaths = new List<int>();
            // Collects the value passed with each enemy death. Exactly one death is expected,
            // carrying 0.
            EnemyEntity.OnEnemyDeath.AddListener(deaths.Add);
            Engine.RunFrames(90);
            Play.Until(() => enemy.state == State.Idle && player.state == State.Idle && Distance(enemy, player) < 2.2f);
            for (int i = 0; i < 2; i++)
            {
                Play.Press(KeyCode.JoystickButton7);
                Engine.RunFrames(40);
            }
            Assert.Equal(new[] { 0 }, deaths);
            Assert.Equal(State.Dead, enemy.state);
            // The dead enemy stays in the scene briefly and is destroyed within the next 30
            // frames.
            Assert.True(enemy != null);
            Engine.RunFrames(30);
            Assert.True(enemy == null);

            EnemyEntity boss = BossManager.instance.BossRef.GetComponent<EnemyEntity>();
            Assert.Equal(2, boss.EnemyType);
            Assert.Equal(5, boss.bossData.colors.Count);
            for (int i = 0; i < 5; i++)
            {
                // Each of the boss's five colour strings is parsed and must equal the matching
                // _toColor1 to _toColor5 on its material.
                ColorUtility.TryParseHtmlString(boss.bossData.colors[i], out Color colour);
                Assert.Equal(colour, boss.FX.material.GetColor("_toColor" + (i + 1)));
            }
        }

        [Fact]
        public void MovesAreCountedCounteredAndKeptAcrossGames()
        {
            string file = Path.Combine(Play.DataPath, "ProbabilityTesseract.txt");
            Entity player = Landed();
            GameObject prefab = Play.Field<GameObject>(QuestManager.instance, "EnemyEntityPrefab");
            // The enemy is put 13 units away, then lifted to 2 units above the ground there.
            Vector3 spot = player.transform.position + new Vector3(13f, 0f, 0f);
            spot.y = Ground(spot) + 2f;
            EnemyEntity enemy = UnityEngine.Object.Instantiate(prefab, spot, Quaternion.identity).GetComponent<EnemyEntity>();
            MoveRecorder recorder = enemy.GetComponentInChildren<MoveRecorder>();
            Engine.RunFrames(30);

            // Health 70 and stamina 50 - 12 fall in bands 3 and 1.
            Play.Stats.currentHealth = 70f;
            Play.Stats.currentStamina = 50f;
            Play.Press(KeyCode.JoystickButton7);
            // Reads the first time window, health band 3 and stamina band 1, which must hold a
            // recorded move that decodes to Attacking.
            ProbabilityMap cell = ProbabilityHolder.playerTesseract.GetProbabilityTesseractAtTimeIndex(0).probabilityMatrix[3, 1];
            Assert.Contains(cell.movesData.Values.SelectMany(to => to.Item1.Keys), to => MoveRecording.DecodeInfo(to, true).State == State.Attacking);
            Assert.False(enemy.useProbabiltyMapForDecisions);

            // An odd window: a player back at rest, who attacked from rest, is expected to attack again and is met
            // with a roll away; stamina 30 keeps band 1.
            Play.Until(() => player.state == State.Idle);
            Play.Stats.currentStamina = 30f;
            recorder.dataCollectionTime = 30f;
            Engine.Step();
            // With dataCollectionTime at 30 the enemy uses the map: it rolls, and its direction is
            // −1. At 60 it stops using the map.
            Assert.True(enemy.useProbabiltyMapForDecisions);
            Assert.Equal(State.Rolling, enemy.probabilityState);
            Assert.Equal(-1f, enemy.probabilityDirection);
            recorder.dataCollectionTime = 60f;
            Engine.Step();
            Assert.False(enemy.useProbabiltyMapForDecisions);

            // Quits between the periodic saves, so that no save is being written.
            ManageProbabilityTesseract keeper = Play.Find<ManageProbabilityTesseract>();
            Play.Until(() => Time.time % 15f > 1f && !Play.Field<bool>(keeper, "isSaving"));
            Engine.Quit();
            int counted = Count(ProbabilityHolder.playerTesseract);
            // The total move count saved to the file must match what is in memory, and a new game
            // must load the same total back.
            Assert.Equal(counted, Count(JsonConvert.DeserializeObject<ProbabilityTesseract>(File.ReadAllText(file))));
            Play.NewGame();
            Assert.Equal(counted, Count(ProbabilityHolder.playerTesseract));
            // The file is deleted so that later runs start from an empty record.
            File.Delete(file);
        }

        internal static TalismanData Talisman(params string[] effects)
        {
            // Builds talisman JSON named "Talisman" from Effect pieces joined with commas.
            return JsonUtility.FromJson<TalismanData>("{\"name\":\"Talisman\",\"effects\":{" + string.Join(",", effects) + "}}");
        }

        internal static string Effect(string stat, string operation, string value)
        {
            // For example, Effect("health_base", "multiplication", "2") gives
            // "health_base":{"operation":"multiplication","value":"2"}, with the value written as
            // text.
            return "\"" + stat + "\":{\"operation\":\"" + operation + "\",\"value\":\"" + value + "\"}";
        }

        private static Entity Landed()
        {
            Play.NewGame();
            Entity player = Play.Find<Entity>();
            Play.Until(() => player.grounded && player.state == State.Idle);
            return player;
        }

        private static int AnimatorState(Entity player)
        {
            // Reads the private "state" field of the player's animator holder, an int compared
            // with the PlayerAnimationHolder values.
            return Play.Field<int>(player._anim, "state");
        }

        private static float Distance(EnemyEntity enemy, Entity player)
        {
            return Vector3.Distance(enemy.transform.position, player.transform.position);
        }

        /// <summary>
        /// Once the enemy may attack again, the player steps to 2.3 units from it, where the ground is nearest the
        /// enemy's level, so that the enemy's blow reaches.
        /// </summary>
        private static void AttackFromNear(EnemyEntity enemy, Entity player)
        {
            // Waits until 3.05 seconds have passed since the time held in the enemy's
            // lastAttackedTIme field.
            Play.Until(() => Time.time > Play.Field<float>(enemy, "lastAttackedTIme") + 3.05f);
            Vector3 from = player.transform.position;
            Vector3 best = from;
            for (int i = 0; i < 16; i++)
            {
                // Tries 16 spots on a circle of radius 2.3 around the enemy, every 22.5 degrees.
                Vector3 spot = enemy.transform.position + Quaternion.Euler(0f, i * 22.5f, 0f) * Vector3.forward * 2.3f;
                // Shifts the player's own height by the ground difference, so the player keeps the
                // same height above the ground at each spot.
                spot.y = from.y + Ground(spot) - Ground(from);
                // The first spot is always taken. After that, a spot wins only if it is strictly
                // closer to the enemy's height, so on a tie the earlier angle is kept.
                if (i == 0 || Mathf.Abs(spot.y - enemy.transform.position.y) < Mathf.Abs(best.y - enemy.transform.position.y))
                    best = spot;
            }
            player.transform.position = best;
            Play.Until(() => enemy.state == State.Attacking);
        }

        private static float Ground(Vector3 position)
        {
            // Reads the height at the cell the coordinates fall in, dropping their fractions.
            return TerrainNoiseGen.instance.terrainData.GetHeight((int)position.x, (int)position.z);
        }

        private static int Count(ProbabilityTesseract tesseract)
        {
            // Adds up Item2 over every move in every cell of every time window, giving the
            // tesseract's total count of recorded moves.
            return tesseract.probabilityTesseract.Values.SelectMany(window => window.probabilityMatrix.Cast<ProbabilityMap>())
                .SelectMany(map => map.movesData.Values).Sum(to => to.Item2);
        }
    }
}
