using System.Reflection;
using System.Runtime.Versioning;

//Use this shared stub for all Debug, Release, AnyCPU, x86 and x64 builds!
namespace Talmevio
{
    /// <summary>
    /// Assembly Info Stub
    /// </summary>
    static class MasterDataComponentsAssemblyInfo
    {
        internal const string AssemblyFileVersion = "1.1.14.1";

        internal const string AssemblyTitle = "MasterDataComponents";
        internal const string AssemblyDescription = "MasterDataComponents - Module";
        internal const string AssemblyCompany = "Talmevio Technologies GmbH";
        internal const string AssemblyProduct = "MasterDataComponents - Library";
        internal const string AssemblyCopyright = "Copyright ©  2024";


        internal const string VisuPressHumanAssemblyName = "VisuPress - Human";
        internal const string VisuPressSportSkiAssemblyName = "VisuPress - Sport - Ski";
        internal const string VisuPressSeatMatAssemblyName = "VisuPress - SeatMat";
        internal const string VisuPressCattleAssemblyName = "VisuPress - Cattle";
    }
}
