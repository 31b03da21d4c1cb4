// Stand-in for Unity.Collections.NativeList<T> (Unity is not available here): a growable managed buffer shared
// by every copy of the struct; AsArray is a view on the same buffer.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeList<T> : IEnumerable<T> where T : struct
    {
        private readonly NativeBuffer<T> _buffer;

        public NativeList(Allocator allocator)
        {
            _buffer = new NativeBuffer<T>(new T[4]) { Count = 0 };
        }

        public bool IsCreated => _buffer != null && _buffer.Items != null;

        public int Length => IsCreated ? _buffer.Count : 0;

        public T this[int index]
        {
            get => AsArray()[index];
            set
            {
                NativeArray<T> view = AsArray();
                view[index] = value;
            }
        }

        /// <summary>
        /// The view shares the buffer object, so it stays usable and sees later Adds, whereas in
        /// Unity changing the list's length invalidates arrays from AsArray.
        /// </summary>
        public NativeArray<T> AsArray() => new NativeArray<T>(_buffer);

        public void Add(in T value)
        {
            Reserve(1);
            _buffer.Items[_buffer.Count++] = value;
        }

        public void AddRange(NativeArray<T> array)
        {
            T[] items = array.ToArray();
            Reserve(items.Length);
            items.CopyTo(_buffer.Items, _buffer.Count);
            _buffer.Count += items.Length;
        }

        public void InsertRange(int index, int count)
        {
            if (index < 0 || index > Length || count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            Reserve(count);
            Array.Copy(_buffer.Items, index, _buffer.Items, index + count, _buffer.Count - index);
            Array.Clear(_buffer.Items, index, count);
            _buffer.Count += count;
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            Array.Copy(_buffer.Items, index + 1, _buffer.Items, index, _buffer.Count - index - 1);
            _buffer.Items[--_buffer.Count] = default;
        }

        private void Reserve(int extra)
        {
            if (!IsCreated)
            {
                throw new ObjectDisposedException(nameof(NativeList<T>), "The native container is not allocated or has been disposed.");
            }
            if (_buffer.Count + extra > _buffer.Items.Length)
            {
                Array.Resize(ref _buffer.Items, Math.Max(_buffer.Items.Length * 2, _buffer.Count + extra));
            }
        }

        /// <summary>
        /// Every copy of the list and each array from AsArray then reports IsCreated false, unlike
        /// Unity, where only the disposed copy does.
        /// </summary>
        public void Dispose() => AsArray().Dispose();

        public IEnumerator<T> GetEnumerator() => AsArray().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NativeContainerExtensions
    {
        public static bool Contains<T>(this NativeList<T> list, T value) where T : struct
        {
            foreach (T item in list)
            {
                if (EqualityComparer<T>.Default.Equals(item, value))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
