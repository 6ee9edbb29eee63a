/*
 * Tests for influence maps on an 8 by 8 grid, read back as bytes around a neutral 128. The Map
 * helper adds influences and runs one Recalculate against a shared grid pathfinder, so spread
 * follows walking cost around blocked cells rather than straight distance. The cases cover
 * falloff, decay between recalculations, the byte and signed-byte conversions, lazy and eager
 * combining of several maps, and combining empty input.
 */
using System.Linq;
using Fennelia.Pathfinding;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace Fennelia.UtilityAI.Tests
{
	public class InfluenceTests
	{
		// an 8 x 8 grid with a short wall at x = 3, as the example has
		private static readonly GridPathfinder Pathfinder = new GridPathfinder(8, 8, new int2(3, 1), new int2(3, 2), new int2(3, 3));

		/// <summary>
		/// Each map is recalculated once here; tests that check decay call Recalculate again
		/// themselves.
		/// </summary>
		private static InfluenceMap Map(int decayJobBatchSize, params Influence[] influences)
		{
			var map = new InfluenceMap(8, 8, decayJobBatchSize);
			foreach (var influence in influences)
				map.AddInfluence(influence);
			map.Recalculate(Pathfinder);
			return map;
		}

		[Fact]
		public void InfluenceSpreadsOverTheReachAtFullStrengthThenFallsOffLinearly()
		{
			// Expected values: costs 0 and 1 hold 128 + 100 = 228, then each further step drops
			// 25, so cost 2 gives 203 and cost 5 gives 128, back to neutral.
			var map = Map(512, new Influence(1, 1, 100, 1, 5, 0));

			// 128 is neutral; travel costs along the top row are 2, 1, 2, 3, 4, 5, and beyond reach
			Assert.Equal(new byte[] { 203, 228, 203, 178, 153, 128, 128, 128 }, map.GetInfluenceValues().Take(8));
			Assert.Equal(228, map.GetInfluenceAt(1, 1));
			// three steps down, but five around the wall
			Assert.Equal(178, map.GetInfluenceAt(1, 4));
			// The blocked cells at x = 3, rows 1 to 3, rule out the three-step path; the cheapest
			// route runs through (3, 0) in five steps, which at reach 5 leaves the cell neutral.
			Assert.Equal(128, map.GetInfluenceAt(4, 1));
			Assert.Equal(1, map.influenceCount);
			// Normalizing maps the byte range onto 0 to 2, so 228 becomes 228 / 255 × 2, about
			// 1.79.
			Assert.Equal(228 / 255f * 2, map.GetNormalizedInfluenceAt(1, 1), 5);
			// the cells within one of the point, on the map
			Assert.Equal((203 + 228 + 203 + 228 + 228 + 228 + 203 + 228 + 203) / 9f, map.GetWeightedInfluenceAt(new Vector2Int(1, 1)), 5);
			Assert.Equal((203 + 228 + 228 + 228) / 4f, map.GetWeightedInfluenceAt(new Vector2Int(0, 0)), 5);
			// Every cell around the far corner is beyond reach, so the average is neutral.
			Assert.Equal(128f, map.GetWeightedInfluenceAt(new Vector2Int(7, 7)), 5);
		}

		[Fact]
		public void StrengthsDecayAlikeInParallelAndSeriallyAndZeroStrengthsAreDropped()
		{
			// The last argument sets how much strength goes at each later Recalculate: 128 of 255
			// takes about half, 255 takes all of it.
			var halving = new Influence(1, 1, 100, 0, 2, 128);
			var vanishing = new Influence(6, 6, -100, 0, 2, 255);
			var parallel = Map(512, halving, vanishing);
			var serial = Map(0, halving, vanishing);
			// The first Recalculate still uses full strength: 128 − 100 = 28 at the centre of the
			// negative influence.
			Assert.Equal(128 - 100, parallel.GetInfluenceAt(6, 6));

			// The second Recalculate decays the strengths, and the maps built with batch sizes 512
			// and 0 must agree cell for cell.
			parallel.Recalculate(Pathfinder);
			serial.Recalculate(Pathfinder);
			Assert.Equal(parallel.GetInfluenceValues(), serial.GetInfluenceValues());
			// 100 * (1 - 128 / 255), truncated
			Assert.Equal(128 + 49, parallel.GetInfluenceAt(1, 1));
			// Decay by 255 leaves strength 0, so that influence is dropped and its cell returns to
			// neutral, leaving one influence.
			Assert.Equal(128, parallel.GetInfluenceAt(6, 6));
			Assert.Equal(1, parallel.influenceCount);
		}

		[Fact]
		public void ConversionsRoundAndClamp()
		{
			// Floats map onto bytes by rounding and clamping: 0.2 × 255 = 51, 0.5 × 255 = 127.5
			// rounds to 128, and −0.5 and 1.5 clamp to 0 and 255.
			Assert.Equal(new byte[] { 0, 51, 128, 255, 255 }, new[] { -0.5f, 0.2f, 0.5f, 1f, 1.5f }.Select(InfluenceMap.FloatToByte));
			// Signed bytes span −1 to 1 as −128 to 127, so ±0.5 gives ±64 and anything past the
			// ends clamps.
			Assert.Equal(new sbyte[] { -128, -64, 64, 127, 127 }, new[] { -2f, -0.5f, 0.5f, 1f, 3f }.Select(InfluenceMap.FloatToSbyte));
			Assert.Equal(-1f, InfluenceMap.SByteToFloat(-128));
			Assert.Equal(1f, InfluenceMap.SByteToFloat(127));
			Assert.Equal(2f, InfluenceMap.NormalizeInfluence(255));
			// values multiply on the scale where 255 is 2: the top doubles the other, and clamps
			Assert.Equal(128, InfluenceMap.Combine(255, 64));
			Assert.Equal(255, InfluenceMap.Combine(255, 255));
		}

		[Fact]
		public void LazyAndEagerCombinedInfluencesAnswerAlike()
		{
			var maps = new[]
			{
				Map(512, new Influence(1, 1, 127, 1, 4, 0), new Influence(6, 6, -60, 1, 3, 0)),
				Map(512, new Influence(1, 1, 127, 0, 3, 0), new Influence(5, 2, 90, 0, 4, 0))
			};
			var eager = new CombinedInfluences(maps);
			var lazy = new CombinedInfluences(maps, true);

			for (var x = 0; x < 8; x++)
				for (var y = 0; y < 8; y++)
					Assert.Equal(eager.GetInfluenceAt(x, y), lazy.GetInfluenceAt(x, y), 5);
			// Each map holds 128 + 127 = 255 at (1, 1); their combined product clamps to 255,
			// which normalizes to 2.
			Assert.Equal(2f, lazy.GetInfluenceAt(new int2(1, 1)));
			// At (6, 6) the first map holds 128 − 60 = 68, and the second has no influence within
			// reach, so it holds 128.
			Assert.Equal(InfluenceMap.NormalizeInfluence(InfluenceMap.Combine(68, 128)), lazy.GetInfluenceAt(6, 6), 5);
			// Cells off the map, such as y = 8 or x = −1, read as exactly 1, which leaves a
			// product unchanged.
			Assert.Equal(1f, lazy.GetInfluenceAt(new Vector2Int(0, 8)));
			Assert.Equal(1f, eager.GetInfluenceAt(-1, 0));
			// The weighted read at (7, 6) averages only the six cells of its 3 by 3 block that lie
			// on the map: x 6 and 7, y 5 to 7.
			var around = from x in new[] { 6, 7 } from y in new[] { 5, 6, 7 } select eager.GetInfluenceAt(x, y);
			Assert.Equal(around.Average(), lazy.GetWeightedInfluenceAt(new Vector2Int(7, 6)), 5);
		}

		[Fact]
		public void CombiningEmptyInputGivesAnEmptyResult()
		{
			var result = new byte[4];
			// An empty first input or a null second one makes Combine replace the four-slot result
			// with an empty array.
			InfluenceMap.Combine(new byte[0], new byte[] { 1, 2, 3, 4 }, ref result);
			Assert.Empty(result);
			result = new byte[4];
			InfluenceMap.Combine(new byte[] { 1, 2, 3, 4 }, null, ref result);
			Assert.Empty(result);
		}
	}
}
