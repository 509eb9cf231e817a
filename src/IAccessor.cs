/*
 * Declares the device side a communicator drives: a disposable accessor with a signal part for
 * bits and a data part for elements of type TEle. Every operation returns an ExecuteResult, and
 * reads also carry their value. ifWriteAccessRecord asks that the access be recorded. Only the
 * single-bit calls take useBArea, which chooses between the B-area and the other bits.
 */
using System;

namespace Garretor.Comms.Accessors
{
	public interface IAccessor<TAddress, TEle>
		: IDisposable
	{
		ISignalAccessor<TAddress> SignalAccessor { get; }
		IDataAccessor<TAddress, TEle> DataAccessor { get; }
	}

	public interface IAccessor<TAddress, TEle, TConfig>
		: IAccessor<TAddress, TEle>
	{
	}

	public interface ISignalAccessor<TAddress>
	{
		ExecuteResult<bool> ReadBool(TAddress address, bool ifWriteAccessRecord = true, bool useBArea = true);
		ExecuteResult<bool[]> ReadBools(TAddress address, int count, bool ifWriteAccessRecord = true);
		ExecuteResult WriteBool(TAddress address, bool value, bool ifWriteAccessRecord = true, bool useBArea = true);
		ExecuteResult WriteBools(TAddress address, bool[] values, bool ifWriteAccessRecord = true);
		ExecuteResult WriteBoolForce(TAddress address, bool value, bool ifWriteAccessRecord = true);
		ExecuteResult WriteBoolsForce(TAddress address, bool[] values, bool ifWriteAccessRecord = true);
	}

	public interface IDataAccessor<TAddress, TEle>
	{
		ExecuteResult<TEle> Read(TAddress address, bool ifWriteAccessRecord = true);
		ExecuteResult<TEle[]> ReadArray(TAddress address, int count, bool ifWriteAccessRecord = true);
		ExecuteResult WriteArray(TAddress address, ArraySegment<TEle> data, bool ifWriteAccessRecord = true);
	}
}
