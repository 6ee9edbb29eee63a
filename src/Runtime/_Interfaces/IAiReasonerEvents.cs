using System;

namespace Fennelia.UtilityAI
{
	public interface IAiReasonerEvents
	{
		Action OnThinkStart { get; set; }
		Action OnThinkEnd { get; set; } // After completed/aborted

		Action OnBeforeDecisionsGathered { get; set; } // Before Options are gathered
		Action OnBeforeDecisionsRecalculated { get; set; } // After Options are gathered, before they're recalculated
	}
}
