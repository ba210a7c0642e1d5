/*
 * Holds a set of survey questions and a validation flag, built from a given list, as an empty set,
 * or by deserializing XML, and turns the answers into one response string. GetResponseString sorts
 * the shared question list in place by DisplayOrder before encoding it, so any later reader sees
 * the sorted order.
 */
using System.Collections.Generic;
using System.Text;
using static Common.Utilities.Utilities.XmlUtilities;

namespace VelraLio.Hardware.PinPad
{
    public class PinPadDeviceSurvey
    {
        private List<PinPadDeviceSurveyQuestion> _questionList;
        public List<PinPadDeviceSurveyQuestion> QuestionList
        {
            get { return _questionList ?? (_questionList = new List<PinPadDeviceSurveyQuestion>()); }
        }

        public bool ValidationRequired;

        public PinPadDeviceSurvey(List<PinPadDeviceSurveyQuestion> questionList, bool validationRequired)
        {
            // Keeps the caller's list object itself, not a copy; a null list is replaced by an
            // empty one on the first QuestionList access.
            _questionList = questionList;
            ValidationRequired = validationRequired;
        }

        public PinPadDeviceSurvey()
        {
            _questionList = new List<PinPadDeviceSurveyQuestion>();
            ValidationRequired = false;
        }

        public PinPadDeviceSurvey(string xmlInput)
        {
            var tempObject = Utility.DeseralizeXmlToModel<PinPadDeviceSurvey>(xmlInput);
            _questionList = new List<PinPadDeviceSurveyQuestion>();
            foreach (var question in tempObject.QuestionList)
            {
                _questionList.Add(question);
            }
            ValidationRequired = tempObject.ValidationRequired;
        }

        /// <summary>
        /// Each question becomes "DisplayOrder,ResponseSelected;", so orders 2 and 1 answered 0 and
        /// 3 give "1,3;2,0;". An unanswered question shows -1, and an empty list gives an empty
        /// string.
        /// </summary>
        public string GetResponseString()
        { 
            SortList();
            StringBuilder responseSb = new StringBuilder();
            foreach (var question in _questionList)
            {
                responseSb.Append(question.DisplayOrder);
                responseSb.Append(",");
                responseSb.Append(question.ResponseSelected);
                //Append terminator
                responseSb.Append(";");
            }
            return responseSb.ToString();
        }

        public void SortList()
        {
            _questionList.Sort((x, y) => x.DisplayOrder.CompareTo(y.DisplayOrder));
        }
    }
}
