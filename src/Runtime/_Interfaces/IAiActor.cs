/*
 * Contract for an actor whose Execute returns an IAsync handle.
 */
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
	public interface IAiActor
	{
		IAsync Execute();
	}
}
