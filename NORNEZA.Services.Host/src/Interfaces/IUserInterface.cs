/*
 * Shows a notice, or asks a yes-or-no question and returns the answer.
 */
namespace NORNEZA.Services.Host.Interfaces
{
    public interface IUserInterface
    {
        void NotifyUser(string message, string title);
        bool AskUser(string message, string title);
    }
}
