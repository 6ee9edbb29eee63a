/*
 * Contract for an action gated by CanExecute and run asynchronously.
 */
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
	public interface IAiAction
	{
		// CanExecute check execute
		bool CanExecute { get; }
		
		Async Execute();
	}
}
