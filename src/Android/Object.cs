/*
 * Base wrapper that holds one AndroidJavaObject handle. A null handle throws at once, and the
 * handle is registered with the top DisposePool, which throws when no pool exists. ToString asks
 * the Java object.
 */
using System;
using UnityEngine;

namespace Android
{
	public class Object
	{
		private AndroidJavaObject _raw;

		public Object(AndroidJavaObject raw)
		{
			if(raw == null) throw new NullReferenceException("AndroidJavaObject received is null");
			_raw = raw;
			DisposePool.AddDisposable(raw);
		}

		public AndroidJavaObject raw
		{
			get
			{
				return _raw;
			}
		}

		public override string ToString ()
		{
			return _raw.Call<string>("toString");
		}
	}
}
