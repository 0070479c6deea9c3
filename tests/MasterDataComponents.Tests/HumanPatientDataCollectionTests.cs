/*
 * Tests for HumanPatientDataCollection, each run on its own temporary database folder. The first
 * test checks account numbers on an empty collection. The second imports an archive built like an
 * export and expects exactly the exported files back, with nothing written outside the target
 * folder. The last expects a null or empty import path to give false.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Helpers;
using Xunit;

namespace MasterDataComponents.Tests
{
    public class HumanPatientDataCollectionTests
    {
        [Fact]
        public void GenerateAccountNumber_OnEmptyCollection_GivesTodaysFirstNumber()
        {
            using (var settings = new TestSettings())
            {
                var visuPressSettings = settings.AsInterface();
                var collection = new HumanPatientDataCollection(ref visuPressSettings);
                string today = DateTime.Now.ToString("yyyy-MM-dd");

                // With the defaults, the prefix is "AN" and the separator is "-", and an empty
                // collection starts the day at 000. Passing "CU" and "_" changes the prefix and
                // both separators, giving "CU_", the date and "_000".
                Assert.Equal($"AN-{today}-000", collection.GenerateAccountNumber());
                Assert.Equal($"CU_{today}_000", collection.GenerateAccountNumber("CU", "_"));
            }
        }

        [Fact]
        public async Task ImportCollectionAsync_OfAnExportedPatientFolder_GivesTheSameFiles()
        {
            using (var source = new TestSettings())
            using (var target = new TestSettings())
            {
                var general = source.GeneralSettings;
                // The source database holds one customer folder named by a Guid, with three files:
                // the master data file, a PNG image and a record file inside a Records subfolder.
                string patientFolder = Path.Combine(source.DatabaseFolder, Guid.NewGuid().ToString());
                Directory.CreateDirectory(Path.Combine(patientFolder, "Records"));
                File.WriteAllText(Path.Combine(patientFolder, general.GetVisuPressMasterDataFilename()), "<HumanPatientDataCore/>");
                File.WriteAllBytes(Path.Combine(patientFolder, general.GetVisuPressMasterDataImageFilename() + ".png"), new byte[] { 137, 80, 78, 71 });
                File.WriteAllText(Path.Combine(patientFolder, "Records", "Walk" + general.GetVisuPressRecordDataFileExtension()), "record");

                // As ExportDataAsync writes it, plus an entry that climbs out of the database folder.
                string escapingName = $"escaped-{Guid.NewGuid()}.txt";
                string archivePath = Path.Combine(source.DatabaseFolder, "Export" + general.GetVisuPressArchivDataFileExtension());
                using (var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
                {
                    using (var writer = new StreamWriter(archive.CreateEntry("VPExport_MasterData").Open()))
                    {
                        writer.WriteLine("This is a VisuPress MasterData Export");
                    }
                    archive.CreateEntryFromAny(patientFolder, CompressionLevel.Optimal, "");
                    using (var writer = new StreamWriter(archive.CreateEntry("../" + escapingName).Open()))
                    {
                        writer.Write("outside");
                    }
                }

                var visuPressSettings = target.AsInterface();
                var collection = new HumanPatientDataCollection(ref visuPressSettings);
                Assert.True(await collection.ImportCollectionAsync(archivePath));

                var exported = Directory.GetFiles(patientFolder, "*", SearchOption.AllDirectories)
                    .Select(file => Path.GetRelativePath(source.DatabaseFolder, file)).OrderBy(file => file).ToList();
                var imported = Directory.GetFiles(target.DatabaseFolder, "*", SearchOption.AllDirectories)
                    .Select(file => Path.GetRelativePath(target.DatabaseFolder, file)).OrderBy(file => file).ToList();
                // The count keeps the next comparison from passing on two empty lists. Because the
                // import must produce exactly these three files, neither the marker entry nor the
                // escaping entry may appear as a file in the target.
                Assert.Equal(3, exported.Count);
                Assert.Equal(exported, imported);
                foreach (string file in exported)
                {
                    Assert.Equal(File.ReadAllBytes(Path.Combine(source.DatabaseFolder, file)), File.ReadAllBytes(Path.Combine(target.DatabaseFolder, file)));
                }
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(target.DatabaseFolder), escapingName)));
            }
        }

        [Fact]
        public async Task ImportCollectionAsync_WithoutPath_Fails()
        {
            using (var settings = new TestSettings())
            {
                var visuPressSettings = settings.AsInterface();
                var collection = new HumanPatientDataCollection(ref visuPressSettings);

                // Both null and an empty string must give false rather than throw.
                Assert.False(await collection.ImportCollectionAsync(null));
                Assert.False(await collection.ImportCollectionAsync(""));
            }
        }
    }
}
