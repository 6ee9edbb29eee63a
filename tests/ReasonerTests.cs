/*
 * Tests for the villager reasoner. They cover choosing among the example's options by hunger and
 * energy, rank before score, tolerance, providers asked in turn, context handling, thinks spread
 * over frames, the frame budget, aborting, the short-circuit hold and the order of think events.
 * Most cases go through the Village helpers, which start Think, step the task processor until it
 * completes and read the chosen option's name. Village.Options calls Program.CreateOptions on
 * every read, so tests that compare instances keep one array in a local.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Villager;
using Xunit;

namespace Fennelia.UtilityAI.Tests
{
	public class ReasonerTests
	{
		[Theory]
		[InlineData(0.8f, 0.3f, "Eat")]
		[InlineData(0.2f, 0.1f, "Sleep")]
		[InlineData(0f, 1f, "Wander")]
		public void VillagerThinksAndChoosesTheBestOption(float hunger, float energy, string expected)
		{
			var village = new Village(hunger, energy);
			// Each row gives hunger and energy and the option that must win.
			Assert.Equal(expected, village.Decide(village.Reasoner(village.Options)));
		}

		[Fact]
		public void RankComesBeforeScoreAndToleranceWidensTheChoice()
		{
			// Eat scores 0.1 at rank Medium, Wander 0.25 at rank IfNothingElse
			var village = new Village(0.1f, 1f);
			// Rank wins here: Eat's Medium outranks Wander's IfNothingElse, although Wander scores
			// higher.
			Assert.Equal("Eat", village.Decide(village.Reasoner(village.Options)));

			// Eat scores 0.8 and Sleep 0.7
			village = new Village(0.8f, 0.3f);
			var reasoner = village.Reasoner(village.Options);
			var strict = new HashSet<string>();
			var tolerant = new HashSet<string>();
			// Thirty rounds give the random pick within tolerance room to land on both options;
			// with tolerance 0, only the top score, Eat, may come out.
			for (var i = 0; i < 30; i++)
			{
				strict.Add(village.Decide(reasoner));
				tolerant.Add(village.Decide(reasoner, 0.2f));
			}
			Assert.Equal(new[] { "Eat" }, strict);
			// Tolerance 0.2 lets Sleep at 0.7 stand beside Eat at 0.8; sorting makes the set
			// comparable.
			Assert.Equal(new[] { "Eat", "Sleep" }, tolerant.OrderBy(name => name));
		}

		[Fact]
		public void DiscardedOptionsArePrunedAndTheNextProviderIsAskedOnlyWhenAllDiscard()
		{
			var village = new Village(0f, 1f);
			var options = village.Options;
			// The first provider offers Eat and Sleep, the second only Wander.
			var reasoner = new VillagerReasoner(village.Processor, new VillagerProvider(options[0], options[1]), new VillagerProvider(options[2]));
			DecisionShortCircuit shortCircuit = null;
			// The handler keeps the short circuit and resumes it at once; without Resume the think
			// stays held, as the hold test shows.
			reasoner.OnShortCircuit = held => (shortCircuit = held).Resume();

			// With hunger 0 and energy 1, both options of the first provider discard, so the
			// second provider is asked and only Wander is held.
			Assert.Equal("Wander", village.Decide(reasoner));
			Assert.Same(options[2], Assert.Single(shortCircuit.Options).Option);

			// Eat no longer discards, Sleep still does
			village.State.Hunger = 0.1f;
			Assert.Equal("Eat", village.Decide(reasoner));
			// Eat survives, so Sleep is pruned from the held options and the second provider is
			// not asked.
			Assert.Same(options[0], Assert.Single(shortCircuit.Options).Option);
		}

		[Fact]
		public void ThinkWithoutContextUsesTheContextSetAndNullIsRefused()
		{
			var village = new Village(0.8f, 0.3f);
			var reasoner = village.Reasoner(village.Options);
			Assert.Throws<ArgumentNullException>(() => reasoner.Think(null));
			// Think(0f) passes only a tolerance, so with no Context set it must refuse as well.
			Assert.Throws<ArgumentNullException>(() => reasoner.Think(0f));

			// With Context set, Think can be called with no arguments.
			reasoner.Context = village.State;
			var think = reasoner.Think();
			village.Run(think);
			Assert.Equal("Eat", ((VillagerOption)think.Result.Option).Name);
		}

		[Fact]
		public void ThinkSpansFramesUntilAsyncConsiderationsHaveReported()
		{
			var village = new Village(0.2f, 0.1f);
			var options = village.Options;
			var calculated = new List<string>();
			// foreach gives each pass its own option variable, so each handler adds the name of
			// the option it belongs to.
			foreach (var option in options)
				option.OnConsiderationCalculated = consideration => calculated.Add(option.Name);

			var think = village.Reasoner(options).Think(village.State);
			// One frame is not enough: the think waits for considerations that report in later
			// frames.
			village.Processor.Update();
			Assert.False(think.IsCompleted);
			village.Run(think);

			Assert.Equal("Sleep", ((VillagerOption)think.Result.Option).Name);
			Assert.Equal(0.9f, options[1].Score, 5);
			// One entry per option: each option's handler ran exactly once in this think.
			Assert.Equal(new[] { "Eat", "Sleep", "Wander" }, calculated.OrderBy(name => name));
		}

		[Fact]
		public void FrameBudgetComesFromTargetFrameRateOrVSync()
		{
			// Each budget is nine tenths of a frame: 1000 / 60 × 0.9 = 15 ms, 1000 / 50 × 0.9 = 18
			// ms, and for two 60 Hz refreshes 2000 / 60 × 0.9 = 30 ms.
			try
			{
				// with no target and no vSync, one refresh of the stand-in's 60 Hz screen
				Assert.Equal(15f, AsyncBasicReasoner<VillagerState>.GetFrameBudgetInMillis(), 3);
				Application.targetFrameRate = 50;
				Assert.Equal(18f, AsyncBasicReasoner<VillagerState>.GetFrameBudgetInMillis(), 3);
				// Set while the target is still 50, vSync gives 30 rather than 18, so the vSync
				// count takes precedence.
				QualitySettings.vSyncCount = 2;
				Assert.Equal(30f, AsyncBasicReasoner<VillagerState>.GetFrameBudgetInMillis(), 3);
			}
			finally
			{
				// These are shared statics; restoring them keeps the values the first assertion
				// relied on for every other test.
				Application.targetFrameRate = -1;
				QualitySettings.vSyncCount = 0;
			}
		}

		/// <summary>
		/// Yields once before reporting energy, which keeps its consideration open across a frame.
		/// </summary>
		private static IEnumerator Slowly(VillagerState state, Action<UtilityCalculation> report)
		{
			yield return null;
			report(new UtilityCalculation(state.Energy));
		}

		[Fact]
		public void AbortEndsTheThinkWithNoOptionAndAbortsTheOptionsBeingCalculated()
		{
			var village = new Village(0.5f, 0.5f);
			var slow = new VillagerOption("Slow", village.State, o =>
			{
				o.ConsiderAsync("first", Slowly);
				o.Consider("second", s => new UtilityCalculation(s.Hunger));
			});
			village.Container.Inject(slow);
			var calculated = 0;
			slow.OnConsiderationCalculated = consideration => calculated++;
			var reasoner = village.Reasoner(village.Options[0], slow);

			var think = reasoner.Think(village.State);
			village.Processor.Update();
			// Both the reasoner and the slow option are aborted, and each returns its own async
			// result.
			var abort = reasoner.Abort();
			var slowAbort = slow.Abort();
			village.Run(think);
			// Five more frames show that nothing resumes after the abort.
			for (var i = 0; i < 5; i++)
				village.Processor.Update();

			Assert.True(think.Result.Aborted);
			Assert.Null(think.Result.Option);
			Assert.True(abort.IsCompleted && abort.Result.Successful);
			Assert.True(slowAbort.IsCompleted && slowAbort.Result.Successful);
			// Only one of the slow option's two considerations reported, even after the extra
			// frames.
			Assert.Equal(1, calculated);
		}

		[Fact]
		public void ShortCircuitHoldsTheThinkUntilResumedOrSelected()
		{
			var village = new Village(0.8f, 0.3f);
			var reasoner = village.Reasoner(village.Options);
			DecisionShortCircuit held = null;
			// This handler never calls Resume, so the think stays held.
			reasoner.OnShortCircuit = shortCircuit => held = shortCircuit;

			var think = reasoner.Think(village.State);
			// Ten frames do not finish a held think.
			for (var i = 0; i < 10; i++)
				village.Processor.Update();
			Assert.False(think.IsCompleted);
			Assert.Equal(3, held.Options.Count);
			// Resume completes the think at once with the best decision; no further frame is
			// stepped before the check.
			held.Resume();
			Assert.Same(held.BestDecision.Option, think.Result.Option);
			Assert.Equal("Eat", ((VillagerOption)think.Result.Option).Name);

			// The handler overwrites held with this think's short circuit, so the selection below
			// applies to the new think.
			think = reasoner.Think(village.State);
			for (var i = 0; i < 10; i++)
				village.Processor.Update();
			var sleep = held.Options.Single(d => ((VillagerOption)d.Option).Name == "Sleep");
			// SelectAndResume ends the think with Sleep even though Eat is the best decision.
			held.SelectAndResume(sleep);
			Assert.Same(sleep.Option, think.Result.Option);
		}

		[Fact]
		public void ThinkRaisesItsEventsInOrder()
		{
			var village = new Village();
			var options = village.Options;
			var reasoner = village.Reasoner(options);
			var events = new List<string>();
			reasoner.OnThinkStart = () => events.Add("start");
			reasoner.OnBeforeDecisionsGathered = () => events.Add("gathering");
			// The message is built when the event fires, so it records 0 considerations on the
			// first option before recalculation.
			reasoner.OnBeforeDecisionsRecalculated = () => events.Add($"recalculating with {options[0].Considerations.Count} considerations");
			reasoner.OnThinkEnd = () => events.Add("end");

			village.Decide(reasoner);
			Assert.Equal(new[] { "start", "gathering", "recalculating with 0 considerations", "end" }, events);
		}
	}
}
