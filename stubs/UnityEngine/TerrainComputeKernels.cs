// Stand-in for the terrain compute shader asset: its kernels run on the CPU, worked out from TerrainNoiseGen's calls.
// Flat cell index = fast + slow * mapSize (fast = world z, slow = world x). Kernel 3 and noiseTex output are left out.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class TerrainComputeKernels
    {
        // The shader asset the host hands to TerrainNoiseGen.
        public static ComputeShader Create()
        {
            return new ComputeShader(new Action<ComputeShader, int, int, int>[] { Heights, Objects, Room, null, Biomes })
            {
                name = "TerrainNoiseCompute"
            };
        }

        private static uint Seed(ComputeShader s, uint salt)
        {
            return Mix((uint)s.GetFloat("seed1") * 2654435761u ^ (uint)s.GetFloat("seed2") * 40503u ^ salt);
        }

        private static uint Mix(uint h)
        {
            h ^= h >> 16;
            h *= 0x7feb352du;
            h ^= h >> 15;
            h *= 0x846ca68bu;
            h ^= h >> 16;
            return h;
        }

        private static float Hash(int x, int y, uint seed)
        {
            return (Mix(seed ^ Mix((uint)x * 0x9E3779B1u + (uint)y * 0x85EBCA77u)) & 0xFFFFFF) / 16777216f;
        }

        // Value noise in 0..1 with smooth interpolation.
        private static float Noise(float x, float y, uint seed)
        {
            int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
            float tx = x - x0, ty = y - y0;
            tx = tx * tx * (3 - 2 * tx);
            ty = ty * ty * (3 - 2 * ty);
            float a = Hash(x0, y0, seed) + (Hash(x0 + 1, y0, seed) - Hash(x0, y0, seed)) * tx;
            float b = Hash(x0, y0 + 1, seed) + (Hash(x0 + 1, y0 + 1, seed) - Hash(x0, y0 + 1, seed)) * tx;
            return a + (b - a) * ty;
        }

        // Fractal sum of octaves (each twice the frequency and half the weight), normalised to 0..1.
        private static float Fractal(float x, float y, int octaves, uint seed)
        {
            float sum = 0, weight = 1, total = 0;
            for (int o = 0; o < Math.Max(1, octaves); o++)
            {
                sum += Noise(x, y, seed + (uint)o * 101u) * weight;
                total += weight;
                weight *= 0.5f;
                x *= 2;
                y *= 2;
            }
            return sum / total;
        }

        // Kernel 0: NoiseValues = gentle fractal height in 0..1 (0.1 to 0.3 of the map height).
        private static void Heights(ComputeShader s, int nx, int ny, int nz)
        {
            int size = (int)s.GetFloat("mapSize");
            var values = s.Get<ComputeBuffer>("NoiseValues").As<float>();
            float scale = s.GetFloat("noiseScale") / 32f;
            int octaves = s.GetInt("noiseOctaves");
            uint seed = Seed(s, 1);
            for (int slow = 0; slow < Math.Min(ny, size); slow++)
                for (int fast = 0; fast < Math.Min(nx, size); fast++)
                    values[fast + slow * size] = 0.1f + 0.2f * Fractal(fast * scale, slow * scale, octaves, seed);
        }

        // Kernel 1: appends Vector2 (world x, world z) to positions where object noise passes threshold,
        // 1 to maxItems items a point, jittered inside the cell.
        private static void Objects(ComputeShader s, int nx, int ny, int nz)
        {
            int size = (int)s.GetFloat("mapSize");
            var positions = s.Get<ComputeBuffer>("positions");
            float threshold = s.GetFloat("threshold");
            int maxItems = Math.Max(1, s.GetInt("maxItems"));
            float scale = s.GetFloat("objNoiseScale") / 8f;
            int octaves = s.GetInt("objNoiseOctaves");
            uint seed = Seed(s, 2), cellSeed = Seed(s, 3);
            for (int slow = 0; slow < Math.Min(ny, size); slow++)
                for (int fast = 0; fast < Math.Min(nx, size); fast++)
                {
                    // Clustered (forests and rock fields) by the fractal, sparse by the per-cell hash.
                    float v = Hash(fast, slow, cellSeed) * (0.6f + 0.4f * Fractal(fast * scale, slow * scale, octaves, seed));
                    if (v <= threshold)
                        continue;
                    int items = Math.Min(maxItems, 1 + (int)((v - threshold) / (1.05f - threshold) * maxItems));
                    for (int k = 0; k < items; k++)
                        positions.Append(new Vector2(slow + Hash(fast, slow, cellSeed + 7u + (uint)k), fast + Hash(slow, fast, cellSeed + 11u + (uint)k)));
                }
        }

        // Kernel 2: flattens NoiseValues to the centre height within 1.25 x roomDimension of roomPosition
        // (x = fast axis, y = slow axis), blending back to the old heights over the next roomDimension.
        private static void Room(ComputeShader s, int nx, int ny, int nz)
        {
            int size = (int)s.GetFloat("mapSize");
            var values = s.Get<ComputeBuffer>("NoiseValues").As<float>();
            Vector4 room = s.GetVector("roomPosition");
            float dim = s.GetFloat("roomDimension"), inner = dim * 1.25f;
            int cf = Math.Clamp((int)room.x, 0, size - 1), cs = Math.Clamp((int)room.y, 0, size - 1);
            float centre = values[cf + cs * size];
            for (int slow = 0; slow < Math.Min(ny, size); slow++)
                for (int fast = 0; fast < Math.Min(nx, size); fast++)
                {
                    float d = MathF.Sqrt((fast - room.x) * (fast - room.x) + (slow - room.y) * (slow - room.y));
                    if (d >= inner + dim)
                        continue;
                    float t = Math.Clamp((d - inner) / dim, 0f, 1f);
                    t = t * t * (3 - 2 * t);
                    int i = fast + slow * size;
                    values[i] = centre + (values[i] - centre) * t;
                }
        }

        // Kernel 4: appends Vector3 (world x, height, world z) of every cell without an object to the buffer of its
        // strongest SplatMap channel (RGBA = barren, grass, sand, snow; ties keep the first). Height is
        // NoiseValues x mapHeight (256 unless set).
        private static void Biomes(ComputeShader s, int nx, int ny, int nz)
        {
            int size = (int)s.GetFloat("mapSize");
            var splat = s.Get<Texture2D>("SplatMap");
            var heights = s.Get<ComputeBuffer>("NoiseValues");
            float mapHeight = s.GetFloat("mapHeight", 256f);
            var lists = new[] { "barrenLocations", "grassLocations", "sandLocations", "snowLocations" };
            var buffers = Array.ConvertAll(lists, n => s.Get<ComputeBuffer>(n));
            var taken = new HashSet<long>();
            var objectBuffer = s.Get<ComputeBuffer>("objectPositons");
            var objects = objectBuffer != null ? objectBuffer.As<Vector2>() : Span<Vector2>.Empty;
            for (int i = 0; i < Math.Min(s.GetInt("objectCount"), objects.Length); i++)
                taken.Add((long)(int)objects[i].x << 32 | (uint)(int)objects[i].y);
            for (int slow = 0; slow < Math.Min(ny, size); slow++)
                for (int fast = 0; fast < Math.Min(nx, size); fast++)
                {
                    if (taken.Contains((long)slow << 32 | (uint)fast))
                        continue;
                    Color c = splat.GetPixel(slow * splat.width / size, fast * splat.height / size);
                    int layer = 0;
                    float best = c.r;
                    if (c.g > best) { best = c.g; layer = 1; }
                    if (c.b > best) { best = c.b; layer = 2; }
                    if (c.a > best) { layer = 3; }
                    float h = heights != null ? heights.As<float>()[fast + slow * size] * mapHeight : 0f;
                    buffers[layer]?.Append(new Vector3(slow, h, fast));
                }
        }
    }
}
