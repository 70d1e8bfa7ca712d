// Stand-in for Unity's Terrain and TerrainData: a heightfield and splat (alpha) maps held in memory.
// Leaves out drawing, terrain layers, trees, details, holes and neighbours.
using System;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
    }

    public class TerrainData : Object
    {
        private float[,] heights = new float[513, 513];
        private float[,,] alphamaps = new float[512, 512, 4];

        public Vector3 size = new Vector3(512, 256, 512);

        // Setting the resolution clears the heights, as in Unity.
        public int heightmapResolution
        {
            get => heights.GetLength(0);
            set => heights = new float[value, value];
        }

        public int alphamapResolution
        {
            get => alphamaps.GetLength(0);
            set => alphamaps = new float[value, value, alphamapLayers];
        }

        public int alphamapLayers
        {
            get => alphamaps.GetLength(2);
            set => alphamaps = new float[alphamapResolution, alphamapResolution, value];
        }

        // heights[y, x] lands at sample (xBase + x, yBase + y); samples outside the map are dropped.
        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            int res = heightmapResolution;
            for (int y = 0; y < values.GetLength(0); y++)
                for (int x = 0; x < values.GetLength(1); x++)
                {
                    int sx = xBase + x, sy = yBase + y;
                    if (sx >= 0 && sy >= 0 && sx < res && sy < res)
                        heights[sy, sx] = values[y, x];
                }
        }

        public float GetHeight(int x, int y)
        {
            int max = heightmapResolution - 1;
            return heights[Math.Clamp(y, 0, max), Math.Clamp(x, 0, max)] * size.y;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int res = alphamapResolution, layers = Math.Min(alphamapLayers, map.GetLength(2));
            for (int j = 0; j < map.GetLength(0); j++)
                for (int i = 0; i < map.GetLength(1); i++)
                {
                    int ax = x + i, ay = y + j;
                    if (ax < 0 || ay < 0 || ax >= res || ay >= res)
                        continue;
                    for (int l = 0; l < layers; l++)
                        alphamaps[ay, ax, l] = map[j, i, l];
                }
        }

        // Returns [height, width, layer]; cells outside the map read the nearest edge cell.
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int max = alphamapResolution - 1, layers = alphamapLayers;
            var map = new float[height, width, layers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                {
                    int ax = Math.Clamp(x + i, 0, max), ay = Math.Clamp(y + j, 0, max);
                    for (int l = 0; l < layers; l++)
                        map[j, i, l] = alphamaps[ay, ax, l];
                }
            return map;
        }

        // Texture i holds layers 4i..4i+3 as RGBA; pixel (x, y) is alphamap cell [y, x].
        public Texture2D[] alphamapTextures
        {
            get
            {
                int res = alphamapResolution, layers = alphamapLayers;
                var textures = new Texture2D[(layers + 3) / 4];
                for (int t = 0; t < textures.Length; t++)
                {
                    var tex = new Texture2D(res, res) { name = "SplatAlpha " + t };
                    for (int y = 0; y < res; y++)
                        for (int x = 0; x < res; x++)
                        {
                            float L(int k) => 4 * t + k < layers ? alphamaps[y, x, 4 * t + k] : 0f;
                            tex.SetPixel(x, y, new Color(L(0), L(1), L(2), L(3)));
                        }
                    textures[t] = tex;
                }
                return textures;
            }
        }

        // World height above the terrain origin at local (x, z) in world units, bilinear; positions off the map
        // read the edge, so the ground goes on flat past it.
        internal float SampleHeight(float x, float z)
        {
            int max = heightmapResolution - 1;
            float fx = Math.Clamp(x / size.x * max, 0, max), fz = Math.Clamp(z / size.z * max, 0, max);
            int x0 = Math.Min((int)fx, max - 1), z0 = Math.Min((int)fz, max - 1);
            float tx = fx - x0, tz = fz - z0;
            float a = heights[z0, x0] + (heights[z0, x0 + 1] - heights[z0, x0]) * tx;
            float b = heights[z0 + 1, x0] + (heights[z0 + 1, x0 + 1] - heights[z0 + 1, x0]) * tx;
            return (a + (b - a) * tz) * size.y;
        }
    }
}
