using System;
using System.Collections.Generic;

namespace Android
{
	/// <summary>
	/// Pools are stacked; AddDisposable always targets the most recently created pool that has not
	/// yet been disposed.
	/// </summary>
	public class DisposePool : IDisposable
	{
		private System.Collections.Generic.List<IDisposable> disposables = new System.Collections.Generic.List<IDisposable>();

		private DisposePool(){

		}

		private static Stack<DisposePool> pools = new Stack<DisposePool>();

		/// <summary>
		/// Creates a new pool. Note that all previously added disposables will be part of the previous pool
		/// and disposed when the pool's Dispose method is called.
		/// </summary>
		/// <returns>The pool.</returns>
		public static DisposePool NewPool() {
			DisposePool pool = new DisposePool();
			pools.Push(pool);
			return pool;
		}

		/// <summary>
		/// Adds a disposable to the pool.
		/// </summary>
		/// <param name="disposable">Disposable.</param>
		public static void AddDisposable(IDisposable disposable) {
			if(pools.Count == 0) {
				throw new InvalidOperationException("Cannot add disposable to pool before pool exists");
			}
			
			pools.Peek().disposables.Add(disposable);
		}

		public void Dispose()
		{
			for(int i = 0; i < disposables.Count; i++) {
				disposables[i].Dispose();
			}
			// Pops the top of the stack, whichever pool that is, so pools must be disposed in
			// reverse order of creation.
			pools.Pop();
		}
	}
}
