/*
 * Stores blackboard objects in a list, raising OnObjectAdded or OnObjectRemoved through SafeInvoke
 * with one payload per object; GetObjects filters by type.
 */
using System.Collections.Generic;
using System.Linq;
using Zenject;
using System;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI.Blackboard
{
	public class BasicBlackboard : IBlackboard
	{
		public Action<BlackboardObjectsAddedPayload> OnObjectAdded { get; set; }
		public Action<BlackboardObjectsRemovedPayload> OnObjectRemoved { get; set; }
		protected List<IBlackboardObject> Objects = new List<IBlackboardObject>();

		[Inject]
		public BasicBlackboard() {}

		/// <summary>
		/// OfType is lazy, so the list is filtered when the result is enumerated, not when this is
		/// called.
		/// </summary>
		public IEnumerable<T> GetObjects<T>() where T : IBlackboardObject => Objects.OfType<T>();

		public void AddObject(IBlackboardObject blackboardObject)
		{
			Objects.Add(blackboardObject);
			OnObjectAdded.SafeInvoke(new BlackboardObjectsAddedPayload(blackboardObject));
		}

		public void RemoveObject(IBlackboardObject blackboardObject)
		{
			Objects.Remove(blackboardObject);
			OnObjectRemoved.SafeInvoke(new BlackboardObjectsRemovedPayload(blackboardObject));
		}

		public void RemoveAll()
		{
			// Removed events fire for each object before Clear, so handlers still find it in the
			// list.
			Objects.ForEach(o => OnObjectRemoved.SafeInvoke(new BlackboardObjectsRemovedPayload(o)));
			Objects.Clear();
		}
	}
}
