/*
 * Records how the player moves around a nearby enemy and uses those records to steer that enemy.
 * Each frame, MoveRecorder sorts the player's state, heading relative to the enemy, world heading
 * and distance into buckets. It packs each change into a pair of integer codes and counts the pair
 * in the shared ProbabilityHolder.playerTesseract, keyed by time spent in range and by health and
 * stamina buckets. In every second 30-second window it also looks up the most frequent next
 * non-moving state and writes a counter move onto the parent EnemyEntity.
 * ManageProbabilityTesseract loads the shared counts from a JSON file at Awake and writes them
 * back periodically and on quit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Formatting = Newtonsoft.Json.Formatting;
using Object = UnityEngine.Object;

namespace CALBERIA
{
    public class MoveRecorder : MonoBehaviour
    {
        /// <summary>
        /// Sampled under the enemy's x and z each frame to keep this object on the ground.
        /// </summary>
        [SerializeField] private TerrainData terrain;
        /// <summary>
        /// Start replaces this with the first Entity found in the scene.
        /// </summary>
        [SerializeField] private Entity player;
        /// <summary>
        /// The last recorded player state and buckets form the from side of the next transition.
        /// They start at their default values, so the first transition begins from zeros.
        /// </summary>
        State currentPlayerState;
        uint currentDirectionIndex;
        uint currentGLobalDirectionIndex;
        uint currentDistanceIndex;
        /// <summary>
        /// The latest encoded transition, one code in the from layout and one in the to layout, as
        /// built by MoveRecording.ToEncodedMove.
        /// </summary>
        ulong FromState;
        ulong ToState;
        [Space]
        [SerializeField]
        bool playerInRange;
        /// <summary>
        /// Time.time when the player last came into range, or -1 after the player leaves range.
        /// </summary>
        [SerializeField]
        float playerEnteredRangeTime;
        /// <summary>
        /// Which 30-second slice of the current stay in range the player is in, starting at 0.
        /// </summary>
        [SerializeField]
        int playerWithinRangeTimeIndex;
        
        /// <summary>
        /// Health and stamina fractions sorted into buckets 0 to 4, which index the 5 by 5
        /// ProbabilityMatrix.
        /// </summary>
        int healthIndex;
        int staminaIndex;

        /// <summary>
        /// Length in seconds of both the time slices and the record-only and predict windows.
        /// </summary>
        const float timeRange = 30;

        /// <summary>
        /// Scaled by AlterBehaviour on each playerHitByBoss event and kept within 0 to 1.
        /// </summary>
        public float attackTendancy = 0.5f;

        /// <summary>
        /// Seconds counted only on frames where the player is in range and grounded; its 30-second
        /// windows decide whether predictions are used.
        /// </summary>
        public float dataCollectionTime;
        /// <summary>
        /// The last predicted next move. As a field it keeps the previous prediction when a later
        /// lookup finds none.
        /// </summary>
        SDecodedInfo info = new SDecodedInfo();

        public bool UseProbabilityMap = false;

        #region OnEnable
        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable means a disabled recorder receives no
        /// hit events.
        /// </summary>
        private void OnEnable()
        {
            Entity.playerHitByBoss.AddListener(AlterBehaviour);
        }
        private void OnDisable()
        {
            Entity.playerHitByBoss.RemoveListener(AlterBehaviour);
        }
        #endregion
        #region Start
        private void Start()
        {
            player = FindFirstObjectByType<Entity>();
            dataCollectionTime = 0.0f;
        }
        #endregion

        private void Update()
        {
            Vector3 pos = transform.position;
            // Casting to int samples the terrain at the whole-number cell under the enemy.
            pos.y = terrain.GetHeight((int)transform.position.x, (int)transform.position.z);
            transform.position = pos;

            State state = player.state;

            // Airborne or default player states are neither recorded nor used for predictions.
            if (state == State.InAir || state == State.Default || currentPlayerState == State.InAir)
            {
                transform.parent.GetComponent<EnemyEntity>().useProbabiltyMapForDecisions = false;
                return;
            }

            // Null when the player is missing or more than 15 units away.
            MoveInfo moveInfo = MoveRecording.GetCurrentDistanceAndHeading(transform, player.transform);

            if (moveInfo == null)
            {
                playerInRange = false;
                playerEnteredRangeTime = -1;
                transform.parent.GetComponent<EnemyEntity>().useProbabiltyMapForDecisions = false;
                return;
            }

            // Only the first in-range frame stamps the entry time, so later frames measure from
            // it.
            if (!playerInRange)
            {
                playerEnteredRangeTime = Time.time;
                playerInRange = true;
            }

            // Worked: 0 s gives ceil(0.00003)-1 = 0, 29.99 s gives 0, and 30 s gives
            // ceil(1.00003)-1 = 1. The 0.001 keeps the first frame at 0 rather than ceil(0)-1 =
            // -1.
            playerWithinRangeTimeIndex = Mathf.CeilToInt((Time.time - playerEnteredRangeTime + 0.001f) / timeRange)-1;

            #region Health and Stamina Index
            dataCollectionTime += Time.deltaTime;
            // The fraction divided by 0.2 gives 0 to 5, and subtracting hi/5 folds a full value
            // into 4. So a fraction of 1.0 gives 5-1 = 4, and 0.5 gives 2.
            int hi = (int)(PlayerStatManager.instance.playerStats.currentHealth / PlayerStatManager.instance.playerStats.maxHealth / 0.2f);
            healthIndex = hi - (hi / 5);
            hi = (int)(PlayerStatManager.instance.playerStats.currentStamina / PlayerStatManager.instance.playerStats.maxStamina / 0.2f);
            staminaIndex = hi - (hi / 5);
            #endregion

            // A transition is logged only when the state, relative direction or distance bucket
            // changes; a change in world direction alone is not recorded.
            if (currentPlayerState != state || currentDirectionIndex != moveInfo.DirectionIndex || currentDistanceIndex != moveInfo.DistanceIndex)
            {
                (ulong, ulong) encodedMove = MoveRecording.ToEncodedMove(currentPlayerState, state, currentDirectionIndex, moveInfo.DirectionIndex, 
                    currentGLobalDirectionIndex, moveInfo.GlobalDirectionIndex, currentDistanceIndex, moveInfo.DistanceIndex, player.attackLanded);
                FromState = encodedMove.Item1;
                ToState = encodedMove.Item2;
                // Updating the cache after encoding keeps the old values on the from side of this
                // transition and makes the new ones the from side of the next.
                currentPlayerState = state;
                currentDirectionIndex = moveInfo.DirectionIndex;
                currentGLobalDirectionIndex = moveInfo.GlobalDirectionIndex;
                currentDistanceIndex = moveInfo.DistanceIndex;
                // Counted under the current time slice and the current health and stamina buckets.
                ProbabilityHolder.playerTesseract.SetProbabilityTesseract(playerWithinRangeTimeIndex, 
                    healthIndex, staminaIndex, FromState, ToState);
            }

            // Windows 0 to 30, 60 to 90 and so on only record; windows 30 to 60, 90 to 120 and so
            // on also predict.
            if (((int)(dataCollectionTime / timeRange)) % 2 == 0)
            {
                UseProbabilityMap = false;
            }
            else
            {
                UseProbabilityMap = true;
            }

            // The parent must carry an EnemyEntity. FindProbabilities may overwrite this flag
            // later in the same frame.
            transform.parent.GetComponent<EnemyEntity>().useProbabiltyMapForDecisions = UseProbabilityMap;

            if(!UseProbabilityMap)
            {
                return;
            }

            FindProbabilities();
        }

        /// <summary>
        /// Looks up the counts for the current time slice and health and stamina buckets, then
        /// picks the most counted non-moving next state from the player's current state. It then
        /// sets a counter behaviour on the parent EnemyEntity. It does nothing when the time slice
        /// has no matrix or the current state has never been a from state.
        /// </summary>
        public void FindProbabilities()
        {
            ProbabilityMatrix matrix = ProbabilityHolder.playerTesseract.GetProbabilityTesseractAtTimeIndex(playerWithinRangeTimeIndex);
            if (matrix != null)
            {
                var toMoveData = matrix.probabilityMatrix[healthIndex, staminaIndex].movesData;
                // The player's current state is the to half of the last transition; halving drops
                // the attack bit and lines it up with the from layout the counts are keyed by.
                ulong CurrentState = ToState / 2;
                if (toMoveData.ContainsKey(CurrentState))
                {
                    // Probability that player will perform the action from the current state
                    Dictionary<ulong, int> ToStates = toMoveData[CurrentState].Item1;

                    // All probabilities
                    List<float> weights = new List<float>();
                    List<ulong> encodedMove = new List<ulong>();

                    // Decoding with isToState strips the attack bit before the state is read.
                    foreach (KeyValuePair<ulong, int> numbers in ToStates)
                    {
                        if (MoveRecording.DecodeInfo(numbers.Key, true).State != State.Moving)
                        {
                            // Weight is this transition's count over the total from CurrentState.
                            // With counts 3 and 1 out of 4, the weights are 0.75 and 0.25. Moving
                            // transitions are dropped, so the kept weights can sum to less than 1.
                            weights.Add((float)(numbers.Value) / (float)toMoveData[CurrentState].Item2);
                            encodedMove.Add(numbers.Key);
                        }
                    }

                    List<float> probablePoints = new List<float>();
                    // probablePoints holds running sums of the weights after a leading 0, so
                    // weights 0.5 and 0.3 give 0, 0.5, 0.8. The log string mirrors these sums.
                    probablePoints.Add(0);

                    String log = "0f ";

                    float max = -10;
                    int maxIndex = -1;
                    for (int i = 0; i < weights.Count; i++)
                    {
                        float number = 0.0f;
                        for (int j = i; j >= 0; j--)
                        {
                            number += weights[j];
                        }
                        probablePoints.Add(number);
                        log += " " + number;

                        // Strict greater-than keeps the first of several equal weights, in
                        // dictionary enumeration order.
                        if (weights[i] > max
                            && MoveRecording.DecodeInfo(encodedMove[i], true).State != State.Moving)
                        {
                            max = weights[i];
                            maxIndex = i;
                        }
                    }

                    // maxIndex stays -1 when there were no non-moving destinations.
                    if (maxIndex != -1)
                    {
                        info = MoveRecording.DecodeInfo(encodedMove[maxIndex], true);
                        nextMove = encodedMove[maxIndex];
                        transform.parent.GetComponent<EnemyEntity>().useProbabiltyMapForDecisions = true;
                    }
                    else
                    {
                        transform.parent.GetComponent<EnemyEntity>().useProbabiltyMapForDecisions = false;
                    }

                    if (info != new SDecodedInfo())
                    {

                        // A predicted attack maps to a roll with direction -1, a predicted roll to
                        // an attack with direction 1, and a predicted move to a move with
                        // direction 1.
                        if (info.State == State.Attacking)
                        {
                            transform.parent.GetComponent<EnemyEntity>().probabilityState = State.Rolling;
                            transform.parent.GetComponent<EnemyEntity>().probabilityDirection = -1.0f;
                        }
                        if (info.State == State.Rolling)
                        {
                            transform.parent.GetComponent<EnemyEntity>().probabilityState = State.Attacking;
                            transform.parent.GetComponent<EnemyEntity>().probabilityDirection = 1.0f;
                        }
                        if (info.State == State.Moving)
                        {
                            transform.parent.GetComponent<EnemyEntity>().probabilityState = State.Moving;
                            transform.parent.GetComponent<EnemyEntity>().probabilityDirection = 1.0f;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// The change is multiplicative, so 0.5 becomes 0.505 after a hit and 0.495 after a miss,
        /// and a value of 0 stays 0.
        /// </summary>
        public void AlterBehaviour(bool successfulHit)
        {
            if (successfulHit)
            {
                attackTendancy *= 1.01f;
            }
            else
            {
                attackTendancy *= 0.99f;
            }

            attackTendancy = Mathf.Clamp01(attackTendancy);
        }

        /// <summary>
        /// The encoded to-layout code of the last chosen prediction, shown by OnGUI.
        /// </summary>
        ulong nextMove; // debug

        private void OnGUI()
        {
            if (!WorldInfo.showGUI)
                return;

            // Hidden in the even windows, which only collect data, as Update counts them.
            if (((int)(dataCollectionTime / timeRange)) % 2 == 0)
                return;

            if (!playerInRange)
                return;

            GUIStyle style = new GUIStyle();
            style.fontSize = 50;
            style.normal.textColor = Color.white;
            style.fontStyle = FontStyle.Bold;

            // The current state is decoded from the from layout of the last transition.
            UnityEngine.GUI.Label(new Rect(600,0,200,400), 
                "Current State : " + MoveRecording.DecodeInfo(FromState).State.ToString() 
                + "\nCurrent Move : " + FromState.ToString()
                + "\nNext Probable State : " + info.State.ToString()
                + "\nNext Probable Move : " + nextMove.ToString()
                , style);
        }
    }

    #region Probability Holders
    /// <summary>
    /// Process-wide state: MoveRecorder writes and reads playerTesseract, and
    /// ManageProbabilityTesseract loads and saves it.
    /// </summary>
    public static class ProbabilityHolder
    {
        public static ProbabilityTesseract playerTesseract = new ProbabilityTesseract();
        public static ProbabilityMatrix playerMatrix = new ProbabilityMatrix();
        public static ProbabilityMap playerMap = new ProbabilityMap();
    }

    [Serializable]
    public class ProbabilityMap
    {
        /// <summary>
        /// Maps each from-state code to the counts of every to-state code seen after it, paired
        /// with their total. The total stays equal to the sum of those counts.
        /// </summary>
        public Dictionary<ulong, (Dictionary<ulong, int>, int)> movesData = new Dictionary<ulong, (Dictionary<ulong, int>, int)>();

        /// <summary>
        /// Returns null when the from state has never been recorded.
        /// </summary>
        public (Dictionary<ulong, int>, int)? GetToMoveData(ulong FromState)
        {
            if (movesData.ContainsKey(FromState))
            {
                return movesData[FromState];
            }
            return null;
        }
        public void AddMoveData(ulong FromState, ulong ToState)
        {
            if (movesData.ContainsKey(FromState))
            {
                // The tuple is a copy, so its total must be written back below. The inner
                // dictionary is shared, so its count changes in place.
                var toMoveData = movesData[FromState];

                if (toMoveData.Item1.ContainsKey(ToState))
                {
                    toMoveData.Item1[ToState]++;
                    toMoveData.Item2 += 1;
                }
                else
                {
                    toMoveData.Item1.Add(ToState, 1);
                    toMoveData.Item2 += 1;
                }
                movesData[FromState] = toMoveData;
            }
            else
            {
                Dictionary<ulong, int> dict = new Dictionary<ulong, int>();
                dict.Add(ToState, 1);
                movesData.Add(FromState, (dict, 1));
            }
        }
    }

    [Serializable]
    public class ProbabilityMatrix
    {
        /// <summary>
        /// Indexed [healthIndex, staminaIndex]. Entries start null until SetProbabilityTesseract
        /// fills them.
        /// </summary>
        public ProbabilityMap[,] probabilityMatrix = new ProbabilityMap[5, 5];
    }

    [Serializable]
    public class ProbabilityTesseract
    {
        /// <summary>
        /// Keyed by the 30-second time slice index.
        /// </summary>
        public Dictionary<int, ProbabilityMatrix> probabilityTesseract = new Dictionary<int, ProbabilityMatrix>();

        public ProbabilityMatrix GetProbabilityTesseractAtTimeIndex(int index)
        {
            if (probabilityTesseract.ContainsKey(index))
            {
                return probabilityTesseract[index];
            }
            return null;
        }

        public void SetProbabilityTesseract(int timeIndex, int healthIndex, int staminaIndex, ulong FromState, ulong ToState)
        {
            // The first record for a time slice creates all 25 maps, so later lookups at any
            // health and stamina bucket find a map instead of null.
            if (!probabilityTesseract.ContainsKey(timeIndex))
            {
                probabilityTesseract.Add(timeIndex, new ProbabilityMatrix());
                probabilityTesseract[timeIndex].probabilityMatrix = new ProbabilityMap[5, 5];

                for (int i = 0; i < 5; i++)
                {
                    for (int j = 0; j < 5; j++)
                    {
                        probabilityTesseract[timeIndex].probabilityMatrix[i, j] = new ProbabilityMap();
                        probabilityTesseract[timeIndex].probabilityMatrix[i, j].movesData = new Dictionary<ulong, (Dictionary<ulong, int>, int)>();
                    }
                }

                probabilityTesseract[timeIndex].probabilityMatrix[healthIndex, staminaIndex].AddMoveData(FromState, ToState);
            }
            else
            {
                probabilityTesseract[timeIndex].probabilityMatrix[healthIndex, staminaIndex].AddMoveData(FromState, ToState);
            }
        }
    }
    #endregion

    public class ManageProbabilityTesseract : MonoBehaviour
    {
        /// <summary>
        /// Stops a new save from starting while an async write is still running.
        /// </summary>
        bool isSaving;

        /// <summary>
        /// When no file exists, the empty tesseract from the static initializer stays. Unreadable
        /// or null JSON is replaced by a new empty tesseract.
        /// </summary>
        private void Awake()
        {
            string filePath = Application.persistentDataPath + "/ProbabilityTesseract.txt";
            if (File.Exists(filePath)) 
            {
                string bytes = File.ReadAllText(filePath);

                try
                {
                    ProbabilityTesseract tesseract = JsonConvert.DeserializeObject<ProbabilityTesseract>(bytes);

                    if (tesseract != null)
                    {
                        ProbabilityHolder.playerTesseract = tesseract;
                    }
                    else
                    {
                        ProbabilityHolder.playerTesseract = new ProbabilityTesseract();
                    }
                }
                catch
                {
                    ProbabilityHolder.playerTesseract = new ProbabilityTesseract();
                }
            }
        }

        private void Update()
        {
            // True during the first second of every 15. The save fires on each such frame, and the
            // isSaving guard skips overlapping writes.
            if ((Time.time % 15) < 1)
            {
                SaveProbabilityMap();
            }
        }

        /// <summary>
        /// Serialization runs during the calling frame; only the file write is awaited.
        /// </summary>
        private async void SaveProbabilityMap()
        {
            if (isSaving)
                return;
            isSaving = true;
            try
            {
                string filePath = Application.persistentDataPath + "/ProbabilityTesseract.txt";
                string jsonString = JsonConvert.SerializeObject(ProbabilityHolder.playerTesseract, Newtonsoft.Json.Formatting.None);
                await File.WriteAllTextAsync(filePath, jsonString);
            }
            finally
            {
                isSaving = false;
            }
        }

        /// <summary>
        /// Writes synchronously, so the write finishes before this method returns.
        /// </summary>
        private void OnApplicationQuit()
        {
            string filePath = Application.persistentDataPath + "/ProbabilityTesseract.txt";
            string jsonString = JsonConvert.SerializeObject(ProbabilityHolder.playerTesseract, Newtonsoft.Json.Formatting.None);
            File.WriteAllText(filePath, jsonString);
        }

    }

    #region Move Recording
    public static class MoveRecording
    {
        /// <summary>
        /// Counts the same way as ProbabilityMap.AddMoveData. A new from state starts with count 1
        /// and total 1; otherwise the to count and the total each rise by 1 and the tuple is
        /// written back.
        /// </summary>
        public static void AddMoveToProbabilityMap(this ProbabilityMap map, ulong FromState, ulong ToState)
        {
            if (map.movesData.ContainsKey(FromState))
            {
                bool exists = false;
                if (map.movesData[FromState].Item1.ContainsKey(ToState))
                {
                    exists = true;
                }

                if (exists)
                {
                    (Dictionary<ulong, int>, int) toMoveData = map.movesData[FromState];
                    toMoveData.Item2 += 1;
                    Dictionary<ulong, int> dict = toMoveData.Item1;
                    dict[ToState] += 1;
                    toMoveData.Item1 = dict;
                    map.movesData[FromState] = toMoveData;
                }
                else
                {
                    var toMoveData = map.movesData[FromState];
                    Dictionary<ulong, int> dict = toMoveData.Item1;
                    if (dict.ContainsKey(ToState))
                    {
                        toMoveData.Item2 += 1;
                        dict[ToState] += 1;
                    }
                    else
                    {
                        dict.Add(ToState, 1);
                        toMoveData.Item2 += 1;
                    }
                    toMoveData.Item1 = dict;
                    map.movesData[FromState] = toMoveData;
                }
            }
            else
            {
                Dictionary<ulong, int> dict = new Dictionary<ulong, int>();
                dict.Add(ToState, 1);
                map.movesData.Add(FromState, (dict, 1));
            }
        }

        /// <summary>
        /// Packs each side of a transition into six-bit fields. The from code puts state at bit 18,
        /// direction at 12, world direction at 6 and distance at 0; the to code uses the same
        /// fields shifted up one, with the attack flag in bit 0. Worked: state value 2, direction
        /// 3, world direction 5 and distance 4 give from = 524288+12288+320+4 = 536900, and with
        /// the attack flag set, to = 2*536900+1 = 1073801. Each field must be below 64 to stay in
        /// its slot.
        /// </summary>
        public static (ulong, ulong) ToEncodedMove(
            State fromState, State toState,
            uint FromDirectionIndex, uint ToDirectionIndex,
            uint FromGlobalDirectionIndex, uint ToGlobalDirectionIndex,
            uint FromDistanceIndex, uint ToDistanceIndex,
            bool attackLanded)
        {
            long f = (long)fromState;
            ulong t = (ulong)toState;

            ulong fd = (ulong)FromDirectionIndex;
            ulong td = (ulong)ToDirectionIndex;

            ulong fgd = (ulong)FromGlobalDirectionIndex;
            ulong tgd = (ulong)ToGlobalDirectionIndex;

            ulong fhd = (ulong)FromDistanceIndex;
            ulong thd = (ulong)ToDistanceIndex;

            long from = f << 18
                | ((long)fd << 12)
                | ((long)fgd << 6)
                | ((long)fhd);

            ulong to = (t << 19)
                | (td << 13)
                | (tgd << 7)
                | (thd << 1)
                | (attackLanded == true ? (ulong)1 : (ulong)0);

            return ((ulong)from, to);
        }

        /// <summary>
        /// Unpacks both codes of a pair. The to code's attack bit is read and then dropped by
        /// halving, after which both codes use the same six-bit masks 63, 63&lt;&lt;6, 63&lt;&lt;12
        /// and 63&lt;&lt;18.
        /// </summary>
        public static DecodedInfo DecodeInfo(ulong FromState, ulong ToState)
        {
            DecodedInfo info = new DecodedInfo();

            ulong bitOffset = 63;

            info.d_attackLanded = (ToState & 1) == 1;

            ToState /= 2;

            info.d_FromMoveInfo.DistanceIndex = (uint)(FromState & bitOffset);
            info.d_ToMoveInfo.DistanceIndex = (uint)(ToState & bitOffset);

            bitOffset <<= 6;

            info.d_FromMoveInfo.GlobalDirectionIndex = (uint)((FromState & bitOffset) >> 6);
            info.d_ToMoveInfo.GlobalDirectionIndex = (uint)((ToState & bitOffset) >> 6);

            bitOffset <<= 6;

            info.d_FromMoveInfo.DirectionIndex = (uint)((FromState & bitOffset) >> 12);
            info.d_ToMoveInfo.DirectionIndex = (uint)((ToState & bitOffset) >> 12);

            bitOffset <<= 6;

            info.d_FromState = (State)(uint)((FromState & bitOffset) >> 18);
            info.d_ToState = (State)(uint)((ToState & bitOffset) >> 18);

            return info;
        }

        /// <summary>
        /// Unpacks one code. isToState marks the to layout, whose attack bit is read and then
        /// dropped; from-layout codes leave AttackLanded false.
        /// </summary>
        public static SDecodedInfo DecodeInfo(ulong FromState, bool isToState = false)
        {
            SDecodedInfo info = new SDecodedInfo();

            ulong bitOffset = 63;

            if (isToState)
            {
                ulong ToState = FromState;

                info.AttackLanded = (ToState & 1) == 1;

                ToState /= 2;

                info.moveInfo.DistanceIndex = (uint)(ToState & bitOffset);

                bitOffset <<= 6;

                info.moveInfo.GlobalDirectionIndex = (uint)((ToState & bitOffset) >> 6);

                bitOffset <<= 6;

                info.moveInfo.DirectionIndex = (uint)((ToState & bitOffset) >> 12);

                bitOffset <<= 6;

                info.State = (State)(uint)((ToState & bitOffset) >> 18);

                return info;
            }

            info.moveInfo.DistanceIndex = (uint)(FromState & bitOffset);

            bitOffset <<= 6;

            info.moveInfo.GlobalDirectionIndex = (uint)((FromState & bitOffset) >> 6);

            bitOffset <<= 6;

            info.moveInfo.DirectionIndex = (uint)((FromState & bitOffset) >> 12);

            bitOffset <<= 6;

            info.State = (State)(uint)((FromState & bitOffset) >> 18);

            return info;
        }


        /// <summary>
        /// Buckets the distance and the player's input direction relative to the enemy. fromTarget
        /// is the enemy and toTarget is the player, which must carry an Entity.
        /// </summary>
        public static MoveInfo GetCurrentDistanceAndHeading(Transform fromTarget, Transform toTarget)
        {
            if (!fromTarget || !toTarget)
                return null;

            // Ten distance bands of 1.5 units reach 15, the cut-off below.
            int t = Mathf.CeilToInt(10);

            float distance = Vector3.Distance(fromTarget.position, toTarget.position);

            if (distance > 15)
                return null;

            MoveInfo moveInfo = new MoveInfo();

            // Band i covers 1.5i plus or minus 0.75, so a distance of 4 units gives band 3. Below
            // 0.75 units no band matches and the index stays 0.
            for (int i = 1; i <= t; i++)
            {
                if (Mathf.Abs(distance - (i * 1.5f)) < 0.75f)
                {
                    moveInfo.DistanceIndex = (uint)i;
                }
            }

            float angleJump = 45;
            Vector3 toTargetInputVector = toTarget.GetComponent<Entity>().inputVector.normalized;
            // Points from the player toward the enemy, so input aimed at the enemy has an angle of
            // 0.
            Vector3 toTargetDirection = (fromTarget.position - toTarget.position);
            // World direction is measured against world +z.
            Vector3 upDir = Vector3.forward;

            float unsignedAngleBetween = Vector3.Angle(toTargetDirection.normalized, toTargetInputVector);
            float unsignedAngleUpDir = Vector3.Angle(upDir, toTargetInputVector);

            // The dot product with the perpendicular of the direction tells which side the input
            // lies on; its sign turns the 0 to 180 angle into -180 to 180.
            float signedAngleBetween = Vector3.Dot(
                -(Vector3.Cross(toTargetDirection.normalized, Vector3.up)),
                toTargetInputVector);

            float signedAngleUpDir = Vector3.Dot(
                -(Vector3.Cross(upDir, Vector3.up)),
                toTargetInputVector);


            float angleBetween = unsignedAngleBetween * Mathf.Sign(signedAngleBetween);
            float angleUpDIr = unsignedAngleUpDir * Mathf.Sign(signedAngleUpDir);

            // 45-degree bins with half-width 22.5 map an angle of i*45 to index (i+4)%8. So 0
            // gives 4, 50 gives 5, -90 gives 2, and both -180 and 180 give 0.
            for (int i = -4; i <= 4; i++)
            {
                if (Mathf.Abs(angleBetween - (i * angleJump)) < angleJump * 0.5f)
                {
                    moveInfo.DirectionIndex = (uint)((i + 4) % 8);
                }

                if (Mathf.Abs(angleUpDIr - (i * angleJump)) < angleJump * 0.5f)
                {
                    moveInfo.GlobalDirectionIndex = (uint)((i + 4) % 8);
                }
            }

            return moveInfo;
        }
    }

    /// <summary>
    /// Both sides of a transition pair, as returned by the two-code DecodeInfo.
    /// </summary>
    [Serializable]
    public class DecodedInfo
    {
        public State d_FromState;
        public State d_ToState;

        public MoveInfo d_FromMoveInfo = new MoveInfo();
        public MoveInfo d_ToMoveInfo = new MoveInfo();

        public bool d_attackLanded;
    }

    /// <summary>
    /// One side of a transition, as returned by the single-code DecodeInfo.
    /// </summary>
    [Serializable]
    public class SDecodedInfo
    {
        public State State;
        public MoveInfo moveInfo = new MoveInfo();
        public bool AttackLanded;
    }

    /// <summary>
    /// Buckets of one sample: direction and world direction run 0 to 7, and distance runs 0 to 10.
    /// </summary>
    [Serializable]
    public class MoveInfo
    {
        public uint DirectionIndex;
        public uint GlobalDirectionIndex;
        public uint DistanceIndex;
    }


    #endregion
}
