// Stand-in for Fennelia.Utilities, the maker's utility package: asyncs, a coroutine task processor that the host
// steps once a frame, safe invocation, random numbers, response curves and a product over a collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Fennelia.Utilities
{
	public interface IAsync
	{
		bool IsCompleted { get; }
	}

	public class Async : IAsync
	{
		public bool IsCompleted { get; private set; }

		public void Complete()
		{
			IsCompleted = true;
		}
	}

	public class Async<T> : IAsync
	{
		private Action<T> _onComplete;

		public bool IsCompleted { get; private set; }
		public T Result { get; private set; }

		public void Complete(T result)
		{
			Result = result;
			IsCompleted = true;
			_onComplete.SafeInvoke(result);
		}

		public void Wait(Action<T> onComplete)
		{
			if (IsCompleted)
				onComplete(Result);
			else
				_onComplete += onComplete;
		}
	}

	public interface IAsyncTaskProcessor
	{
		void Process(IEnumerator routine, Action onComplete);
		void ProcessPriority(IEnumerator routine, Action onComplete);
	}

	// Runs coroutines as Unity does: at once up to the first yield, then one step a frame, the priority ones first
	public class AsyncTaskProcessor : IAsyncTaskProcessor
	{
		private readonly List<(IEnumerator routine, Action onComplete, bool priority)> _running = new List<(IEnumerator, Action, bool)>();

		public void Process(IEnumerator routine, Action onComplete)
		{
			Start((routine, onComplete, false));
		}

		public void ProcessPriority(IEnumerator routine, Action onComplete)
		{
			Start((routine, onComplete, true));
		}

		public void Update()
		{
			var stepping = _running.OrderByDescending(t => t.priority).ToList();
			_running.Clear();
			foreach (var task in stepping)
				Start(task);
		}

		private void Start((IEnumerator routine, Action onComplete, bool priority) task)
		{
			if (task.routine.MoveNext())
				_running.Add(task);
			else
				task.onComplete.SafeInvoke();
		}
	}

	public static class ActionExtensions
	{
		public static void SafeInvoke(this Action action)
		{
			action?.Invoke();
		}

		public static void SafeInvoke<T>(this Action<T> action, T argument)
		{
			action?.Invoke(argument);
		}
	}

	public static class Random
	{
		private static readonly System.Random Generator = new System.Random();

		// max is excluded
		public static int Range(int min, int max)
		{
			return Generator.Next(min, max);
		}
	}

	public static class Curves
	{
		public enum Type
		{
			Linear,
			Quadratic,
			Cubic,
			Logistic
		}

		public static float Evaluate(float x, Type type)
		{
			switch (type)
			{
				case Type.Quadratic:
					return x * x;
				case Type.Cubic:
					return x * x * x;
				case Type.Logistic:
					return 1f / (1f + MathF.Exp(-10f * (x - 0.5f)));
				default:
					return x;
			}
		}
	}
}

namespace Fennelia.Utilities.Collections
{
	public static class EnumerableExtensions
	{
		public static float Product<T>(this IEnumerable<T> source, Func<T, float> selector)
		{
			return source.Aggregate(1f, (product, item) => product * selector(item));
		}
	}
}
