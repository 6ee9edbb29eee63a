/*
 * Declares abort modes; Graceful is the only mode defined.
 */
namespace Fennelia.UtilityAI
{
	public enum AbortMode
	{
		Graceful
	}
}
