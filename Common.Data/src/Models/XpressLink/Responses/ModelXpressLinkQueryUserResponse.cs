/*
 * Response describing a queried user: role, company names, addresses, a masked tax id and a
 * collection of ModelMid terminals. NumberOfTerminals is a separate value, and nothing here keeps
 * it equal to Terminals.Count.
 */
using System.Collections.ObjectModel;
using Common.Data.Models.Merchant;

namespace Common.Data.Models.XpressLink.Responses
{
    internal class ModelXpressLinkQueryUserResponse : ModelXpressLinkResponseBase
    {
        public string UserRole { get; set; }
        public string XWebId { get; set; }
        public string CompanyName { get; set; }
        public string CompanyNickname { get; set; }
        public int NumberOfTerminals { get; set; }
        public ObservableCollection<ModelMid> Terminals { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string MaskedFederalTaxId { get; set; }
    }
}
