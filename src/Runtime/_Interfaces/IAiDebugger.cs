/*
 * Exposes a settable OnShortCircuit callback that takes a DecisionShortCircuit.
 */
using System;

namespace Fennelia.UtilityAI
{
	public interface IAiDebugger
	{
		Action<DecisionShortCircuit> OnShortCircuit { get; set; }
	}
}
