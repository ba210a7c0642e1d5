/*
 * Models one survey question: its text, response options, display order, chosen response and
 * layout. ResponseSelected starts at -1, and QuestionText reads as empty when unset. Clone and
 * CopyDataFrom copy every field into a separate response list, and the equality members compare
 * all five fields, with GetHashCode built to match that comparison.
 */
using System;
using System.Collections.Generic;
using Common.Utilities.Utilities;

namespace VelraLio.Hardware.PinPad
{
    public enum SurveyQuestionLayout
    {
        Vertical,
        Horizontal
    }

    public class PinPadDeviceSurveyQuestion : ICloneable
    {
        public const int MaxHorziontalResponses = 5;
        public const int MaxVerticalResponses = 8;

        private string _questionText;
        public string QuestionText
        {
            get { return _questionText ?? (_questionText = string.Empty); }
            set { _questionText = value; }
        }

        private List<string> _responseOptions;
        public string[] ResponseOptions
        {
            // Returns a new array each time, so changing the array does not change the question;
            // the options change only through the setter.
            get
            {
                if (_responseOptions == null)
                {
                    _responseOptions = new List<string>();
                }
                return _responseOptions.ToArray();
            }
            // Clears the internal list and then copies the given items in; a null value throws
            // after the old options are already cleared.
            set
            {
                if (_responseOptions == null)
                {
                    _responseOptions = new List<string>();
                }

                _responseOptions.Clear();
                foreach (var response in value)
                {
                    _responseOptions.Add(response);
                }

            }
        }

        public int DisplayOrder { get; set; }

        /// <summary>
        /// A value of -1 marks that no response has been chosen;
        /// PinPadDeviceSurvey.GetResponseString writes it as it is.
        /// </summary>
        public int ResponseSelected { get; set; }
        public SurveyQuestionLayout QuestionLayout { get; set; }

        public PinPadDeviceSurveyQuestion()
        {
            _questionText = string.Empty;
            _responseOptions = new List<string>();
            ResponseSelected = -1;
            QuestionLayout = SurveyQuestionLayout.Horizontal;
            DisplayOrder = 0;
        }

        /// <summary>
        /// Rturns a clone version of current object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Builds the copy through CopyDataFrom, so the clone has its own response list, and
            // later option changes on either object do not reach the other.
            PinPadDeviceSurveyQuestion question = new PinPadDeviceSurveyQuestion();
            question.CopyDataFrom(this);
            return question;
        }

        /// <summary>
        /// Copies data from an another input survey question
        /// </summary>
        /// <param name="inputQuestion"></param>
        public void CopyDataFrom(PinPadDeviceSurveyQuestion inputQuestion)
        {
            // Reads QuestionText through its getter, which turns a null text on the source into an
            // empty string and stores that on the source; a null inputQuestion throws.
            _questionText = inputQuestion.QuestionText;
            ResponseSelected = inputQuestion.ResponseSelected;
            QuestionLayout = inputQuestion.QuestionLayout;
            DisplayOrder = inputQuestion.DisplayOrder;

            if (_responseOptions == null)
            {
                _responseOptions = new List<string>();
            }

            _responseOptions.Clear();
            foreach (var response in inputQuestion.ResponseOptions)
            {
                _responseOptions.Add(response);
            }

        }

        /// <summary>
        /// Checks for nulls before calling Equals, so two null references give true and one null
        /// gives false instead of throwing.
        /// </summary>
        public static bool operator ==(PinPadDeviceSurveyQuestion a, PinPadDeviceSurveyQuestion b)
        {
            if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
                return true;
            else if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(PinPadDeviceSurveyQuestion a, PinPadDeviceSurveyQuestion b)
        {
            return !(a == b);
        }

        protected bool Equals(PinPadDeviceSurveyQuestion other)
        {
            return string.Equals(_questionText, other._questionText) && StringUtilities.StringListsAreQuivalent(_responseOptions, other._responseOptions) && DisplayOrder == other.DisplayOrder && QuestionLayout == other.QuestionLayout && ResponseSelected == other.ResponseSelected;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a base instance, even with equal fields.
            if (obj.GetType() != GetType()) return false;
            return Equals((PinPadDeviceSurveyQuestion)obj);
        }

        /// <summary>
        /// Combines the fields by multiplying by 397 and XOR-ing, in an unchecked block so that
        /// overflow wraps instead of throwing. Every field in the hash is settable, so a question
        /// changed after being put in a hashed collection gets a different hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (_questionText != null ? _questionText.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ GetResponseOptionsHashCode(_responseOptions);
                hashCode = (hashCode * 397) ^ DisplayOrder;
                hashCode = (hashCode * 397) ^ (int)QuestionLayout;
                hashCode = (hashCode * 397) ^ ResponseSelected;
                return hashCode;
            }
        }

        private static int GetResponseOptionsHashCode(List<string> options)
        {
            // Order and case are left out, so lists the equality check accepts hash alike.
            if (options == null) return 0;
            unchecked
            {
                int hash = 0;
                foreach (var option in options)
                {
                    hash += option != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(option) : 0;
                }
                return hash;
            }
        }
    }
}
