/*
 * Keeps a list of knowledge sources tied to one blackboard. Each source gets Configure called with
 * that blackboard before it joins the list, whether it comes through the constructor or Add;
 * removing a source only takes it off the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fennelia.UtilityAI.Blackboard
{
	public class BasicBlackboardController : IBlackboardController
	{
		protected IBlackboard Blackboard { get; }
		protected List<IKnowledgeSource> KnowledgeSources { get; private set; }

		public BasicBlackboardController(IBlackboard blackboard, List<IKnowledgeSource> knowledgeSources = null)
		{
			Blackboard = blackboard ?? throw new ArgumentNullException(nameof(blackboard));
			KnowledgeSources = knowledgeSources ?? new List<IKnowledgeSource>();
			KnowledgeSources.ForEach(s => s.Configure(Blackboard));
		}

		public void Add(IKnowledgeSource source)
		{
			source.Configure(Blackboard);
			KnowledgeSources.Add(source);
		}

		public void Add(List<IKnowledgeSource> sources)
		{
			sources.ForEach(s => s.Configure(Blackboard));
			KnowledgeSources.AddRange(sources);
		}

		public void Remove(IKnowledgeSource source)
		{
			KnowledgeSources.Remove(source);
		}

		public void Remove(List<IKnowledgeSource> sources)
		{
			// Except works as a set operation, so it drops every occurrence of the given sources
			// and also collapses duplicates that remain, and it replaces the list instance.
			KnowledgeSources = KnowledgeSources.Except(sources).ToList();
		}
	}
}
