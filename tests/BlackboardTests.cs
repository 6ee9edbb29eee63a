/*
 * Tests for the blackboard and its controller. The first adds three objects of two marker types
 * and follows them through lookup by type, a single removal and RemoveAll, checking that the add
 * and remove callbacks saw every object once and in order. The second builds a controller with one
 * knowledge source and adds two more, one alone and one in a list. It then reads each source's
 * non-public Blackboard property to check that it holds that same blackboard, and checks that a
 * null blackboard throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Fennelia.UtilityAI.Blackboard;
using Villager;
using Xunit;

namespace Fennelia.UtilityAI.Tests
{
	public class BlackboardTests
	{
		private class Food : IBlackboardObject
		{
		}

		private class Threat : IBlackboardObject
		{
		}

		[Fact]
		public void BlackboardAddsListsAndRemovesObjectsWithPayloads()
		{
			var blackboard = new BasicBlackboard();
			var added = new List<IBlackboardObject>();
			var removed = new List<IBlackboardObject>();
			blackboard.OnObjectAdded = payload => added.Add(payload.AddedObject);
			blackboard.OnObjectRemoved = payload => removed.Add(payload.RemovedObject);
			IBlackboardObject bread = new Food(), apple = new Food(), wolf = new Threat();

			foreach (var item in new[] { bread, apple, wolf })
				blackboard.AddObject(item);
			// Lookup by Food returns only the two Food objects, in the order they were added; the
			// Threat is left out.
			Assert.Equal(new[] { bread, apple }, blackboard.GetObjects<Food>());
			blackboard.RemoveObject(bread);
			Assert.Equal(new[] { apple }, blackboard.GetObjects<Food>());
			// RemoveAll must also report apple and wolf through the remove callback, so removed
			// ends as all three objects in insertion order.
			blackboard.RemoveAll();

			Assert.Empty(blackboard.GetObjects<IBlackboardObject>());
			Assert.Equal(new[] { bread, apple, wolf }, added);
			Assert.Equal(new[] { bread, apple, wolf }, removed);
		}

		[Fact]
		public void ControllerConfiguresEachKnowledgeSourceWithItsBlackboard()
		{
			var village = new Village();
			var options = village.Options;
			var reasoner = village.Reasoner(options);
			var consideration = new VillagerConsideration(village.State, s => new UtilityCalculation(s.Hunger));
			var blackboard = new BasicBlackboard();
			var controller = new BasicBlackboardController(blackboard, new List<IKnowledgeSource> { consideration });

			controller.Add(reasoner);
			controller.Add(new List<IKnowledgeSource> { options[0] });

			foreach (var source in new IKnowledgeSource[] { reasoner, options[0], consideration })
				Assert.Same(blackboard, source.GetType().GetProperty("Blackboard", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(source));
			// Only the blackboard argument is given, as null, and the constructor must refuse it.
			Assert.Throws<ArgumentNullException>(() => new BasicBlackboardController(null));
		}
	}
}
