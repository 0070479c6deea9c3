using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Helpers;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// The core form of a person's master data: what the local database stores and the web API sends.
    /// </summary>
    [DataContract]
    public class HumanPatientDataCore
    {
        #region Properties

        /// <summary>
        /// The account number.
        /// </summary>
        [DataMember]
        public string AccountNumber { get; set; }

        /// <summary>
        /// The master data version.
        /// </summary>
        [DataMember]
        public double Version { get; set; }

        /// <summary>
        /// The master data's Guid (the name of its database folder).
        /// </summary>
        [DataMember]
        public Guid Guid { get; set; }

        /// <summary>
        /// The form of address.
        /// </summary>
        [DataMember]
        public int FormOfAddress { get; set; }

        /// <summary>
        /// The title.
        /// </summary>
        [DataMember]
        public int Title { get; set; }

        /// <summary>
        /// The given name.
        /// </summary>
        [DataMember]
        public string GivenName { get; set; }

        /// <summary>
        /// The family name.
        /// </summary>
        [DataMember]
        public string FamilyName { get; set; }

        /// <summary>
        /// The birthday in round-trip ("O") format.
        /// </summary>
        [DataMember]
        public string Birthday { get; set; }

        /// <summary>
        /// The street.
        /// </summary>
        [DataMember]
        public string Street { get; set; }

        /// <summary>
        /// The house number.
        /// </summary>
        [DataMember]
        public string HouseNumber { get; set; }

        /// <summary>
        /// The postal code.
        /// </summary>
        [DataMember]
        public string PostalCode { get; set; }

        /// <summary>
        /// The city.
        /// </summary>
        [DataMember]
        public string City { get; set; }

        /// <summary>
        /// The state.
        /// </summary>
        [DataMember]
        public int State { get; set; }

        /// <summary>
        /// The state as text.
        /// </summary>
        [DataMember]
        public string StateString { get; set; }

        /// <summary>
        /// The country.
        /// </summary>
        [DataMember]
        public string Country { get; set; }

        /// <summary>
        /// The country index.
        /// </summary>
        [DataMember]
        public int CountryIndex { get; set; }

        /// <summary>
        /// The telephone number.
        /// </summary>
        [DataMember]
        public string TelephoneNumber { get; set; }

        /// <summary>
        /// The mobile number.
        /// </summary>
        [DataMember]
        public string MobileNumber { get; set; }

        /// <summary>
        /// The email address.
        /// </summary>
        [DataMember]
        public string EmailAddress { get; set; }

        /// <summary>
        /// The body height.
        /// </summary>
        [DataMember]
        public ushort Height { get; set; }

        /// <summary>
        /// The body weight.
        /// </summary>
        [DataMember]
        public double Weight { get; set; }

        /// <summary>
        /// The shoe size codes.
        /// </summary>
        [DataMember]
        public ShoeSizeCodes ShoeSizeCodes { get; set; }

        /// <summary>
        /// The shoe size as text.
        /// </summary>
        [DataMember]
        public string ShoeSize { get; set; }

        /// <summary>
        /// The insoles.
        /// </summary>
        [DataMember]
        public string Insoles { get; set; }

        /// <summary>
        /// The remarks as one text (before remark lists).
        /// </summary>
        [DataMember]
        public string Remarks { get; set; }

        /// <summary>
        /// The remarks.
        /// </summary>
        [DataMember]
        public List<RemarkItemCore> RemarkList { get; set; }

        /// <summary>
        /// The tags.
        /// </summary>
        [DataMember]
        public List<string> TagList { get; set; }

        /// <summary>
        /// The last used device set.
        /// </summary>
        [DataMember]
        public string LastUsedDeviceSetId { get; set; }

        /// <summary>
        /// The last used device set configuration.
        /// </summary>
        [DataMember]
        public string LastUsedDeviceSetConfiguration { get; set; }

        /// <summary>
        /// The health insurance.
        /// </summary>
        [DataMember]
        public string HealthInsurance { get; set; }

        /// <summary>
        /// The health insurance id.
        /// </summary>
        [DataMember]
        public string HealthInsuranceId { get; set; }

        /// <summary>
        /// The expiry date of the insurance card in round-trip ("O") format.
        /// </summary>
        [DataMember]
        public string DateOfExpireInsuranceCard { get; set; }

        /// <summary>
        /// The insured classification.
        /// </summary>
        [DataMember]
        public int InsuredClassification { get; set; }

        /// <summary>
        /// The insured classification as text.
        /// </summary>
        [DataMember]
        public string InsuredClassificationString { get; set; }

        /// <summary>
        /// The extended insured classification.
        /// </summary>
        [DataMember]
        public string ExtendedInsuredClassification { get; set; }

        /// <summary>
        /// The extended insurance card id.
        /// </summary>
        [DataMember]
        public string ExtendedInsuranceCardId { get; set; }

        /// <summary>
        /// The care insurance.
        /// </summary>
        [DataMember]
        public string CareInsurance { get; set; }

        /// <summary>
        /// The care insurance id.
        /// </summary>
        [DataMember]
        public string CareInsuranceId { get; set; }

        /// <summary>
        /// The other insurance.
        /// </summary>
        [DataMember]
        public string OtherInsurance { get; set; }

        /// <summary>
        /// The other insurance id.
        /// </summary>
        [DataMember]
        public string OtherInsuranceId { get; set; }

        /// <summary>
        /// The care level.
        /// </summary>
        [DataMember]
        public ushort CareLevel { get; set; }

        /// <summary>
        /// The gender (<see cref="EGenderType"/>).
        /// </summary>
        [DataMember]
        public int Gender { get; set; }

        /// <summary>
        /// What the master data has in its database folder beside its master data file.
        /// </summary>
        [DataMember]
        public CoreDataLinks Links { get; set; }

        /// <summary>
        /// The master data image, when it is sent with the data.
        /// </summary>
        [DataMember]
        public ImageDataCore PersonalImage { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Fills <see cref="Links"/> from the master data's folder in the database (database folder + Guid):
        /// the image file name when an image (.png, .jpg or .jpeg) is there, the folder when record files are there.
        /// </summary>
        /// <param name="defaultSettings">Default settings as provided by the environment.</param>
        public void InitializeCoreData(ref IVisuPressSettings defaultSettings)
        {
            Links = new CoreDataLinks();

            var generalSettings = defaultSettings.GeneralSettings;
            string dataFolderPath = Path.Combine(generalSettings.GetVisuPressDatabaseFolder(), Guid.ToString());

            string imageFilename = new[] { ".png", ".jpg", ".jpeg" }
                .Select(extension => generalSettings.GetVisuPressMasterDataImageFilename() + extension)
                .FirstOrDefault(filename => File.Exists(Path.Combine(dataFolderPath, filename)));
            Links.Image = imageFilename ?? string.Empty;

            // The same record files that HumanPatientData.GetRecordFileCount counts.
            if (FileAndFolderHelper.GetFilesWith(dataFolderPath, "*" + generalSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly).Count > 0)
            {
                Links.Records = dataFolderPath;
            }
        }

        #endregion Methods
    }
}
