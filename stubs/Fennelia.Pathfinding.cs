// Stand-in for Fennelia.Pathfinding, the maker's pathfinding package: the reach query that influence maps use,
// answered by a breadth-first walk over a four-neighbour grid.
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;

namespace Fennelia.Pathfinding
{
	public interface IPathfinder
	{
		NativePathfinderResult PointsInReachNative(int unused, ReachRequest[] requests);
	}

	public struct ReachRequest
	{
		public readonly int2 start;
		public readonly int reach;

		public ReachRequest(int2 start, int reach)
		{
			this.start = start;
			this.reach = reach;
		}
	}

	public struct PathNode
	{
		public int2 point;
		public float travelCost;
	}

	public struct NativePathfinderResult
	{
		// for each request, x is the index of its first node and y one past its last
		public NativeArray<int2> segments;
		public NativeArray<PathNode> nodes;

		public void Dispose()
		{
			segments.Dispose();
			nodes.Dispose();
		}
	}

	public class GridPathfinder : IPathfinder
	{
		private readonly int _width;
		private readonly int _height;
		private readonly HashSet<(int, int)> _blocked = new HashSet<(int, int)>();

		public GridPathfinder(int width, int height, params int2[] blocked)
		{
			_width = width;
			_height = height;
			foreach (var point in blocked)
				_blocked.Add((point.x, point.y));
		}

		public NativePathfinderResult PointsInReachNative(int unused, ReachRequest[] requests)
		{
			var found = new List<PathNode>();
			var result = new NativePathfinderResult { segments = new NativeArray<int2>(requests.Length, Allocator.TempJob) };
			for (var index = 0; index < requests.Length; index++)
			{
				var first = found.Count;
				var start = requests[index].start;
				var costs = new Dictionary<(int, int), int> { [(start.x, start.y)] = 0 };
				var frontier = new Queue<(int x, int y)>();
				frontier.Enqueue((start.x, start.y));
				while (frontier.Count > 0)
				{
					var cell = frontier.Dequeue();
					var cost = costs[cell];
					found.Add(new PathNode { point = new int2(cell.x, cell.y), travelCost = cost });
					if (cost == requests[index].reach)
						continue;
					foreach (var next in new[] { (cell.x + 1, cell.y), (cell.x - 1, cell.y), (cell.x, cell.y + 1), (cell.x, cell.y - 1) })
						if (next.Item1 >= 0 && next.Item1 < _width && next.Item2 >= 0 && next.Item2 < _height && !_blocked.Contains(next) && !costs.ContainsKey(next))
						{
							costs[next] = cost + 1;
							frontier.Enqueue(next);
						}
				}
				result.segments[index] = new int2(first, found.Count);
			}
			result.nodes = new NativeArray<PathNode>(found.Count, Allocator.TempJob);
			for (var index = 0; index < found.Count; index++)
				result.nodes[index] = found[index];
			return result;
		}
	}
}
