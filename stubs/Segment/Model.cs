// Stands in for the Segment analytics library's model (Segmentio.Model): plain holders, nothing is sent.
using System.Collections.Generic;

namespace Segmentio.Model
{
	public abstract class BaseAction { }

	public class Batch { }

	public class Properties : Dictionary<string, object>
	{
		public Properties Put(string key, object value)
		{
			this[key] = value;
			return this;
		}
	}
}
