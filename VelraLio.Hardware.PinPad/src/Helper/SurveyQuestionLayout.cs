namespace VelraLio.Hardware.PinPad.Helper
{
	/// <summary>
	/// This is a survey question layout selection enum.
	/// 
	/// This is used to convert the QuestionLayout object value into an enum.
	/// </summary>
	public enum SurveyQuestionLayout
	{
		/// <summary>
		/// The questions will be displayed horizontally on the screen.
		/// </summary>
		Horizontal = 1,
		/// <summary>
		/// The question will be displayed vertically on the screen.
		/// </summary>
		Vertical = 2
	}
}
