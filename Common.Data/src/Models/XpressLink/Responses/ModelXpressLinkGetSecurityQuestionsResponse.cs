/*
 * Holds a response's list of security questions and the selected id, and turns them into the text
 * of the configured question.
 */
using System.Collections.Generic;

namespace Common.Data.Models.XpressLink.Responses
{
    internal class ModelXpressLinkGetSecurityQuestionsResponse : ModelXpressLinkResponseBase
    {
        public int NumberOfSecurityQuestions { get; set; }
        public List<string> SecurityQuestions { get; set; }
        public int SecurityQuestionId { get; set; }
        public string ReturnSecurityQuestion
        {
            get
            {
                if (NumberOfSecurityQuestions == 0 || SecurityQuestionId == 0)
                    return "No Question Configured";

                // The id is one-based, so id 2 returns SecurityQuestions[1]; an id past the end of
                // the list makes the indexer throw.
                return SecurityQuestions[SecurityQuestionId - 1];
            }
        }
    }
}
