/*
 * Empty marker interface that objects kept on a blackboard implement.
 */
namespace Fennelia.UtilityAI.Blackboard
{
	public interface IBlackboardObject
	{
	}
}
