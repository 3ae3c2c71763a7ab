using System;
using System.Collections.Generic;

namespace Aoc.Collections
{
	/// <summary>
	/// A dictionary by string key, keys compared without case; a missing key reads as default(T).
	/// </summary>
	public class DSi<T> : Dictionary<string, T>
	{
		public DSi() : base( StringComparer.OrdinalIgnoreCase ) { }

		public new T this[string key]
		{
			get { T value; TryGetValue( key, out value ); return value; }
			set { base[key] = value; }
		}
	}
}
