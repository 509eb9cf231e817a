/*
 * Declares a disposable contract to read and write values at a TAddress, with each call wrapping
 * its outcome in an ExecuteResult.
 */
using System;
using Garretor.Comms.Accessors;

namespace Garretor.Comms.Communicators
{
    public interface INoInteractionCommunicator<TAddress> : IDisposable
    {
        ExecuteResult<bool> GetBoolBArea(TAddress address);

        ExecuteResult SetBoolBArea(TAddress address, bool value);

        ExecuteResult<TResult> GetData<TResult>(TAddress address);

        /// <summary>
        /// The result carries an int payload rather than the written type.
        /// </summary>
        ExecuteResult<int> SetData<TInput>(TAddress address, TInput input);
    }
}
