/*
 * Reads and writes device memory through an accessor that exposes a signal part for boolean values
 * and a data part for arrays of TEle elements. The signal methods and the raw element methods hand
 * their arguments straight to the accessor. The typed methods ask the serialization factory for a
 * serializer or deserializer. They then move the resulting TEle array through the data accessor
 * and turn any failure into an ExecuteCode. Exceptions from any of these steps are logged under
 * the method name and then thrown again. Disposing the communicator disposes the accessor it was
 * given.
 */
using System;

using Garretor.Comms.Accessors;
using Garretor.Comms.Serializations;

using Microsoft.Extensions.Logging;

namespace Garretor.Comms.Communicators
{
	/// <summary>
	/// Every member takes ifWriteAccessRecord, defaulting to true, and hands it unchanged to the
	/// accessor call that does the work.
	/// </summary>
	public interface INoInteractionCommunicator<TAddress, TEle>
		: IDisposable
	{
		ExecuteResult<bool> GetBoolBArea(TAddress address, bool ifWriteAccessRecord = true);
		ExecuteResult<bool[]> GetBoolsBArea(TAddress address, int count, bool ifWriteAccessRecord = true);
		ExecuteResult SetBoolBArea(TAddress address, bool value, bool ifWriteAccessRecord = true);
		ExecuteResult SetBoolsBArea(TAddress address, bool[] values, bool ifWriteAccessRecord = true);
		ExecuteResult SetBoolBAreaForce(TAddress address, bool value, bool ifWriteAccessRecord = true);
		ExecuteResult SetBoolsBAreaForce(TAddress address, bool[] values, bool ifWriteAccessRecord = true);

		ExecuteResult<TEle> GetEle(TAddress address, bool ifWriteAccessRecord = true);
		ExecuteResult<TEle[]> GetEles(TAddress address, int count, bool ifWriteAccessRecord = true);
		ExecuteResult SetEles(TAddress address, ArraySegment<TEle> data, bool ifWriteAccessRecord = true);

		/// <summary>
		/// Three read forms: typed by generic argument, filling a caller-supplied DynamicData, or
		/// typed by a runtime Type and returned as object.
		/// </summary>
		ExecuteResult<TResult> GetData<TResult>(TAddress address, bool ifWriteAccessRecord = true);
		ExecuteResult GetData(TAddress address, Contracts.DynamicData data, bool ifWriteAccessRecord = true);
		ExecuteResult<object> GetData(Type type, TAddress address, bool ifWriteAccessRecord = true);
		/// <summary>
		/// Both SetData forms report the number of TEle elements written, or 0 when nothing was
		/// written.
		/// </summary>
		ExecuteResult<int> SetData<TInput>(TAddress address, TInput input, bool ifWriteAccessRecord = true);
		ExecuteResult<int> SetData(TAddress address, object input, Type inputType, bool ifWriteAccessRecord = true);
	}

