/*
 * Each test starts a new game through the Play, Engine and Input helpers, drives it with key
 * presses, d-pad axes and raised events, and then asserts on inventory slots, quest state or
 * evaluation fields. Cursor and SwapPending read private InventoryManager fields by name, so tests
 * can follow the selection and the pending swap without a public API. The inventory tests depend
 * on OpenInventory leaving the cursor at 9 in a grid of rows of six. The later tests cover quest
 * placement and completion, boss colour parsing, the voice key and evaluation batch timing.
 */
using System.IO;
using System.Linq;
using CALBERIA.Evaluation;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace CALBERIA.Tests
{
    /// <summary>
    /// The rules the quest, boss, inventory and evaluation jobs rest on.
    /// </summary>
    public class QuestAndInventoryRules
    {
        /// <summary>
        /// Reads the field named "currentIndex" by string, so renaming that field breaks every test
        /// that uses Cursor.
        /// </summary>
        private static int Cursor => Play.Field<int>(InventoryManager.instance, "currentIndex");

        /// <summary>
        /// Stays true after a first slot is picked and before a second slot completes the swap, as
        /// the swap test shows.
        /// </summary>
        private static bool SwapPending => Play.Field<bool>(InventoryManager.instance, "interacting");

        private static void OpenInventory()
        {
            // The false argument is passed as is; the test then opens the inventory with
            // JoystickButton4, the same button that closes it later.
            Play.NewGame(false);
            Play.Press(KeyCode.JoystickButton4);
            Assert.True(InventoryManager.inventoryActive);
        }

        [Fact]
        public void InventoryCursorStaysInsideItsRowAndTheGridAndMovesOncePerPress()
        {
            OpenInventory();
            // Holding the axis for 10 frames moves the cursor only once, from 9 to 8. The release
            // and the extra step let the next d-pad call count as a new press.
            Assert.Equal(9, Cursor);
            Input.SetAxis("DPADHorizontal", -1);
            Engine.RunFrames(10);
            Input.ReleaseAll();
            Engine.Step();
            Assert.Equal(8, Cursor);

            // Rows hold six slots and the cursor clamps rather than wraps: up from 8 gives 2, and
            // a second up stays at 2.
            QuestAndInventoryJobs.Dpad("DPADVertical", -1, 2);
            Assert.Equal(2, Cursor);
            QuestAndInventoryJobs.Dpad("DPADVertical", 1);
            // 8 left three times gives 7, then 6, then stays at 6 because 6 starts its row.
            QuestAndInventoryJobs.Dpad("DPADHorizontal", -1, 3);
            Assert.Equal(6, Cursor);
            // 6 down gives 12, and 18 would be past the grid, so a second down stays at 12.
            QuestAndInventoryJobs.Dpad("DPADVertical", 1, 2);
            Assert.Equal(12, Cursor);
            QuestAndInventoryJobs.Dpad("DPADVertical", -1);
            // From 6, six presses right stop at 11, the end of that row.
            QuestAndInventoryJobs.Dpad("DPADHorizontal", 1, 6);
            Assert.Equal(11, Cursor);
        }

        [Fact]
        public void SwapNeedsAnEmptyOrSelectableSourceAndTargetAndBlocksClosing()
        {
            OpenInventory();
            InventoryManager inventory = InventoryManager.instance;
            inventory.AddQuestItem("Frost Shards", "Shards of ice");
            inventory.AddTalisman("Ember Crown", "A reward", JsonUtility.FromJson<TalismanData>("{}"), new TalismanColor());
            // The quest item takes slot 0 and the talisman slot 1, the first free slots; the cast
            // fails if that order changes.
            TalismanItem talisman = (TalismanItem)QuestAndInventoryJobs.Slots[1].inventoryItem;

            // From 9 to the quest item in 0: it can't be picked.
            QuestAndInventoryJobs.Dpad("DPADVertical", -1);
            QuestAndInventoryJobs.Dpad("DPADHorizontal", -1, 3);
            // A quest item can't be picked, so JoystickButton5 starts no swap.
            Play.Press(KeyCode.JoystickButton5);
            Assert.False(SwapPending);

            // An empty source, 2, swapped with the talisman in 1.
            QuestAndInventoryJobs.Dpad("DPADHorizontal", 1, 2);
            // The empty slot 2 is picked first, then slot 1 confirms, so the talisman moves into 2
            // and slot 1 is emptied.
            Play.Press(KeyCode.JoystickButton5);
            Assert.True(SwapPending);
            QuestAndInventoryJobs.Dpad("DPADHorizontal", -1);
            Play.Press(KeyCode.JoystickButton5);
            Assert.Same(talisman, QuestAndInventoryJobs.Slots[2].inventoryItem);
            Assert.Null(QuestAndInventoryJobs.Slots[1].inventoryItem);

            // The talisman in 2 picked: the quest item in 0 is refused, the same slot does nothing, closing waits.
            QuestAndInventoryJobs.Dpad("DPADHorizontal", 1);
            Play.Press(KeyCode.JoystickButton5);
            QuestAndInventoryJobs.Dpad("DPADHorizontal", -1, 2);
            Play.Press(KeyCode.JoystickButton5);
            Assert.IsType<QuestItem>(QuestAndInventoryJobs.Slots[0].inventoryItem);
            QuestAndInventoryJobs.Dpad("DPADHorizontal", 1, 2);
            Play.Press(KeyCode.JoystickButton5);
            Assert.Same(talisman, QuestAndInventoryJobs.Slots[2].inventoryItem);
            Assert.True(SwapPending);
            // With a swap still pending, the close button is expected to leave the inventory open.
            Play.Press(KeyCode.JoystickButton4);
            Assert.True(InventoryManager.inventoryActive);

            // Moving to the empty slot 3 completes the swap, and only then does the close button
            // close the inventory.
            QuestAndInventoryJobs.Dpad("DPADHorizontal", 1);
            Play.Press(KeyCode.JoystickButton5);
            Assert.Same(talisman, QuestAndInventoryJobs.Slots[3].inventoryItem);
            Play.Press(KeyCode.JoystickButton4);
            Assert.False(InventoryManager.inventoryActive);
        }

        [Fact]
        public void AddedItemsNeverFillTheLastRow()
        {
            Play.NewGame(false);
            Engine.Step();
            // Thirteen quest items and one talisman are added, but only slots 0 to 11 fill. The
            // thirteenth item and the talisman are dropped, and slots 12 and up stay empty.
            for (int item = 0; item < 13; item++)
                InventoryManager.instance.AddQuestItem("Shard " + item, "");
            InventoryManager.instance.AddTalisman("Ember Crown", "", new TalismanData(), new TalismanColor());
            Assert.All(QuestAndInventoryJobs.Slots.Take(12), s => Assert.IsType<QuestItem>(s.inventoryItem));
            Assert.All(QuestAndInventoryJobs.Slots.Skip(12), s => Assert.Null(s.inventoryItem));
            Assert.DoesNotContain(QuestAndInventoryJobs.Slots, s => s.inventoryItem?.itemName == "Shard 12");
        }

        [Fact]
        public void QuestLocationPicksTheBiomeBySubstringIgnoringCase()
        {
            Play.NewGame();
            // Snow is matched last, so a name whose own word were missed would fall through to snow.
            foreach ((string location, int biome) in new[] { ("BARREN SNOWFIELDS", MapType.barren), ("GRASSY SNOWFIELDS", MapType.grassland),
                ("SAND SNOWDRIFTS", MapType.sand), ("DESERT SNOWS", MapType.sand), ("SNOWLANDS", MapType.snow) })
            {
                // NumItems 2 spawns three quest enemies, one more than the item count, and each
                // must stand on the biome that the location names.
                QuestManager.StartQuest(new QuestData { NumItems = 2, Location = location });
                Assert.Equal(3, QuestAndInventoryJobs.QuestEnemies.Count);
                Assert.All(QuestAndInventoryJobs.QuestEnemies, e => Assert.Equal(biome, TerrainNoiseGen.instance.GetMapType(e.transform.position)));
            }
        }

        [Fact]
        public void QuestCompletesOnceOnExactlyNQuestKills()
        {
            Play.NewGame();
            int completions = 0;
            QuestManager.OnQuestCompleted.AddListener(() => completions++);
            QuestManager.StartQuest(new QuestData { ItemName = "Frost Shards", NumItems = 2, Location = "snowlands" });

            // Deaths with ids 0 and 1 are raised first, and the quest must still be ongoing after
            // them.
            EnemyEntity.OnEnemyDeath.Invoke(0);
            EnemyEntity.OnEnemyDeath.Invoke(1);
            Engine.RunFrames(180);
            Assert.Equal(QuestState.Ongoing, QuestManager.questState);
            Assert.Single(QuestAndInventoryJobs.Slots, s => s.inventoryItem is QuestItem);

            // Two more id 1 deaths complete the quest. The count of 1 shows that passing NumItems
            // fires the completion event only once.
            EnemyEntity.OnEnemyDeath.Invoke(1);
            EnemyEntity.OnEnemyDeath.Invoke(1);
            Engine.RunFrames(130);
            Assert.Equal(QuestState.Completed, QuestManager.questState);
            Assert.Equal(1, completions);
        }

        [Fact]
        public void BossColoursKeepOnePerHexStringAndDefaultWhenInvalid()
        {
            // Each colour string gives one entry, in order. "#FF0000" is red, the text that is not
            // a colour and the five-digit "#12345" give default, and "#00FF0080" is green with an
            // alpha of 128/255.
            BossData data = JsonConvert.DeserializeObject<BossData>("{\"name\":\"Morgath\",\"colors\":[\"#FF0000\",\"not a colour\",\"#00FF0080\",\"#12345\"]}");
            data.SetColorData();
            Assert.Equal(new[] { Color.red, default, new Color(0f, 1f, 0f, 128f / 255f), default }, data.colorsData);
        }

        [Fact]
        public void ShortSpacePressSavesAndTranscribesNothing()
        {
            string wav = Path.Combine(Play.DataPath, "Assets/PlayerAudio/EvalPlayerAudio.wav");
            // Any old recording is deleted first, so an existing file at the end could only come
            // from this press.
            if (File.Exists(wav))
                File.Delete(wav);
            Play.NewGame(false);
            QuestCoherenceEvaluation evaluation = Play.Find<QuestCoherenceEvaluation>();
            JsonUtility.FromJsonOverwrite("{\"inputString\":\"give me a very hard quest\"}", evaluation);
            // Space is held for only 50 frames. The test expects that no wav is saved and that
            // inputString keeps the text set above.
            Input.SetKey(KeyCode.Space, true);
            Engine.RunFrames(50);
            Input.ReleaseAll();
            Engine.RunFrames(60);
            Assert.False(File.Exists(wav));
            Assert.Equal("give me a very hard quest", Play.Field<string>(evaluation, "inputString"));
        }

        [Fact]
        public void EvaluationBatchStartsAtMostNRunsFiveSecondsAfterEachFinished()
        {
            Play.NewGame(false);
            QuestCoherenceEvaluation evaluation = Play.Find<QuestCoherenceEvaluation>();
            // Generate(2) arms a batch of two runs.
            evaluation.Generate(2);
            Engine.Step();
            float armed = Time.time;
            Play.Until(() => evaluation.i == 1);
            // The first run is expected about five seconds after arming; the window up to 5.1
            // allows for frame steps.
            Assert.InRange(Time.time - armed, 4.99f, 5.1f);
            Play.Until(() => !evaluation.inProgress);
            float finished = Time.time;
            Play.Until(() => evaluation.i == 2);
            // The second run waits five seconds from the moment the first run finished, not from
            // the moment it started.
            Assert.InRange(Time.time - finished, 4.99f, 5.1f);
            Play.Until(() => !evaluation.inProgress);
            // The 600 extra frames check that no third run starts, so i stays at the requested 2.
            Engine.RunFrames(600);
            Assert.Equal(2, evaluation.i);
            Assert.False(evaluation.inProgress);
        }
    }
}
