using Fennelia.Utilities;
using Villager;
using Xunit;
using Zenject;

// The package's statics (frame rate, random numbers) are shared: tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fennelia.UtilityAI.Tests
{
	// The host's part, as the example plays it: a container with a task processor, stepped frame by frame
	public class Village
	{
		public readonly AsyncTaskProcessor Processor = new AsyncTaskProcessor();
		public readonly DiContainer Container = new DiContainer();
		public readonly VillagerState State = new VillagerState();

		public Village(float hunger = 0.5f, float energy = 0.5f)
		{
			// The processor is bound as the interface so injected options and considerations run
			// on the one that Run steps.
			Container.BindInstance<IAsyncTaskProcessor>(Processor);
			State.Hunger = hunger;
			State.Energy = energy;
		}

		/// <summary>
		/// Each read builds new options, so tests keep one read in a local when they compare
		/// instances.
		/// </summary>
		public VillagerOption[] Options => Program.CreateOptions(Container, State);

		public VillagerReasoner Reasoner(params IAiOption<IDecisionInput>[] options)
		{
			return new VillagerReasoner(Processor, new VillagerProvider(options));
		}

		// Steps frames until the async completes; returns how many it took
		public int Run(IAsync async)
		{
			var frames = 0;
			for (; !async.IsCompleted; frames++)
			{
				// Fails after 100 frames instead of hanging the test run.
				Assert.True(frames < 100, "did not complete");
				Processor.Update();
			}
			return frames;
		}

		public string Decide(VillagerReasoner reasoner, float tolerance = 0f)
		{
			var think = reasoner.Think(State, tolerance);
			Run(think);
			// An aborted think has no option, so this gives null.
			return ((VillagerOption)think.Result.Option)?.Name;
		}
	}
}
