/*
 * Stores one IObjectMapping per exact Type in a dictionary; registering a type again replaces its
 * mapping, and unregistering an absent type does nothing.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Utility.ObjectMapper
{
	public class ObjectMappingRepository: IObjectMappingRepository
	{
		protected Dictionary<Type, IObjectMapping> Mappings = new Dictionary<Type, IObjectMapping>();

		public void RegisterMapping(Type type, IObjectMapping mapping)
		{
			Mappings[type] = mapping;
		}

		public bool ContainsMapping(Type type)
		{
			return Mappings.ContainsKey(type);
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unregistered type, so callers check ContainsMapping
		/// first.
		/// </summary>
		public IObjectMapping Get(Type type)
		{
			return Mappings[type];
		}

		public void UnregisterMapping(Type type)
		{
			Mappings.Remove(type);
		}
	}
}
