using System.Runtime.InteropServices;

namespace System.IO
{
	/// <summary>
	/// A read-only stream over the bytes of some words.
	/// </summary>
	public class ShortMemoryStream
		: MemoryStream
	{
		public ShortMemoryStream(short[] words)
			: base(MemoryMarshal.AsBytes(words.AsSpan()).ToArray(), false)
		{
		}
	}
}
