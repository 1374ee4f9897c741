/*
 * Adds a reverse lookup to dictionaries, returning the first key whose value equals the given
 * value.
 */
using System.Collections.Generic;

namespace ModuleControl
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// Scans in enumeration order using default equality. Returns default(T) when nothing
		/// matches, e.g. 0 for int keys.
		/// </summary>
		public static T KeyByValue<T, W>(this Dictionary<T, W> dict, W val)
		{
			T key = default;

			foreach (KeyValuePair<T, W> pair in dict)
			{
				if (EqualityComparer<W>.Default.Equals(pair.Value, val))
				{
					key = pair.Key;
					break;
				}
			}

			return key;
		}
	}
}
