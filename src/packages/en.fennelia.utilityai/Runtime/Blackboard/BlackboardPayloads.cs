/*
 * Plain data holders: two of them wrap one blackboard object, set at construction and read-only
 * afterward, and the updated payload carries no data.
 */
using UnityEngine;

namespace Fennelia.UtilityAI.Blackboard
{
	public class BlackboardUpdatedPayload
	{
	}

	public class BlackboardObjectsAddedPayload
	{
		public readonly IBlackboardObject AddedObject;
		
		public BlackboardObjectsAddedPayload(IBlackboardObject addedObject)
		{
			AddedObject = addedObject;
		}
	}
	
	public class BlackboardObjectsRemovedPayload
	{
		public readonly IBlackboardObject RemovedObject;

		public BlackboardObjectsRemovedPayload(IBlackboardObject removedObject)
		{
			RemovedObject = removedObject;
		}
	}
}
