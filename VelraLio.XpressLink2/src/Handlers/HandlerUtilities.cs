/*
 * Declares contracts for getting handlers from a factory and running transactions or web functions
 * through them, each returning an InternalTransactionResult.
 */
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using System;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Transactions.Helper;
using VelraLio.XpressLink2.Helper;

namespace VelraLio.XpressLink2.Handlers
{
    /// <summary>
    /// Extends IDisposable, so whoever obtains a handler owns disposing it.
    /// </summary>
    internal interface IHandler : IDisposable
    {
        InternalTransactionResult ConsolidatedTransaction(TransactionTypes tranType);
        InternalTransactionResult ExecuteFunction(XWebFunctionType functionType);
    }
    internal interface IHandlerFactory
    {
        IHandler GetHandlerObject();
        IHandler GetCheckHandlerObject();
        string GetResultMessage();
    }
}
