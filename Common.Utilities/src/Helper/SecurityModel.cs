/*
 * Chooses among the locked, open and SSL security modes.
 */
namespace Common.Utilities.Helper
{
  public enum SecurityModel
  {
    Locked,
    Open,
    Ssl
  }
}
