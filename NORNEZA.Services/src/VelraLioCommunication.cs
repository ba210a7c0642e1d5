/*
 * Runs an edit-setup transaction through a new XLEmv instance, filtered to RcmDevices, and returns
 * the result text that Execute writes to its out parameter.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Security.Principal;
using VelraLio.XpressLink2;

namespace NORNEZA.Services
{
    public class VelraLioCommunication
    {
        public static String RunDeviceSetup()
        {
            string result;
            XLEmv emv = new XLEmv();

            emv.Execute("/TRANSACTIONTYPE:PPDEDITSETUP /EDITSETUPFILTER:RcmDevices", out result);

            return result;
        }
    }
}
