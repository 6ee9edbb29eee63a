using System.Collections.Generic;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
	public interface IAiOptionProvider<T>
	{
		// Options provided by the game, each provider adds their discrete set to a flat generic collection
		Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(T context);
	}
}
