using System.Reflection;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("TelriLin Updater")]
[assembly: AssemblyDescription("TelriLin Updater")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("CalraNix")]
[assembly: AssemblyCopyright("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("9.5.5.5")]
[assembly: AssemblyFileVersion("10.3.2.9")]

// No ThemeInfo: the program has no theme dictionaries, and the attribute names PresentationFramework,
// which Mono lacks, so reading this assembly's attributes (DependencyGraph.Load) would fail there.
