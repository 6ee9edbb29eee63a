/*
 * Tests for a villager option's scoring and for single considerations. Each option comes from the
 * Option helper, which names it, passes the callback that sets its considerations and injects it
 * from the village container. Scores are checked after Recalculate and after RecalculateAsync,
 * stepped by the village's task processor. The cases cover compensation with multipliers and rank,
 * zeroing by discard or opt-out, the all-indifferent warning, sync and async considerations, and
 * preset calculations that refuse changes.
 */
using System;
using System.Collections;
using System.IO;
using Villager;
using Xunit;

namespace Fennelia.UtilityAI.Tests
{
	public class OptionTests
	{
		private static VillagerOption Option(Village village, Action<VillagerOption> initConsiderations)
		{
			var option = new VillagerOption("Work", village.State, initConsiderations);
			// Injection fills the option's [Inject] fields from the container, which binds the
			// task processor and the container itself.
			village.Container.Inject(option);
			return option;
		}

		[Fact]
		public void ScoreIsTheCompensatedProductTimesTheMultipliersAtTheHighestRank()
		{
			var village = new Village(0.5f, 0.2f);
			var option = Option(village, o =>
			{
				// This consideration carries a multiplier of 2 and rank Significant, and both
				// carry through to the option's score and rank.
				o.Consider("hunger", s => new UtilityCalculation(s.Hunger, 2f, AiUtilityRank.Significant));
				o.Consider("energy", s => new UtilityCalculation(1f - s.Energy));
				// A consideration given only a name counts as indifferent here, as the
				// all-indifferent test also shows.
				o.Consider("weather");
			});

			// 0.5 and 0.8 compensated for two factors are 0.625 and 0.88; the indifferent weather counts for nothing
			option.Recalculate();
			Assert.Equal(0.625f * 0.88f * 2f, option.Score, 5);
			Assert.Equal(AiUtilityRank.Significant, option.Rank);

			village.State.Hunger = 1f;
			village.Run(option.RecalculateAsync());
			// Hunger 1 compensates to 1, so the score is 0.88 × 2 = 1.76: the multiplier lifts the
			// option score above 1.
			Assert.Equal(0.88f * 2f, option.Score, 5);
		}

		[Fact]
		public void DiscardOrZeroMultiplierScoresZeroAndStopsLazyCalculation()
		{
			var village = new Village();
			var after = 0;
			// Two ways to zero an option: the ThrowAway preset, and a high 0.9 score whose OptOut
			// multiplier zeroes it.
			foreach (var first in new[] { UtilityCalculation.ThrowAway, new UtilityCalculation(0.9f, AiUtilityMultiplier.OptOut) })
			{
				var option = Option(village, o =>
				{
					o.Consider("first", s => first);
					o.Consider("after", s => { after++; return new UtilityCalculation(1f); });
				});
				// A new option is built on each pass, so the sync and async paths both run for
				// both cases.
				option.Recalculate();
				Assert.Equal(0f, option.Score);
				village.Run(option.RecalculateAsync());
				Assert.Equal(0f, option.Score);
			}
			// The counter never rose on either path, so a zero first consideration keeps the rest
			// from being calculated.
			Assert.Equal(0, after);
		}

		[Fact]
		public void AllIndifferentScoresZeroWithAWarning()
		{
			var option = Option(new Village(), o => o.Consider("weather"));
			option.Recalculate();
			// Console.Error is swapped only around the Score read, so the warning comes from
			// reading Score, not from Recalculate; the finally block restores the stream for the
			// other tests.
			var error = Console.Error;
			var warnings = new StringWriter();
			Console.SetError(warnings);
			try
			{
				Assert.Equal(0f, option.Score);
			}
			finally
			{
				Console.SetError(error);
			}
			Assert.Contains("No valid scores", warnings.ToString());
			Assert.Equal(AiUtilityRank.Init, option.Rank);
		}

		/// <summary>
		/// Yields once before reporting, so a consideration using it cannot finish within the call
		/// that starts it.
		/// </summary>
		private static IEnumerator Report(VillagerState state, Action<UtilityCalculation> report)
		{
			yield return null;
			report(new UtilityCalculation(state.Energy, AiUtilityMultiplier.Lower, AiUtilityRank.Insignificant, indifferent: true));
		}

		[Fact]
		public void ConsiderationTakesItsValuesFromItsCalculation()
		{
			var village = new Village(0.3f, 0.6f);
			var consideration = new VillagerConsideration(village.State, s => new UtilityCalculation(s.Hunger, AiUtilityMultiplier.Higher, AiUtilityRank.VerySignificant));
			consideration.Calculate();
			// The expected values give Higher as 1.5 and VerySignificant as 70.
			Assert.Equal((0.3f, 1.5f, 70, false), (consideration.BaseScore, consideration.Multiplier, consideration.SuggestedRank, consideration.IsIndifferent));

			var later = new VillagerConsideration(village.State, Report);
			village.Container.Inject(later);
			var calculated = later.CalculateAsync();
			// The processor runs Report up to its yield at once, so nothing has been reported yet.
			Assert.False(calculated.IsCompleted);
			village.Run(calculated);
			// Lower gives 0.5 and Insignificant gives 30, and the indifferent flag passes through.
			Assert.Equal((0.6f, 0.5f, 30, true), (later.BaseScore, later.Multiplier, later.SuggestedRank, later.IsIndifferent));

			// The cast picks the synchronous constructor; a null calculation leaves the
			// consideration indifferent at rank Init.
			var none = new VillagerConsideration(village.State, (Func<VillagerState, UtilityCalculation>)null);
			none.Calculate();
			Assert.True(none.IsIndifferent);
			Assert.Equal(AiUtilityRank.Init, none.SuggestedRank);
		}

		[Fact]
		public void PresetCalculationsRefuseChanges()
		{
			// Every one of the four setters must throw on each of the three presets, whatever the
			// new value.
			foreach (var preset in new[] { UtilityCalculation.Indifferent, UtilityCalculation.PriorityScripted, UtilityCalculation.ThrowAway })
			{
				Assert.Throws<InvalidOperationException>(() => preset.Score = 0.5f);
				Assert.Throws<InvalidOperationException>(() => preset.Multiplier = 2f);
				Assert.Throws<InvalidOperationException>(() => preset.Rank = AiUtilityRank.Medium);
				Assert.Throws<InvalidOperationException>(() => preset.IsIndifferent = false);
			}
		}
	}
}
