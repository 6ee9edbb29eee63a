/*
 * Knowledge source exposing an enabled flag and a blackboard-based Configure step.
 */
namespace Fennelia.UtilityAI.Blackboard
{
	public interface IKnowledgeSource
	{
		bool IsEnabled { get; }

		void Configure(IBlackboard blackboard);
	}
}
