/*
 * Contract pairing a Calculate step with need score, multiplier and rank.
 */
namespace Fennelia.UtilityAI
{
	public interface IAiNeedCalculator
	{
		void Calculate();

		AiUtilityScore NeedScore { get; }
		float NeedMultiplier { get; }
		int NeedRank { get; }
	}
}
