/*
 * Throws ArgumentNullException, naming the argument, when the value is null.
 */
using System;

namespace Garretor.Comms
{
	public static class Check
	{
		public static void NotNull(object value, string name)
			=> ArgumentNullException.ThrowIfNull(value, name);
	}
}
