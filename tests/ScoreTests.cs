/*
 * Tests for AiUtilityScore, a value kept between 0 and 1. They check that construction, implicit
 * conversion from float and the arithmetic operators clamp to that range. They also check that
 * averages, extremes, inversion, scaling and curves give the expected values, that compensation
 * needs at least one factor, and that comparisons allow a small floating-point tolerance.
 */
using System;
using Fennelia.Utilities;
using Xunit;

namespace Fennelia.UtilityAI.Tests
{
	public class ScoreTests
	{
		private static void Is(float expected, AiUtilityScore actual)
		{
			// The cast to float reads the score back, which is compared to five decimal places.
			Assert.Equal(expected, (float)actual, 5);
		}

		[Fact]
		public void ScoresClampToTheUnitRange()
		{
			Is(1f, new AiUtilityScore(1.5f));
			// The float converts implicitly to a score, and −0.2 clamps to 0.
			Is(0f, -0.2f);
			Is(1f, AiUtilityScore.Often + AiUtilityScore.Sometimes);
			Is(0f, AiUtilityScore.Rarely - AiUtilityScore.Often);
			Is(1f, AiUtilityScore.Often * 2f);
			// Rarely is 0.25, since it inverts to 0.75, so Sometimes over Rarely is 0.5 / 0.25 =
			// 2, which clamps to 1.
			Is(1f, AiUtilityScore.Sometimes / AiUtilityScore.Rarely);
			Is(1f, AiUtilityScore.Sometimes.Add(0.75f));
			Is(0.8f, AiUtilityScore.Clamped(0.9f, 0f, 0.8f));
		}

		[Fact]
		public void ScoresAggregateAndTransform()
		{
			var scores = new AiUtilityScore[] { 0.2f, 0.4f, 0.9f };
			Is(0.5f, AiUtilityScore.Average(scores));
			Is(0.2f, AiUtilityScore.Min(scores));
			Is(0.9f, AiUtilityScore.Max(scores));
			// Sum returns a plain float: 0.2 + 0.4 + 0.9 = 1.5 is left unclamped.
			Assert.Equal(1.5f, AiUtilityScore.Sum(scores), 5);
			Is(0.75f, AiUtilityScore.Rarely.Invert());
			// 0.5 lies halfway, so it scales to 0.4 + 0.5 × (0.8 − 0.4) = 0.6.
			Is(0.6f, AiUtilityScore.Sometimes.ScaleBetween(0.4f, 0.8f));
			Is(0.25f, AiUtilityScore.Sometimes.EvaluateCurve(Curves.Type.Quadratic));
		}

		[Fact]
		public void CompensateMakesUpForTheNumberOfFactorsAndNeedsOne()
		{
			// One factor leaves the score as it is; two lift 0.5 to 0.625.
			Is(0.5f, AiUtilityScore.Sometimes.Compensate(1));
			Is(0.625f, AiUtilityScore.Sometimes.Compensate(2));
			Is(0f, AiUtilityScore.Discard.Compensate(3));
			Assert.Throws<ArgumentOutOfRangeException>(() => AiUtilityScore.Sometimes.Compensate(0));
		}

		[Fact]
		public void ScoresCompareWithinTheFloatingPointTolerance()
		{
			// A difference of 0.000001 falls within the tolerance.
			Assert.True(new AiUtilityScore(0.5f) == new AiUtilityScore(0.500001f));
			Assert.True(AiUtilityScore.Sometimes != AiUtilityScore.Often);
			Assert.True(AiUtilityScore.Often > AiUtilityScore.Sometimes && AiUtilityScore.Rarely <= AiUtilityScore.Sometimes);
			Assert.Equal(1, AiUtilityScore.Often.CompareTo(AiUtilityScore.Sometimes));
			// Often compares above the bare float 0.75, which converts implicitly.
			Assert.Equal(1, AiUtilityScore.Often.CompareTo(0.75f));
		}
	}
}
