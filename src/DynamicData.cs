using System.IO;

namespace Garretor.Comms.Contracts
{
	/// <summary>
	/// A caller's data type that fills itself from the elements read at an address.
	/// </summary>
	public abstract class DynamicData
	{
		/// <summary>
		/// How many elements to read.
		/// </summary>
		public abstract int BlockCount { get; }

		public abstract bool Deserialize(Stream stream);
	}
}
