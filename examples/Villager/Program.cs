// The package's start: a villager that decides between eating, sleeping and wandering, and an influence map.
// It plays the host's part (a container and a frame loop) and the game's part (state, consideration, options, provider, reasoner).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using Fennelia.UtilityAI;
using Unity.Mathematics;
using Zenject;

namespace Villager
{
	/// <summary>
	/// One shared instance is handed to every option and consideration, so the values Main sets
	/// before thinking are the ones scored.
	/// </summary>
	public class VillagerState : IDecisionInput
	{
		public float Hunger = 0.5f;
		public float Energy = 0.5f;
	}

	public class VillagerConsideration : AbstractBasicConsideration<VillagerState>
	{
		private readonly VillagerState _state;

		public VillagerConsideration(VillagerState state, Func<VillagerState, UtilityCalculation> func) : base(func)
		{
			_state = state;
		}

		public VillagerConsideration(VillagerState state, Func<VillagerState, Action<UtilityCalculation>, IEnumerator> func) : base(func)
		{
			_state = state;
		}

		/// <summary>
		/// Hands back the shared state object itself, so each evaluation reads Hunger and Energy as
		/// they are at that moment.
		/// </summary>
		protected override VillagerState CreateData()
		{
			return _state;
		}
	}

	public class VillagerOption : AbstractWeightedAiOption<VillagerState>
	{
		/// <summary>
		/// Null until a container injects this option, as CreateOptions does; Add uses it, so
		/// considerations can be added only after injection.
		/// </summary>
		[Inject] private DiContainer _container = null;
		private readonly VillagerState _state;
		private readonly Action<VillagerOption> _initConsiderations;

		public VillagerOption(string name, VillagerState state, Action<VillagerOption> initConsiderations)
		{
			Name = name;
			_state = state;
			_initConsiderations = initConsiderations;
		}

		public string Name { get; }

		/// <summary>
		/// Returns an Async that is already complete, so carrying out the chosen option does no
		/// work in this example.
		/// </summary>
		public override Async Execute()
		{
			var executed = new Async();
			executed.Complete();
			return executed;
		}

		protected override void InitConsiderations()
		{
			_initConsiderations(this);
		}

		public override IAiConsideration Consider(string description, Func<VillagerState, UtilityCalculation> func = null)
		{
			return Add(new VillagerConsideration(_state, func));
		}

		public override IAiConsideration ConsiderAsync(string description, Func<VillagerState, Action<UtilityCalculation>, IEnumerator> func = null)
		{
			return Add(new VillagerConsideration(_state, func));
		}

		/// <summary>
		/// Injects the container's bindings into the consideration before appending it to the base
		/// class's Considerations list.
		/// </summary>
		private IAiConsideration Add(IAiConsideration consideration)
		{
			_container.Inject(consideration);
			Considerations.Add(consideration);
			return consideration;
		}
	}

	public class VillagerProvider : IAiOptionProvider<VillagerState>
	{
		private readonly IEnumerable<IAiOption<IDecisionInput>> _options;

		public VillagerProvider(params IAiOption<IDecisionInput>[] options)
		{
			_options = options;
		}

		/// <summary>
		/// Ignores the context and returns an already completed Async holding the same options on
		/// every call.
		/// </summary>
		public Async<IEnumerable<IAiOption<IDecisionInput>>> GetOptions(VillagerState context)
		{
			var options = new Async<IEnumerable<IAiOption<IDecisionInput>>>();
			options.Complete(_options);
			return options;
		}
	}

	public class VillagerReasoner : AsyncBasicReasoner<VillagerState>
	{
		public VillagerReasoner(IAsyncTaskProcessor taskProcessor, params IAiOptionProvider<VillagerState>[] providers) : base(taskProcessor, providers)
		{
		}
	}

	public static class Program
	{
		// Eat, Sleep and Wander, created and injected through the container
		public static VillagerOption[] CreateOptions(DiContainer container, VillagerState state)
		{
			// Eat scores Hunger directly and Sleep scores 1 minus Energy, so the arguments 0.8 0.3
			// give 0.8 and 0.7; Wander's score does not depend on the state.
			var options = new[]
			{
				new VillagerOption("Eat", state, o => o.Consider("hunger", s => new UtilityCalculation(s.Hunger))),
				new VillagerOption("Sleep", state, o => o.ConsiderAsync("tiredness", Tiredness)),
				new VillagerOption("Wander", state, o => o.Consider("boredom", s => new UtilityCalculation(AiUtilityScore.Rarely, rank: AiUtilityRank.IfNothingElse)))
			};
			foreach (var option in options)
				container.Inject(option);
			return options;
		}

		/// <summary>
		/// Yields twice before reporting, so the Sleep score exists only once the routine has been
		/// resumed twice; with Energy 0.5 it reports 0.5.
		/// </summary>
		private static IEnumerator Tiredness(VillagerState state, Action<UtilityCalculation> report)
		{
			yield return null;
			yield return null;
			report(new UtilityCalculation(1f - state.Energy));
		}

		public static void Main(string[] args)
		{
			var state = new VillagerState();
			// Parsed with the invariant culture so a decimal point reads the same on every locale;
			// the values are not clamped here.
			if (args.Length > 0) state.Hunger = float.Parse(args[0], CultureInfo.InvariantCulture);
			if (args.Length > 1) state.Energy = float.Parse(args[1], CultureInfo.InvariantCulture);

			var processor = new AsyncTaskProcessor();
			var container = new DiContainer();
			// Registered under the interface type so fields of that type marked [Inject] can
			// receive this processor.
			container.BindInstance<IAsyncTaskProcessor>(processor);
			var options = CreateOptions(container, state);
			var think = new VillagerReasoner(processor, new VillagerProvider(options)).Think(state);
			var frames = 0;
			// Acts as the frame loop: the processor steps once per pass until thinking completes,
			// and frames counts the passes.
			for (; !think.IsCompleted; frames++)
				processor.Update();

			foreach (var option in options)
				Console.WriteLine($"{option.Name}: score {option.Score:0.00}, rank {option.Rank}");
			// The cast holds because the provider only supplies VillagerOption instances.
			Console.WriteLine($"Chosen: {((VillagerOption)think.Result.Option).Name} after {frames} frames");

			var map = new InfluenceMap(8, 8);
			map.AddInfluence(new Influence(1, 1, 100, 1, 5, 0));
			map.AddInfluence(new Influence(6, 5, -80, 0, 3, 0));
			map.Recalculate(new GridPathfinder(8, 8, new int2(3, 1), new int2(3, 2), new int2(3, 3)));
			for (var y = 0; y < map.height; y++)
				Console.WriteLine(string.Join(" ", Enumerable.Range(0, map.width).Select(x => $"{map.GetInfluenceAt((byte)x, (byte)y),3}")));
			map.Dispose();
		}
	}
}
