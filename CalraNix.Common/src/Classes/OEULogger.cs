using Common.Utilities.Logging;
using Common.Utilities.PhoneHome.Models;
using CalraNix.Common.Models.Utility;
using CalraNix.Common.Utilities;

namespace CalraNix.Common.Classes
{
	///	<summary>
	///		Logger class to write log information
	///	</summary>
	internal class OEULogger : PhoneHomeLogger { }
}
