/*
 * Keeps one build flag per assembly name and reports whether any of them ended up as Alpha.
 * Registration accepts only the enum's default value or GeneralRelease, and a conflicting second
 * registration for the same assembly is what stores Alpha. RegisterVersionInfo registers the flag
 * first, then stores the version and metadata pair under the same name.
 */
using System;
using System.Collections.Generic;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Settings;

namespace Common.Utilities.CommonImplementations
{
    internal class BuildFlagTracker : IBuildFlagTracker
    {
        readonly Dictionary<string, BuildFlags> _currentListOfBuildFlags = new Dictionary<string, BuildFlags>();
        readonly Dictionary<string, Tuple<string, string>> _versionInfo = new Dictionary<string, Tuple<string, string>>();

        public bool IsAlpha
        {
            // True as soon as any single assembly holds Alpha, so one such assembly makes the
            // whole process count as alpha.
            get { return _currentListOfBuildFlags.ContainsValue(BuildFlags.Alpha); }
        }

        public void RegisterBuildFlag(string assemblyName, BuildFlags buildFlag)
        {
            // Any value other than these two throws before the dictionary is touched.
            if ((buildFlag != default(BuildFlags)) && (buildFlag != BuildFlags.GeneralRelease))
            {
                throw new ArgumentOutOfRangeException("buildFlag", buildFlag, null);
            }

            if (!_currentListOfBuildFlags.ContainsKey(assemblyName))
            {
                _currentListOfBuildFlags.Add(assemblyName, buildFlag);
                return;
            }

            if (_currentListOfBuildFlags[assemblyName] == buildFlag)
            {
                return;
            }

            //Only set the set the flag to the highest value.  If values are Alpha and Release set it to Alpha.  
            if (buildFlag == default(BuildFlags))
            {
                // Example: an assembly registered first as GeneralRelease and later with the
                // default value ends as Alpha. The reverse order leaves the default value in
                // place, because a GeneralRelease arriving second changes nothing.
                _currentListOfBuildFlags[assemblyName] = BuildFlags.Alpha;
            }            
        }

        public void RegisterVersionInfo(string assemblyName, BuildFlags buildFlag, string version, string metadata)
        {
            RegisterBuildFlag(assemblyName, buildFlag);
            _versionInfo[assemblyName] = Tuple.Create(version, metadata);
        }

    }
}
