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
			Assert.Equal(expected, village.Decide(village.Reasoner(village.Options)));
		}
	}
}
