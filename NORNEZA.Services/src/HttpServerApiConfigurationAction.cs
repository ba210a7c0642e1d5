/*
 * Two configuration actions with fixed values: AddOrUpdate 0, Delete 1.
 */
namespace Norneza.Services
{
    public enum HttpServerApiConfigurationAction
    {
        AddOrUpdate = 0,
        Delete = 1
    }
}
