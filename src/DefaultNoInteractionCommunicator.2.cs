/*
 * Passes single on/off signal and single element calls straight to an accessor, and turns whole
 * typed values into runs of raw elements and back using serializers from a factory. Typed reads
 * ask the deserializer for its length, read that many elements, then deserialize; typed writes
 * serialize first, then write the whole element array at the address. Every outcome returns as an
 * ExecuteResult whose code is Done or a failure code, while exceptions in the element and data
 * methods are logged under the method name and rethrown. Disposing the communicator disposes the
 * accessor it was given, so it owns that accessor.
 */
using Garretor.Comms.Accessors;
using Garretor.Comms.Serializations;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Garretor.Comms.Communicators
{
    /// <summary>
    /// 非單次通訊溝通器預設實作
    /// </summary>
    /// <typeparam name="TAddress"></typeparam>
    /// <typeparam name="TEle"></typeparam>
    public class DefaultNoInteractionCommunicator<TAddress, TEle> : INoInteractionCommunicator<TAddress>
    {
        /// <summary>
        /// Owned here: disposed when this communicator is disposed.
        /// </summary>
        private readonly IAccessor<TAddress, TEle> _accessor;
        private readonly ISerializationFactory<TEle> _serializationFactory;
        private readonly ILogger _logger;

        /// <summary>
        /// 非單次通訊溝通器預設實作
        /// </summary>
        /// <param name="accessor">存取器</param>
        /// <param name="serializationFactory">序列化、反序列化工廠</param>
        /// <param name="logger"></param>
        public DefaultNoInteractionCommunicator(
            IAccessor<TAddress, TEle> accessor,
            ISerializationFactory<TEle> serializationFactory,
            ILogger<DefaultNoInteractionCommunicator<TAddress, TEle>> logger)
        {
            // All three dependencies are required, so later methods use the fields without null
            // checks.
            Check.NotNull(accessor, nameof(accessor));
            Check.NotNull(serializationFactory, nameof(serializationFactory));
            Check.NotNull(logger, nameof(logger));
            _accessor = accessor;
            _serializationFactory = serializationFactory;
            _logger = logger;
        }

        /// <summary>
        /// 從B區佔用區讀取bool資料(單點)
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public ExecuteResult<bool> GetBoolBArea(TAddress address)
        {
            // Unlike the data methods, this call has no logging wrapper, so any exception reaches
            // the caller unlogged.
            return _accessor.SignalAccessor.ReadBool(address, useBArea: true);
        }

        /// <summary>
        /// 寫入bool資料至B區佔用區(單點)
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public ExecuteResult SetBoolBArea(TAddress address, bool value)
        {
            return _accessor.SignalAccessor.WriteBool(address, value, useBArea: true);
        }

        /// <summary>
        /// 取得單一元素
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public ExecuteResult<TEle> GetEle(TAddress address)
        {
            try
            {
                var accessResult = _accessor.DataAccessor.Read(address);
                // Any code other than Done returns early, carrying the access result instead of an
                // element.
                if (accessResult.Code != ExecuteCode.Done)
                    return new ExecuteResult<TEle>(accessResult);

                return new ExecuteResult<TEle>(ExecuteCode.Done, accessResult.Result);
            }
            catch (Exception e)
            {
                // The method name is the log message; the exception is then rethrown, so callers
                // must still handle it.
                _logger.LogError(e, nameof(GetEle));
                throw e;
            }
        }

        #region Serialization

        /// <summary>
        /// 取得Data<TResult>
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="address"></param>
        /// <returns></returns>
        public ExecuteResult<TResult> GetData<TResult>(TAddress address)
        {
            try
            {
                var deserializer = _serializationFactory.GetDeserializer<TResult>();
                // The deserializer fixes how many elements a TResult takes, e.g. a length of 3
                // reads three consecutive elements starting at the address.
                var accessResult = _accessor.DataAccessor.ReadArray(address, deserializer.Length);
                if (accessResult.Code != ExecuteCode.Done)
                    return new ExecuteResult<TResult>(accessResult);

                // On failure the result is still returned, holding whatever the deserializer
                // assigned, with code DeserializeFail.
                return deserializer.TryDeserialize(accessResult.Result, out var result) ?
                    new ExecuteResult<TResult>(ExecuteCode.Done, result) :
                    new ExecuteResult<TResult>(ExecuteCode.DeserializeFail, result);
            }
            catch (Exception e)
            {
                _logger.LogError(e, nameof(GetData));
                throw e;
            }
        }

        /// <summary>
        /// 設定Data<TInput>
        /// </summary>
        /// <typeparam name="TInput"></typeparam>
        /// <param name="address"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public ExecuteResult<int> SetData<TInput>(TAddress address, TInput input)
        {
            try
            {
                var serializer = _serializationFactory.GetSerializer<TInput>();
                // Serialization happens before any access, so a value that cannot be serialized
                // never touches the device and returns SerializeFail with count 0.
                if (serializer.TrySerialize(input, out var trgEles))
                {
                    // The segment spans the whole serialized array, so every produced element is
                    // written starting at the address.
                    var accessResult = _accessor.DataAccessor.WriteArray(address, new ArraySegment<TEle>(trgEles));
                    // Only the failure code is kept; the count is 0 because nothing is reported as
                    // written.
                    if (accessResult.Code != ExecuteCode.Done)
                        return new ExecuteResult<int>(accessResult.Code, 0);

                    // The count is the number of elements written, e.g. a serializer that yields 4
                    // elements gives Done with 4.
                    return new ExecuteResult<int>(ExecuteCode.Done, trgEles.Length);
                }
                else
                    return new ExecuteResult<int>(ExecuteCode.SerializeFail, 0);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(SetData));
                throw ex;
            }
        }

        #endregion Serialization

        #region Dispose

        /// <summary>
        /// Stays false until the first Dispose(bool) call, which makes later calls do nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Release unmanaged resources
        /// Optional dispose managed resources
        /// </summary>
        /// <param name="disposing">是否有在Dispose中呼叫，釋放管理及非管理 / 只有非管理</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The accessor is disposed only on this path; if the first call passes false, the
                // flag is still set and the accessor is never disposed here.
                if (disposing)
                {
                    _accessor.Dispose();
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Release unmanaged resources & Optional dispose managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            // Called after disposal, so a finalizer in a derived type does not run again.
            GC.SuppressFinalize(this);
        }

        #endregion Dispose
    }
}
