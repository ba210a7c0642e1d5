/*
 * Starts or stops the service on session changes, restarts it, and picks dynamic ports.
 */
using System.Windows.Forms;

namespace NORNEZA.Services.Host.Interfaces
{
    internal interface IRcmController
    {
        void HandleSessionChange(int messageParam, ref Timer dnsCheckTimer);
        void RestartService();
        bool HandleDynamicPortAssignment();
    }
}
