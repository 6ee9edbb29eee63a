using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Burst;
using Unity.Jobs;
using Unity.Mathematics;
using Fennelia.Pathfinding;
using UnityEngine;

namespace Fennelia.UtilityAI
{
	// performing calculations with bytes requires converting them to floats/normalized values then converting back to bytes
	// eg, using static methods on InfluenceMap.cs
	public struct CombinedInfluences
	{
		private int _width;
		private InfluenceMap[] _influences;
		private byte[] _combinedBytes;
		// implementation option:
		// bool _lazy will combine the stored maps when map values are queried
		// rather than creating a single map beforehand
		private bool _isLazy;

		/// <summary>
		/// Needs at least one map. Width and height come from the first map, so all maps are
		/// expected to share its size. Lazy mode keeps only a zeroed buffer of matching length,
		/// used for bounds checks, and combines the maps on each query.
		/// </summary>
		public CombinedInfluences(InfluenceMap[] influences, bool isLazy = false)
		{
			_influences = influences;
			InfluenceMap firstMap = _influences[0];
			_width = firstMap.width;

			_combinedBytes = new byte[0];
			_isLazy = isLazy;
			if (_isLazy)
				System.Array.Resize(ref _combinedBytes, firstMap.GetInfluenceValues().Length);
			else
			{
				// the influence maps only contain bytes, so if they are gonna do operations like multiplying, the numbers need to be turned into floats and then back
				_combinedBytes = firstMap.GetInfluenceValues().ToArray();
				// Folds the maps left to right. In normalized terms (byte / 255 * 2) each step
				// multiplies the values, saturating at 2. For example, two cells of 64 (about 0.5
				// each) combine to byte 32 (about 0.25).
				for (int index = 1; index < influences.Length; ++index)
					InfluenceMap.Combine(_combinedBytes, influences[index].GetInfluenceValues(), ref _combinedBytes);
			}
		}

		public float GetInfluenceAt(int2 point)
		{
			return GetInfluenceAt(point.x, point.y);
		}

		public float GetInfluenceAt(Vector2Int point)
		{
			return GetInfluenceAt(point.x, point.y);
		}

		// if a calculated influenceValues result is a 2d map, it's actually a 1d array flattened
		public float GetWeightedInfluenceAt(Vector2Int point, int radius = 1)
		{
            // Averages a square of side 2 * radius + 1, clipped to the map; cells outside are
            // skipped, not counted. Radius 1 at (0,0) averages 4 cells. Returns 0 when no cell
            // lies inside.
            float sum = 0.0f;
            float count = 0.0f;
			for (int x = -radius; x <= radius; ++x)
			{
                int tgtX = point.x + x;
				if (tgtX >= 0 && tgtX < _width)
				{
					for (int y = -radius; y <= radius; ++y)
					{
                        int tgtY = point.y + y;
						if (tgtY >= 0 && tgtY < _influences[0].height)
						{
                            sum += this.GetInfluenceAt(tgtX, tgtY);
                            ++count;
						}
					}
				}
			}

            if (count == 0.0)
				return 0.0f;
            return sum / count;
		}

		public float GetInfluenceAt(int x, int y)
		{
			float result;
			int index = PointToIndex(x, y);
			// Only the flattened index is checked, so x must stay below the width or the read
			// lands in another row. Outside the buffer the result is 1, close to the normalized
			// value of an untouched cell (128 gives about 1.004).
			if (index < 0 || index >= _combinedBytes.Length)
				return 1;
			if (_isLazy)
			{
				byte combined = _influences[0].GetInfluenceValues()[index];
				for (int mapIndex = 1; mapIndex < _influences.Length; ++mapIndex)
					combined = InfluenceMap.Combine(combined, _influences[mapIndex].GetInfluenceValues()[index]);
				// Uses the same fold order and per-step byte rounding as the eager path, so both
				// modes return the same value. Reading GetInfluenceValues on each call also picks
				// up arrays replaced by a later Recalculate.
				result = InfluenceMap.NormalizeInfluence(combined);
			}
			else
				result = InfluenceMap.NormalizeInfluence(_combinedBytes[index]);
			return result;
		}

		private int PointToIndex(int x, int y)
		{
			return x + y * _width;
		}

	}

