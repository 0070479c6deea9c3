/*
 * Holds one patient's master data record, with the serializable fields, data-bound properties,
 * conversion to and from the core transport type, and the patient image. FromCore builds an
 * instance from a HumanPatientDataCore by parsing date strings and copying remark, tag and
 * shoe-size data, and ToCore reverses this with round-trip date strings. During editing, the
 * day/month/year text properties rebuild the two DateTime values and record failures in an
 * invalid-property list; that list drives the validity brushes and IsUserDataValid.
 * InitializeMasterData rebuilds the non-serialized state after deserialization, as Clone does.
 * Image loading, image saving and data saving all go through a collection taken lazily from the
 * base class.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Helpers;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.Serializing;
using Talmevio.AppConstructionKit.AppControls;
using System.Linq;
using MasterDataComponents.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MasterDataComponents
{
    /// <summary>
    /// Only fields marked DataMember take part in serialization, and the Name values fix the stored
    /// keys. Renaming a C# field is harmless, but changing a Name stops existing data from loading
    /// into that field. Clone depends on this round trip.
    /// </summary>
    [DataContract]
    public class HumanPatientData : MasterDataBase, ICloneableAsync<HumanPatientData>
    {
        // Data...
        #region Member variables...

        [DataMember(Name = "PersonalImageFile")]
        private string m_PersonalImageFile;
        /// <summary>
        /// Exposed only through LastUsedDeviceIds, which hands out a fresh ObservableCollection
        /// copy on every read.
        /// </summary>
        [DataMember(Name = "LastUsedDeviceIds")]
        private List<string> m_LastUsedDeviceIds = new List<string>();
        [DataMember(Name = "AccountNumber")]
        private string m_AccountNumber = String.Empty;
        /// <summary>
        /// Starts at -1, which CorrectionCheck treats as a missing value, but the constructor
        /// overwrites it with 0 right away.
        /// </summary>
        [DataMember(Name = "FormOfAddress")]
        private int m_FormOfAddress = -1;
        [DataMember(Name = "Title")]
        private int m_Title = 0;
        [DataMember(Name = "GivenName")]
        private string m_GivenName = String.Empty;
        [DataMember(Name = "FamilyName")]
        private string m_FamilyName = String.Empty;
        /// <summary>
        /// EMPTYDATE marks "no birthday". IsEmptyDate tests for it, and the text fields and short
        /// strings then show empty text or "?".
        /// </summary>
        [DataMember(Name = "Birthday")]
        private DateTime m_Birthday = EMPTYDATE;
        /// <summary>
        /// These three text fields are not data members. They hold the edit-box text as typed, so
        /// they can contain unparsable input while m_Birthday keeps the last valid date.
        /// InitializeMasterData rebuilds them from m_Birthday.
        /// </summary>
        private string m_DayOfBirth = String.Empty;
        private string m_MonthOfBirth = String.Empty;
        private string m_YearOfBirth = String.Empty;
        [DataMember(Name = "Street")]
        private string m_Street = String.Empty;
        [DataMember(Name = "HouseNumber")]
        private string m_HouseNumber = String.Empty;
        [DataMember(Name = "PostalCode")]
        private string m_PostalCode = String.Empty;
        [DataMember(Name = "City")]
        private string m_City = String.Empty;
        /// <summary>
        /// The numeric state and its display string are stored side by side, and nothing here keeps
        /// the two in sync.
        /// </summary>
        [DataMember(Name = "State")]
        private int m_State = 0;
        [DataMember(Name = "StateString")]
        private string m_StateString = String.Empty;
        /// <summary>
        /// Like State, both an index and a text form of the country are stored independently.
        /// </summary>
        [DataMember(Name = "CountryIndex")]
        private int m_CountryIndex = 0;
        [DataMember(Name = "Country")]
        private string m_Country = String.Empty;
        [DataMember(Name = "TelephoneNumber")]
        private string m_TelephoneNumber = String.Empty;
        [DataMember(Name = "MobileNumber")]
        private string m_MobileNumber = String.Empty;
        [DataMember(Name = "EmailAddress")]
        private string m_EmailAddress = String.Empty;
        /// <summary>
        /// 0 means "not entered". BodyHeightText shows it as an empty string.
        /// </summary>
        [DataMember(Name = "Height")]
        private ushort m_Height = 0;
        /// <summary>
        /// 0 means "not entered". BodyWeightText shows it as an empty string.
        /// </summary>
        [DataMember(Name = "Weight")]
        private double m_Weight = 0;
        [DataMember(Name = "ShoeSize")]
        private string m_ShoeSize = String.Empty;
        [DataMember(Name = "Insoles")]
        private string m_Insoles = String.Empty;
        /// <summary>
        /// Legacy free-text remarks. Once RemarkList has items, the Remarks getter builds its text
        /// from the list and ignores this field.
        /// </summary>
        [DataMember(Name = "Remarks")]
        private string m_Remarks = String.Empty;
        /// <summary>
        /// Left null here so that InitializeMasterData can tell that the list was never set and
        /// migrate m_Remarks into a first item.
        /// </summary>
        [DataMember(Name = "RemarkList")]
        private List<RemarkItem> m_RemarkList = null;
        /// <summary>
        /// Stored under the key "LastUsedSolePairId", so serialized data uses that name and not the
        /// field's name.
        /// </summary>
        [DataMember(Name = "LastUsedSolePairId")]
        private string m_LastUsedDeviceSetId = String.Empty;
        [DataMember(Name = "LastUsedDeviceSetConfiguration")]
        private string m_LastUsedDeviceSetConfiguration = String.Empty;
        [DataMember(Name = "HealthInsurance")]
        private string m_HealthInsurance = String.Empty;
        [DataMember(Name = "HealthInsuranceId")]
        private string m_HealthInsuranceId = String.Empty;
        /// <summary>
        /// Uses the same EMPTYDATE convention as m_Birthday.
        /// </summary>
        [DataMember(Name = "DateOfExpireInsuranceCard")]
        private DateTime m_DateOfExpireInsuranceCard = EMPTYDATE;
        /// <summary>
        /// Edit-box text for the expiry date. These fields are not serialized and follow the same
        /// rules as the birthday text fields.
        /// </summary>
        private string m_DayOfExpiryInsuranceCard = String.Empty;
        private string m_MonthOfExpiryInsuranceCard = String.Empty;
        private string m_YearOfExpiryInsuranceCard = String.Empty;
        [DataMember(Name = "CareInsurance")]
        private string m_CareInsurance = String.Empty;
        [DataMember(Name = "CareInsuranceId")]
        private string m_CareInsuranceId = String.Empty;
        [DataMember(Name = "OtherInsurance")]
        private string m_OtherInsurance = String.Empty;
        [DataMember(Name = "OtherInsuranceId")]
        private string m_OtherInsuranceId = String.Empty;
        /// <summary>
        /// Defaults to 1, unlike the other int fields here, which default to 0 or -1.
        /// </summary>
        [DataMember(Name = "InsuredClassification")]
        private int m_InsuredClassification = 1;
        [DataMember(Name = "InsuredClassificationString")]
        private string m_InsuredClassificationString = String.Empty;
        [DataMember(Name = "ExtendedInsuredClassification")]
        private string m_ExtendedInsuredClassification = String.Empty;
        [DataMember(Name = "ExtendedInsuranceCardId")]
        private string m_ExtendedInsuranceCardId = String.Empty;
        /// <summary>
        /// CorrectionCheck resets values above 5, and all values when m_Version is below 1.0, to 0.
        /// </summary>
        [DataMember(Name = "CareLevel")]
        private ushort m_CareLevel = 0;
        /// <summary>
        /// Selects the default image resource in the image methods, and -1 is corrected to Male by
        /// CorrectionCheck.
        /// </summary>
        [DataMember(Name = "Gender")]
        private int m_Gender = (int)EGenderType.Male;

        /// <summary>
        /// Brush colors for invalid and valid date groups while editing. They are reset in the
        /// constructor and in InitializeMasterData.
        /// </summary>
        private Color m_ColorInvalid = Colors.Red;
        private Color m_ColorValid = Colors.Black;
        /// <summary>
        /// Names of the date groups ("DateOfBirth", "DateOfExpiryInsuranceCard") whose last edit
        /// failed to parse. An empty list means IsUserDataValid is true.
        /// </summary>
        private List<String> m_lstInvalidProperties = new List<String>();

        /// <summary>
        /// Only while this is true do the validity brushes show red or black; otherwise they show
        /// gray.
        /// </summary>
        private bool m_bIsEditing = false;
        /// <summary>
        /// Not serialized, so the image is always rebuilt by one of the load methods after
        /// construction or deserialization.
        /// </summary>
        private ImageSource m_PatientImage;
        /// <summary>
        /// Set by FromCore from the core links, or by the image loaders, which write the field
        /// directly without raising a notification.
        /// </summary>
        private bool m_bHasPersonalImage;
        /// <summary>
        /// Set by FromCore from the core links, or, in core-only storage mode, from the count of
        /// record files on disk.
        /// </summary>
        private bool m_bHasRecords;

        #endregion

        // Methods...
        #region Constructor...

        public HumanPatientData(ref IVisuPressSettings defaultSettings) : base(ref defaultSettings)
        {
            // The object initializer in FromCore runs after this constructor, so every value set
            // here can be overwritten by core data.
            LastUsedDeviceSetId = String.Empty;
            // This assigns the `new` typed collection property declared below, not the base one.
            // The image and save methods fill it later from base.MasterDataBaseCollection.
            MasterDataBaseCollection = null;
            RecordFileToOpen = null;

            // A fresh identity for a new patient. FromCore replaces it with the Guid carried by
            // the core data.
            m_guid = Guid.NewGuid();
            // New records take the configured master data version. CorrectionCheck later compares
            // m_Version against a target version.
            m_Version = Settings.Default.MasterDataVersion;

            FormOfAddress = 0;
            State = 0;
            // The "Assets" prefix makes LoadDefaultMasterDataImage accept the call, so the gender
            // default image is loaded just below.
            MasterDataImageFile = @"Assets\MaleDefaultImage.png";
            Gender = (int)EGenderType.Male;
            // Runs after Gender is set to Male, so a new instance always starts with the male
            // default image.
            LoadDefaultMasterDataImage();

            IsEditing = false;

            #region ...

            // Repeats the field initializers so that the validation state is fresh even when set
            // up through this constructor.
            m_lstInvalidProperties = new List<String>();
            m_ColorInvalid = Colors.Red;
            m_ColorValid = Colors.Black;

            // TagList is declared in the base class; FromCore replaces it by writing m_TagList
            // directly.
            TagList = new List<String>();

            #endregion
        }

        #endregion

        // Properties...
        #region Properties...

        public override string MasterDataFullDisplayString
        {
            // Example: "Anna", "Berg", birthday 1985-03-07 gives "Anna Berg (07.03.1985)" in a
            // German culture, and "Anna Berg (?)" when the birthday is empty.
            get { return $"{GivenName} {FamilyName} ({DateOfBirthShortString})"; }
        }

        public override string MasterDataShortDisplayString
        {
            get { return $"{GivenName} {FamilyName}"; }
        }

        #endregion

        // Methods...
        #region Methods...

        private bool CheckLeapYearIssue(int year, int month, int day)
        {
            // Returns true only for 29 February in a non-leap year. For example, (2023, 2, 29)
            // gives true and (2024, 2, 29) gives false.
            if (!DateTime.IsLeapYear(year) && month == 2 && day == 29)
                return true;
            return false;
        }

        #region MasterDataBase...

        /// <summary>
        /// Delegate types for the local converter lambdas in FromCore and ToCore.
        /// ConvertRemarkItemCoreList, ConvertRemarkItemList and ConvertShoeSizeCodes are declared
        /// outside this file.
        /// </summary>
        public delegate DateTime ConvertDateTimeFromCore(string dateTimeToConvert);
        public delegate List<string> ConvertTagList(List<string> lstTags);

        /// <summary>
        /// Converts a "HumanPatientDataCore" into a "HumanPatientData"
        /// </summary>
        /// <param name="coreData"></param>
        /// <param name="defaultSettings"></param>
        /// <returns></returns>
        public static async Task<HumanPatientData> FromCore(HumanPatientDataCore coreData, IVisuPressSettings defaultSettings)
        {
            // ReSharper disable once ConvertIfStatementToConditionalTernaryExpression
            if (coreData == null)
                return null;

            // A null core list becomes an empty list, so an instance built by FromCore never has a
            // null RemarkList. As a result, InitializeMasterData's migration from legacy Remarks
            // does not run for it.
            ConvertRemarkItemCoreList ConvertRemarkItemCoreListFrom = new ConvertRemarkItemCoreList((lst) =>
            {
                List<RemarkItem> remarkItemList = new List<RemarkItem>();
                if (lst != null)
                {
                    foreach (var coreItem in lst)
                    {
                        remarkItemList.Add(new RemarkItem(coreItem));
                    }
                }
                return remarkItemList;
            });

            // Accepts two string forms: the older "/Date(milliseconds±hhmm)/" form and the ISO
            // round-trip form written by ToCore. strDateTime must not be null, because Contains is
            // called on it directly.
            ConvertDateTimeFromCore ConvertDateTimeFrom = new ConvertDateTimeFromCore((strDateTime) =>
            {
                // This default is never returned as is; both branches below assign dtNew or throw.
                DateTime dtNew = EMPTYDATE;

                // Check first for older core datas...
                if (strDateTime.Contains("/Date"))
                {
                    // From old core revision format...
                    var strConvertedDateTime = strDateTime.Replace("/Date(", "").Replace(")/", "");

                    // Is timestamp with timeoffset like "+0200"?
                    int indexOfPlus = strConvertedDateTime.IndexOf("+");
                    // Set whenever no '+' is present. If there is no offset at all, the offset
                    // parts stay "00", so negating them still gives zero.
                    bool fHandleTimestampAsNegative = false;

                    // Uses LastIndexOf so that a leading minus sign of a negative timestamp is not
                    // taken as the offset. In "-5000" the only '-' is at index 0, which fails the
                    // > 0 test, so no offset is split off.
                    if (indexOfPlus == -1)
                    {
                        // IndexOf "-"... (after the first character, which may be the sign of the timestamp)
                        int indexOfMinus = strConvertedDateTime.LastIndexOf("-");
                        fHandleTimestampAsNegative = true;
                        // Example: "1000-0500" has its last '-' at index 4, so the offset is
                        // parsed as "05" hours and "00" minutes and then negated to -5 hours.
                        if (indexOfMinus > 0)
                        {
                            // Timeoffset like "-0500": split off below like a "+0500" one, then negated
                            indexOfPlus = indexOfMinus;
                        }
                    }

                    // Defaults used when the value carries no offset, which gives a zero TimeSpan.
                    string strOffset = "00";
                    string strMinutes = "00";

                    if (indexOfPlus != -1)
                    {
                        // Timestamp followed by a timeoffset!
                        strOffset = strConvertedDateTime.Substring(indexOfPlus + 1, 2);
                        strMinutes = strConvertedDateTime.Substring(indexOfPlus + 1 + 2);
                        strConvertedDateTime = strConvertedDateTime.Substring(0, indexOfPlus);
                    }
                    // Example: "02" and "30" give 2 h + 30 min = 2:30. An offset with more than
                    // two minute digits, or with non-digits, makes double.Parse throw.
                    var CONVERSIONMINUTEOFFSET = TimeSpan.FromHours(double.Parse(strOffset)) + TimeSpan.FromMinutes(double.Parse(strMinutes));
                    if (fHandleTimestampAsNegative)
                    {
                        // Both parts are negated, so "-0230" gives -2:30 and not -1:30.
                        CONVERSIONMINUTEOFFSET = TimeSpan.FromHours(-1 * double.Parse(strOffset)) + TimeSpan.FromMinutes(-1 * double.Parse(strMinutes));
                    }

                    // Negative timestamp values with TimeOffsets are not supported by "DateTimeOffset.FromUnixTimestamp(...)"!
                    // So we convert them as usual (without considering the initial TimeOffset)
                    // and set directly the new TimeOffset...
                    DateTimeOffset offset = new DateTimeOffset(DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(strConvertedDateTime)).DateTime, CONVERSIONMINUTEOFFSET);

                    // ToString("O") writes the offset ("...+02:00"). When DateTime.Parse with
                    // RoundtripKind reads an offset, it converts the value to local time with Kind
                    // Local.
                    strDateTime = offset.ToString("O");
                    dtNew = DateTime.Parse(strDateTime, null, DateTimeStyles.RoundtripKind);
                }
                else
                {
                    // Converting UTC-Date...
                    dtNew = DateTime.Parse(strDateTime, null, DateTimeStyles.RoundtripKind);
                }
                return dtNew;
            });

            // "Shoe"...
            ConvertShoeSizeCodes ConvertShoeSizeCodesFrom = new ConvertShoeSizeCodes((ShoeSizeCodes oShoeSizeCodes) =>
            {
                // A null ShoeSizeCodes falls back to a default-constructed instance, so m_ShoeSize
                // gets whatever text that default yields instead of null.
                ShoeSizeCodes aCoreData = new ShoeSizeCodes();
                if (oShoeSizeCodes != null)
                    aCoreData = new ShoeSizeCodes(oShoeSizeCodes);

                return aCoreData.ShoeSizeCodesText;
            });

            // TagList...
            ConvertTagList ConvertTagListFrom = new ConvertTagList((lst) =>
            {
                // ToList makes a new list, so the instance never shares the core object's tag
                // list. A null list becomes empty.
                List<string> lstItems = new List<string>();
                if (lst != null)
                {
                    lstItems = lst.ToList();
                }
                return lstItems;
            });

            // Check for personal customer image within core-datas...
            bool fHasPersonalImage = false;
            bool fHasRecords = false;
            if (Settings.Default.UseCoreDataStorage && Settings.Default.UseDataBaseStorage)
            {
                // A personal image is assumed present whenever the core carries a non-empty image
                // link. The image itself is not loaded here.
                if (coreData.Links != null && coreData.Links.Image != null && coreData.Links.Image != String.Empty)
                    fHasPersonalImage = true;

                if (coreData.Links != null && coreData.Links.Records != null && coreData.Links.Records != String.Empty)
                    fHasRecords = true;
            }

            // The initializer writes most fields directly, which skips setters and change
            // notifications. Birthday goes through its setter so that its day/month/year text is
            // filled. m_DateOfExpireInsuranceCard is written to the field, so its text stays empty
            // until InitializeMasterData runs.
            var newData = new HumanPatientData(ref defaultSettings)
            {
                m_AccountNumber = coreData.AccountNumber,
                m_Version = coreData.Version,
                m_guid = coreData.Guid,
                m_FormOfAddress = coreData.FormOfAddress,
                m_Title = coreData.Title,
                m_GivenName = coreData.GivenName,
                m_FamilyName = coreData.FamilyName,
                Birthday = ConvertDateTimeFrom(coreData.Birthday),
                m_Street = coreData.Street,
                m_HouseNumber = coreData.HouseNumber,
                m_PostalCode = coreData.PostalCode,
                m_City = coreData.City,
                m_State = coreData.State,
                m_StateString = coreData.StateString,
                m_Country = coreData.Country,
                m_TelephoneNumber = coreData.TelephoneNumber,
                m_MobileNumber = coreData.MobileNumber,
                m_EmailAddress = coreData.EmailAddress,
                m_Height = coreData.Height,
                m_Weight = coreData.Weight,
                m_Insoles = coreData.Insoles,
                m_RemarkList = ConvertRemarkItemCoreListFrom(coreData.RemarkList),
                m_TagList = ConvertTagListFrom(coreData.TagList),
                m_HealthInsurance = coreData.HealthInsurance,
                m_HealthInsuranceId = coreData.HealthInsuranceId,
                m_DateOfExpireInsuranceCard = ConvertDateTimeFrom(coreData.DateOfExpireInsuranceCard),
                m_InsuredClassification = coreData.InsuredClassification,
                m_InsuredClassificationString = coreData.InsuredClassificationString,
                m_ExtendedInsuredClassification = coreData.ExtendedInsuredClassification,
                m_Gender = coreData.Gender,
                m_ExtendedInsuranceCardId = coreData.ExtendedInsuranceCardId,
                m_CountryIndex = coreData.CountryIndex,
                m_ShoeSize = ConvertShoeSizeCodesFrom(coreData.ShoeSizeCodes), // Build via "ShoeSizeCodes"-structure to valitate given code/string!
                m_Remarks = coreData.Remarks,
                m_LastUsedDeviceSetId = coreData.LastUsedDeviceSetId,
                m_LastUsedDeviceSetConfiguration = coreData.LastUsedDeviceSetConfiguration,
                m_CareInsurance = coreData.CareInsurance,
                m_CareInsuranceId = coreData.CareInsuranceId,
                m_OtherInsurance = coreData.OtherInsurance,
                m_OtherInsuranceId = coreData.OtherInsuranceId,
                m_CareLevel = coreData.CareLevel,
                m_bHasPersonalImage = fHasPersonalImage,
                m_bHasRecords = fHasRecords,
            };

            // Initialize PatientImage...
            if (Settings.Default.UseCoreDataStorage && !Settings.Default.UseDataBaseStorage)
            {
                // A non-empty Base64 image is decoded first. With null, LoadMasterDataImageAsync
                // tries image files in the data folder and then the gender default resource.
                if (coreData.PersonalImage != null && coreData.PersonalImage.Base64Image != null && coreData.PersonalImage.Base64Image != String.Empty)
                    await newData.LoadMasterDataImageAsync(coreData.PersonalImage);
                else
                    await newData.LoadMasterDataImageAsync(null);  // Load Default (dependend on set database path)
                
                // (Re-)initialize records counter field (only when records were synchronized via core-data)...
                newData.HasRecords = (0 < newData.GetRecordFileCount());
            }

            // The returned instance has not had InitializeMasterData called on it; callers that
            // need the expiry text fields or remark migration must call it.
            return newData;
        }

        /// <summary>
        /// Converts a "HumanPatientData" container into a "HumanPatientDataCore" for communication
        /// </summary>
        /// <param name="fullData"></param>
        /// <param name="defaultSettings"></param>
        /// <returns></returns>
        public static async Task<HumanPatientDataCore> ToCore(HumanPatientData fullData, IVisuPressSettings defaultSettings)
        {
            // A null input gives null, which is also what a failed conversion returns, so callers
            // cannot tell the two cases apart from the result.
            if (fullData == null)
                return null;

            // A null remark list becomes an empty core list, so the core object always carries a
            // list.
            ConvertRemarkItemList ConvertRemarkItemListTo = new ConvertRemarkItemList((lst) =>
            {
                List<RemarkItemCore> remarkItemCoreList = new List<RemarkItemCore>();
                if (lst != null)
                {
                    foreach (var item in lst)
                    {
                        remarkItemCoreList.Add(new RemarkItemCore(item));
                    }
                }
                return remarkItemCoreList;
            });

            // TagList...
            ConvertTagList ConvertTagListTo = new ConvertTagList((lst) =>
            {
                List<string> lstItems = new List<string>();
                if (lst != null)
                {
                    lstItems = lst.ToList();
                }
                return lstItems;
            });
            
            // Set current settings...
            HumanPatientDataCore humanPatientDataCore = null;
            // Any exception while building the core object or in InitializeCoreData is logged, and
            // null is returned instead of being thrown.
            try
            {
                // Dates are written with the "O" round-trip format, which FromCore's ISO branch
                // reads back. Example: 1985-03-07 with Kind Unspecified becomes
                // "1985-03-07T00:00:00.0000000". ShoeSize is sent both as ShoeSizeCodes and as raw
                // text.
                HumanPatientDataCore newData = new HumanPatientDataCore
                {
                    AccountNumber = fullData.AccountNumber,
                    Version = fullData.Version,
                    Guid = fullData.Id,
                    FormOfAddress = fullData.FormOfAddress,
                    Title = fullData.Title,
                    GivenName = fullData.GivenName,
                    FamilyName = fullData.FamilyName,
                    Birthday = fullData.Birthday.ToString("O"),
                    Street = fullData.Street,
                    HouseNumber = fullData.HouseNumber,
                    PostalCode = fullData.PostalCode,
                    City = fullData.City,
                    State = fullData.State,
                    StateString = fullData.StateString,
                    Country = fullData.Country,
                    TelephoneNumber = fullData.TelephoneNumber,
                    MobileNumber = fullData.MobileNumber,
                    EmailAddress = fullData.EmailAddress,
                    Height = fullData.BodyHeight,
                    Weight = fullData.BodyWeight,
                    ShoeSizeCodes = new ShoeSizeCodes(fullData.ShoeSize), // Build via "ShoeSizeCodes"-structure to valitate given code/string!
                    Insoles = fullData.Insoles,
                    RemarkList = ConvertRemarkItemListTo(fullData.RemarkList),
                    TagList = ConvertTagListTo(fullData.TagList),
                    HealthInsurance = fullData.HealthInsurance,
                    HealthInsuranceId = fullData.HealthInsuranceId,
                    DateOfExpireInsuranceCard = fullData.DateOfExpireInsuranceCard.ToString("O"),
                    InsuredClassification = fullData.InsuredClassification,
                    InsuredClassificationString = fullData.InsuredClassificationString,
                    ExtendedInsuredClassification = fullData.ExtendedInsuredClassification,
                    Gender = fullData.Gender,
                    ExtendedInsuranceCardId = fullData.ExtendedInsuranceCardId,
                    CountryIndex = fullData.CountryIndex,
                    ShoeSize = fullData.ShoeSize,
                    Remarks = fullData.Remarks,
                    LastUsedDeviceSetId = fullData.LastUsedDeviceSetId,
                    LastUsedDeviceSetConfiguration = fullData.LastUsedDeviceSetConfiguration,
                    CareInsurance = fullData.CareInsurance,
                    CareInsuranceId = fullData.CareInsuranceId,
                    OtherInsurance = fullData.OtherInsurance,
                    OtherInsuranceId = fullData.OtherInsuranceId,
                    CareLevel = fullData.CareLevel,
                };

                humanPatientDataCore = newData;
                // Runs on the finished object; an exception here still leaves humanPatientDataCore
                // assigned but is caught and logged below.
                humanPatientDataCore.InitializeCoreData(ref defaultSettings);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ToCore(...) failed!", ex);
            }
            return humanPatientDataCore;
        }

        /// <summary>
        /// Makes a deep copy through a JSON round trip, so only what the serializer writes
        /// survives: edit text, validation state and the image are rebuilt by InitializeMasterData.
        /// That method throws when m_VisuPressSettings is null.
        /// </summary>
        public async Task<HumanPatientData> Clone()
        {
            // Create deep copy...
            string jsonMasterData = await CustomSerializer.SerializeJson(this, true);
            HumanPatientData cloneData = await CustomSerializer.DeserializeJson<HumanPatientData>(jsonMasterData, true);
            // Reuses this instance's settings. This also starts the clone's image loading without
            // awaiting it, so PatientImage may still be unset when Clone returns.
            cloneData.InitializeMasterData(ref m_VisuPressSettings);

            return cloneData;
        }

        /// <summary>
        /// Hides the base property with the concrete collection type. The image and save methods
        /// fill it on first use by casting base.MasterDataBaseCollection.
        /// </summary>
        internal new HumanPatientDataCollection MasterDataBaseCollection { get; set; } = null;
        #endregion
        #region Data binding implementation...

        public ObservableCollection<String> LastUsedDeviceIds
        {
            // Each read returns a new collection, so adding to it changes nothing stored. To
            // change the stored list, assign the property.
            get { return new ObservableCollection<string>(m_LastUsedDeviceIds); }
            // value.ToList() throws on null, so a collection must always be assigned.
            set { m_LastUsedDeviceIds = value.ToList(); NotifyPropertyChanged(nameof(LastUsedDeviceIds)); }
        }

        /// <summary>
        /// Holds "-" for an image taken from memory or Base64, a path starting with "Assets" for
        /// the gender default, or a file name in the data folder.
        /// </summary>
        public String MasterDataImageFile
        {
            get { return (m_PersonalImageFile); }
            set { m_PersonalImageFile = value; NotifyPropertyChanged(nameof(MasterDataImageFile)); }
        }

        public String AccountNumber
        {
            get { return (m_AccountNumber); }
            set { m_AccountNumber = value; NotifyPropertyChanged(nameof(AccountNumber)); }
        }
        public int FormOfAddress
        {
            get { return (m_FormOfAddress); }
            set { m_FormOfAddress = value; NotifyPropertyChanged(nameof(FormOfAddress)); }
        }
        public int Title
        {
            get { return (m_Title); }
            set { m_Title = value; NotifyPropertyChanged(nameof(Title)); }
        }
        public String GivenName
        {
            get { return (m_GivenName); }
            set { m_GivenName = value; NotifyPropertyChanged(nameof(GivenName)); }
        }
        public String FamilyName
        {
            get { return (m_FamilyName); }
            set { m_FamilyName = value; NotifyPropertyChanged(nameof(FamilyName)); }
        }
        public DateTime Birthday
        {
            get { return (m_Birthday); }
            // Keeps the three edit strings in step with the date and notifies all four properties
            // so every edit box refreshes. Example: 1985-03-07 stores "7", "3" and "1985"; the
            // getters pad these to "07", "03" and "1985".
            set
            {
                m_Birthday = value;
                if (IsEmptyDate(m_Birthday))
                {
                    m_DayOfBirth = String.Empty;
                    m_MonthOfBirth = String.Empty;
                    m_YearOfBirth = String.Empty;
                }
                else
                {
                    m_DayOfBirth = m_Birthday.Day.ToString();
                    m_MonthOfBirth = m_Birthday.Month.ToString();
                    m_YearOfBirth = m_Birthday.Year.ToString();
                }

                NotifyPropertyChanged(nameof(Birthday));
                NotifyPropertyChanged(nameof(DayOfBirth));
                NotifyPropertyChanged(nameof(MonthOfBirth));
                NotifyPropertyChanged(nameof(YearOfBirth));
            }
        }
        public SolidColorBrush DateOfBirth_ValidityColor
        {
            get
            {
                // Gray (153,153,153) when not editing; otherwise red if "DateOfBirth" is in the
                // invalid list, else black. A new brush is made on every read.
                return IsEditing ? (IsInvalid("DateOfBirth")) ? new SolidColorBrush(m_ColorInvalid) : new SolidColorBrush(m_ColorValid) : new SolidColorBrush(Color.FromRgb(153, 153, 153));
            }
        }
        public string DayOfBirth
        {
            // Numeric text is padded to two digits ("7" becomes "07"). Non-numeric text is
            // returned as typed, so the user still sees the bad input.
            get { return (m_DayOfBirth == String.Empty || !int.TryParse(m_DayOfBirth, out int number)) ? m_DayOfBirth : String.Format("{0:d2}", number); }
            set
            {
                // The text is stored before validation, so bad input stays visible while Birthday
                // keeps its last valid date.
                m_DayOfBirth = value;

                try
                {
                    // Clearing all three boxes resets the date to empty and counts as valid.
                    if (m_DayOfBirth == String.Empty && m_MonthOfBirth == String.Empty && m_YearOfBirth == String.Empty)
                    {
                        // Reset...
                        Birthday = EMPTYDATE;
                    }
                    else
                    {
                        // All three parts are needed. An empty part makes Convert.ToInt32 throw
                        // FormatException, so typing only the day while month and year are empty
                        // marks the group invalid. A day of 31 in February makes the DateTime
                        // constructor throw ArgumentOutOfRangeException.
                        DateTime newDateTime = new DateTime(Convert.ToInt32(m_YearOfBirth), Convert.ToInt32(m_MonthOfBirth), Convert.ToInt32(m_DayOfBirth));
                        // Sends boundary values to the same invalid path as a constructor failure.
                        // After a successful parse, the Birthday setter rewrites the text
                        // unpadded: typed "07" is stored as "7".
                        if (newDateTime <= DateTime.MinValue.ToUniversalTime() || newDateTime >= DateTime.MaxValue)
                            throw new ArgumentOutOfRangeException();
                        else
                            Birthday = newDateTime;
                    }

                    // Reached only when no exception occurred, so the group leaves the invalid
                    // list once the full date parses.
                    NotifyValid("DateOfBirth");
                }
                catch (ArgumentOutOfRangeException)
                {
                    NotifyInvalid("DateOfBirth");
                }
                catch (Exception exception) when (exception is FormatException || exception is OverflowException)
                {
                    NotifyInvalid("DateOfBirth");
                }
            }
        }
        public string MonthOfBirth
        {
            // Pads numeric text to two digits ("3" becomes "03") and shows non-numeric text
            // unchanged.
            get { return (m_MonthOfBirth == String.Empty || !int.TryParse(m_MonthOfBirth, out int number)) ? m_MonthOfBirth : String.Format("{0:d2}", number); }
            set
            {
                // Uses the same rebuild-and-validate logic as DayOfBirth; a change to that logic
                // must be made in all three setters.
                m_MonthOfBirth = value;

                try
                {
                    if (m_DayOfBirth == String.Empty && m_MonthOfBirth == String.Empty && m_YearOfBirth == String.Empty)
                    {
                        // Reset...
                        Birthday = EMPTYDATE;
                    }
                    else
                    {
                        // Month 13 makes the DateTime constructor throw
                        // ArgumentOutOfRangeException, so the group is marked invalid and Birthday
                        // is left unchanged.
                        DateTime newDateTime = new DateTime(Convert.ToInt32(m_YearOfBirth), Convert.ToInt32(m_MonthOfBirth), Convert.ToInt32(m_DayOfBirth));
                        if (newDateTime <= DateTime.MinValue.ToUniversalTime() || newDateTime >= DateTime.MaxValue)
                            throw new ArgumentOutOfRangeException();
                        else
                            Birthday = newDateTime;
                    }

                    NotifyValid("DateOfBirth");
                }
                catch (ArgumentOutOfRangeException)
                {
                    NotifyInvalid("DateOfBirth");
                }
                catch (Exception exception) when (exception is FormatException || exception is OverflowException)
                {
                    NotifyInvalid("DateOfBirth");
                }
            }
        }
        public string YearOfBirth
        {
            // Pads to four digits, so "985" is shown as "0985".
            get { return (m_YearOfBirth == String.Empty || !int.TryParse(m_YearOfBirth, out int number)) ? m_YearOfBirth : String.Format("{0:d4}", number); }
            set
            {
                // Uses the same rebuild-and-validate logic as DayOfBirth and MonthOfBirth.
                m_YearOfBirth = value;

                try
                {
                    if (m_DayOfBirth == String.Empty && m_MonthOfBirth == String.Empty && m_YearOfBirth == String.Empty)
                    {
                        // Reset...
                        Birthday = EMPTYDATE;
                    }
                    else
                    {
                        // Year text such as "99999999999" makes Convert.ToInt32 throw
                        // OverflowException, which the filter below also turns into an invalid
                        // mark.
                        DateTime newDateTime = new DateTime(Convert.ToInt32(m_YearOfBirth), Convert.ToInt32(m_MonthOfBirth), Convert.ToInt32(m_DayOfBirth));
                        if (newDateTime <= DateTime.MinValue.ToUniversalTime() || newDateTime >= DateTime.MaxValue)
                            throw new ArgumentOutOfRangeException();
                        else
                            Birthday = newDateTime;
                    }

                    NotifyValid("DateOfBirth");
                }
                catch (ArgumentOutOfRangeException)
                {
                    NotifyInvalid("DateOfBirth");
                }
                catch (Exception exception) when (exception is FormatException || exception is OverflowException)
                {
                    NotifyInvalid("DateOfBirth");
                }
            }
        }
        public string DateOfBirthShortString
        {
            get
            {
                // Shows "?" for an empty date, otherwise the current culture's short date pattern.
                if (IsEmptyDate(m_Birthday))
                    return "?";
                else
                    return m_Birthday.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);
            }
        }
        public String Street
        {
            get { return (m_Street); }
            set { m_Street = value; NotifyPropertyChanged(nameof(Street)); }
        }
        public String HouseNumber
        {
            get { return (m_HouseNumber); }
            set { m_HouseNumber = value; NotifyPropertyChanged(nameof(HouseNumber)); }
        }
        public String PostalCode
        {
            get { return (m_PostalCode); }
            set { m_PostalCode = value; NotifyPropertyChanged(nameof(PostalCode)); }
        }
        public String City
        {
            get { return (m_City); }
            set { m_City = value; NotifyPropertyChanged(nameof(City)); }
        }
        public int State
        {
            get { return (m_State); }
            set { m_State = value; NotifyPropertyChanged(nameof(State)); }
        }
        public string StateString
        {
            get { return (m_StateString); }
            set { m_StateString = value; NotifyPropertyChanged(nameof(StateString)); }
        }
        public String Country
        {
            get { return (m_Country); }
            set { m_Country = value; NotifyPropertyChanged(nameof(Country)); }
        }
        public int CountryIndex
        {
            get { return (m_CountryIndex); }
            set { m_CountryIndex = value; NotifyPropertyChanged(nameof(CountryIndex)); }
        }
        public String TelephoneNumber
        {
            get { return (m_TelephoneNumber); }
            set { m_TelephoneNumber = value; NotifyPropertyChanged(nameof(TelephoneNumber)); }
        }
        public String MobileNumber
        {
            get { return (m_MobileNumber); }
            set { m_MobileNumber = value; NotifyPropertyChanged(nameof(MobileNumber)); }
        }
        public String EmailAddress
        {
            get { return (m_EmailAddress); }
            set { m_EmailAddress = value; NotifyPropertyChanged(nameof(EmailAddress)); }
        }
        public ushort BodyHeight
        {
            get { return (m_Height); }
            // Also notifies BodyHeightText, so a text box bound to it refreshes when the number is
            // set directly.
            set { m_Height = value; NotifyPropertyChanged(nameof(BodyHeight)); NotifyPropertyChanged(nameof(BodyHeightText)); }
        }
        public string BodyHeightText
        {
            // 0 is shown as an empty box, so "not entered" and a real 0 look the same.
            get { return (BodyHeight == 0) ? "" : BodyHeight.ToString(); }
            set
            {
                // An empty string maps back to 0. Other text goes through Convert.ToUInt16, which
                // throws for "abc" or "70000"; this setter does not catch that.
                if (value == "")
                    BodyHeight = 0;
                else
                    BodyHeight = Convert.ToUInt16(value);

                NotifyPropertyChanged(nameof(BodyHeightText));
            }
        }
        public double BodyWeight
        {
            get { return (m_Weight); }
            set { m_Weight = value; NotifyPropertyChanged(nameof(BodyWeight)); NotifyPropertyChanged(nameof(BodyWeightText)); }
        }
        public string BodyWeightText
        {
            // 0 is shown as an empty box; other values use the current culture's number format.
            get { return (BodyWeight == 0) ? "" : BodyWeight.ToString(); }
            set
            {
                if (value == "")
                    BodyWeight = 0;
                else
                    BodyWeight = Convert.ToDouble(value);

                NotifyPropertyChanged(nameof(BodyWeightText));
            }
        }
        public String ShoeSize
        {
            get { return (m_ShoeSize); }
            set { m_ShoeSize = value; NotifyPropertyChanged(nameof(ShoeSize)); }
        }
        public String Insoles
        {
            get { return (m_Insoles); }
            set { m_Insoles = value; NotifyPropertyChanged(nameof(Insoles)); }
        }
        public String Remarks
        {
            get
            {
                // When the list has items, the text is built from them and m_Remarks is ignored.
                // Example for one unchanged item: "- #1 ( <created> ):" then a newline, the text,
                // and two newlines.
                if (RemarkList != null && RemarkList.Count > 0)
                {
                    string strRemarks = String.Empty;

                    int iCount = 1;
                    foreach (RemarkItem remarkItem in RemarkList)
                    {
                        string strCreatedAndModified = remarkItem.CreationDateTimeString;
                        // The change time is appended only when it differs from the creation time,
                        // giving "<created> / <changed>".
                        if (!remarkItem.CreationDateTime.Equals(remarkItem.LastChangedDateTime))
                        {
                            strCreatedAndModified += " / " + remarkItem.LastChangedDateTimeString;
                        }
                        string strCurrentItem = string.Format("- #{0} ( {1} ):{2}{3}{4}{5}", iCount.ToString(), strCreatedAndModified, Environment.NewLine, remarkItem.Text, Environment.NewLine, Environment.NewLine);

                        strRemarks += strCurrentItem;

                        iCount++;
                    }

                    return strRemarks;
                }
                else
                    return m_Remarks;
            }
            // Stores legacy text without notification; it only shows through the getter while
            // RemarkList is null or empty.
            set { m_Remarks = value; }
        }
        public List<RemarkItem> RemarkList
        {
            get { return m_RemarkList; }
            set
            {
                // No change notification is raised, so bound views of Remarks or
                // RemarksShortString do not refresh on assignment.
                m_RemarkList = value;
            }
        }
        public String RemarksShortString
        {
            get
            {
                if (RemarkList != null && RemarkList.Count > 0)
                {
                    // Uses the first item only, with line breaks removed. Text longer than 50
                    // characters is cut to 50 and "..." is added, so a 60-character remark becomes
                    // 53 characters.
                    return (RemarkList[0].Text.Replace(Environment.NewLine, "").Length <= 50) ? RemarkList[0].Text.Replace(Environment.NewLine, "") : RemarkList[0].Text.Replace(Environment.NewLine, "").Substring(0, 50) + "...";
                }
                else
                {
                    // Here Remarks returns m_Remarks, because the list is null or empty. Short
                    // text is returned with its line breaks kept; longer text is flattened and cut
                    // at 50.
                    if (Remarks != null)
                        return (m_Remarks.Replace(Environment.NewLine, "").Length <= 50) ? m_Remarks : m_Remarks.Replace(Environment.NewLine, "").Substring(0, 50) + "...";
                    else
                        return "";
                }
            }
        }
        public String LastUsedDeviceSetId
        {
            get { return (m_LastUsedDeviceSetId); }
            set { m_LastUsedDeviceSetId = value; NotifyPropertyChanged(nameof(LastUsedDeviceSetId)); }
        }
        public String LastUsedDeviceSetConfiguration
        {
            get { return (m_LastUsedDeviceSetConfiguration); }
            set { m_LastUsedDeviceSetConfiguration = value; NotifyPropertyChanged(nameof(LastUsedDeviceSetConfiguration)); }
        }
        public string HealthInsurance
        {
            get { return (m_HealthInsurance); }
            set { m_HealthInsurance = value; NotifyPropertyChanged(nameof(HealthInsurance)); }
        }
        public string HealthInsuranceId
        {
            get { return (m_HealthInsuranceId); }
            set { m_HealthInsuranceId = value; NotifyPropertyChanged(nameof(HealthInsuranceId)); }
        }
        public DateTime DateOfExpireInsuranceCard
        {
            get { return (m_DateOfExpireInsuranceCard); }
            set
            {
                m_DateOfExpireInsuranceCard = value;
                // Uses the same splitting and notification as the Birthday setter, applied to the
                // insurance card expiry date.
                if (IsEmptyDate(m_DateOfExpireInsuranceCard))
                {
                    m_DayOfExpiryInsuranceCard = String.Empty;
                    m_MonthOfExpiryInsuranceCard = String.Empty;
                    m_YearOfExpiryInsuranceCard = String.Empty;
                }
                else
                {
                    m_DayOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Day.ToString();
                    m_MonthOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Month.ToString();
                    m_YearOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Year.ToString();
                }

                NotifyPropertyChanged(nameof(DateOfExpireInsuranceCard));
                NotifyPropertyChanged(nameof(DayOfExpiryInsuranceCard));
                NotifyPropertyChanged(nameof(MonthOfExpiryInsuranceCard));
                NotifyPropertyChanged(nameof(YearOfExpiryInsuranceCard));
            }
        }
        public SolidColorBrush DateOfExpiryInsuranceCard_ValidityColor
        {
            get
            {
                // Gray when not editing; otherwise red or black depending on the
                // "DateOfExpiryInsuranceCard" entry in the invalid list.
                return IsEditing ? (IsInvalid("DateOfExpiryInsuranceCard")) ? new SolidColorBrush(m_ColorInvalid) : new SolidColorBrush(m_ColorValid) : new SolidColorBrush(Color.FromRgb(153, 153, 153));
            }
        }
        public string DayOfExpiryInsuranceCard
        {
            // Pads numeric text to two digits and shows non-numeric text as typed.
            get { return (m_DayOfExpiryInsuranceCard == String.Empty || !int.TryParse(m_DayOfExpiryInsuranceCard, out int number)) ? m_DayOfExpiryInsuranceCard : String.Format("{0:d2}", number); }
            set
            {
                // The text is kept even when invalid. The date is rebuilt only when all three
                // expiry parts parse to a real calendar date.
                m_DayOfExpiryInsuranceCard = value;

                try
                {
                    // Clearing all three expiry boxes resets the date to empty and counts as
                    // valid.
                    if (m_DayOfExpiryInsuranceCard == String.Empty && m_MonthOfExpiryInsuranceCard == String.Empty && m_YearOfExpiryInsuranceCard == String.Empty)
                    {
                        // Reset...
                        DateOfExpireInsuranceCard = EMPTYDATE;
                    }
                    else
                    {
                        // An empty or non-numeric part throws FormatException, and an impossible
                        // date throws ArgumentOutOfRangeException; both mark the group invalid.
                        DateTime newDateTime = new DateTime(Convert.ToInt32(m_YearOfExpiryInsuranceCard), Convert.ToInt32(m_MonthOfExpiryInsuranceCard), Convert.ToInt32(m_DayOfExpiryInsuranceCard));
                        if (newDateTime <= DateTime.MinValue.ToUniversalTime() || newDateTime >= DateTime.MaxValue)
                            throw new ArgumentOutOfRangeException();
                        else
                            DateOfExpireInsuranceCard = newDateTime;
                    }

                    // Reached only on success, so the expiry group leaves the invalid list once
                    // the full date parses.
                    NotifyValid("DateOfExpiryInsuranceCard");
                }
                catch (ArgumentOutOfRangeException)
                {
                    NotifyInvalid("DateOfExpiryInsuranceCard");
                }
                catch (Exception exception) when (exception is FormatException || exception is OverflowException)
                {
                    NotifyInvalid("DateOfExpiryInsuranceCard");
                }
            }
        }
        public string MonthOfExpiryInsuranceCard
        {
            // Same padding rule as the day getter, for the expiry month.
            get { return (m_MonthOfExpiryInsuranceCard == String.Empty || !int.TryParse(m_MonthOfExpiryInsuranceCard, out int number)) ? m_MonthOfExpiryInsuranceCard : String.Format("{0:d2}", number); }
            set
            {
                // Uses the same rebuild-and-validate logic as DayOfExpiryInsuranceCard.
                m_MonthOfExpiryInsuranceCard = value;

                try
                {
                    if (m_DayOfExpiryInsuranceCard == String.Empty && m_MonthOfExpiryInsuranceCard == String.Empty && m_YearOfExpiryInsuranceCard == String.Empty)
                    {
                        // Reset...
                        DateOfExpireInsuranceCard = EMPTYDATE;
                    }
                    else
                    {
                        DateTime newDateTime = new DateTime(Convert.ToInt32(m_YearOfExpiryInsuranceCard), Convert.ToInt32(m_MonthOfExpiryInsuranceCard), Convert.ToInt32(m_DayOfExpiryInsuranceCard));
                        if (newDateTime <= DateTime.MinValue.ToUniversalTime() || newDateTime >= DateTime.MaxValue)
                            throw new ArgumentOutOfRangeException();
                        else
                            DateOfExpireInsuranceCard = newDateTime;
                    }

                    NotifyValid("DateOfExpiryInsuranceCard");
                }
                catch (ArgumentOutOfRangeException)
                {
                    NotifyInvalid("DateOfExpiryInsuranceCard");
                }
                catch (Exception exception) when (exception is FormatException || exception is OverflowException)
                {
                    NotifyInvalid("DateOfExpiryInsuranceCard");
                }
            }
        }
        public string YearOfExpiryInsuranceCard
        {
            // Pads to four digits, for example "30" becomes "0030".
            get { return (m_YearOfExpiryInsuranceCard == String.Empty || !int.TryParse(m_YearOfExpiryInsuranceCard, out int number)) ? m_YearOfExpiryInsuranceCard : String.Format("{0:d4}", number); }
            set
            {
                // Uses the same rebuild-and-validate logic as the other two expiry setters.
                m_YearOfExpiryInsuranceCard = value;

                try
                {
                    if (m_DayOfExpiryInsuranceCard == String.Empty && m_MonthOfExpiryInsuranceCard == String.Empty && m_YearOfExpiryInsuranceCard == String.Empty)
                    {
                        // Reset...
                        DateOfExpireInsuranceCard = EMPTYDATE;
                    }
                    else
                    {
                        DateTime newDateTime = new DateTime(Convert.ToInt32(m_YearOfExpiryInsuranceCard), Convert.ToInt32(m_MonthOfExpiryInsuranceCard), Convert.ToInt32(m_DayOfExpiryInsuranceCard));
                        if (newDateTime <= DateTime.MinValue.ToUniversalTime() || newDateTime >= DateTime.MaxValue)
                            throw new ArgumentOutOfRangeException();
                        else
                            DateOfExpireInsuranceCard = newDateTime;
                    }

                    NotifyValid("DateOfExpiryInsuranceCard");
                }
                catch (ArgumentOutOfRangeException)
                {
                    NotifyInvalid("DateOfExpiryInsuranceCard");
                }
                catch (Exception exception) when (exception is FormatException || exception is OverflowException)
                {
                    NotifyInvalid("DateOfExpiryInsuranceCard");
                }
            }
        }
        public string DateOfExpiryICShortString
        {
            get
            {
                // Shows "?" for an empty expiry date, otherwise the current culture's short date
                // pattern.
                if (IsEmptyDate(m_DateOfExpireInsuranceCard))
                    return "?";
                else
                    return m_DateOfExpireInsuranceCard.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);
            }
        }
        public string CareInsurance
        {
            get { return (m_CareInsurance); }
            set { m_CareInsurance = value; NotifyPropertyChanged(nameof(CareInsurance)); }
        }
        public string CareInsuranceId
        {
            get { return (m_CareInsuranceId); }
            set { m_CareInsuranceId = value; NotifyPropertyChanged(nameof(CareInsuranceId)); }
        }
        public string OtherInsurance
        {
            get { return (m_OtherInsurance); }
            set { m_OtherInsurance = value; NotifyPropertyChanged(nameof(OtherInsurance)); }
        }
        public string OtherInsuranceId
        {
            get { return (m_OtherInsuranceId); }
            set { m_OtherInsuranceId = value; NotifyPropertyChanged(nameof(OtherInsuranceId)); }
        }
        public int InsuredClassification
        {
            get { return (m_InsuredClassification); }
            // Unlike the neighbouring setters, this one raises no change notification.
            set { m_InsuredClassification = value; }
        }
        public string InsuredClassificationString
        {
            get { return (m_InsuredClassificationString); }
            set { m_InsuredClassificationString = value; NotifyPropertyChanged(nameof(InsuredClassificationString)); }
        }
        public string ExtendedInsuredClassification
        {
            get { return (m_ExtendedInsuredClassification); }
            set { m_ExtendedInsuredClassification = value; NotifyPropertyChanged(nameof(ExtendedInsuredClassification)); }
        }
        public ushort CareLevel
        {
            get { return (m_CareLevel); }
            set { m_CareLevel = value; NotifyPropertyChanged(nameof(CareLevel)); }
        }
        public int Gender
        {
            get { return (m_Gender); }
            set { m_Gender = value; NotifyPropertyChanged(nameof(Gender)); }
        }
        public string ExtendedInsuranceCardId
        {
            get { return (m_ExtendedInsuranceCardId); }
            set { m_ExtendedInsuranceCardId = value; NotifyPropertyChanged(nameof(ExtendedInsuranceCardId)); }
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="defaultSettings"></param>
        public override void InitializeMasterData(ref IVisuPressSettings defaultSettings)
        {
            // Settings are required. A null argument throws, because the rest of the instance,
            // including image lookup, depends on them.
            if (defaultSettings != null)
                m_VisuPressSettings = defaultSettings;
            else
                throw new Exception("Parameter settings is null. Should be reference to application settings!");

            // VisuPressSettings is the base-class view of the settings; a null value there is
            // reported as a separate configuration error.
            if (VisuPressSettings == null)
            {
                throw new Exception("Settings class of the application does not implement IVisuPressSettings interface!");
            }

            // Init main binding members...
            m_lstInvalidProperties = new List<String>();
            // Resets validation state, so every group starts valid after initialization or
            // cloning.
            m_ColorInvalid = Colors.Red;
            m_ColorValid = Colors.Black;

            // Init default Birthday edit fields...
            if (IsEmptyDate(m_Birthday))
            {
                m_DayOfBirth = String.Empty;
                m_MonthOfBirth = String.Empty;
                m_YearOfBirth = String.Empty;
            }
            else
            {
                m_DayOfBirth = m_Birthday.Day.ToString();
                m_MonthOfBirth = m_Birthday.Month.ToString();
                m_YearOfBirth = m_Birthday.Year.ToString();
            }

            // Init default Expiry-Insurance-Date edit fields...
            if (IsEmptyDate(m_DateOfExpireInsuranceCard))
            {
                m_DayOfExpiryInsuranceCard = String.Empty;
                m_MonthOfExpiryInsuranceCard = String.Empty;
                m_YearOfExpiryInsuranceCard = String.Empty;
            }
            else
            {
                m_DayOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Day.ToString();
                m_MonthOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Month.ToString();
                m_YearOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Year.ToString();
            }

            // Runs only for a null list. FromCore always supplies a list, so this migration
            // applies to deserialized data without one.
            if (RemarkList == null)
            {
                // Create inital (merged) remark item...
                RemarkList = new List<RemarkItem>();
                // While the new list is still empty, Remarks returns the legacy m_Remarks, so this
                // reads the old free text.
                if (Remarks != null && Remarks.Length > 0)
                {
                    // The label is "#1" because the list is empty at this point. The creation time
                    // is the moment of migration, not the time the remark was written.
                    RemarkItem aRemarkItem = new RemarkItem("#" + (RemarkList.Count + 1).ToString(), Remarks)
                    {
                        CreationDateTime = DateTime.UtcNow // Use UTC instead of ToLocalTime()!
                    };
                    RemarkList.Add(aRemarkItem);
                }
            }

            // Init patient image...
            _ = InitMasterDataImageAsync();
        }

        /// <summary>
        /// In case of missing fields or fields filled up
        /// with wrong data types "-1" would be set (after deserializing).
        /// This methods checks if fields needs to be corrected...
        /// </summary>
        /// <returns></returns>
        public bool CorrectionCheck(double newVersion)
        {
            // Returns true if any field was repaired or migrated. Raising m_Version alone does not
            // set the flag.
            bool fChangesMade = false;

            if (m_Gender == -1)
            {
                m_Gender = (int)EGenderType.Male;
                fChangesMade = true;
            }

            if (m_FormOfAddress == -1)
            {
                m_FormOfAddress = 0;
                fChangesMade = true;
            }

            if (m_Title == -1)
            {
                m_Title = 0;
                fChangesMade = true;
            }

            // Currently nullable (MDCollections-Version: 1.1.29)
            if (HealthInsuranceId == null)
            {
                HealthInsuranceId = "";
                fChangesMade = true;
            }

            if (m_CareLevel > 5)
            {
                m_CareLevel = 0;
                fChangesMade = true;
            }

            // Records older than version 1.0 always lose their care level, even a value from 0 to
            // 5.
            if (m_Version < 1.0)
            {
                m_CareLevel = 0;
                fChangesMade = true;
            }

            // Special changes in version "3.0": Global Guid mapping needed!
            if (Version == 1.0 && newVersion == 3.0 && RemarkList != null && RemarkList.Count > 0)
            {
                for (int iItem = 0; iItem < RemarkList.Count; iItem++)
                {
                    if (RemarkList[iItem] != null && RemarkList[iItem].Version == 2.0)
                    {
                        // Each matching item is rebuilt through the two-argument constructor, and
                        // the marker, symbol and both times are copied over.
                        RemarkItem newRemarkItem = new RemarkItem(RemarkList[iItem].Label, RemarkList[iItem].Text);
                        newRemarkItem.IsMarker = RemarkList[iItem].IsMarker;
                        newRemarkItem.SymbolText = RemarkList[iItem].SymbolText;
                        // Keeps the tick count but relabels the Kind as Utc, so the stored clock
                        // value is unchanged and is now read as UTC.
                        newRemarkItem.CreationDateTime = new DateTime(RemarkList[iItem].CreationDateTime.Ticks, DateTimeKind.Utc);
                        newRemarkItem.LastChangedDateTime = new DateTime(RemarkList[iItem].LastChangedDateTime.Ticks, DateTimeKind.Utc);
                        RemarkList[iItem] = newRemarkItem;
                    }
                }
                fChangesMade = true;
            }

            // The version only moves forward; an older newVersion leaves m_Version as it is.
            if (newVersion > m_Version)
                m_Version = newVersion;

            return fChangesMade;
        }

        public bool IsEditing
        {
            get { return m_bIsEditing; }
            set
            {
                // The two validity brushes depend on this flag, so they are notified too and
                // switch between gray and red/black.
                m_bIsEditing = value;
                NotifyPropertyChanged(nameof(DateOfBirth_ValidityColor));
                NotifyPropertyChanged(nameof(DateOfExpiryInsuranceCard_ValidityColor));
                NotifyPropertyChanged(nameof(IsEditing));
            }
        }

        /// <summary>
        /// Example: "Anna" and "Berg" give "AB". An empty or null given name gives "?B", and both
        /// empty give "??".
        /// </summary>
        public string Initials
        {
            get
            {
                string strInitials = "";
                if (GivenName != null && GivenName != "")
                    strInitials = GivenName.First().ToString();
                else
                    strInitials = "?";

                if (FamilyName != null && FamilyName != "")
                    strInitials += FamilyName.First().ToString();
                else
                    strInitials += "?";

                return strInitials;
            }
        }

        #region MasterDataImage

        #region Core-specific data members...

        public ImageSource PatientImage
        {
            get { return m_PatientImage; }
            set
            {
                m_PatientImage = value;
                // Raises the notification so bound image controls refresh; UnloadPersonalImage
                // sets it to null through this setter.
                NotifyPropertyChanged(nameof(PatientImage));
            }
        }

        public void UnloadPersonalImage()
        {
            PatientImage = null;
        }

        /// <summary>
        /// Returns true only when the default resource was chosen, that is, when no image file name
        /// is set or it starts with "Assets". A false result tells the caller that a personal image
        /// must be looked up.
        /// </summary>
        public bool LoadDefaultMasterDataImage()
        {
            // do it only when no special file is set (because this would lead to an exception!)
            if (MasterDataImageFile == null || MasterDataImageFile.StartsWith("Assets"))
            {
                var imageResourceName = "";
                // A Gender value outside Male, Female and Other leaves the resource name empty,
                // and that empty name is still passed to ImageUtil.
                switch ((EGenderType)Gender)
                {
                    case EGenderType.Male:
                        imageResourceName = @"MaleDefaultImage.png";
                        break;
                    case EGenderType.Female:
                        imageResourceName = @"FemaleDefaultImage.png";
                        break;
                    case EGenderType.Other:
                        imageResourceName = @"OtherDefaultImage.png";
                        break;
                }
                PatientImage = (BitmapImage)ImageUtil.GetImageSourceFromResource(imageResourceName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries, in order, the gender default (when no personal file is set), the image from the
        /// collection, and then the gender default resource. It returns false only when an
        /// exception is caught and logged.
        /// </summary>
        public async Task<bool> InitMasterDataImageAsync()
        {
            try
            {
                // Init through configuration file...
                if (LoadDefaultMasterDataImage())
                    return true;
                else
                {
                    // Default fallback...
                    BitmapImage bundledImage = await LoadPatientDataImageFileAsync();
                    if (bundledImage != null)
                    {
                        PatientImage = bundledImage;
                        return true;
                    }
                    else
                    {
                        var imageResourceName = "";
                        switch ((EGenderType)Gender)
                        {
                            case EGenderType.Male:
                                imageResourceName = @"MaleDefaultImage.png";
                                break;
                            case EGenderType.Female:
                                imageResourceName = @"FemaleDefaultImage.png";
                                break;
                            case EGenderType.Other:
                                imageResourceName = @"OtherDefaultImage.png";
                                break;
                        }
                        PatientImage = (BitmapImage)ImageUtil.GetImageSourceFromResource(imageResourceName);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("InitMasterDataImageAsync(...) failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Initializes the master data image. Be aware!
        /// Needs to be done before BindingContext initialization (="IsSelected"-Property)!
        /// </summary>
        /// <param name="dataImageFilename"></param>
        /// <returns></returns>
        public async Task<BitmapImage> LoadPatientDataImageFileAsync(string dataImageFilename = null)
        {
            string dataPath;
            try
            {
                BitmapImage customerCoreDataImage = null;

                // Init regarding user defined image...
                if (dataImageFilename == null)
                {
                    // 1.) Called during "InitMasterDataImageAsync(...)"
                    // ReSharper disable once RedundantAssignment
                    customerCoreDataImage = await LoadMasterDataImageAsync();
                }
                else
                {
                    // 2.) Called with a given image file name...
                    dataPath = GetDataFolder();
                    if (dataPath == null)
                        return null;
                    var imagePath = Path.Combine(dataPath, dataImageFilename);
                    // A missing file gives null, which makes the callers move on to the next
                    // extension or fallback.
                    if (File.Exists(imagePath))
                    {
                        // If old bundled image exists, use it!...
                        customerCoreDataImage = (BitmapImage)ImageUtil.GetImageSourceFromLocalFile(imagePath); // Normal
                    }
                }

                // Set!...
                return customerCoreDataImage;// Normal
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("LoadPatientDataImageFileAsync(...) failed!", ex);
            }
            return null;
        }

        public async Task<bool> LoadMasterDataImageAsync(ImageDataCore imageDataCore)
        {
            try
            {
                // 1.) Try to use image of HumanPatientData...
                if (imageDataCore != null)
                {
                    // Decoding comes first. On success, "-" marks the file name as a decoded
                    // image, and HasPersonalImage is set without a notification.
                    BitmapImage imageSourceFromBase64 = ImageUtil.Base64StringToBitmap(imageDataCore.Base64Image);
                    if (imageSourceFromBase64 != null)
                    {
                        PatientImage = imageSourceFromBase64;
                        MasterDataImageFile = "-";
                        m_bHasPersonalImage = true;
                        return true;
                    }
                    else
                    {
                        // Fallback: Checking file storage path (by naming convention)...
                        BitmapImage imageSourceFromLocalPngFile = await LoadPatientDataImageFileAsync(GeneralSettings.GetVisuPressMasterDataImageFilename() + ".jpg");
                        if (imageSourceFromLocalPngFile != null)
                        {
                            MasterDataImageFile = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".jpg";
                            PatientImage = imageSourceFromLocalPngFile;
                            m_bHasPersonalImage = true;
                            return true;
                        }

                        imageSourceFromLocalPngFile = await LoadPatientDataImageFileAsync(GeneralSettings.GetVisuPressMasterDataImageFilename() + ".jpeg");
                        if (imageSourceFromLocalPngFile != null)
                        {
                            MasterDataImageFile = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".jpeg";
                            PatientImage = imageSourceFromLocalPngFile;
                            m_bHasPersonalImage = true;
                            return true;
                        }

                        imageSourceFromLocalPngFile = await LoadPatientDataImageFileAsync(GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png");
                        if (imageSourceFromLocalPngFile != null)
                        {
                            MasterDataImageFile = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png";
                            PatientImage = imageSourceFromLocalPngFile;
                            m_bHasPersonalImage = true;
                            return true;
                        }
                    }
                }

                //**********

                // 2a.) Default (fallback) image name pattern...
                BitmapImage bundledImage = await LoadPatientDataImageFileAsync(GeneralSettings.GetVisuPressMasterDataImageFilename() + ".jpg");
                if (bundledImage != null)
                {
                    MasterDataImageFile = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".jpg";
                    PatientImage = bundledImage; // Normal
                    m_bHasPersonalImage = true;
                    return true;
                }

                // 2b.) Default (fallback) image name pattern...
                bundledImage = await LoadPatientDataImageFileAsync(GeneralSettings.GetVisuPressMasterDataImageFilename() + ".jpeg");
                if (bundledImage != null)
                {
                    MasterDataImageFile = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".jpeg";
                    PatientImage = bundledImage; // Normal
                    m_bHasPersonalImage = true;
                    return true;
                }

                // 2c.) Default (fallback) image name pattern...
                bundledImage = await LoadPatientDataImageFileAsync(GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png");
                if (bundledImage != null)
                {
                    MasterDataImageFile = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png";
                    PatientImage = bundledImage; // Normal
                    m_bHasPersonalImage = true;
                    return true;
                }

                //**********

                var imageResourceName = "";
                switch ((EGenderType)Gender)
                {
                    case EGenderType.Male:
                        imageResourceName = @"MaleDefaultImage.png";
                        break;
                    case EGenderType.Female:
                        imageResourceName = @"FemaleDefaultImage.png";
                        break;
                    case EGenderType.Other:
                        imageResourceName = @"OtherDefaultImage.png";
                        break;
                }
                // With no personal image found, the flag is cleared and the gender default is
                // shown. The method still returns true, so true does not mean a personal image was
                // found.
                m_bHasPersonalImage = false;
                PatientImage = (BitmapImage)ImageUtil.GetImageSourceFromResource(imageResourceName);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("LoadMasterDataImageAsync(...) failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Shows an image in memory only; it is not saved here, which is the job of
        /// SaveNewMasterDataImageAsync. A null image switches to the gender default and leaves
        /// MasterDataImageFile unchanged.
        /// </summary>
        public async Task<bool> TrySetMasterDataImageAsync(BitmapImage userImage)
        {
            try
            {
                if (userImage != null)
                {
                    // Shows a clone of the bitmap, so later changes to the caller's bitmap do not
                    // reach the displayed image.
                    PatientImage = userImage.Clone();
                    // "-" marks the image as coming from memory and not from a named file.
                    MasterDataImageFile = "-";
                    return true;
                }
                else
                {
                    var imageResourceName = "";
                    switch ((EGenderType)Gender)
                    {
                        case EGenderType.Male:
                            imageResourceName = @"MaleDefaultImage.png";
                            break;
                        case EGenderType.Female:
                            imageResourceName = @"FemaleDefaultImage.png";
                            break;
                        case EGenderType.Other:
                            imageResourceName = @"OtherDefaultImage.png";
                            break;
                    }
                    PatientImage = (BitmapImage)ImageUtil.GetImageSourceFromResource(imageResourceName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("TrySetMasterDataImageAsync(...) failed!", ex);
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Loads the patient-specific master data image from within "patientdata.cpw" (.jpg; always jpeg)
        /// </summary>
        /// <returns></returns>
        protected override async Task<BitmapImage> LoadMasterDataImageAsync()
        {
            try
            {
                // ==> !!! This is the old class definition from "VisuPress.MasterDataComponents.MasterDataBase"!
                // ==> Render settings from "HumanPatientDataCollection.cs"-class is NOT accessible!
                // ==> Therefore HumanPatientData's LoadMasterDataImageAsync() currently ALWAYS needs to be initialized @ creation time!
                if (MasterDataBaseCollection == null)
                {
                    // Fills the typed collection from the base property on first use. The cast
                    // throws if the base collection has a different type, and that exception is
                    // logged below.
                    if (base.MasterDataBaseCollection != null)
                        MasterDataBaseCollection = (HumanPatientDataCollection)base.MasterDataBaseCollection;
                }
                // The collection loads the image by this record's Id, so the Id must already be
                // final.
                if (MasterDataBaseCollection != null)
                {
                    return await MasterDataBaseCollection.LoadImageDataAsync(Id);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("LoadMasterDataImageAsync(...) failed!", ex);
            }
            return null;
        }

        /// <summary>
        /// Sets an new master data image (.jpg)
        /// BE AWARE: See notice within base-class!
        /// </summary>
        /// <param name="imageFile"></param>
        /// <returns></returns>
        internal override async Task<bool> SaveMasterDataImageAsync(BitmapImage imageFile)
        {
            try
            {
                // ==> !!! This is the old class definition from "VisuPress.MasterDataComponents.MasterDataBase"!
                // ==> Render settings from "HumanPatientDataCollection.cs"-class is NOT accessible!
                // ==> Therefore HumanPatientData's LoadMasterDataImageAsync() currently ALWAYS needs to be initialized @ creation time!
                if (MasterDataBaseCollection == null)
                {
                    if (base.MasterDataBaseCollection != null)
                        MasterDataBaseCollection = (HumanPatientDataCollection)base.MasterDataBaseCollection;
                }
                if (MasterDataBaseCollection != null)
                {
                    return await MasterDataBaseCollection.SaveImageDataAsync(Id, imageFile);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveMasterDataImageAsync(...) failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Adds another log layer around SaveMasterDataImageAsync, which already catches its own
        /// exceptions, so this usually returns that method's result.
        /// </summary>
        internal async Task<bool> SaveNewMasterDataImageAsync(BitmapImage imageFile)
        {
            try
            {
                return await SaveMasterDataImageAsync(imageFile);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveNewMasterDataImageAsync(...) failed!", ex);
            }
            return false;
        }

        #endregion
        #region Master data save...

        /// <summary>
        /// Saves only when a collection is available and then clears IsDirty. Without a collection
        /// it returns false and leaves IsDirty unchanged. Exceptions from SaveDataAsync are not
        /// caught here.
        /// </summary>
        internal async Task<bool> SaveMasterDataAsync()
        {
            bool retVal = false;
            if (MasterDataBaseCollection == null)
            {
                if (base.MasterDataBaseCollection != null)
                    MasterDataBaseCollection = (HumanPatientDataCollection)base.MasterDataBaseCollection;
            }
            if (MasterDataBaseCollection != null)
            {
                await MasterDataBaseCollection.SaveDataAsync(this);
                // Cleared only after the awaited save completes, so a thrown save leaves the
                // record marked dirty.
                IsDirty = false;

                retVal = true;
            }
            return retVal;
        }

        #endregion
        #region Validity check...

        /// <summary>
        /// Builds the brush property name from the group name, for example "DateOfBirth" becomes
        /// "DateOfBirth_ValidityColor". A new group name needs a matching brush property.
        /// </summary>
        private void CheckValidity(string propName)
        {
            NotifyPropertyChanged(propName + "_ValidityColor");

            NotifyPropertyChanged(nameof(IsUserDataValid));
        }

        /// <summary>
        /// Creates the list on demand, so calls made before initialization do not fail on null.
        /// </summary>
        private bool IsInvalid(string propName)
        {
            if (m_lstInvalidProperties == null)
                m_lstInvalidProperties = new List<String>();
            if (m_lstInvalidProperties.Contains(propName))
                return true;
            return false;
        }

        /// <summary>
        /// Adding is skipped for a group already in the list, so repeated failures neither
        /// duplicate entries nor raise extra notifications.
        /// </summary>
        public void NotifyInvalid(string propName)
        {
            if (!IsInvalid(propName))
            {
                m_lstInvalidProperties.Add(propName);
                CheckValidity(propName);
            }
        }

        /// <summary>
        /// Notifies only when an entry was actually removed, so a group that was already valid
        /// raises no events.
        /// </summary>
        public void NotifyValid(string propName)
        {
            if (IsInvalid(propName))
            {
                if (m_lstInvalidProperties.Remove(propName))
                    CheckValidity(propName);
            }
        }

        /// <summary>
        /// Iterates over a copy, because NotifyValid removes items from the list being read.
        /// </summary>
        private void ClearInvalidity()
        {
            if (m_lstInvalidProperties == null)
                m_lstInvalidProperties = new List<String>();

            foreach (string propName in m_lstInvalidProperties.ToList())
            {
                NotifyValid(propName);
            }
        }

        public bool IsUserDataValid
        {
            get
            {
                if (m_lstInvalidProperties == null)
                    m_lstInvalidProperties = new List<String>();
                // True when no group is marked invalid; an empty list counts as valid.
                return (m_lstInvalidProperties.Count <= 0);
            }
        }

        #endregion

        public bool HasPersonalImage
        {
            get => m_bHasPersonalImage;
            set
            {
                m_bHasPersonalImage = value;
                NotifyPropertyChanged(nameof(HasPersonalImage));
            }
        }

        public bool HasRecords
        {
            get => m_bHasRecords;
            set
            {
                m_bHasRecords = value;
                NotifyPropertyChanged(nameof(HasRecords));
            }
        }

        /// <summary>
        /// Counts files directly in DataFolderPath, not in subfolders, whose names end with the
        /// record extension, using the pattern "*" plus the extension.
        /// </summary>
        public int GetRecordFileCount()
        {
            var currentDirectoryFiles = FileAndFolderHelper.GetFilesWith(DataFolderPath, "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), System.IO.SearchOption.TopDirectoryOnly);

            return currentDirectoryFiles.Count;
        }

        #endregion
    }
}
