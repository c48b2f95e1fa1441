using System.Reflection;
using Ralbevel.ApplicationAssembly;

// Title and company name the program's registry key; the description is the product ID the
// licence component is asked about; the trademark is the link the About dialog opens.
[assembly: AssemblyTitle("MovieSaver4")]
[assembly: AssemblyDescription("MovieSaver4")]
[assembly: AssemblyCompany("Ralbevel Media GmbH")]
[assembly: AssemblyProduct("MovieSaver4")]
[assembly: AssemblyCopyright("Copyright © Ralbevel Media GmbH")]
[assembly: AssemblyTrademark("http://www.ralbevel.example/")]
[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyEMRegSysVersionAttribute(EMREGSYS_VERSION.EMREGSYS_FEATUREFLAGS)]
