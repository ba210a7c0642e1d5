/*
 * Response that carries the offline enrollment flag, the gateway offline amount limit and a voice
 * authorization number.
 */
namespace Common.Data.Models.XpressLink.Responses
{
    internal class ModelXpressLinkOfflineProcessingAgreement : ModelXpressLinkResponseBase
    {
        public bool OfflineEnrolled { get; set; }
        public int GatewayOfflineAmountLimit { get; set; }
        public string VoiceAuthNumber { get; set; }
    }
}
