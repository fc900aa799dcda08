/*
 * Wraps a List, array or HashSet in a readonly struct that exposes reads without copying the
 * collection, so later changes to the underlying collection show through. Each wrapper converts
 * implicitly from its collection. Its public GetEnumerator returns a struct enumerator that
 * foreach uses directly, while the interface versions return it boxed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
    public readonly struct ReadOnlyList<T> : IReadOnlyList<T>
    {
        readonly List<T> _list;
        public ReadOnlyList(List<T> list) => _list = list;
        public List<T>.Enumerator GetEnumerator() => _list.GetEnumerator();
        public int Count => _list.Count;
        public T this[int index] => _list[index];
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => _list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();
        
        /// <summary>
        /// All uses of Empty for one T share a single empty list instance.
        /// </summary>
        public static readonly ReadOnlyList<T> Empty = new ReadOnlyList<T>(new List<T>());
        public static implicit operator ReadOnlyList<T>(List<T> list) => new ReadOnlyList<T>(list);

        /// <summary>
        /// Delegates to the GetPooledCopy extension; the returned PooledList should be disposed so
        /// its list goes back to the pool.
        /// </summary>
        public PooledList<T> GetPooledCopy(Predicate<T> filter = null) => this.GetPooledCopy<T>(filter);

        public bool TrueForAll(Predicate<T> predicate) => _list.TrueForAll(predicate);
        public bool Exists(Predicate<T> predicate) => _list.Exists(predicate);
    }
    
    public readonly struct ReadOnlyArray<T> : IReadOnlyList<T>
    {
        readonly T[] _array;
        public ReadOnlyArray(T[] array) => _array = array;
        public Enumerator GetEnumerator() => new Enumerator(_array);
        public int Count => _array.Length;
        public T this[int index] => _array[index];
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        
        public static implicit operator ReadOnlyArray<T>(T[] array) => new ReadOnlyArray<T>(array);

        /// <summary>
        /// Walks the array by index without allocating: _index starts at -1 and MoveNext
        /// pre-increments, so a 2-element array yields indices 0 and 1 and MoveNext returns false
        /// on the third call. Reading Current before MoveNext or after the end throws from the
        /// array access.
        /// </summary>
        public struct Enumerator : IEnumerator<T>
        {
            readonly T[] _array;
            int _index;
            
            public Enumerator(T[] array)
            {
                _array = array;
                _index = -1;
            }

            public T Current => _array[_index];
            public bool MoveNext() => ++_index < _array.Length;
            public void Reset() => _index = -1;

            object IEnumerator.Current => Current;

            /// <summary>
            /// Nothing to release; present to satisfy IEnumerator&lt;T&gt;.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
    
    public readonly struct ReadOnlySet<T> : IEnumerable<T>
    {
        public bool Contains(T item) => _set.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _set.CopyTo(array, arrayIndex);
        public bool Remove(T item) => _set.Remove(item);

        public int Count => _set.Count;
        public HashSet<T>.Enumerator GetEnumerator() => _set.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => _set.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _set.GetEnumerator();

        readonly HashSet<T> _set;
        public ReadOnlySet(HashSet<T> set) => _set = set;
        public static implicit operator ReadOnlySet<T>(HashSet<T> set) => new ReadOnlySet<T>(set);
    }
}
