/*
 * Lends List, Dictionary and HashSet instances from per-thread stacks so hot code can reuse
 * collections instead of allocating new ones. Acquire pops a pooled instance or creates a new one
 * and wraps it. Dispose, typically reached through a using declaration, clears the collection and
 * pushes it back onto the calling thread's stack.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace BrivoRo.Animo.Tools
{
    public struct PooledList<T> : IDisposable

    {
        /// <summary>
        /// ThreadLocal gives each thread its own stack, so acquiring and releasing on one thread
        /// needs no locking; a collection disposed on a different thread joins that thread's pool.
        /// </summary>
        static readonly ThreadLocal<Stack<List<T>>> Pool = new ThreadLocal<Stack<List<T>>>(()=> new Stack<List<T>>());
        public static PooledList<T> Acquire(out List<T> list) => new PooledList<T>(list = Get());
        public static PooledList<T> Acquire() => new PooledList<T>(Get());

        static List<T> Get() => Pool.Value.Count > 0 ? Pool.Value.Pop() : new List<T>();
        
        public List<T> List {get; private set; }
        PooledList(List<T> list) => List = list;
        
        /// <summary>
        /// Dispose once per acquisition. Afterwards List is null on this copy, and the cleared list
        /// may be handed to the next Acquire on the same thread, so no reference to it may be used.
        /// </summary>
        public void Dispose()
        {
            // Recycle
            List.Clear();
            Pool.Value.Push(List);
            List = null;
        }
    }
    
    public struct PooledDict<TKey, TValue> : IDisposable

    {
    static readonly ThreadLocal<Stack<Dictionary<TKey, TValue>>> Pool = new ThreadLocal<Stack<Dictionary<TKey, TValue>>>(()=> new Stack<Dictionary<TKey, TValue>>());
    public static PooledDict<TKey, TValue> Acquire(out Dictionary<TKey, TValue> dictionary) => new PooledDict<TKey, TValue>(dictionary = Get());
    public static PooledDict<TKey, TValue> Acquire() => new PooledDict<TKey, TValue>(Get());

    static Dictionary<TKey, TValue> Get() => Pool.Value.Count > 0 ? Pool.Value.Pop() : new Dictionary<TKey, TValue>();
    
    public Dictionary<TKey, TValue> Dict {get; private set; }
    PooledDict(Dictionary<TKey, TValue> dict) => Dict = dict;
    
    public void Dispose()
    {
        // Recycle
        Dict.Clear();
        Pool.Value.Push(Dict);
        Dict = null;
    }
}
    
    public struct PooledSet<T> : IDisposable
    {
        static readonly ThreadLocal<Stack<HashSet<T>>> Pool = new ThreadLocal<Stack<HashSet<T>>>(()=> new Stack<HashSet<T>>());
        public static PooledSet<T> Acquire(out HashSet<T> set) => new PooledSet<T>(set = Get());
        public static PooledSet<T> Acquire() => new PooledSet<T>(Get());
        
        /// <summary>
        /// Get and Return let callers borrow a set without the wrapper; each set taken by Get
        /// should go back through Return exactly once.
        /// </summary>
        public static HashSet<T> Get() => Pool.Value.Count > 0 ? Pool.Value.Pop() : new HashSet<T>();
        
        public static void Return(HashSet<T> recycledValue)
        {
            recycledValue.Clear();
            Pool.Value.Push(recycledValue);
        }
        
        public HashSet<T> Set {get; private set; }
        PooledSet(HashSet<T> set) => Set = set;
        
        public void Dispose()
        {
            // Recycle
            Set.Clear();
            Return(Set);
            Set = null;
        }
    }
}
