/*
 * Result of a transaction: a success flag, description text and the RcmResponse string.
 */
namespace Common.Utilities.CommonInterfaces
{
  internal interface ITransactionResponse
  {
    bool IsSuccessful { get; set; }
    string Description { get; set; }
    string RcmResponse { get; set; }
  }
}
