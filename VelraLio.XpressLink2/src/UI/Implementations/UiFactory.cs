using VelraLio.XpressLink2.Models;
using VelraLio.XpressLink2.UI.Interfaces;
using VelraLio.XpressLink2.UI.Views;

namespace VelraLio.XpressLink2.UI.Implementations
{
    /// <summary>
    /// The Windows Forms prompts of XpressLink2.
    /// </summary>
    internal class UiFactory : IUiFactory
    {
        public IPostponeUpdatePrompt ReturnPostponeUpdatePrompt(PostponeUpdatePromptModel vm)
        {
            return new PostponeUpdatePrompt(vm);
        }

        /// <summary>
        /// Asked when a card number was keyed on the device for a chip card: Yes marks the
        /// transaction as an EMV fallback.
        /// </summary>
        public IEmvCardPrompt ReturnEmvCardPrompt()
        {
            return new YesNoPrompt("TelriLin EMV",
                "The card number was keyed in. Is this a chip card whose chip could not be read?",
                Properties.Resources.Blue_Credit_Card11);
        }
    }
}
