/*
 * Two device operations that each return a string result.
 */
namespace NORNEZA.Services.Interfaces
{
    public interface IPrebuiltTransactions
    {
        string RunDeviceSetup();
        string CloseDevice();
    }
}
