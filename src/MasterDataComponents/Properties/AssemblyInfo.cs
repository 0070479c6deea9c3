using System.Reflection;
using Talmevio;

// The assembly's metadata, from the shared stub MasterDataComponentsAssemblyInfo.
[assembly: AssemblyTitle(MasterDataComponentsAssemblyInfo.AssemblyTitle)]
[assembly: AssemblyDescription(MasterDataComponentsAssemblyInfo.AssemblyDescription)]
[assembly: AssemblyCompany(MasterDataComponentsAssemblyInfo.AssemblyCompany)]
[assembly: AssemblyProduct(MasterDataComponentsAssemblyInfo.AssemblyProduct)]
[assembly: AssemblyCopyright(MasterDataComponentsAssemblyInfo.AssemblyCopyright)]
[assembly: AssemblyFileVersion(MasterDataComponentsAssemblyInfo.AssemblyFileVersion)]
