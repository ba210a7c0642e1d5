/*
 * Plain holder for a program title, description and a beta message with a flag to show it, with no
 * change events.
 */
namespace Common.Data.Models.Misc
{
    public class ModelAboutInformation
    {
        public string ProgramTitle { get; set; }
        public string ProgramDescription { get; set; }
        public bool ShowBetaMessage { get; set; }
        public string BetaMessage { get; set; }
    }
}