	/// <summary>
	/// This is a struct, so changing strength on a list element only sticks once the copy is
	/// written back, as the decay code does. pathfinderSegment is a half-open range into the
	/// pathfinder nodes; it is refilled on every calculation and never serialized.
	/// </summary>
	[Serializable]
	public struct Influence
	{
		public readonly byte x;
		public readonly byte y;
		public sbyte strength;
		public readonly byte strengthInnerRadius;
		public readonly byte strengthOuterRadius;
		public readonly byte strengthDecayRate;

		// optimization, cache segment positions on influence map creation
		[NonSerialized]
		public int2 pathfinderSegment;

		public Influence(byte x, byte y, sbyte strength, byte strengthInnerRadius, byte strengthOuterRadius, byte strengthDecayRate, int2 pathfinderSegment = default)
		{
			this.x = x;
			this.y = y;
			this.strength = strength;
			this.strengthInnerRadius = strengthInnerRadius;
			this.strengthOuterRadius = strengthOuterRadius;
			this.strengthDecayRate = strengthDecayRate;

			this.pathfinderSegment = pathfinderSegment;
		}
	}
	
	[Serializable]
	public class InfluenceMap : IDisposable
	{
		[SerializeField]
		private byte _width;
		[SerializeField]
		private byte _height;
		// byte array instead of jagged byte array attained the best performance
		// this probably isn't the best approach for anything other memory limited cases (aka large number of influences in an open-ended game space)
		// multiple channels of influence would add to the memory cost as well

		[NonSerialized]
		private byte[] _calculatedInfluenceValues;
		
		// parallel for batch size, if <= 0 will calculate serially
		private int _decayJobBatchSize;
		
		// performance caches
		private const float sByteMinAsFloat = 128f;
		private const float sByteMaxAsFloat = sbyte.MaxValue;
		private const float byteMaxAsFloat = byte.MaxValue;

        private static Dictionary<float, byte> floatToByteCache = new Dictionary<float, byte>();
		
		[SerializeField]
		private List<Influence> _influences = new List<Influence>();
		[SerializeField]
		private List<Influence> _newInfluences = new List<Influence>();
		
		public InfluenceMap(byte width, byte height, int decayJobBatchSize = 512)
		{
			this._width = width;
			this._height = height;
			this._decayJobBatchSize = decayJobBatchSize;
			// Row-major, one byte per cell: index = x + y * width, so (3, 2) on a width-10 map is
			// 23. Byte sizes cap the map at 255 x 255 cells.
			this._calculatedInfluenceValues = new byte[this._width * this._height];
		}

		public void AddInfluence(Influence influence) {
			_newInfluences.Add(influence);
		}
		
		public int influenceCount => _influences.Count + _newInfluences.Count;
		public int width => this._width;
		public int height => this._height;

		public void Recalculate(IPathfinder pathfinder)
		{
			// Decay runs before new influences are merged, so influences added since the last call
			// start this round at full strength. Zero-strength ones, including new ones added at
			// 0, are then dropped before the map is built.
			DecayInfluenceStrengths();
			AddNewInfluences();
			RemoveZeroStrengthInfluences(_influences);
			CalculateInfluenceValues(pathfinder);
		}

		private void DecayInfluenceStrengths() {
			if (_decayJobBatchSize > 0)
			{
                NativeArray<sbyte> incomingStrengths = new NativeArray<sbyte>(_influences.Count, Allocator.TempJob);
                NativeArray<byte> incomingDecayRates = new NativeArray<byte>(_influences.Count, Allocator.TempJob);
                NativeArray<sbyte> outgoingStrengths = new NativeArray<sbyte>(_influences.Count, Allocator.TempJob);
				for (int index = 0; index < this._influences.Count; index++) {
					Influence current = this._influences[index];
					incomingStrengths[index] = current.strength;
					incomingDecayRates[index] = current.strengthDecayRate;
				}
				var job = new InfluenceMapDecayJob() { IncomingStrengths = incomingStrengths, IncomingDecayRates = incomingDecayRates, OutgoingStrengths = outgoingStrengths };
				JobHandle jobHandle = job.Schedule(outgoingStrengths.Length, _decayJobBatchSize);
				// Completed at once because the results are copied back and the arrays disposed
				// straight after.
				jobHandle.Complete();
				for (int i = 0; i < outgoingStrengths.Length; i++)
				{
					Influence current = this._influences[i];
					current.strength = job.OutgoingStrengths[i];
					this._influences[i] = current;
				}

				incomingStrengths.Dispose();
				incomingDecayRates.Dispose();
				outgoingStrengths.Dispose();
			}
			else
			{
				for (int index = 0; index < this._influences.Count; index++) {
					Influence current = this._influences[index];
					current.strength = InfluenceMapDecayJob.DecaySbyte(current.strength, current.strengthDecayRate);
					this._influences[index] = current;
				}
			}
		}

