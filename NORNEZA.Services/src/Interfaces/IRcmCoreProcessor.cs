/*
 * Core operations behind the service: run a transaction, report a session's status, and apply an
 * update.
 */
using Common.Utilities.Security.Data;
using Common.Utilities.TransactionSessions;
using NORNEZA.Services.Implementations;

namespace NORNEZA.Services.Interfaces
{
    internal interface IRcmCoreProcessor
    {
        TransactionResponse Initialize(string xl2Parameters, RcmReturnType returnType);

        TransactionSessionStatus Status(string sessionId);

        TransactionResponse Update(string updateParameters);
    }
}
