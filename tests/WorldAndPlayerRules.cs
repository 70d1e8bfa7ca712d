/*
 * These tests check the rules that WorldAndPlayerJobs rests on. They cover how talismans recompute
 * player stats, how a date string becomes a seed and how HASH mixes it, how moves are encoded into
 * a pair of ulongs, how transitions are counted, how a terrain cell's map type is chosen, the
 * biome surface factors, and the checks that gate jumping, rolling and attacking. The Ready and
 * Wear helpers at the end start a new game, put talismans into the last inventory row and fire
 * talismansUpdated before the stats are read.
 */
using System.Globalization;
using System.Linq;
using System.Numerics;
using UnityEngine;
using Xunit;
using static CALBERIA.Tests.WorldAndPlayerJobs;
using Vector3 = UnityEngine.Vector3;

namespace CALBERIA.Tests
{
    /// <summary>
    /// The rules the world and player jobs rest on: stat recompute, seeds, move encoding and counts, biomes and
    /// surfaces, and the jump, roll and attack checks.
    /// </summary>
    public class WorldAndPlayerRules
    {
        [Fact]
        public void TalismansRecomputeEveryStatByItsOperationInAnyCase()
        {
            Ready();
            // Operation names match in any case. The traced values are: health_base 1+0.5=1.5;
            // health_alter 0-2=-2; stamina_base 1×1.5=1.5; stamina_consumption 1/2=0.5;
            // stamina_regeneration 10+5=15; movement_speed 1-0.25=0.75; jump_force 1×2=2;
            // jump_count 1/0.5=2; damage_negation 1+1=2. The unknown operation "power" leaves
            // damage_dealing at 1.
            PlayerStatsSO stats = Wear(Talisman(Effect("health_base", "addition", "0.5"), Effect("health_alter", "subtraction", "2"),
                Effect("stamina_base", "multiplication", "1.5"), Effect("stamina_consumption", "division", "2"),
                Effect("stamina_regeneration", "Addition", "5"), Effect("movement_speed", "SUBTRACTION", "0.25"),
                Effect("jump_force", "Multiplication", "2"), Effect("jump_count", "DIVISION", "0.5"),
                Effect("damage_dealing", "power", "9"), Effect("damage_negation", "addition", "1")));
            Assert.Equal(1.5f, stats.healthBaseMultiplier);
            Assert.Equal(-2f, stats.healthAlterMultiplier);
            Assert.Equal(1.5f, stats.staminaBaseMultiplier);
            Assert.Equal(0.5f, stats.staminaConsumptionMultiplier);
            Assert.Equal(15f, stats.staminaRegenMultiplier);
            Assert.Equal(0.75f, stats.moveSpeedBaseMultiplier);
            Assert.Equal(2f, stats.jumpForceBaseMultiplier);
            Assert.Equal(2f, stats.jumpForceCountMultiplier);
            Assert.Equal(1f, stats.damageDealMultiplier);
            Assert.Equal(2f, stats.damageNegationMultiplier);

            // Wearing nothing restores the base values, so an earlier recompute does not carry
            // over: 1 for health, 10 for stamina regeneration.
            stats = Wear();
            Assert.Equal(1f, stats.healthBaseMultiplier);
            Assert.Equal(10f, stats.staminaRegenMultiplier);
            Assert.Equal(1f, stats.damageNegationMultiplier);
        }

        [Fact]
        public void TalismansApplyInSlotOrder()
        {
            Ready();
            TalismanData add = Talisman(Effect("health_base", "addition", "1"));
            TalismanData twice = Talisman(Effect("health_base", "multiplication", "2"));
            // Slot 12 is applied before slot 13, so (1+1)×2 gives 4, while 1×2+1 gives 3.
            Assert.Equal(4f, Wear(add, twice).healthBaseMultiplier);
            Assert.Equal(3f, Wear(twice, add).healthBaseMultiplier);
        }

