/*
 * Blackboard contract: objects retrievable by type, with add, remove and remove-all operations and
 * settable callbacks reporting added and removed objects.
 */
using System;
using System.Collections.Generic;

namespace Fennelia.UtilityAI.Blackboard
{
	public interface IBlackboard
	{
		Action<BlackboardObjectsAddedPayload> OnObjectAdded { get; set; }
		Action<BlackboardObjectsRemovedPayload> OnObjectRemoved { get; set; }

		IEnumerable<TO> GetObjects<TO>() where TO : IBlackboardObject;
		void AddObject(IBlackboardObject blackboardObject);
		void RemoveObject(IBlackboardObject blackboardObject);
		void RemoveAll();
	}
}
