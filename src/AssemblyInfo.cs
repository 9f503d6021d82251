using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("ReM")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("TRUNK")]
[assembly: AssemblyCompany("FamilyTreeMaker")]
[assembly: AssemblyProduct("ReM")]
[assembly: AssemblyCopyright("Copyright ©  2023 WeltaTix")]
[assembly: AssemblyTrademark("RalneZo")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("a7f006f8-7c4e-4d94-bd5b-404d37600799")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("23.3.0.1570")]

[assembly: AssemblyFileVersion("23.3.0.1570")]
[assembly: AssemblyInformationalVersion("23.3.0.1570_TRUNK")]