		private void AddNewInfluences()
		{
			this._influences.AddRange(this._newInfluences);
			this._newInfluences.Clear();
		}

		private void CalculateInfluenceValues(IPathfinder pathfinder)
		{
			// This array is not serialized, so after deserialization it is recreated here.
			if (_calculatedInfluenceValues == null) {
				this._calculatedInfluenceValues = new byte[this._width * this._height];
			}

			ReachRequest[] reachRequests = new ReachRequest[this._influences.Count];
			for (int index = 0; index < reachRequests.Length; index++) {
				Influence influence = this._influences[index];
				reachRequests[index] = new ReachRequest(new int2(influence.x, influence.y), influence.strengthOuterRadius);
			}
			// segments[i] lines up with _influences[i], so the requests must be built in list
			// order. The outer radius limits how far each influence reaches.
			NativePathfinderResult pathResult = pathfinder.PointsInReachNative(-1, reachRequests);

			NativeArray<Influence> incomingInfluences = new NativeArray<Influence>(_influences.Count, Allocator.TempJob);
            // Cleared to zero on allocation. Sums are kept as short so overlapping influences can
            // exceed the sbyte range before the merge clamps them.
            NativeArray<short> outgoingValues = new NativeArray<short>(_calculatedInfluenceValues.Length, Allocator.TempJob);
            for (int index = 0; index < this._influences.Count; index++) {
				Influence current = this._influences[index];
				current.pathfinderSegment = pathResult.segments[index];
				incomingInfluences[index] = current;
			}

			var calculationJob = new InfluenceMapCalculateJob();
			calculationJob.width = this._width;
			calculationJob.nodes = pathResult.nodes;
			calculationJob.incomingInfluences = incomingInfluences;
			calculationJob.outgoingValues = outgoingValues;
			// A single IJob rather than a parallel-for over influences, because several influences
			// add into the same cells.
			JobHandle calcHandle = calculationJob.Schedule();
			calcHandle.Complete();
			
			var mergeJob = new InfluenceMapMergeJob();
			mergeJob.incomingValues = outgoingValues;
			NativeArray<byte> finalizedValues = new NativeArray<byte>(outgoingValues.Length, Allocator.TempJob);
			mergeJob.outgoingValues = finalizedValues;
			JobHandle mergeHandle = mergeJob.Schedule(outgoingValues.Length, 32);
			mergeHandle.Complete();
			_calculatedInfluenceValues = finalizedValues.ToArray();

			incomingInfluences.Dispose();
			outgoingValues.Dispose();
			pathResult.Dispose();
			finalizedValues.Dispose();
		}

		public float GetWeightedInfluenceAt(Vector2Int point, int radius = 1)
		{
            float sum = 0.0f;
            float count = 0.0f;
			for (int x = -radius; x <= radius; ++x)
			{
                int tgtX = point.x + x;
				if (tgtX >= 0 && tgtX < _width)
				{
					for (int y = -radius; y <= radius; ++y)
					{
                        int tgtY = point.y + y;
						if (tgtY >= 0 && tgtY < _height)
						{
							sum += GetInfluenceAt((byte)tgtX, (byte)tgtY);
            				++count;
						}
					}
				}
			}

            if (count == 0.0)
				return 0.0f;
            return sum / count;
		}

		public float GetNormalizedInfluenceAt(int x, int y)
		{
			return GetInfluenceAt((byte)x, (byte)y) / byteMaxAsFloat * 2;
		}

		public byte GetInfluenceAt(byte x, byte y)
		{
			return this._calculatedInfluenceValues[PointToIndex(x, y)];
		}

