/*
 * Collects every type in the executing assembly that carries attribute T, as one type-attribute
 * pair per attribute, and caches the list per attribute type until DropCache clears it.
 */
using System;
using System.Collections.Generic;

public sealed class MarkedType
{
	#region Constructors

	public MarkedType(Type type, Attribute attribute)
	{
		this.type = type;
		this.attribute = attribute;
	}

	#endregion

	#region Properties

	public Type type { get; private set; }

	public Attribute attribute { get; private set; }

	#endregion

	#region Methods

	public static List<MarkedType> GetMarkedTypes<T>(bool inherited) where T : Attribute
	{
		List<MarkedType> result = null;

		Type type = typeof(T);
		if (type != null)
		{
			// The cached list instance itself is returned, so edits by a caller change what later
			// calls get.
			if (_Cache.ContainsKey(type))
			{
				result = _Cache[type];
			}
			else
			{
				result = new List<MarkedType>();

				foreach (Type definedType in TeltavikExtensions.GetExecutingAssemblyTypes())
				{
					object[] attributes = definedType.GetCustomAttributes<T>(inherited);
					// A type carrying T twice yields two entries.
					foreach (Attribute attribute in attributes)
					{
						result.Add(new MarkedType(definedType, attribute));
					}
				}

				// The key ignores inherited, so a later call with the other flag gets this list.
				_Cache.Add(type, result);
			}
		}

		return result;
	}

	public static void DropCache()
	{
		_Cache.Clear();
	}

	#endregion

	#region Fields

	private static Dictionary<Type, List<MarkedType>> _Cache = new Dictionary<Type, List<MarkedType>>();

	#endregion
}
