// Stand-in for Zenject, the dependency injection framework that no registry serves: the [Inject] attribute
// and a small container that binds instances by type and fills the [Inject] fields of an object.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenject
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Constructor)]
	public class InjectAttribute : Attribute
	{
	}

	public class DiContainer
	{
		private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

		public DiContainer()
		{
			BindInstance(this);
		}

		public void BindInstance<T>(T instance)
		{
			_instances[typeof(T)] = instance;
		}

		public void Inject(object injectable)
		{
			for (var type = injectable.GetType(); type != null; type = type.BaseType)
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (field.IsDefined(typeof(InjectAttribute)))
						field.SetValue(injectable, _instances[field.FieldType]);
		}
	}
}