		public byte[] GetInfluenceValues()
		{
			// Returns the internal array, not a copy. Recalculate swaps in a new array, so a
			// reference taken earlier keeps the old values.
			return _calculatedInfluenceValues;
		}

		private int PointToIndex(byte x, byte y)
		{
			return x + y * _width;
		}
		
		private static int PointToIndex(int x, int y, int width)
		{
			return x + y * width;
		}

		// currently only cleaning up lists, but any disposable member data would need cleaning
		public void Dispose()
		{
			// The lists are set to null, so AddInfluence, influenceCount and Recalculate throw
			// after Dispose.
			_influences.Clear();
			_influences = null;
			_newInfluences.Clear();
			_newInfluences = null;
		}
			
		public static float SByteToFloat(sbyte b) {
			// Negatives divide by 128 and positives by 127, so -128 maps to exactly -1 and 127 to
			// exactly 1. FloatToSbyte reverses this, e.g. -0.5 gives -64.
			return b / (b < 0 ? sByteMinAsFloat : sByteMaxAsFloat);
		}
		public static float ByteToFloat(byte b) {
			return b / byteMaxAsFloat;
		}
		
		// removes all zeroed influences
		public static int RemoveZeroStrengthInfluences(List<Influence> listOfInfluences)
		{
			return listOfInfluences.RemoveAll(x => x.strength == 0);
		}

		// converts normalized float to sbyte
		public static sbyte FloatToSbyte(float value) {
			value = math.clamp(value, -1, 1);
			// direction remains the same
			if (value < 0)
				return (sbyte)math.round(value * sByteMinAsFloat);
			return (sbyte)math.round(value * sByteMaxAsFloat);
		}
		// converts normalized float to byte
		public static byte FloatToByte(float value)
		{
			// highest
			if (value >= 1)
				return byte.MaxValue;
			// lowest
			if (value <= 0)
				return 0;
			
			// Inputs were clamped above, so 0.5 gives 128 and anything at or above 1 gives 255.
			return (byte)math.round(value * byteMaxAsFloat);
		}
		
		// requires the lengths to be the same to avoid out-of-bounds and reduced utility
		public static void Combine(byte[] leftValues, byte[] rightValues, ref byte[] resultArray) {
			if (leftValues == null || leftValues.Length == 0) {
				Array.Resize(ref resultArray, 0);
				return;
			}
			if (rightValues == null || rightValues.Length == 0) {
				Array.Resize(ref resultArray, 0);
				return;
			}
			if (resultArray.Length != leftValues.Length) {
				Array.Resize(ref resultArray, leftValues.Length);
			}

			// resultArray may be the same array as leftValues, as in the CombinedInfluences
			// constructor. That works because each index is read before it is written. The cache
			// is static and shared by all maps; its keys come from byte pairs, so it holds at most
			// 65536 entries.
			for (int index = 0; index < resultArray.Length; index++) {
				float combinedAsFloat = CombineAsFloat(leftValues[index], rightValues[index]);
				if (floatToByteCache.TryGetValue(combinedAsFloat, out var cachedByte)) {
					resultArray[index] = cachedByte;
				}
				else {
					byte convertedByte = FloatToByte(combinedAsFloat);
					floatToByteCache.Add(combinedAsFloat, convertedByte);
					resultArray[index] = convertedByte;
				}
			}
		}
		
		public static float CombineAsFloat(byte a, byte b) {
			// we need to normalize as the range is now [ 0 .5 ],
			// so to maintain a range of [ 0 1 ]
			float aNormalized = ByteToFloat(a) * 2;
			float bNormalized = ByteToFloat(b) * 2;
			// influence values multiplied together to get a combined result
			float result = aNormalized * bNormalized * 0.5f;
			return result;
		}

		public static byte Combine(byte a, byte b) {
			// we need to normalize as the range is now [ 0 .5 ],
			// so to maintain a range of [ 0 1 ]
			float aNormalized = ByteToFloat(a) * 2;
			float bNormalized = ByteToFloat(b) * 2;
			// influence values multiplied together to get a combined result
			float result = aNormalized * bNormalized * 0.5f;
			// Read back through NormalizeInfluence, this byte equals aNormalized * bNormalized,
			// capped at 2.
			return FloatToByte(result);
		}
		
