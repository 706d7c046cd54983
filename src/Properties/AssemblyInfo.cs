using System.Reflection;
using ElteLix.ManagedPrintServices.Client.Agent.Common.Attributes;

[assembly: AssemblyTitle("ElteLix Managed Print Services Agent Common Library")]
[assembly: AssemblyDescription("Shared code of the print fleet agent.")]
[assembly: AssemblyCompany("ElteLix")]
[assembly: AssemblyProduct("ElteLix Managed Print Services Agent")]
[assembly: AssemblyCopyright("Copyright © ElteLix")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: AssemblyInformationalVersion("1.0.0.0")]

[assembly: AssemblyCompanyFolder("ElteLix")]
[assembly: AssemblyProductFolder("Managed Print Services Agent")]
[assembly: AssemblyProductShort("MPS Agent")]
[assembly: AssemblyServiceName("ElteLixMpsAgent")]
[assembly: AssemblyProductBrand("Evritro")]
[assembly: AssemblyPoweredByLabel("Powered by ElteLix")]
