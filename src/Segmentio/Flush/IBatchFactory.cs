/*
 * Internal factory that groups a list of actions into one Batch.
 */
using System.Collections.Generic;
using Segmentio.Model;

namespace Segmentio.Flush
{
	internal interface IBatchFactory
	{
		Batch Create (List<BaseAction> actions);
	}
}
