/*
 * Adds or removes knowledge sources, either singly or as a list.
 */
using System.Collections.Generic;

namespace Fennelia.UtilityAI.Blackboard
{
	public interface IBlackboardController
	{
		void Add(IKnowledgeSource source);
		void Add(List<IKnowledgeSource> sources);
		void Remove(IKnowledgeSource source);
		void Remove(List<IKnowledgeSource> sources);
	}
}