        [Fact]
        public void SeedComesFromTheDateAndItsTimeAndIsHashed()
        {
            // Month, day and year digits are joined as 11232024. With true, the time digits 10 20
            // 30 and the first two fraction digits, 12, are added as 10203012.
            Assert.Equal(11232024UL, TerrainNoiseGen.FormatDateStringToUlong("2024-11-23T10:20:30.1234567", false));
            Assert.Equal(11232024UL + 10203012UL, TerrainNoiseGen.FormatDateStringToUlong("2024-11-23T10:20:30.1234567", true));

            // Traced values are consistent with HASH(x) = (x³·257934 mod 2⁶⁴) >> 7. For x=1 that
            // is 257934>>7 = 2015. For x=2³², x³ is 2⁹⁶, which wraps to 0.
            Assert.Equal(0UL, TerrainNoiseGen.HASH(0));
            Assert.Equal(2015UL, TerrainNoiseGen.HASH(1));
            Assert.Equal(0UL, TerrainNoiseGen.HASH(1UL << 32));
            ulong fallback = 576460752303423487;
            // BigInteger recomputes the product exactly and then reduces it mod 2⁶⁴, which pins
            // down HASH's wrap-around on a large input.
            BigInteger wrapped = (BigInteger)fallback * fallback * fallback * 257934 % BigInteger.Pow(2, 64);
            Assert.Equal((ulong)wrapped >> 7, TerrainNoiseGen.HASH(fallback));
        }

