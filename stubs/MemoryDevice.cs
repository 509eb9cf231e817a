// Stand-in for the device: an in-memory accessor, not a driver for real hardware. It holds words,
// B-area bits and other bits, and records each access made with ifWriteAccessRecord.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Garretor.Comms.Accessors;

namespace Garretor.Comms.Stubs
{
	public class MemoryDevice
		: IAccessor<int, short, object>, ISignalAccessor<int>, IDataAccessor<int, short>
	{
		private readonly short[] _words;
		private readonly bool[] _bArea;
		private readonly bool[] _bits;

		public MemoryDevice(int size)
		{
			this._words = new short[size];
			this._bArea = new bool[size];
			this._bits = new bool[size];
		}

		/// <summary>
		/// Each recorded access as "operation address".
		/// </summary>
		public List<string> Record { get; } = new List<string>();
		public bool Disposed { get; private set; }

		public ISignalAccessor<int> SignalAccessor => this;
		public IDataAccessor<int, short> DataAccessor => this;

		#region Signal
		/// <summary>
		/// Every read and write here returns OK; an address or count outside the arrays throws
		/// instead.
		/// </summary>
		public ExecuteResult<bool> ReadBool(int address, bool ifWriteAccessRecord = true, bool useBArea = true)
			=> OK(this.ReadArea(useBArea ? this._bArea : this._bits, address, 1, ifWriteAccessRecord)[0]);
		/// <summary>
		/// ReadBools and WriteBools take no area choice and always use the B area.
		/// </summary>
		public ExecuteResult<bool[]> ReadBools(int address, int count, bool ifWriteAccessRecord = true)
			=> OK(this.ReadArea(this._bArea, address, count, ifWriteAccessRecord));
		public ExecuteResult WriteBool(int address, bool value, bool ifWriteAccessRecord = true, bool useBArea = true)
			=> this.WriteArea(useBArea ? this._bArea : this._bits, address, new[] { value }, ifWriteAccessRecord);
		public ExecuteResult WriteBools(int address, bool[] values, bool ifWriteAccessRecord = true)
			=> this.WriteArea(this._bArea, address, values, ifWriteAccessRecord);
		/// <summary>
		/// A forced write is the same plain B-area write as WriteBool; no forced state is kept.
		/// </summary>
		public ExecuteResult WriteBoolForce(int address, bool value, bool ifWriteAccessRecord = true)
			=> this.WriteArea(this._bArea, address, new[] { value }, ifWriteAccessRecord);
		public ExecuteResult WriteBoolsForce(int address, bool[] values, bool ifWriteAccessRecord = true)
			=> this.WriteArea(this._bArea, address, values, ifWriteAccessRecord);
		#endregion

		#region Data
		public ExecuteResult<short> Read(int address, bool ifWriteAccessRecord = true)
			=> OK(this.ReadArea(this._words, address, 1, ifWriteAccessRecord)[0]);
		public ExecuteResult<short[]> ReadArray(int address, int count, bool ifWriteAccessRecord = true)
			=> OK(this.ReadArea(this._words, address, count, ifWriteAccessRecord));
		public ExecuteResult WriteArray(int address, ArraySegment<short> data, bool ifWriteAccessRecord = true)
			=> this.WriteArea(this._words, address, data.ToArray(), ifWriteAccessRecord);
		#endregion

		private T[] ReadArea<T>(T[] area, int address, int count, bool ifWriteAccessRecord, [CallerMemberName] string operation = null)
		{
			this.Note(operation, address, ifWriteAccessRecord);
			return area[address..(address + count)];
		}

		private ExecuteResult WriteArea<T>(T[] area, int address, T[] values, bool ifWriteAccessRecord, [CallerMemberName] string operation = null)
		{
			this.Note(operation, address, ifWriteAccessRecord);
			values.CopyTo(area, address);
			return new ExecuteResult(ExecuteCode.OK);
		}

		private static ExecuteResult<T> OK<T>(T result) => new ExecuteResult<T>(ExecuteCode.OK, result);

		private void Note(string operation, int address, bool ifWriteAccessRecord)
		{
			if (ifWriteAccessRecord)
				this.Record.Add($"{operation} {address}");
		}

		/// <summary>
		/// Dispose only sets Disposed; reads and writes still work afterwards.
		/// </summary>
		public void Dispose() => this.Disposed = true;
	}
}
