/*
 * Shape of UpdateManifest.xml as read by XmlSerializer: version values, the progress and
 * version-config flags, and install steps that each pair an UpdateAction with its run order.
 */
#region

using System.Collections.Generic;
using VelraLio.Updater.UpdateActions;

#endregion

namespace VelraLio.Updater
{
    public class UpdateManifest
    {
        /// <summary>
        /// Public Parameterless constructor used for XML Serialization. Not meant for use.
        /// </summary>
        public UpdateManifest( )
        {

        }

        public List<InstallStep> UpgradeInstructions { get; set; }

        public bool ShowProgress { get; set; }

        public bool UpdateVersionConfig {get; set;}

        public string VersionInfoUpgrade { get; set; }

        public string VersionInfoCurrent { get; set; }

        public class InstallStep
        {
            /// <summary>
            /// UpdateHelper calls DoAction on this for each step, in Order sequence.
            /// </summary>
            public UpdateAction Action;

            public int Order { get; set; }

            public InstallStep()
            {
            }
        }
    }
}
