/*
 * Adds no members; only the inherited base response fields carry data.
 */
namespace Common.Data.Models.XpressLink.Responses
{
    internal class ModelXpressLinkUpdateUserCredentialsResponse
        : ModelXpressLinkResponseBase
    {
    }
}
