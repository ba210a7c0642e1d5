/*
 * Two port modes; Static is the fallback when none is stored.
 */
namespace NORNEZA.Services.Host.Interfaces
{
    public enum RcmPortConfiguration { Static, Dynamic}
}
