/*
 * Copies a Java list into a managed List<T> once, at construction, by reading its size and then
 * each element by index. Later changes to the Java list are not reflected. The Java list, and each
 * element when T is IDisposable, are registered with the current DisposePool, which throws if no
 * pool exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Android
{
	public class List<T> : System.Collections.Generic.List<T>
	{
		private AndroidJavaObject list;

		public List(AndroidJavaObject list)
		{
			this.list = list;
			DisposePool.AddDisposable(list);

			bool disposable = typeof(IDisposable).IsAssignableFrom(typeof(T));
			int size = list.Call<int>("size");
			Capacity = size;
			for(int i = 0; i < size; i++) {
				T element = list.Call<T>("get", i);
				if(disposable) {
					DisposePool.AddDisposable(element as IDisposable);
				}
				Add(element);
			}
		}

		public AndroidJavaObject raw
		{
			get
			{
				return list;
			}
		}
	}
}