	/// <summary>
	/// 默认非交互式通讯器
	/// </summary>
	/// <typeparam name="TAddress">地址类型</typeparam>
	/// <typeparam name="TEle">元素类型</typeparam>
	/// <typeparam name="TConfig">访问器配置类型；<br />
	/// 配置中用来传输数据的底层数据类型必须也是<typeparamref name="TEle"/></typeparam>
	public class DefaultNoInteractionCommunicator<TAddress, TEle, TConfig>
		: INoInteractionCommunicator<TAddress, TEle>
	{
		/// <summary>
		/// Owned by this instance: Dispose(true) disposes it, so callers should not dispose it
		/// separately.
		/// </summary>
		private readonly IAccessor<TAddress, TEle, TConfig> _accessor;
		/// <summary>
		/// Maps a CLR type to a serializer, and to a deserializer plus the number of elements that
		/// type occupies.
		/// </summary>
		private readonly ISerializationFactory<TEle> _serializationFactory;
		private readonly ILogger _logger;

		/// <summary>
		/// The three dependencies each pass through Check.NotNull and are then stored unchanged.
		/// </summary>
		public DefaultNoInteractionCommunicator(
			IAccessor<TAddress, TEle, TConfig> accessor,
			ISerializationFactory<TEle> serializationFactory,
			ILogger<DefaultNoInteractionCommunicator<TAddress, TEle, TConfig>> logger)
		{
			Check.NotNull(accessor, nameof(accessor));
			Check.NotNull(serializationFactory, nameof(serializationFactory));
			Check.NotNull(logger, nameof(logger));

			this._accessor = accessor;
			this._serializationFactory = serializationFactory;
			this._logger = logger;
		}

		#region Signal
		/// <summary>
		/// The signal methods, including the Force variants, are one-line delegations that return
		/// the accessor's result as is.
		/// </summary>
		public ExecuteResult<bool> GetBoolBArea(TAddress address, bool ifWriteAccessRecord = true)
			=> this._accessor.SignalAccessor.ReadBool(address, ifWriteAccessRecord);
		public ExecuteResult<bool[]> GetBoolsBArea(TAddress address, int count, bool ifWriteAccessRecord = true)
			=> this._accessor.SignalAccessor.ReadBools(address, count, ifWriteAccessRecord);
		public ExecuteResult SetBoolBArea(TAddress address, bool value, bool ifWriteAccessRecord = true)
			=> this._accessor.SignalAccessor.WriteBool(address, value, ifWriteAccessRecord);
		public ExecuteResult SetBoolsBArea(TAddress address, bool[] values, bool ifWriteAccessRecord = true)
			=> this._accessor.SignalAccessor.WriteBools(address, values, ifWriteAccessRecord);
		public ExecuteResult SetBoolBAreaForce(TAddress address, bool value, bool ifWriteAccessRecord = true)
			=> this._accessor.SignalAccessor.WriteBoolForce(address, value, ifWriteAccessRecord);
		public ExecuteResult SetBoolsBAreaForce(TAddress address, bool[] values, bool ifWriteAccessRecord = true)
			=> this._accessor.SignalAccessor.WriteBoolsForce(address, values, ifWriteAccessRecord);
		#endregion

		#region Data
		/// <summary>
		/// Rewraps the accessor's result: a non-OK result is copied through its constructor so the
		/// code is kept, and an OK result is rebuilt from its value.
		/// </summary>
		public ExecuteResult<TEle> GetEle(TAddress address, bool ifWriteAccessRecord = true)
		{
			try
			{
				var result = this._accessor.DataAccessor.Read(address, ifWriteAccessRecord);
				if (result.Code != ExecuteCode.OK)
					return new ExecuteResult<TEle>(result);
				else
					return new ExecuteResult<TEle>(ExecuteCode.OK, result.Result);
			}
			catch (Exception err)
			{
				this._logger.LogError(err, nameof(GetEle));
				throw err;
			}
		}
		/// <summary>
		/// GetEles and SetEles delegate directly, with no logging or exception handling of their
		/// own.
		/// </summary>
		public ExecuteResult<TEle[]> GetEles(TAddress address, int count, bool ifWriteAccessRecord = true)
			=> this._accessor.DataAccessor.ReadArray(address, count, ifWriteAccessRecord);
		public ExecuteResult SetEles(TAddress address, ArraySegment<TEle> data, bool ifWriteAccessRecord = true)
			=> this._accessor.DataAccessor.WriteArray(address, data, ifWriteAccessRecord);

		/// <summary>
		/// Uses the static type TInput, not input.GetType(), to choose the serializer, so a value
		/// passed as a base type is serialized as that base type.
		/// </summary>
		public ExecuteResult<int> SetData<TInput>(TAddress address, TInput input, bool ifWriteAccessRecord = true)
			=> this.SetData(address, input, typeof(TInput), ifWriteAccessRecord);
		public ExecuteResult<int> SetData(TAddress address, object input, Type inputType, bool ifWriteAccessRecord = true)
		{
			try
			{
				var serialization = this._serializationFactory.GetSerializer(inputType);
				// The serialized array is written in one WriteArray call starting at address.
				if (serialization.TrySerialize(input, out var data))
				{
					var writeResult = this._accessor.DataAccessor.WriteArray(address, new ArraySegment<TEle>(data), ifWriteAccessRecord);
					// A write failure keeps the accessor's code but reports 0 elements, even if
					// part of the data reached the device.
					if (writeResult.Code != ExecuteCode.OK)
						return new ExecuteResult<int>(writeResult.Code, 0);

					// Success reports the serialized length; for example, a serializer producing 4
					// elements returns OK with 4.
					return new ExecuteResult<int>(ExecuteCode.OK, data.Length);
				}
				else
				{
					// When the serializer declines the input, nothing is written to the device.
					return new ExecuteResult<int>(ExecuteCode.FormatNotSupported, 0);
				}
			}
			catch (Exception err)
			{
				this._logger.LogError(err, nameof(SetData));
				throw err;
			}

		}

		public ExecuteResult<TResult> GetData<TResult>(TAddress address, bool ifWriteAccessRecord = true)
		{
			try
			{
				// The deserializer's block count decides how many elements are read; for example,
				// a count of 2 reads exactly 2 TEle values starting at address.
				var (deserialization, blockCount) = this._serializationFactory.GetDeserializer(typeof(TResult));
				var readResult = this._accessor.DataAccessor.ReadArray(address, blockCount, ifWriteAccessRecord);
				// A read failure is passed on through the ExecuteResult copy constructor, leaving
				// the value unset.
				if (readResult.Code != ExecuteCode.OK)
					return new ExecuteResult<TResult>(readResult);

				if (deserialization.TryDeserialize(readResult.Result, typeof(TResult), out var output))
				{
					return new ExecuteResult<TResult>(ExecuteCode.OK, (TResult)output);
				}
				else
				{
					// On a failed deserialize the partial output is still returned with
					// FormatUnsuitable; a null output becomes default(TResult).
					return new ExecuteResult<TResult>(ExecuteCode.FormatUnsuitable, (TResult)(output ?? default(TResult)));
				}
			}
			catch (Exception err)
			{
				this._logger.LogError(err, nameof(GetData));
				throw err;
			}
		}
		public ExecuteResult GetData(TAddress address, Contracts.DynamicData data, bool ifWriteAccessRecord = true)
		{
			try
			{
				// The element count comes from data.BlockCount instead of the serialization
				// factory.
				var readResult = this._accessor.DataAccessor.ReadArray(address, data.BlockCount, ifWriteAccessRecord);
				if (readResult.Code != ExecuteCode.OK)
					return new ExecuteResult(readResult.Code);

				// The read array is viewed as short[] for ShortMemoryStream, so this overload
				// relies on TEle being short.
				var stream = new System.IO.ShortMemoryStream(readResult.Result as short[]);
				// DynamicData fills itself from the stream, and its boolean result selects OK or
				// FormatUnsuitable.
				if (data.Deserialize(stream))
				{
					return new ExecuteResult(ExecuteCode.OK);
				}
				else
				{
					return new ExecuteResult(ExecuteCode.FormatUnsuitable);
				}
			}
			catch (Exception err)
			{
				this._logger.LogError(err, nameof(GetData));
				throw err;
			}
		}
		public ExecuteResult<object> GetData(Type type, TAddress address, bool ifWriteAccessRecord = true)
		{
			try
			{
				// This overload behaves like GetData<TResult> but takes the type at runtime and
				// returns output uncast, including any partial output on failure.
				var (deserialization, blockCount) = this._serializationFactory.GetDeserializer(type);
				var readResult = this._accessor.DataAccessor.ReadArray(address, blockCount, ifWriteAccessRecord);
				if (readResult.Code != ExecuteCode.OK)
					return new ExecuteResult<object>(readResult);

				if (deserialization.TryDeserialize(readResult.Result, type, out var output))
				{
					return new ExecuteResult<object>(ExecuteCode.OK, output);
				}
				else
				{
					return new ExecuteResult<object>(ExecuteCode.FormatUnsuitable, output);
				}
			}
			catch (Exception err)
			{
				this._logger.LogError(err, nameof(GetData));
				throw err;
			}
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Only the first call has any effect; later calls see disposedValue and return. The
		/// accessor is released only when disposing is true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposedValue)
			{
				if (disposing)
				{
					this._accessor.Dispose();
				}

				this.disposedValue = true;
			}
		}
		private bool disposedValue;

		/// <summary>
		/// SuppressFinalize stops any derived finalizer from running a second cleanup after an
		/// explicit Dispose.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
