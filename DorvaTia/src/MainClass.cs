/*
 * Runs one XLEmv call on the first argument, saves its text result to the file named by the
 * second, replacing any old copy, and prints it; this app is brought to the front for the call and
 * the previously frontmost app is reactivated afterward.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using VelraLio.XpressLink2;


namespace DorvaTia
{
public static class MainClass
{
	public static void Main (string[] args)
	{
		NSApplication.Init ();
		
		try
		{
			// With fewer than two arguments this throws, and the catch below only prints the
			// message.
			if (File.Exists(args[1])) 
            {
				File.Delete(args[1]);
			}
			
			string RGReturnData = "";
			XLEmv oMyPP2 = new XLEmv();
			
			//We will need to save and restore the active app
					NSRunningApplication prevApp = NSWorkspace.SharedWorkspace.FrontmostApplication;
					
					NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			
			SetupControllers();
			
			oMyPP2.Execute(args[0], out RGReturnData);
			
			prevApp.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);
		
			using (StreamWriter TextFileOut = new StreamWriter(args[1], false))
			{
	               TextFileOut.WriteLine(RGReturnData);  
	               TextFileOut.Flush();
	               TextFileOut.Close();
            }
			
			Console.WriteLine(RGReturnData);
		}
		catch(Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
		
	}
	
		private static void SetupControllers()
		{
		}
}
}
