using System;
using System.IO;
using VisuPress;

namespace MasterDataComponents.Tests
{
    /// <summary>
    /// The application's part: settings with a database folder of its own under the temp folder, deleted on dispose.
    /// </summary>
    internal sealed class TestSettings : IVisuPressSettings, IDisposable
    {
        public TestSettings()
        {
            // A folder per instance lets tests run side by side without sharing files.
            DatabaseFolder = Path.Combine(Path.GetTempPath(), "MasterDataComponents.Tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(DatabaseFolder);
            GeneralSettings = new GeneralSettingsBase(DatabaseFolder);
        }

        public string DatabaseFolder { get; }

        public GeneralSettingsBase GeneralSettings { get; }

        public string VisuPressMode => "Human_Measuring";

        /// <summary>
        /// This gives an IVisuPressSettings variable, which the constructors and InitializeCoreData
        /// take by ref.
        /// </summary>
        public IVisuPressSettings AsInterface() => this;

        public void Dispose()
        {
            Directory.Delete(DatabaseFolder, true);
        }
    }
}
