/*
 * Think yields an Async<AiThinkPayload> with tolerance defaulting to 0; the generic variant adds a
 * typed Context and a context overload.
 */
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using Fennelia.UtilityAI.Blackboard;

namespace Fennelia.UtilityAI 
{
	public interface IAiReasoner : IKnowledgeSource, IAiAbortable
	{
		Async<AiThinkPayload> Think(float tolerance = 0f);
	}
	public interface IAiReasoner<T> : IAiReasoner
	{
		T Context { get; }
		Async<AiThinkPayload> Think(T context , float tolerance = 0f );
	}
}
