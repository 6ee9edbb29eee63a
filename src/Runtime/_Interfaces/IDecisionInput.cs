/*
 * Declares an empty marker interface, which VillagerState implements.
 */
namespace Fennelia.UtilityAI
{
	public interface IDecisionInput
	{
	}
}
