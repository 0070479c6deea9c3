/*
 * Runs one round trip through the master data components: it picks a database folder, wraps it in
 * settings, saves one new patient, loads the collection back and prints each entry, then exports
 * it. The same settings variable is passed by ref to both the collection and the patient. The exit
 * code is 1 when the save fails or the export yields no archive path, otherwise 0.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MasterDataComponents;
using VisuPress;

namespace MasterDataComponentsExample
{
    /// <summary>
    /// The application's part: settings that name the database folder.
    /// </summary>
    internal class ExampleSettings : IVisuPressSettings
    {
        public ExampleSettings(string databaseFolder)
        {
            GeneralSettings = new GeneralSettingsBase(databaseFolder);
        }

        public GeneralSettingsBase GeneralSettings { get; }

        public string VisuPressMode => "Human_Measuring";
    }

    internal static class Program
    {
        /// <summary>
        /// Usage: MasterDataComponentsExample [databaseFolder]
        /// </summary>
        private static async Task<int> Main(string[] args)
        {
            // Without an argument, the folder is "VisuPress Example Database" under the user's
            // temp folder.
            string databaseFolder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "VisuPress Example Database");
            // Does nothing if the folder already exists, so repeated runs reuse it.
            Directory.CreateDirectory(databaseFolder);
            IVisuPressSettings settings = new ExampleSettings(databaseFolder);

            var patients = new HumanPatientDataCollection(ref settings);
            var patient = new HumanPatientData(ref settings)
            {
                AccountNumber = patients.GenerateAccountNumber(),
                GivenName = "Erika",
                FamilyName = "Mustermann",
            };
            patient.DayOfBirth = "12";
            patient.MonthOfBirth = "8";
            patient.YearOfBirth = "1964";

            if (!await patients.SaveDataAsync(patient))
            {
                Console.Error.WriteLine($"Saving {patient.AccountNumber} to {databaseFolder} failed.");
                return 1;
            }

            await patients.LoadCollectionAsync();
            foreach (HumanPatientData loadedPatient in patients.Collection)
            {
                Console.WriteLine(loadedPatient.MasterDataFullDisplayString);
            }

            string archive = await patients.ExportCollectionAsync();
            Console.WriteLine($"Exported to: {archive}");
            // A null archive path counts as a failed export.
            return archive != null ? 0 : 1;
        }
    }
}