		public static float NormalizeInfluence(byte byteValue)
		{
			return byteValue / byteMaxAsFloat * 2;
		}
	}

	[BurstCompile]
	public struct InfluenceMapCalculateJob : IJob {
		public byte width;
		[ReadOnly]
		public NativeArray<PathNode> nodes;
		[ReadOnly]
		public NativeArray<Influence> incomingInfluences;
		// ultimately influence values are byte values, but operations on 8/16 bit math aren't as fast...incoming jobs data structs?
		// values wouldn't actually ever reach 16-bit unless there are finite amount of influence addition
		public NativeArray<short> outgoingValues;

		public void Execute() {
			for (var index = 0; index < incomingInfluences.Length; index++) {
				Execute(index);
			}
		}

		/// <summary>
		/// Full strength up to the inner radius in travel cost, then scaled by 1 minus the fraction
		/// of the inner-to-outer span covered, reaching 0 at the outer radius.
		/// </summary>
		private void Execute(int index) {
			Influence influence = incomingInfluences[index];
			// we calculate this only once, since it is used multiple times per invocation
			int innerToOuter = influence.strengthOuterRadius - influence.strengthInnerRadius;
			for (var i = influence.pathfinderSegment.x; i < influence.pathfinderSegment.y; ++i) {
				var pathNode = nodes[i];
				int outgoingIndex = pathNode.point.x + pathNode.point.y * width;
				// probably due to a point too close to edge of the map
				if (outgoingIndex < 0 || outgoingIndex >= outgoingValues.Length) {
					return;
				}
				// if the pathNodeIndex is within (inner) radius, strength is unchanged
				short strength;
				if (pathNode.travelCost <= influence.strengthInnerRadius) {
					strength = influence.strength;
				}
				else {
					float normalizedStrength = (pathNode.travelCost - influence.strengthInnerRadius) / innerToOuter;
					strength = (short)((1 - normalizedStrength) * influence.strength);
				}

				outgoingValues[outgoingIndex] += strength;
			}
		}
	}

	// prepare byte array results for merge; using an int[] leads to every possible value as a cast alternative: https://learn.microsoft.com/en-us/dotnet/csharp/language-reference/builtin-types/integral-numeric-types
	// converting "custom range" bytes/sbytes leads to interesting results wherein sbytes are maintained (rather than relying on byte as a proxy for sbyte)
	[BurstCompile]
	public struct InfluenceMapMergeJob : IJobParallelFor
	{
		[ReadOnly]
		public NativeArray<short> incomingValues;
		[WriteOnly]
		public NativeArray<byte> outgoingValues;
		
		private static readonly int positiveSByteMinValue = math.abs(sbyte.MinValue);

		public void Execute(int index) {
			outgoingValues[index] = ClampShortToByte(incomingValues[index]);
		}

		private static byte ClampShortToByte(short value) {
			// Clamps the summed short to -128..127, then shifts it by 128 into a byte: -128
			// becomes 0, an untouched cell becomes 128, and 127 becomes 255.
			return (byte)(math.clamp(value, sbyte.MinValue, sbyte.MaxValue) + positiveSByteMinValue);
		}
	}

	// byte (sbyte) influence decay is executed on input influence value
	[BurstCompile]
	public struct InfluenceMapDecayJob : IJobParallelFor
	{
		[ReadOnly]
		public NativeArray<sbyte> IncomingStrengths;
		[ReadOnly]
		public NativeArray<byte> IncomingDecayRates;
		
		[WriteOnly]
		public NativeArray<sbyte> OutgoingStrengths;
		
		public void Execute(int i)
		{
			OutgoingStrengths[i] = DecaySbyte(IncomingStrengths[i], IncomingDecayRates[i]);
		}

		/// <summary>
		/// Keeps 1 - decay / 255 of the strength, truncated toward zero: strength 100 with decay 51
		/// becomes 80. Decay 0 keeps the strength unchanged. Any nonzero decay strictly shrinks the
		/// magnitude, so it reaches 0 and Recalculate then removes the influence.
		/// </summary>
		public static sbyte DecaySbyte(sbyte strength, byte decay)
		{
			float floatDecay = 1f - InfluenceMap.ByteToFloat(decay);
			return (sbyte)(strength * floatDecay);
		}
	}
}
