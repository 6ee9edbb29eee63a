/*
 * Holds the candidate decisions, a best decision and a pending Async; Resume completes it with the
 * best decision, while SelectAndResume completes it with a caller-chosen decision instead.
 */
using System.Collections.Generic;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
	public class DecisionShortCircuit
	{
		public IList<AiDecisionData> Options { get; }
		public Async<AiDecisionData> Callback { get; }

		public DecisionShortCircuit(IList<AiDecisionData> options, Async<AiDecisionData> callback, AiDecisionData bestDecision)
		{
			Options = options;
			Callback = callback;
			BestDecision = bestDecision;
		}

		public AiDecisionData BestDecision { get; }

		public void Resume()
		{
			Callback.Complete(BestDecision);
		}

		public void SelectAndResume(AiDecisionData select)
		{
			Callback.Complete(select);
		}
	}
}
