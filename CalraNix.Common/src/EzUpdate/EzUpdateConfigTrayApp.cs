/*
 * Base for tray-app update configurations that sets the inherited Logger from the IoC container
 * when constructed.
 */
using Common.Utilities.Ioc;
using Common.Utilities.Logging;


namespace CalraNix.Common.EzUpdate
{
	internal abstract class EzUpdateConfigTrayApp : EzUpdateConfig
	{
		protected EzUpdateConfigTrayApp()
		{
			Logger = Container.Get<ILogger>("");
		}
	}
}
