// Stand-in for Unity's ComputeShader, ComputeBuffer, GraphicsBuffer, AsyncGPUReadback and NativeArray: buffers hold
// the data set on them; shaders run nothing (the real engine is not available here).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public class ComputeBuffer : IDisposable
    {
        internal byte[] Data;
        public int count { get; }
        public int stride { get; }

        public ComputeBuffer(int count, int stride)
        {
            if (count <= 0 || stride <= 0) throw new ArgumentException("ComputeBuffer count and stride must be positive");
            this.count = count; this.stride = stride; Data = new byte[count * stride];
        }

        public void SetData<T>(T[] data) where T : struct => SetData(data, 0, 0, data.Length);
        public void SetData<T>(T[] data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct =>
            GpuData.Write(Data, data, managedBufferStartIndex, computeBufferStartIndex, count);
        public void GetData<T>(T[] data) where T : struct => GpuData.Read(Data, data, 0, 0, Math.Min(data.Length, Data.Length / Unsafe.SizeOf<T>()));

        public void Release() => Data = null;
        public void Dispose() => Release();
    }

    public sealed class GraphicsBuffer : IDisposable
    {
        public enum Target { Index = 2 }
        internal byte[] Data;
        /// <summary>
        /// The target is ignored and count and stride are not checked here, while Unity throws an
        /// ArgumentException for a count or stride that is not positive.
        /// </summary>
        public GraphicsBuffer(Target target, int count, int stride) { Data = new byte[count * stride]; }
        public void SetData<T>(T[] data) where T : struct => GpuData.Write(Data, data, 0, 0, data.Length);
        public void Dispose() => Data = null;
    }

    internal static class GpuData
    {
        public static void Write<T>(byte[] target, T[] src, int srcStart, int dstStart, int count) where T : struct
        {
            if (target == null) throw new ObjectDisposedException("buffer", "The buffer has been released");
            var bytes = MemoryMarshal.AsBytes(src.AsSpan(srcStart, count));
            int size = bytes.Length / Math.Max(1, count);
            bytes.CopyTo(target.AsSpan(dstStart * size));
        }
        public static void Read<T>(byte[] source, T[] dst, int srcStart, int dstStart, int count) where T : struct
        {
            if (source == null) throw new ObjectDisposedException("buffer", "The buffer has been released");
            var bytes = MemoryMarshal.AsBytes(dst.AsSpan(dstStart, count));
            source.AsSpan(srcStart * (bytes.Length / Math.Max(1, count)), bytes.Length).CopyTo(bytes);
        }
    }

    public sealed class ComputeShader : Object
    {
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        internal ComputeShader() { }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => _params[name] = buffer;
        public void SetTexture(int kernelIndex, string name, Texture texture) => _params[name] = texture;
        public void SetFloats(string name, params float[] values) => _params[name] = values;
        // No GPU here: the kernel does not run, so its output buffers keep their data.
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        internal byte[] Data;
        public bool done => true;
        public bool hasError => Data == null;
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            var result = new T[Data.Length / Unsafe.SizeOf<T>()];
            MemoryMarshal.Cast<byte, T>(Data).CopyTo(result);
            return new NativeArray<T>(result);
        }
    }

    public static class AsyncGPUReadback
    {
        // Completes at once with a copy of the buffer's data (taken at the request, as Unity does).
        public static AsyncGPUReadbackRequest Request(ComputeBuffer src, Action<AsyncGPUReadbackRequest> callback = null)
        {
            var request = new AsyncGPUReadbackRequest { Data = (byte[])src.Data?.Clone() };
            // The callback runs inside Request, before it returns; in Unity it runs only when the
            // request completes, in a later frame.
            callback?.Invoke(request);
            return request;
        }
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] _items;
        /// <summary>
        /// The managed array itself is wrapped, so writes through the indexer change that array,
        /// while Unity's NativeArray(T[], Allocator) copies the array into native memory.
        /// </summary>
        public NativeArray(T[] array) { _items = array; }
        public int Length => _items?.Length ?? 0;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
        public void Dispose() => _items = null;
    }
}
