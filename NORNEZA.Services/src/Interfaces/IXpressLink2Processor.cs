/*
 * Sends a parameter string to the device and returns its result text.
 */
namespace NORNEZA.Services.Interfaces
{
	public interface IXpressLink2Processor
	{
		string Process(string parameters);
	}
}
