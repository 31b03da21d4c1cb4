// Stand-in for Unity.Collections.NativeArray<T> (Unity is not available here): a managed buffer shared by
// every copy of the struct, so a job that gets a copy writes where the caller reads.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    internal sealed class NativeBuffer<T>
    {
        public T[] Items;
        public int Count;

        public NativeBuffer(T[] items)
        {
            Items = items;
            Count = items.Length;
        }
    }

    public struct NativeArray<T> : IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        private readonly NativeBuffer<T> _buffer;

        /// <summary>
        /// The allocator is ignored and memory is managed, so an array never disposed leaks
        /// nothing, unlike Unity's Persistent allocations.
        /// </summary>
        public NativeArray(int length, Allocator allocator)
        {
            _buffer = new NativeBuffer<T>(new T[length]);
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            _buffer = new NativeBuffer<T>((T[])array.Clone());
        }

        public NativeArray(NativeArray<T> array, Allocator allocator)
        {
            _buffer = new NativeBuffer<T>(array.ToArray());
        }

        internal NativeArray(NativeBuffer<T> buffer)
        {
            _buffer = buffer;
        }

        public bool IsCreated => _buffer != null && _buffer.Items != null;

        public int Length => IsCreated ? _buffer.Count : 0;

        public T this[int index]
        {
            get => Items[CheckIndex(index)];
            set => Items[CheckIndex(index)] = value;
        }

        private T[] Items => IsCreated ? _buffer.Items : throw new ObjectDisposedException(nameof(NativeArray<T>), "The native container is not allocated or has been disposed.");

        private int CheckIndex(int index) => (uint)index < (uint)_buffer.Count ? index : throw new IndexOutOfRangeException($"Index {index} is out of range of '{_buffer.Count}' Length.");

        public T[] ToArray()
        {
            T[] result = new T[Length];
            Array.Copy(Items, result, result.Length);
            return result;
        }

        public void Dispose()
        {
            if (_buffer != null)
            {
                // Clearing the shared buffer makes every copy report IsCreated false, while in
                // Unity only the disposed copy does.
                _buffer.Items = null;
                _buffer.Count = 0;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Length; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(NativeArray<T> other) => _buffer == other._buffer;

        public override bool Equals(object obj) => obj is NativeArray<T> other && Equals(other);

        public override int GetHashCode() => _buffer?.GetHashCode() ?? 0;

        public static bool operator ==(NativeArray<T> left, NativeArray<T> right) => left.Equals(right);

        public static bool operator !=(NativeArray<T> left, NativeArray<T> right) => !left.Equals(right);
    }
}
