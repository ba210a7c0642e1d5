/*
 * Declares a factory contract that builds the EMV card prompt and, from a
 * PostponeUpdatePromptModel, the postpone-update prompt, so callers depend only on the prompt
 * interfaces.
 */
using VelraLio.XpressLink2.Models;
using VelraLio.XpressLink2.UI.Views;
using YesNoPrompt = VelraLio.XpressLink2.UI.Views.YesNoPrompt;

namespace VelraLio.XpressLink2.UI.Interfaces
{

    internal interface IUiFactory
    {
        IPostponeUpdatePrompt ReturnPostponeUpdatePrompt(PostponeUpdatePromptModel vm);
        IEmvCardPrompt ReturnEmvCardPrompt();
    }
}
