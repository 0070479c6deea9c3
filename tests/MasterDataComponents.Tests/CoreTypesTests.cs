/*
 * Tests for the core data types and CustomSerializer. Saving and loading a file, or serializing
 * and deserializing JSON, must give back an object equivalent to the CoreSamples customer, with
 * the remark dates still marked UTC. Loading a missing or truncated file must give null.
 * ShoeSizeCodes must normalize its text. InitializeCoreData must set the image and records links
 * only once matching files exist in the folder named after the customer's Guid.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using VisuPress.CoreTypes;
using VisuPress.Serializing;
using Xunit;

namespace MasterDataComponents.Tests
{
    public class CoreTypesTests
    {
        /// <summary>
        /// The cases cover plain XML, compressed XML and plain JSON; compressed JSON is not among
        /// them.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public async Task CustomSerializer_SavesAndLoadsCoreDataFile_Unchanged(bool useXml, bool compress)
        {
            using (var settings = new TestSettings())
            {
                var customer = CoreSamples.CreateCustomer();
                string filePath = Path.Combine(settings.DatabaseFolder, settings.GeneralSettings.GetVisuPressMasterDataFilename());

                Assert.True(await CustomSerializer.SaveToFile(customer, filePath: filePath, encrypt: false, compress: compress, useXml: useXml));
                var loaded = await CustomSerializer.LoadFromFile<HumanPatientDataCore>(filePath: filePath, encrypt: false, compress: compress, useXml: useXml);

                Assert.Equivalent(customer, loaded, strict: true);
                // DateTime equality compares ticks and ignores Kind, so the equivalence check
                // alone would pass a date that came back as Local or Unspecified; Kind is
                // therefore checked on its own.
                Assert.Equal(DateTimeKind.Utc, loaded.RemarkList[0].CreationDateTime.Kind);
            }
        }

        [Fact]
        public async Task CustomSerializer_SerializesCoreDataAsJson_Unchanged()
        {
            var customer = CoreSamples.CreateCustomer();

            string json = await CustomSerializer.SerializeJson(customer, false);
            var loaded = await CustomSerializer.DeserializeJson<HumanPatientDataCore>(json, false);

            Assert.Equivalent(customer, loaded, strict: true);
            Assert.Equal(DateTimeKind.Utc, loaded.RemarkList[0].LastChangedDateTime.Kind);
        }

        [Fact]
        public async Task CustomSerializer_LoadingMissingOrBrokenFile_GivesNull()
        {
            using (var settings = new TestSettings())
            {
                string missing = Path.Combine(settings.DatabaseFolder, "missing.xml");
                string broken = Path.Combine(settings.DatabaseFolder, "broken.xml");
                File.WriteAllText(broken, "<HumanPatientDataCore><AccountNumber>AN-");

                Assert.Null(await CustomSerializer.LoadFromFile<HumanPatientDataCore>(missing, false, false, true));
                Assert.Null(await CustomSerializer.LoadFromFile<HumanPatientDataCore>(broken, false, false, true));
                Assert.Null(await CustomSerializer.LoadFromFile<HumanPatientDataCore>(broken, false, true, true));
            }
        }

        [Fact]
        public void ShoeSizeCodes_SplitsTrimsAndDropsBlanks()
        {
            // Splitting at ';' gives " EU 42 ", "", " UK 8 " and "  "; trimming and dropping the
            // blanks leaves "EU 42" and "UK 8", which are joined with "; ". The next two lines
            // check that rebuilding from that text, or copying the object, keeps it unchanged.
            var codes = new ShoeSizeCodes(" EU 42 ;; UK 8 ;  ");

            Assert.Equal("EU 42; UK 8", codes.ShoeSizeCodesText);
            Assert.Equal("EU 42; UK 8", new ShoeSizeCodes(codes.ShoeSizeCodesText).ShoeSizeCodesText);
            Assert.Equal("EU 42; UK 8", new ShoeSizeCodes(codes).ShoeSizeCodesText);
            Assert.Equal("42", new ShoeSizeCodes("42").ShoeSizeCodesText);
            Assert.Equal("", new ShoeSizeCodes().ShoeSizeCodesText);
        }

        [Fact]
        public void InitializeCoreData_LinksImageAndRecordsInThePatientFolder()
        {
            using (var settings = new TestSettings())
            {
                var visuPressSettings = settings.AsInterface();
                var general = settings.GeneralSettings;
                // Only the Guid is set, and no folder exists for it yet, so the first call must
                // leave both links empty rather than null.
                var core = new HumanPatientDataCore { Guid = Guid.NewGuid() };

                core.InitializeCoreData(ref visuPressSettings);
                Assert.Equal("", core.Links.Image);
                Assert.Equal("", core.Links.Records);

                string patientFolder = Path.Combine(settings.DatabaseFolder, core.Guid.ToString());
                Directory.CreateDirectory(patientFolder);
                // An empty master data file on its own still gives no links: the image link needs
                // an image file, and the records link needs a record file.
                File.WriteAllText(Path.Combine(patientFolder, general.GetVisuPressMasterDataFilename()), "");
                core.InitializeCoreData(ref visuPressSettings);
                Assert.Equal("", core.Links.Image);
                Assert.Equal("", core.Links.Records);

                File.WriteAllBytes(Path.Combine(patientFolder, general.GetVisuPressMasterDataImageFilename() + ".jpeg"), new byte[] { 255, 216 });
                File.WriteAllText(Path.Combine(patientFolder, "Walk" + general.GetVisuPressRecordDataFileExtension()), "record");
                core.InitializeCoreData(ref visuPressSettings);
                // The image link is only the file name with its extension, while the records link
                // is the full path of the folder.
                Assert.Equal(general.GetVisuPressMasterDataImageFilename() + ".jpeg", core.Links.Image);
                Assert.Equal(patientFolder, core.Links.Records);
            }
        }
    }
}
