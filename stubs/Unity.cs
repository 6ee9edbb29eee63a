// Stand-in for the Unity engine (UnityEngine, Unity.Burst, Unity.Collections, Unity.Jobs, Unity.Mathematics):
// only the members that the package calls, so that it builds and runs as a plain .NET library. Jobs run on the calling thread.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	public static class Mathf
	{
		public static float Clamp01(float value)
		{
			return Clamp(value, 0f, 1f);
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : value > max ? max : value;
		}
	}

	public static class Debug
	{
		public static void LogWarning(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public static class Application
	{
		public static int targetFrameRate = -1;
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 0;
	}

	public static class Screen
	{
		public static Resolution currentResolution => new Resolution();
	}

	public struct Resolution
	{
		public RefreshRate refreshRateRatio => new RefreshRate();
	}

	public struct RefreshRate
	{
		/// <summary>
		/// Always 60 in this stub; Unity reports the display's actual refresh rate.
		/// </summary>
		public double value => 60;
	}

	public struct Vector2Int
	{
		public int x;
		public int y;

		public Vector2Int(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}
}

namespace Unity.Burst
{
	public class BurstCompileAttribute : Attribute
	{
	}
}

namespace Unity.Collections
{
	public enum Allocator
	{
		TempJob
	}

	public class ReadOnlyAttribute : Attribute
	{
	}

	public class WriteOnlyAttribute : Attribute
	{
	}

	public struct NativeArray<T>
	{
		private readonly T[] _elements;

		public NativeArray(int length, Allocator allocator)
		{
			_elements = new T[length];
		}

		public T this[int index]
		{
			get => _elements[index];
			set => _elements[index] = value;
		}

		public int Length => _elements.Length;

		public T[] ToArray()
		{
			return (T[])_elements.Clone();
		}

		/// <summary>
		/// Does nothing here; Unity's Dispose frees the array's native memory.
		/// </summary>
		public void Dispose()
		{
		}
	}
}

namespace Unity.Jobs
{
	public interface IJob
	{
		void Execute();
	}

	public interface IJobParallelFor
	{
		void Execute(int index);
	}

	public struct JobHandle
	{
		public void Complete()
		{
		}
	}

	public static class JobExtensions
	{
		public static JobHandle Schedule<T>(this T job) where T : struct, IJob
		{
			job.Execute();
			return new JobHandle();
		}

		/// <summary>
		/// Runs every index in order on the calling thread and ignores the batch count; Unity hands
		/// the job to worker threads instead.
		/// </summary>
		public static JobHandle Schedule<T>(this T job, int arrayLength, int innerloopBatchCount) where T : struct, IJobParallelFor
		{
			for (var index = 0; index < arrayLength; index++)
				job.Execute(index);
			return new JobHandle();
		}
	}
}

namespace Unity.Mathematics
{
	public struct int2
	{
		public int x;
		public int y;

		public int2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public static class math
	{
		public static int clamp(int value, int min, int max)
		{
			return Math.Min(Math.Max(value, min), max);
		}

		public static float clamp(float value, float min, float max)
		{
			return Math.Min(Math.Max(value, min), max);
		}

		public static float round(float value)
		{
			return MathF.Round(value);
		}

		public static int abs(int value)
		{
			return Math.Abs(value);
		}
	}
}
