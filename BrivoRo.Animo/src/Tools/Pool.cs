/*
 * A stack-based object pool. The constructor creates initialCount instances up front, and Lease
 * pops one or creates a new instance when the stack is empty. Recycle pushes an object back
 * without resetting or checking it, so callers clear objects before recycling them.
 */
using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Tools
{
	public class Pool<T>
	{
		public Pool(Func<T> instantiate, int initialCount = 0)
		{
			this.instantiate = instantiate;
			pooledObjects = new Stack<T>(initialCount);
			for (int i = 0; i < initialCount; i++)
			{
				pooledObjects.Push(instantiate());
			}
		}

		public T Lease()
		{
			if (pooledObjects.Count == 0)
			{
				return instantiate();
			}
			return pooledObjects.Pop();
		}

		public void Recycle(T obj)
		{
			pooledObjects.Push(obj);
		}

		private readonly Func<T> instantiate;

		private readonly Stack<T> pooledObjects = new Stack<T>();
	}
}
