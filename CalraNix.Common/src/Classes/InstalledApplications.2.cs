using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome.Models;
using CalraNix.Common.Models.Utility;

namespace CalraNix.Common.Classes
{
    /// <summary>
    /// Class that handles all the detected applications of this machine
    /// </summary>
    internal class InstalledApplications
    {
        #region Reference parameters and constructors

        /// <summary>
        /// Logger used for this class
        /// </summary>
        readonly ILogger _logger;

        /// <summary>
        /// Collection of installed applications
        /// </summary>
        private ObservableCollection<ModelInstalledApplication> _installedApplications = new ObservableCollection<ModelInstalledApplication>();

        /// <summary>
        /// Class that handles all the detected applications of this machine
        /// </summary>
        public InstalledApplications()
        {
            _logger = Container.Get<ILogger>();
        }

        #endregion

        /// <summary>
        /// Get the number of the installed applications
        /// </summary>
        internal int Count()
        {
            _logger.Log(String.Concat(@"Number of installed applications to check: ", _installedApplications.Count), LoggingLevel.DebugDetail);
            return _installedApplications.Count;
        }

        /// <summary>
        /// Get a list of the installed applications
        /// </summary>
        internal void LoadInstalledApplications()
        {
            _installedApplications = new ObservableCollection<ModelInstalledApplication>(Accessor.UpdaterDatabase.GetInstalledApplications());
        }

        /// <summary>
        /// Check if a application exists the list of product names we use for communication
        /// </summary>
        internal bool IsKnownProduct(string product, string id1, string id2, string id3, string id4)
        {
            return _installedApplications.Any(app => (
                app.WhatsPhoningHome == product &&
                app.Id1 == id1 &&
                app.Id2 == id2 &&
                app.Id3 == id3 &&
                app.Id4 == id4)
            );
        }

        /// <summary>
        /// Add a new application to the collection
        /// </summary>
        internal void AddApplication(ModelInstalledApplication application)
        {
            if (application == null)
                return;

            _installedApplications.Add(application);
        }

        /// <summary>
        /// Get all the information for the installed application
        /// </summary>
        internal ModelInstalledApplication GetInstalledApplicationData(string product, string id1, string id2, string id3, string id4)
        {
            if (!IsKnownProduct(product, id1, id2, id3, id4))
            {
                _logger.Log(String.Concat(@"Not a known application: ", product), LoggingLevel.Error);
                return null;
            }
            _logger.Log(String.Concat(@"Known application: ", product), LoggingLevel.DebugDetail);
            return _installedApplications.
                FirstOrDefault(
                    app => app.WhatsPhoningHome == product
                        && app.Id1 == id1
                        && app.Id2 == id2
                        && app.Id3 == id3
                        && app.Id4 == id4);
        }

        /// <summary>
        /// Get a list of all the data that needs to be phone homed
        /// </summary>
        internal List<ModelPhoneHomeData> GetPhoneHomeData()
        {
            var data = new List<ModelPhoneHomeData>();

            foreach (var application in _installedApplications)
            {
                data.Add(new ModelPhoneHomeData
                {
                    WhatsPhoningHome = application.WhatsPhoningHome,
                    Id1 = application.Id1,
                    Id2 = application.Id2,
                    Id3 = application.Id3,
                    Id4 = application.Id4,
                    ProductVersion = application.Version,
                    OsVersion = application.OsVersion,
                    SecureTranCount = application.SecureTranCount,
                    LastSecureTranDts = application.LastSecureTranDts,
                    OiTranCount = application.OiTranCount,
                    LastOiTranDts = application.LastOiTranDts,
                    InstallType = application.InstallType,
                    XWebConvConstraints = application.XWebConvConstraints,
                    Guid = application.Guid,
                    DotNetFrameworks = application.DotNetFrameworks,
                    ManualPhoneHome = application.ManualPhoneHome
                });

                _logger.Log(String.Concat(@"Phone home data for product: ", application.WhatsPhoningHome), LoggingLevel.DebugDetail);
            }
            
            return data;
        }

        /// <summary>
        /// Get the latest updater version
        /// </summary>
        internal ModelInstalledApplication GetApplicationForUpdater()
        {
            var data = _installedApplications.OrderBy(app => app.RowId).ToList().FirstOrDefault(install => !String.IsNullOrWhiteSpace(install.Id1));

            _logger.Log(String.Concat(@"Application to upgrade: ", data?.WhatsPhoningHome, @""), LoggingLevel.DebugDetail);
            return data;
        }

    }
}