        [Fact]
        public void SeedIsTheSameUnderEveryCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // The result 3052024 shows that the month is written without a leading zero. The
                // original culture is restored in finally, so other tests are not affected.
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                ulong us = TerrainNoiseGen.FormatDateStringToUlong("2024-03-05T08:09:10");
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                Assert.Equal(3052024UL, us);
                Assert.Equal(us, TerrainNoiseGen.FormatDateStringToUlong("2024-03-05T08:09:10"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MovesEncodeAndDecodeInBothLayouts()
        {
            (ulong from, ulong to) = MoveRecording.ToEncodedMove(State.Rolling, State.Attacking, 1, 2, 3, 4, 5, 63, true);
            DecodedInfo both = MoveRecording.DecodeInfo(from, to);
            Assert.Equal((State.Rolling, State.Attacking, true), (both.d_FromState, both.d_ToState, both.d_attackLanded));
            Assert.Equal((1u, 3u, 5u), (both.d_FromMoveInfo.DirectionIndex, both.d_FromMoveInfo.GlobalDirectionIndex, both.d_FromMoveInfo.DistanceIndex));
            Assert.Equal((2u, 4u, 63u), (both.d_ToMoveInfo.DirectionIndex, both.d_ToMoveInfo.GlobalDirectionIndex, both.d_ToMoveInfo.DistanceIndex));

            SDecodedInfo fromInfo = MoveRecording.DecodeInfo(from);
            Assert.Equal((State.Rolling, 1u, 3u, 5u), (fromInfo.State, fromInfo.moveInfo.DirectionIndex, fromInfo.moveInfo.GlobalDirectionIndex, fromInfo.moveInfo.DistanceIndex));
            SDecodedInfo toInfo = MoveRecording.DecodeInfo(to, true);
            Assert.Equal((State.Attacking, 2u, 4u, 63u, true), (toInfo.State, toInfo.moveInfo.DirectionIndex, toInfo.moveInfo.GlobalDirectionIndex, toInfo.moveInfo.DistanceIndex, toInfo.AttackLanded));

            // When attackLanded is false, bit 0 of the second value is expected to be 0. The Dead
            // state must still decode from that value.
            Assert.Equal(0UL, MoveRecording.ToEncodedMove(State.Idle, State.Dead, 0, 0, 0, 0, 0, 0, false).Item2 & 1);
            Assert.Equal(State.Dead, MoveRecording.DecodeInfo(MoveRecording.ToEncodedMove(State.Idle, State.Dead, 0, 0, 0, 0, 0, 0, false).Item2, true).State);
        }

        [Fact]
        public void TransitionsAreCountedPerFromStateCellAndWindow()
        {
            ProbabilityMap map = new ProbabilityMap();
            // movesData[from] holds a per-target count and a total: from 1 gives {10:2, 20:1} with
            // a total of 3. A from state that was never added gives null.
            map.AddMoveData(1, 10);
            map.AddMoveData(1, 10);
            map.AddMoveData(1, 20);
            map.AddMoveData(2, 10);
            Assert.Equal((2, 1, 3), (map.movesData[1].Item1[10], map.movesData[1].Item1[20], map.movesData[1].Item2));
            Assert.Equal(1, map.movesData[2].Item2);
            Assert.Null(map.GetToMoveData(3));

            ProbabilityTesseract tesseract = new ProbabilityTesseract();
            // The arguments are time index, cell x and y, from and to. Cells that were never set
            // hold empty maps, and a time index that was never set gives null.
            tesseract.SetProbabilityTesseract(0, 4, 1, 1, 10);
            tesseract.SetProbabilityTesseract(0, 4, 1, 1, 10);
            tesseract.SetProbabilityTesseract(1, 0, 0, 1, 20);
            ProbabilityMatrix first = tesseract.GetProbabilityTesseractAtTimeIndex(0);
            Assert.Equal(2, first.probabilityMatrix[4, 1].movesData[1].Item2);
            Assert.Empty(first.probabilityMatrix[0, 0].movesData);
            Assert.Equal(1, tesseract.GetProbabilityTesseractAtTimeIndex(1).probabilityMatrix[0, 0].movesData[1].Item1[20]);
            Assert.Null(tesseract.GetProbabilityTesseractAtTimeIndex(2));
        }

        [Fact]
        public void MapTypeIsTheStrongestLayerAndTiesKeepTheLowerIndex()
        {
            Ready();
            float[,,] cells =
            {
                {
                    { 0.5f, 0.5f, 0f, 0f }, { 0f, 0.4f, 0.4f, 0.2f }, { 0f, 0f, 0.5f, 0.5f },
                    { 0.25f, 0.25f, 0.25f, 0.25f }, { 0.1f, 0.2f, 0.3f, 0.4f }
                }
            };
            TerrainNoiseGen world = TerrainNoiseGen.instance;
            // The array is laid out as one row at y 20 across x 10 to 14. In each column the
            // highest layer wins, and ties go to the lower index: 0.5/0.5 gives 0, and four equal
            // values give 0.
            world.terrainData.SetAlphamaps(10, 20, cells);
            Assert.Equal(new[] { 0, 1, 2, 0, 3 }, new[] { 10, 11, 12, 13, 14 }.Select(x => world.GetMapType(x, 20)));
            // 11.9 maps to cell 11, which gives layer 1 rather than cell 12's layer 2, so
            // coordinates are truncated and the height is ignored.
            Assert.Equal(1, world.GetMapType(new Vector3(11.9f, 80f, 20.7f)));
        }

        [Fact]
        public void SurfaceSpeedAndFrictionFollowTheBiome()
        {
            Ready();
            JsonUtility.FromJsonOverwrite("{\"_BARREN_SPEED_MULTIPLIER\":1.1,\"_GRASS_SPEED_MULTIPLIER\":1.2,\"_SAND_SPEED_MULTIPLIER\":1.3," +
                "\"_SNOW_SPEED_MULTIPLIER\":1.4,\"_BARREN_FRICTION_MULTIPLIER\":0.5,\"_GRASS_FRICTION_MULTIPLIER\":0.6," +
                "\"_SAND_FRICTION_MULTIPLIER\":0.7,\"_SNOW_FRICTION_MULTIPLIER\":0.8}", WorldInfo.instance.worldSettings);
            Vector3[] biomes = { new Vector3(100f, 0f, 100f), new Vector3(400f, 0f, 100f), new Vector3(100f, 0f, 400f), new Vector3(400f, 0f, 400f) };
            // The four positions are expected to lie on barren, grass, sand and snow ground in
            // that order, so each returns its own multiplier from the overwritten settings.
            Assert.Equal(new[] { 1.1f, 1.2f, 1.3f, 1.4f }, biomes.Select(WorldInfo.instance.GetSurfaceFactor));
            Assert.Equal(new[] { 0.5f, 0.6f, 0.7f, 0.8f }, biomes.Select(WorldInfo.instance.GetSurfaceFrictionFactor));
        }

        [Fact]
        public void JumpsNeedStaminaAndJumpsLeftInTheAirAndGentleGround()
        {
            Entity player = Ready();
            // A jump count multiplier of 2 allows two jumps, and ResetJump restores them.
            Play.Stats.jumpForceCountMultiplier = 2f;
            player.ResetJump();
            player.grounded = true;
            float stamina = 20f;
            // On the ground a slope value of 50 is refused and 49 is allowed. The allowed jump
            // costs 6, leaving 14 stamina.
            Assert.False(player.SetJumpedThisFrame(ref stamina, 6f, 50f));
            Assert.True(player.SetJumpedThisFrame(ref stamina, 6f, 49f));
            player.grounded = false;
            // In the air the slope is ignored: the second jump costs 6 and leaves 8. A third jump
            // is refused because no jumps are left, and stamina is untouched.
            Assert.True(player.SetJumpedThisFrame(ref stamina, 6f, 80f));
            Assert.False(player.SetJumpedThisFrame(ref stamina, 6f, 0f));
            Assert.Equal(8f, stamina);
            player.grounded = true;
            // Landing restores the jumps, but after this jump 2 stamina is below the cost of 6, so
            // the next attempt is refused.
            Assert.True(player.SetJumpedThisFrame(ref stamina, 6f, 0f));
            Assert.False(player.SetJumpedThisFrame(ref stamina, 6f, 0f));
            Assert.Equal(2f, stamina);
        }

        [Fact]
        public void RollsShareOneCooldownAndNeedGroundAndStamina()
        {
            Entity player = Ready();
            Entity other = new GameObject("Other").AddComponent<Entity>();
            player.grounded = other.grounded = true;
            float stamina = 20f;
            Assert.True(player.SetRolledThisFrame(100f, ref stamina, 9f));
            // The cooldown is shared across entities: the other entity is refused 0.3 s after the
            // player rolled and allowed at 0.4 s.
            Assert.False(other.SetRolledThisFrame(100.3f, ref stamina, 9f));
            Assert.True(other.SetRolledThisFrame(100.4f, ref stamina, 9f));
            // The cooldown has passed by 101, but 20-9-9 leaves 2 stamina, which is below the cost
            // of 9.
            Assert.False(player.SetRolledThisFrame(101f, ref stamina, 9f));
            Assert.Equal(2f, stamina);
            stamina = 20f;
            player.grounded = false;
            // An airborne roll is refused and costs no stamina.
            Assert.False(player.SetRolledThisFrame(102f, ref stamina, 9f));
            Assert.Equal(20f, stamina);
        }

        [Fact]
        public void AttacksWaitHalfASecondAndNeedGroundAndStamina()
        {
            Entity player = Ready();
            player.grounded = true;
            float stamina = 30f;
            Assert.True(player.SetAttackedThisFrame(100f, ref stamina, 12f));
            // An attack at 0.45 s after the last one is refused, and one at 0.55 s is allowed.
            Assert.False(player.SetAttackedThisFrame(100.45f, ref stamina, 12f));
            Assert.True(player.SetAttackedThisFrame(100.55f, ref stamina, 12f));
            // Two attacks leave 30-12-12=6 stamina, below the cost of 12, so the attack at 102 is
            // refused.
            Assert.False(player.SetAttackedThisFrame(102f, ref stamina, 12f));
            Assert.Equal(6f, stamina);
            stamina = 30f;
            player.grounded = false;
            Assert.False(player.SetAttackedThisFrame(103f, ref stamina, 12f));
            Assert.Equal(30f, stamina);
        }

        /// <summary>
        /// A new game is started with the default argument, and the Entity found in it is the one
        /// the jump, roll and attack tests control.
        /// </summary>
        private static Entity Ready()
        {
            Play.NewGame();
            return Play.Find<Entity>();
        }

        /// <summary>
        /// Puts the talismans in the last inventory row and tells the listeners, as a swap does.
        /// </summary>
        private static PlayerStatsSO Wear(params TalismanData[] talismans)
        {
            // Slots 12 to 17 are filled in order, and slots past the given talismans are set to
            // null, so items from an earlier Wear call do not linger.
            for (int i = 0; i < 6; i++)
                InventoryManager.instance.inventorySlots[12 + i].inventoryItem = i < talismans.Length ? new TalismanItem { itemData = talismans[i] } : null;
            // The stats are read only after this event fires, which is what triggers the
            // recompute.
            InventoryManager.talismansUpdated.Invoke();
            return Play.Stats;
        }
    }
}
