using System;
using Fennelia.Utilities;
using Fennelia.UtilityAI.Blackboard;

// Final output to be used in an equation [0-1] 0% -> 100% inclusive

namespace Fennelia.UtilityAI
{
	public interface IAiConsideration : IKnowledgeSource
	{
		string DebugName { get; set; }
		
		// does stand-alone calculation
		void Calculate();
		Async CalculateAsync();
		
		bool IsIndifferent { get; }
		// Score argument would be expressed 0f-1f
		// value calculation (like distance for instance) can occur outside of these over-time segments to make the logic a touch cheaper
		// distance = 25 would have an expected score argument of .75 (out of 1), so becomes 25 in practice + is the curveValue (x) value
		float BaseScore { get; } // This is actually score/1
		float Multiplier { get; }
		int SuggestedRank { get; }
	}

	public enum OptionCalculationMode {
		Full,
		Lazy
	}
}
