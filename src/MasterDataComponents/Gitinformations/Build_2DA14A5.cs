namespace Talmevio.GitInformation
{
    /// <summary>
    /// Build: 2DA14A5
    /// Created on: 23-10-2024
    /// Created git ref: refs/tags/1.1.14.1
    /// </summary>
    internal class MasterDataComponentsGitInfo
    {
        public const string BuildHashShort = "2DA14A5";
        public const string BuildDescription = "1.1.14.1";
    }
}
