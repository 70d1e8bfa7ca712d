// Stand-in for Unity's compute and texture types: ComputeBuffer and textures are plain in-memory data holders;
// ComputeShader keeps its parameters and runs CPU kernels (see TerrainComputeKernels). No GPU, no formats, no mipmaps.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum ComputeBufferType { Default = 0, Raw = 1, Append = 2, Counter = 4, Constant = 8, Structured = 16, IndirectArguments = 256 }

    public class ComputeBuffer : IDisposable
    {
        private byte[] bytes;
        internal int counter;

        public int count { get; }
        public int stride { get; }

        public ComputeBuffer(int count, int stride, ComputeBufferType type = ComputeBufferType.Default)
        {
            this.count = count;
            this.stride = stride;
            bytes = new byte[(long)count * stride];
        }

        // Copies as many bytes as both the array and the buffer hold.
        public void SetData<T>(T[] data) where T : struct
        {
            Span<byte> src = MemoryMarshal.AsBytes(data.AsSpan());
            src.Slice(0, Math.Min(src.Length, bytes.Length)).CopyTo(bytes);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            Span<byte> dst = MemoryMarshal.AsBytes(data.AsSpan());
            bytes.AsSpan(0, Math.Min(dst.Length, bytes.Length)).CopyTo(dst);
        }

        public void SetCounterValue(uint counterValue)
        {
            counter = (int)counterValue;
        }

        // Writes the append counter of src as an int into dst at the byte offset.
        public static void CopyCount(ComputeBuffer src, ComputeBuffer dst, int dstOffsetBytes)
        {
            MemoryMarshal.Write(dst.bytes.AsSpan(dstOffsetBytes), in src.counter);
        }

        internal Span<T> As<T>() where T : struct => MemoryMarshal.Cast<byte, T>(bytes.AsSpan());

        // Appends one element; appends past the end are dropped and not counted.
        internal void Append<T>(T value) where T : struct
        {
            if (counter >= count)
                return;
            MemoryMarshal.Write(bytes.AsSpan(counter * stride), in value);
            counter++;
        }

        public void Release()
        {
            bytes = Array.Empty<byte>();
        }

        public void Dispose()
        {
            Release();
        }
    }

    public class ComputeShader : Object
    {
        private readonly Action<ComputeShader, int, int, int>[] kernels;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        // kernels[i](shader, threadsX, threadsY, threadsZ) stands in for kernel i.
        internal ComputeShader(Action<ComputeShader, int, int, int>[] kernels)
        {
            this.kernels = kernels;
        }

        // Buffers and textures are kept by name for all kernels alike.
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => values[name] = buffer;
        public void SetTexture(int kernelIndex, string name, Texture texture) => values[name] = texture;
        public void SetFloat(string name, float val) => values[name] = val;
        public void SetInt(string name, int val) => values[name] = val;
        public void SetVector(string name, Vector4 val) => values[name] = val;
        public void SetVector(string name, Vector2 val) => values[name] = new Vector4(val.x, val.y, 0, 0);

        // Thread groups of 8 x 8 x 1 threads.
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            kernels[kernelIndex](this, threadGroupsX * 8, threadGroupsY * 8, threadGroupsZ);
        }

        internal T Get<T>(string name) where T : class => values.TryGetValue(name, out var v) ? v as T : null;

        internal float GetFloat(string name, float fallback = 0f)
        {
            if (!values.TryGetValue(name, out var v))
                return fallback;
            return v is int i ? i : (float)v;
        }

        internal int GetInt(string name, int fallback = 0)
        {
            if (!values.TryGetValue(name, out var v))
                return fallback;
            return v is float f ? (int)f : (int)v;
        }

        internal Vector4 GetVector(string name) => values.TryGetValue(name, out var v) ? (Vector4)v : new Vector4(0, 0, 0, 0);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // Coordinates are clamped to the edge.
        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = color;
        }
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public bool enableRandomWrite;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public bool Create() => true;
    }
}
