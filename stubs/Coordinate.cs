// Stand-in for a caller's DynamicData: three words read with BinaryReader.
using System.IO;

using Garretor.Comms.Contracts;

namespace Garretor.Comms.Stubs
{
	public class Coordinate
		: DynamicData
	{
		public short X { get; private set; }
		public short Y { get; private set; }
		public short Z { get; private set; }

		public override int BlockCount => 3;

		/// <summary>
		/// Returns false when the stream runs short.
		/// </summary>
		public override bool Deserialize(Stream stream)
		{
			var reader = new BinaryReader(stream);
			try
			{
				this.X = reader.ReadInt16();
				this.Y = reader.ReadInt16();
				this.Z = reader.ReadInt16();
				return true;
			}
			catch (EndOfStreamException)
			{
				return false;
			}
		}
	}
}
