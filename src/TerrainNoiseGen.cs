/*
 * Builds the world at start. A coroutine fetches the current time from a web service, turns the
 * date into a hashed seed, and passes two numbers derived from it to GPU compute kernels. Kernel 0
 * produces the heightmap applied to terrainData, kernel 1 appends candidate positions that
 * InstantiateObjects turns into biome-specific trees and rocks, and kernel 4 sorts positions by
 * biome into the Final position lists that QuestManager samples for spawns. A boss room can then
 * be placed by CalculateBossRoomPosition and carved by CreateBossRoom, which runs kernel 2 over
 * the stored heights and removes nearby objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace CALBERIA
{
    public class TerrainNoiseGen : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; QuestManager and WorldCenterPositioning reach this component through it.
        /// </summary>
        public static TerrainNoiseGen instance;

        public Entity player;

        [SerializeField] private RenderTexture noiseTexture;
        [SerializeField] private ComputeShader TerrainNoiseCompute;

        /// <summary>
        /// Height buffer shared by kernels 0 and 1; CreateBossRoom allocates a fresh one for kernel
        /// 2.
        /// </summary>
        private ComputeBuffer noiseBuffer;
        private ComputeBuffer objectBuffer;

        public int GetMapSize() { return mapSize; }

        private const int noiseOctaves = 6;
        private const float noiseScale = 0.2f;
        /// <summary>
        /// Flat height array read back from kernel 0 and kept so that CreateBossRoom can send the
        /// heights to the GPU again after the first buffer is released.
        /// </summary>
        private float[] heightValuesFromCompute;
        /// <summary>
        /// Candidates appended by kernel 1, where x is world x and y is world z.
        /// </summary>
        public Vector2[] objectPositions;
        public Vector2[] enemyPositions;

        [Header("Terrain Properties")]
        [SerializeField] public TerrainData terrainData;
        /// <summary>
        /// Vertical terrain size; normalized heights are multiplied by it to get world heights, as
        /// in CreateBossRoom.
        /// </summary>
        public readonly int mapHeight = 256;

        /// <summary>
        /// Drives every buffer size and dispatch, while the terrain width is written as the literal
        /// 512 elsewhere, so the two agree only while this stays 512.
        /// </summary>
        private const int mapSize = 512;

        public float[,] heightValues2D { get; private set; }

        [Header("Terrain Population")]
        public MapObjectData mapObjectData;
        private const float threshold = 0.85f;
        private const float objectNoiseScale = 0.2f;
        private const int objectNoiseOctaves = 6;

        [Range(1, 10)]
        [SerializeField] private int MaxObjectsPerPoint = 1;
        [Range(0,1)]
        public float objectFavor = 0.5f;

        /// <summary>
        /// Every tree and rock spawned by InstantiateObjects; DestroyObjectInstances and
        /// CreateBossRoom prune it.
        /// </summary>
        public List<GameObject> objects = new();

        ComputeBuffer barrenLocationBuffer;
        ComputeBuffer grassLocationBuffer;
        ComputeBuffer sandLocationBuffer;
        ComputeBuffer snowLocationBuffer;
        /// <summary>
        /// Raw per-biome readbacks from kernel 4, thinned into the Final lists below.
        /// </summary>
        Vector3[] BarrenLocationPositions;
        Vector3[] GrassLocationPositions;
        Vector3[] SandLocationPositions;
        Vector3[] SnowLocationPositions;

        //function to use for final location filtered information for biomes (for quests)
        public List<Vector3> FinalBarrenPositions = new();
        public List<Vector3> FinalGrassPositions = new();
        public List<Vector3> FinalSandPositions = new();
        public List<Vector3> FinalSnowPositions = new();

        private void Awake()
        {
            instance = this;
        }
        private void Start()
        {
            // Generation waits for the web request, so the objects and Final lists stay empty
            // until CallTime resumes.
            GetTime();
        }


        public void GetTime()
        {
            StartCoroutine(CallTime());
        }

        IEnumerator CallTime()
        {
            using UnityWebRequest req = UnityWebRequest.Get("https://timeapi.io/api/time/current/zone?timeZone=Europe%2FAmsterdam");
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Accept", " text/plain");

            // Any exception while parsing the response below falls back to a fixed seed.
            yield return req.SendWebRequest();

            try
            {
                dateTimeHolder = JsonUtility.FromJson<DateTimeHolder>(req.downloadHandler.text);
                seed = FormatDateStringToUlong(dateTimeHolder.dateTime, useTime);
                // preSeed takes the unhashed date seed only while it is still zero; after that,
                // only CalculateBossRoomPosition advances it.
                if (preSeed == 0)
                {
                    preSeed = seed;
                }
            }
            catch
            {
                seed = 576460752303423487;
            }

            // Hashed on both paths, so the fallback constant is scrambled too.
            seed = HASH(seed);

            // Two overlapping decimal slices of the hashed seed: for 123456789012, seed1 = 789012
            // and seed2 = 1234567 % 1000000 = 234567. Both stay below 10^6, which a float holds
            // exactly.
            float seed1 = (float)(seed % 1000000);
            float seed2 = (float)(seed / 100000 % 1000000);

            // Remainder of seed1 over seed2 as a fraction of seed2: 789012 % 234567 = 85311, so
            // objectFavor ≈ 0.364.
            objectFavor = Mathf.Clamp((seed1 % seed2) / seed2, 0f, 1f);

            // One 4-byte float per height sample, mapSize x mapSize samples.
            noiseBuffer = new ComputeBuffer(mapSize * mapSize, 4);
            TerrainNoiseCompute.SetBuffer(0, "NoiseValues", noiseBuffer);
            TerrainNoiseCompute.SetFloat("mapSize", mapSize);
            TerrainNoiseCompute.SetInt("noiseOctaves", noiseOctaves);
            TerrainNoiseCompute.SetFloat("noiseScale", noiseScale);
            TerrainNoiseCompute.SetFloat("seed1", seed1);
            TerrainNoiseCompute.SetFloat("seed2", seed2);

            // ClosestPowerOfTwo(512) / 8 gives 64 thread groups on each axis.
            TerrainNoiseCompute.Dispatch(0, Mathf.ClosestPowerOfTwo(mapSize) / 8, Mathf.ClosestPowerOfTwo(mapSize) / 8, 1);

            heightValuesFromCompute = new float[mapSize * mapSize];

            noiseBuffer.GetData(heightValuesFromCompute);

            heightValues2D = To2DArray(heightValuesFromCompute, heightValuesFromCompute.Length, mapSize);

            terrainData.size = new Vector3(512, mapHeight, 512);
            // TerrainData treats these heights as 0 to 1 fractions of the size's y, which is
            // mapHeight.
            terrainData.SetHeights(0, 0, heightValues2D);

            noiseTexture = new RenderTexture(mapSize, mapSize, 24)
            {
                enableRandomWrite = true,
                name = "TerrainPopulationTexture"
            };
            noiseTexture.Create();

            // Append buffer of Vector2 (stride 8) with room for one entry per cell; the counter is
            // zeroed so the appended count starts fresh.
            objectBuffer = new ComputeBuffer(mapSize * mapSize, 8, ComputeBufferType.Append);
            objectBuffer.SetCounterValue(0);

            TerrainNoiseCompute.SetTexture(1, "noiseTex", noiseTexture);
            TerrainNoiseCompute.SetBuffer(1, "positions", objectBuffer);
            // Kernel 1 reads the same height buffer kernel 0 filled.
            TerrainNoiseCompute.SetBuffer(1, "NoiseValues", noiseBuffer);
            TerrainNoiseCompute.SetFloat("threshold", threshold);
            TerrainNoiseCompute.SetFloat("mapSize", mapSize);
            TerrainNoiseCompute.SetInt("objNoiseOctaves", objectNoiseOctaves);
            TerrainNoiseCompute.SetInt("maxItems", MaxObjectsPerPoint);
            TerrainNoiseCompute.SetFloat("objNoiseScale", objectNoiseScale);
            TerrainNoiseCompute.SetFloat("seed1", seed1);
            TerrainNoiseCompute.SetFloat("seed2", seed2);

            TerrainNoiseCompute.Dispatch(1, Mathf.ClosestPowerOfTwo(mapSize) / 8, Mathf.ClosestPowerOfTwo(mapSize) / 8, 1);

            ComputeBuffer countBuffer = new ComputeBuffer(1, 4, ComputeBufferType.IndirectArguments);
            int[] count = new int[1];
            countBuffer.SetData(count);
            // CopyCount writes the append counter into countBuffer, giving how many positions
            // kernel 1 actually appended; only that many are read back.
            ComputeBuffer.CopyCount(objectBuffer, countBuffer, 0);
            countBuffer.GetData(count);

            objectPositions = new Vector2[count[0]];
            objectBuffer.GetData(objectPositions);
            countBuffer.Release();

            // Objects are placed from the CPU copy, while objectBuffer stays alive because kernel
            // 4 reads it below.
            InstantiateObjects();

            //barren/grass/sand/snow location detection begin================================================
            barrenLocationBuffer = new ComputeBuffer(mapSize * mapSize / 2, 12, ComputeBufferType.Append);
            barrenLocationBuffer.SetCounterValue(0);

            grassLocationBuffer = new ComputeBuffer(mapSize * mapSize / 2, 12, ComputeBufferType.Append);
            grassLocationBuffer.SetCounterValue(0);

            sandLocationBuffer = new ComputeBuffer(mapSize * mapSize / 2, 12, ComputeBufferType.Append);
            sandLocationBuffer.SetCounterValue(0);

            snowLocationBuffer = new ComputeBuffer(mapSize * mapSize / 2, 12, ComputeBufferType.Append);
            snowLocationBuffer.SetCounterValue(0);
            // Kernel 4 reads the first splat-map texture together with kernel 1's positions and
            // count.
            TerrainNoiseCompute.SetTexture(4, "SplatMap", terrainData.alphamapTextures[0]);
            TerrainNoiseCompute.SetBuffer(4, "barrenLocations", barrenLocationBuffer);
            TerrainNoiseCompute.SetBuffer(4, "grassLocations", grassLocationBuffer);
            TerrainNoiseCompute.SetBuffer(4, "sandLocations", sandLocationBuffer);
            TerrainNoiseCompute.SetBuffer(4, "snowLocations", snowLocationBuffer);
            TerrainNoiseCompute.SetBuffer(4, "objectPositons", objectBuffer);
            TerrainNoiseCompute.SetInt("objectCount", count[0]);

            TerrainNoiseCompute.Dispatch(4, Mathf.ClosestPowerOfTwo(mapSize) / 8, Mathf.ClosestPowerOfTwo(mapSize) / 8, 1);

            FinalBarrenPositions = new List<Vector3>();
            FinalGrassPositions = new List<Vector3>();
            FinalSandPositions = new List<Vector3>();
            FinalSnowPositions = new List<Vector3>();

            countBuffer = new ComputeBuffer(1, 4, ComputeBufferType.IndirectArguments);
            count = new int[1];
            countBuffer.SetData(count);

            ComputeBuffer.CopyCount(barrenLocationBuffer, countBuffer, 0);
            countBuffer.GetData(count);

            BarrenLocationPositions = new Vector3[count[0]];
            barrenLocationBuffer.GetData(BarrenLocationPositions);
            for(int i = 0; i < BarrenLocationPositions.Length; i++)
            {
                // Keeps every 200th entry: 1000 locations yield indices 0, 200, 400, 600 and 800,
                // five points in all. The other biomes use the same step.
                if(i % 200 == 0)
                    FinalBarrenPositions.Add(BarrenLocationPositions[i]);
            }
            countBuffer.Release();

            countBuffer = new ComputeBuffer(1, 4, ComputeBufferType.IndirectArguments);
            count = new int[1];
            countBuffer.SetData(count);

            ComputeBuffer.CopyCount(grassLocationBuffer, countBuffer, 0);
            countBuffer.GetData(count);

            GrassLocationPositions = new Vector3[count[0]];
            grassLocationBuffer.GetData(GrassLocationPositions);
            for(int i = 0; i < GrassLocationPositions.Length; i++)
                if(i % 200 == 0)
                 FinalGrassPositions.Add(GrassLocationPositions[i]);
            countBuffer.Release();

            countBuffer = new ComputeBuffer(1, 4, ComputeBufferType.IndirectArguments);
            count = new int[1];
            countBuffer.SetData(count);

            ComputeBuffer.CopyCount(sandLocationBuffer, countBuffer, 0);
            countBuffer.GetData(count);

            SandLocationPositions = new Vector3[count[0]];
            sandLocationBuffer.GetData(SandLocationPositions);
            for(int i = 0; i < SandLocationPositions.Length; i++)
                if(i % 200 == 0)
                 FinalSandPositions.Add(SandLocationPositions[i]);
            countBuffer.Release();

            countBuffer = new ComputeBuffer(1, 4, ComputeBufferType.IndirectArguments);
            count = new int[1];
            countBuffer.SetData(count);

            ComputeBuffer.CopyCount(snowLocationBuffer, countBuffer, 0);
            countBuffer.GetData(count);

            SnowLocationPositions = new Vector3[count[0]];
            snowLocationBuffer.GetData(SnowLocationPositions);
            for(int i = 0; i < SnowLocationPositions.Length; i++)
                if(i % 200 == 0)
                 FinalSnowPositions.Add(SnowLocationPositions[i]);
            countBuffer.Release();

            //barren/grass/sand/snow location detection end================================================

            objectBuffer.Release();
            // Freed only after kernel 4 has finished with objectBuffer; CreateBossRoom later
            // builds its own buffer from heightValuesFromCompute.
            noiseBuffer.Release();
            barrenLocationBuffer.Release();
            grassLocationBuffer.Release();
            sandLocationBuffer.Release();
            snowLocationBuffer.Release();
            objectBuffer.Dispose();
            noiseBuffer.Dispose();
        }


        public int GetMapType(int posX, int posY)
        {
            // One alphamap sample at (posX, posY), indexed [0, 0, layer].
            float[,,] splatData = terrainData.GetAlphamaps(posX, posY, 1, 1);

            int terType = 0;
            float terMax = splatData[0, 0, 0];

            // Picks the strongest of the first four layers, and strict comparisons keep the lower
            // layer on a tie, so weights 0.2, 0.5, 0.5, 0.1 return 1. The terrain needs at least
            // four layers, and the result indexes the biome entries and materials in
            // mapObjectData.
            if (terMax < splatData[0, 0, 1])
            {
                terMax = splatData[0, 0, 1];
                terType = 1;
            }
            if (terMax < splatData[0, 0, 2])
            {
                terMax = splatData[0, 0, 2];
                terType = 2;
            }
            if (terMax < splatData[0, 0, 3])
            {
                terMax = splatData[0, 0, 3];
                terType = 3;
            }
            return terType;
        }

        public int GetMapType(Vector3 pos)
        {
            int posX = (int)pos.x;
            // World z becomes the second coordinate.
            int posY = (int)pos.z;

            return GetMapType(posX, posY);
        }

        public void InstantiateObjects()
        {
            // Clears earlier objects so repeated calls do not stack them.
            DestroyObjectInstances();

            for (int i = 0; i < objectPositions.Length; i++)
            {
                // About half the candidate positions are skipped at random.
                float random = Random.Range(0.0f, 1.0f);
                if(random < 0.5f)
                    continue;

                int posX = (int)objectPositions[i].x;
                int posZ = (int)objectPositions[i].y;
                float posY = terrainData.GetHeight(posX, posZ);

                int biome = GetMapType(posX, posZ);
                // One draw decides both the prefab and the material below, so a tree prefab always
                // gets its biome's tree material.
                random = Random.Range(0.0f, 1.0f);
                MapObjects biomeInfo = mapObjectData.mapObjects[biome];

                GameObject object1 = Instantiate((random > objectFavor)
                    ? biomeInfo.treeObjects[Random.Range(0, biomeInfo.treeObjects.Count)]
                    : biomeInfo.rockObjects[Random.Range(0, biomeInfo.rockObjects.Count)],
                    new Vector3(objectPositions[i].x, posY, objectPositions[i].y), Quaternion.identity);
                object1.transform.GetComponent<MeshRenderer>().material = (random > objectFavor) ? mapObjectData.treeObjectMaterials[biome] : mapObjectData.rockObjectMaterials[biome];
                object1.transform.parent = this.transform;
                objects.Add(object1);
            }
        }


        public void DestroyObjectInstances()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                DestroyImmediate(objects[i]);
            }

            objects.Clear();

            // After the tracked objects are gone, up to 101 leftover children are removed from the
            // front, always leaving the last child in place.
            int deathClock = 100;
            while (transform.childCount > 1 && deathClock >= 0)
            {
                DestroyImmediate(transform.GetChild(0).gameObject);
                deathClock--;
            }
        }

        [Space]
        [Header("Boss Room")]
        public Vector2 roomPosition;
        [Range(20, 50)]
        public float roomSize;

        /// <summary>
        /// pass x and y (or don't) and get a position for the room
        /// tbh auto-room creation is kinda scuffed at the moment, so you're better off just passing in a world position manually as a seperate thing
        /// this'll be useful if you need to calculate a position based on something
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void CalculateBossRoomPosition(float x = 0f, float y = 0f)
        {
            // Both coordinates must be non-zero to be used directly; passing one or none falls
            // through to the seeded search.
            if (x != 0 && y != 0) { roomPosition = new(x, y); return; }

            float bX, bY;
            Vector2 pos;
            Vector3 difference;

            do
            {
                // Each try hashes the current preSeed and then moves preSeed to HASH(preSeed + 1),
                // so retries and later calls give different rooms.
                var roominess = HASH(preSeed);
                preSeed += 1;
                preSeed = HASH(preSeed);

                // The ulong is reduced modulo the float span 512 - 8 * roomSize. With roomSize 20
                // that span is 352, so after the 4 * roomSize offset the centre falls in [80, 432)
                // on each axis.
                bX = roominess % ((512 - (8 * roomSize)));
                bY = (roominess / 100000 % 1000000) % ((512 - (8 * roomSize)));

                pos = new Vector2(bX + (4 * roomSize), bY + (4 * roomSize));
                // Horizontal offset from the player; the loop retries while the room centre lies
                // within 2.5 * roomSize of them, which is 50 units for a size-20 room.
                difference = Vector3.ProjectOnPlane(player.transform.position, Vector3.up) - new Vector3(pos.x, 0, pos.y);
            } while (difference.magnitude < (roomSize * 2.5f));

            roomPosition = new(bX + (4 * roomSize), bY + (4 * roomSize));
        }

        [HideInInspector] public DateTimeHolder dateTimeHolder;
        /// <summary>
        /// Boss-room seed, taken from the first date seed and advanced by every
        /// CalculateBossRoomPosition try.
        /// </summary>
        [HideInInspector] public ulong preSeed;
        [HideInInspector] public ulong seed;

        /// <summary>
        /// When true, FormatDateStringToUlong also adds time-of-day digits, so the seed changes
        /// within a day; when false, the seed stays the same for a whole day.
        /// </summary>
        [HideInInspector]
        public bool useTime = false; //tamper false random true

        public void CreateBossRoom()
        {
            // Filled from the stored heights, so CallTime must already have produced
            // heightValuesFromCompute.
            noiseBuffer = new ComputeBuffer((mapSize + 1) * (mapSize + 1), 4);
            noiseBuffer.SetData(heightValuesFromCompute);
            TerrainNoiseCompute.SetBuffer(2, "NoiseValues", noiseBuffer);
            // The shader receives the room position with x and y swapped.
            var posTest = roomPosition;
            var temp = posTest.x;
            posTest.x = posTest.y;
            posTest.y = temp;
            TerrainNoiseCompute.SetVector("roomPosition", posTest);
            TerrainNoiseCompute.SetFloat("roomDimension", roomSize);
            TerrainNoiseCompute.Dispatch(2, Mathf.ClosestPowerOfTwo(mapSize) / 8, Mathf.ClosestPowerOfTwo(mapSize) / 8, 1);
            // The carved heights replace the stored array, so a later CreateBossRoom starts from
            // already-carved terrain.
            noiseBuffer.GetData(heightValuesFromCompute);
            noiseBuffer.Dispose();
            heightValues2D = To2DArray(heightValuesFromCompute, heightValuesFromCompute.Length, mapSize);

            terrainData.size = new Vector3(512, mapHeight, 512);
            terrainData.SetHeights(0, 0, heightValues2D);

            float nextY = heightValues2D[(int)roomPosition.x, (int)roomPosition.y] * mapHeight;

            List<GameObject> newObjects = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                // Both points are projected onto the ground plane, so only horizontal distance
                // counts. Objects beyond roomSize + 5 survive, so with roomSize 20 anything within
                // 25 units of the centre is destroyed.
                if (Vector3.Distance(Vector3.ProjectOnPlane(go.transform.position, Vector3.up), Vector3.ProjectOnPlane(new Vector3(roomPosition.x, nextY, roomPosition.y), Vector3.up)) > roomSize + 5)
                {
                    newObjects.Add(go);
                }
            }

            foreach (GameObject go in objects)
            {
                if (!newObjects.Contains(go))
                {
                    DestroyImmediate(go);
                }
            }
            objects = newObjects;
        }

        #region functions
        //takes a date string and turns its digits into a ulong seed
        public static ulong FormatDateStringToUlong(string dateTime, bool useTime = false)
        {
            // Parsing follows the current culture's rules.
            System.DateTime date = System.DateTime.Parse(dateTime);

            // The invariant culture's date text (MM/dd/yyyy ...) without separators; the first eight
            // characters form the number.
            string dateSub = date.Date.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace("/", "");
            dateSub = dateSub.Substring(0, 8);

            if (!useTime)
            {
                // Date only, so every successful request on the same day gives the same seed.
                return ulong.Parse(dateSub);
            }
            else
            {
                // Adds the first eight characters of the time-of-day text, with colons and dots
                // removed, to the date number.
                return ulong.Parse(date.TimeOfDay.ToString().Replace(":", "").Replace(".", "").Substring(0, 8)) + ulong.Parse(dateSub);
            }
        }

        /// <summary>
        /// Multiplies by 257934 and then twice by the input, and shifts right by 7, with ulong
        /// overflow wrapping in the default unchecked context. HASH(1) = 257934 &gt;&gt; 7 = 2015,
        /// HASH(2) = 2063472 &gt;&gt; 7 = 16120, and 0 maps to 0.
        /// </summary>
        public static ulong HASH(ulong seed)
        {
            ulong copy = seed;
            seed *= 257934;
            seed *= copy;
            seed *= copy;
            seed >>= 7;
            return seed;
        }

        public static float[,] To2DArray(float[] values, int length, int size)
        {
            float[,] newValue = new float[size, size];
            for (int i = 0; i < length; i++)
            {
                // With size 512, i = 2 lands at [2, 0] and i = 513 at [1, 1].
                newValue[i % size, i / size] = values[i];
            }

            return newValue;
        }

        public static Vector3 WorldCenterPositioning()
        {
            // Map centre, placed 3 units above the terrain height sampled at (256, 256).
            Vector3 pos = new(256, 0, 256);
            float checkY = instance.terrainData.GetHeight(256, 256);
            pos.y = checkY + 3;
            return pos;
        }
        #endregion
    }
}
