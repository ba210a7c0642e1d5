using CalraNix.Common.Models.Utility;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Common.Utilities.Logging;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Ioc;

namespace CalraNix.Common.Classes
{
	///	<summary>
	///		Class that provides methods for working with InstalledApplication
	///		class and collection.
	///	</summary>
	internal class InstalledApplications
	{
        private readonly ILogger logger;
       private ObservableCollection<ModelInstalledApplication> applications = new ObservableCollection<ModelInstalledApplication>();
        public InstalledApplications()
        {
            logger = Container.Get<ILogger>("");
        }
		///	<summary>
		///		Returns the Count of items in the list
		///	</summary>
		internal int Count()
		{
            logger.Log("" + applications.Count, LoggingLevel.Debug);
            return applications.Count;


		}

		///	<summary>
		///		Load all installed products
		///	</summary>
		internal void LoadInstalledApplications()
		{
			applications = new ObservableCollection<ModelInstalledApplication>(Accessor.UpdaterDatabase.GetInstalledApplications());
		}

		///	<summary>
		///		Check to see if the product is already registered
		///	</summary>
		///	<param name="product">Internal product name</param>
		///	<param name="id1">Id1 value</param>
		///	<param name="id2">Id2 value</param>
		///	<param name="id3">Id3 value</param>
		///	<param name="id4">Id4 value</param>
		internal bool IsKnownProduct(string product, string id1, string id2, string id3, string id4)
		{
			if (new[] { "WSP", "WSM" }.Contains(product))
			{
				return true;
			}

			return applications.Any(app => 
                app.WhatsPhoningHome == product && 
                app.Id1 == id1 && 
                app.Id2 == id2 && 
                app.Id3 == id3 && 
                app.Id4 == id4);
		}

		///	<summary>
		///		Add an application to the list
		///	</summary>
		///	<param name="application">Application to add</param>
		internal void AddApplication(ModelInstalledApplication application)
		{
			if (application == null) return;
			applications.Add(application);
		}

		/// <summary>
		///		Get the data for a application
		/// </summary>
		/// <param name="product">Product to get the data for</param>
		/// <param name="id1">ID1 value</param>
		/// <param name="id2">ID2 value</param>
		/// <param name="id3">ID3 value</param>
		/// <param name="id4">ID4 value</param>
		/// <returns>ModelInstalledApplication with the data on success, otherwise default</returns>
		internal ModelInstalledApplication GetInstalledApplicationData(string product, string id1, string id2, string id3, string id4)
		{
            if (!IsKnownProduct(product, id1, id2, id3, id4))
            {
                logger.Log("" + product, LoggingLevel.Debug);
                return null;
            }
            logger.Log(""+product, LoggingLevel.Debug);
            return applications.FirstOrDefault(app => app.WhatsPhoningHome == product && app.Id1 == id1 && app.Id2 == id2 && app.Id3 == id3 && app.Id4 == id4);
		}

		///	<summary>
		///		Returns a list of ModelPhoneHomeData built from the values
		///	</summary>
		internal List<ModelPhoneHomeData> GetPhoneHomeData()
		{
			List<ModelPhoneHomeData> phoneHomeDataList = new List<ModelPhoneHomeData>();
			foreach (ModelInstalledApplication app in applications)
			{
				phoneHomeDataList.Add(new ModelPhoneHomeData()
				{
					WhatsPhoningHome = app.WhatsPhoningHome,
					Id1 = app.Id1,
					Id2 = app.Id2,
					Id3 = app.Id3,
					Id4 = app.Id4,
					ProductVersion = app.Version,
					OsVersion = app.OsVersion,
					SecureTranCount = app.SecureTranCount,
					LastSecureTranDts = app.LastSecureTranDts,
					OiTranCount = app.OiTranCount,
					LastOiTranDts = app.LastOiTranDts,
					InstallType = app.InstallType,
					XWebConvConstraints = app.XWebConvConstraints,
					Guid = app.Guid,
					DotNetFrameworks = app.DotNetFrameworks,
					ManualPhoneHome = app.ManualPhoneHome
				});
                logger.Log(""+app.WhatsPhoningHome, LoggingLevel.Debug);
            }
			return phoneHomeDataList;
		}

		/// <summary>
		/// Get the first application, by row id, that has an Id1 value
		/// </summary>
		/// <returns>The application on success, otherwise null</returns>
		internal ModelInstalledApplication GetApplicationForUpdater()
		{
			ModelInstalledApplication oeuApplication =
				applications.OrderBy(app => app.RowId).ToList().FirstOrDefault(install => !string.IsNullOrWhiteSpace(install.Id1));

            logger.Log("" + (oeuApplication?.WhatsPhoningHome) + "", LoggingLevel.Debug);
            return oeuApplication;
		}
	}
}
