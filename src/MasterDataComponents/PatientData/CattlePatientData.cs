/*
 * Holds the master data record of one animal patient (identity, owner, address, insurance, body
 * measures, remarks and picture) as data-contract fields, exposed through change-notifying
 * properties for data binding. The birth date and the insurance card expiry date are kept as
 * DateTime fields and mirrored in day, month and year text fields; the text setters rebuild the
 * date and record success or failure in a list of invalid property names, which drives the
 * validity colour brushes and IsUserDataValid. After a record is loaded or cloned,
 * InitializeMasterData must run to attach the settings, rebuild the text parts and validity state,
 * move a plain remark text into RemarkList and start loading the picture. Pictures and the record
 * itself are loaded and saved through the owning collection, which is taken from the base class on
 * first use. CorrectionCheck repairs out-of-range values, migrates remark timestamps and raises
 * the stored version number.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Helpers;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.Serializing;

namespace MasterDataComponents
{
    /// <summary>
    /// Definition of the personal data class
    /// </summary>
    [DataContract]
    public class CattlePatientData : MasterDataBase, ICloneableAsync<CattlePatientData>
    {
        /// <summary>
        /// Path or resource name of the individual picture; null or a value starting with "Assets"
        /// makes LoadDefaultMasterDataImage pick a built-in default picture.
        /// </summary>
        [DataMember(Name = "PersonalImageFile")]
        private string m_PersonalImageFile;

        /// <summary>
        /// Kept as an int in the serialized form and cast to the CattleType enum by the property,
        /// so a stored number with no enum member still loads and round-trips unchanged.
        /// </summary>
        [DataMember(Name = "CattleType")]
        private int m_CattleType;

        [DataMember(Name = "AccountNumber")]
        private string m_AccountNumber;

        [DataMember(Name = "FormOfAddress")]
        private int m_FormOfAddress;

        [DataMember(Name = "Title")]
        private int m_Title;

        [DataMember(Name = "Name")]
        private string m_Name;

        [DataMember(Name = "Race")]
        private string m_Race;

        [DataMember(Name = "OwnerGivenName")]
        private string m_OwnerGivenName;

        [DataMember(Name = "OwnerFamilyName")]
        private string m_OwnerFamilyName;

        /// <summary>
        /// MasterDataBase.EMPTYDATE in this field means "no birth date"; the text parts below are
        /// then empty strings.
        /// </summary>
        [DataMember(Name = "Birthday")]
        private DateTime m_Birthday;

        /// <summary>
        /// Not serialized: raw day, month and year text as typed or as derived from m_Birthday.
        /// While an entry is invalid these hold the typed text and m_Birthday keeps the last date
        /// that could be built.
        /// </summary>
        private string m_DayOfBirth;
        private string m_MonthOfBirth;
        private string m_YearOfBirth;

        [DataMember(Name = "Street")]
        private string m_Street;

        [DataMember(Name = "HouseNumber")]
        private string m_HouseNumber;

        [DataMember(Name = "PostalCode")]
        private string m_PostalCode;

        [DataMember(Name = "City")]
        private string m_City;

        [DataMember(Name = "State")]
        private int m_State;

        [DataMember(Name = "Country")]
        private string m_Country;

        [DataMember(Name = "CountryIndex")]
        private int m_CountryIndex;

        [DataMember(Name = "TelephoneNumber")]
        private string m_TelephoneNumber;

        [DataMember(Name = "MobileNumber")]
        private string m_MobileNumber;

        [DataMember(Name = "EmailAddress")]
        private string m_EmailAddress;

        /// <summary>
        /// Zero means "not entered"; HeightText shows it as an empty string.
        /// </summary>
        [DataMember(Name = "Height")]
        private UInt16 m_Height;

        /// <summary>
        /// Zero means "not entered"; WeightText shows it as an empty string.
        /// </summary>
        [DataMember(Name = "Weight")]
        private Double m_Weight;

        [DataMember(Name = "HoofSize")]
        private string m_HoofSize;

        [DataMember(Name = "Insoles")]
        private string m_Insoles;

        /// <summary>
        /// Plain remark text; the Remarks getter returns it only while RemarkList is null or empty,
        /// and InitializeMasterData moves it into RemarkList when the list is missing.
        /// </summary>
        [DataMember(Name = "Remarks")]
        private string m_Remarks;

        /// <summary>
        /// Remark items with their own timestamps; when it has items it takes precedence over
        /// m_Remarks in both Remarks and RemarksShortString.
        /// </summary>
        [DataMember(Name = "RemarkList")]
        private System.Collections.Generic.List<RemarkItem> m_RemarkList;

        /// <summary>
        /// The serialized name differs from the field and property name; changing the DataMember
        /// Name would stop records written under this name from filling the field.
        /// </summary>
        [DataMember(Name = "LastUsedHoovesSetId")]
        private string m_LastUsedDeviceSetId;

        [DataMember(Name = "HealthInsurance")]
        private string m_HealthInsurance;

        [DataMember(Name = "HealthInsuranceId")]
        private string m_HealthInsuranceId;

        /// <summary>
        /// Same convention as m_Birthday: EMPTYDATE means no expiry date and the text parts are
        /// empty.
        /// </summary>
        [DataMember(Name = "DateOfExpireInsuranceCard")]
        private DateTime m_DateOfExpireInsuranceCard;

        /// <summary>
        /// Not serialized text parts of the expiry date, handled like the birth date parts.
        /// </summary>
        private string m_DayOfExpiryInsuranceCard;
        private string m_MonthOfExpiryInsuranceCard;
        private string m_YearOfExpiryInsuranceCard;

        [DataMember(Name = "CareInsurance")]
        private string m_CareInsurance;

        [DataMember(Name = "CareInsuranceId")]
        private string m_CareInsuranceId;

        [DataMember(Name = "OtherInsurance")]
        private string m_OtherInsurance;

        [DataMember(Name = "OtherInsuranceId")]
        private string m_OtherInsuranceId;

        [DataMember(Name = "InsuredClassification")]
        private int m_InsuredClassification;

        [DataMember(Name = "ExtendedInsuredClassification")]
        private string m_ExtendedInsuredClassification;

        /// <summary>
        /// CorrectionCheck resets any value above 5 to 0, so the kept range is 0 to 5.
        /// </summary>
        [DataMember(Name = "CareLevel")]
        private UInt16 m_CareLevel;

        [DataMember(Name = "Gender")]
        private int m_Gender;

        [DataMember(Name = "ExtendedInsuranceCardId")]
        private string m_ExtendedInsuranceCardId;

        /// <summary>
        /// Switches the validity brushes between the grey read-only colour and the red or black
        /// editing colours.
        /// </summary>
        private bool m_bIsEditing;

        /// <summary>
        /// Not serialized; filled by LoadDefaultMasterDataImage or InitMasterDataImageAsync.
        /// </summary>
        private System.Windows.Media.ImageSource m_PatientImage;

        /// <summary>
        /// Not serialized, so they are set both in the constructor and again in
        /// InitializeMasterData.
        /// </summary>
        private System.Windows.Media.Color m_ColorInvalid;
        private System.Windows.Media.Color m_ColorValid;
        /// <summary>
        /// Names of the date groups whose last text input could not be turned into a date;
        /// "DateOfBirth" and "DateOfExpiryInsuranceCard" are the keys used. It may be null after
        /// loading, so the readers create it lazily.
        /// </summary>
        private System.Collections.Generic.List<String> m_lstInvalidProperties;

        #region Constructor

        /// <summary>
        /// A new animal: new Guid, current master data version, no tags and the default image.
        /// </summary>
        public CattlePatientData(ref IVisuPressSettings defaultSettings) : base(ref defaultSettings)
        {
            // Each new record gets its own identity.
            m_guid = Guid.NewGuid();
            m_Version = MasterDataComponents.Properties.Settings.Default.MasterDataVersion;
            // Goes through the property, so a change notification is raised.
            AccountNumber = String.Empty;

            // Setting the dates through the properties also sets the text parts to "", which the
            // part setters need: once all three parts are cleared again, the date goes back to
            // EMPTYDATE instead of failing to parse null parts.
            Birthday = MasterDataBase.EMPTYDATE;
            DateOfExpireInsuranceCard = MasterDataBase.EMPTYDATE;

            // Starts with no invalid entries, so IsUserDataValid is true for a fresh record.
            m_lstInvalidProperties = new System.Collections.Generic.List<String>();
            m_ColorInvalid = System.Windows.Media.Colors.Red;
            m_ColorValid = System.Windows.Media.Colors.Black;

            TagList = new System.Collections.Generic.List<String>();
            // The picture file is still null here, so a default picture is always applied for a
            // new record.
            LoadDefaultMasterDataImage();
        }

        #endregion

        /// <summary>
        /// Makes a deep copy by a JSON round trip of the serialized fields. State that is not
        /// serialized (picture, editing flag, invalid list, date text parts) is then rebuilt by
        /// InitializeMasterData with this instance's settings.
        /// </summary>
        public async Task<CattlePatientData> Clone()
        {
            string serialized = await CustomSerializer.SerializeJson(this, true);
            var deserialized = await CustomSerializer.DeserializeJson<CattlePatientData>(serialized, true);
            deserialized.InitializeMasterData(ref m_VisuPressSettings);
            return deserialized;
        }

        /// <summary>
        /// Hides the base collection property with a typed one; it starts null and the load and
        /// save methods fill it by casting base.MasterDataBaseCollection on first use.
        /// </summary>
        internal new CattlePatientDataCollection MasterDataBaseCollection { get; set; }

        #region Public properties of the porsonal data

        /// <summary>
        /// Get or set the master data image file reference.
        /// </summary>
        public String MasterDataImageFile
        {
            get { return m_PersonalImageFile; }
            set
            {
                m_PersonalImageFile = value;
                NotifyPropertyChanged("MasterDataImageFile");
            }
        }

        /// <summary>
        /// Get or set the cattle type.
        /// </summary>
        public CattleType CattleType
        {
            // Plain cast with no range check; values without an enum member fall into the default
            // case of the picture selection.
            get { return (CattleType)m_CattleType; }
            set
            {
                m_CattleType = (int)value;
                NotifyPropertyChanged("CattleType");
            }
        }

        /// <summary>
        /// Get or set the customer account number
        /// </summary>
        public string AccountNumber
        {
            get { return m_AccountNumber; }
            set
            {
                m_AccountNumber = value;
                NotifyPropertyChanged("AccountNumber");
            }
        }

        public int FormOfAddress
        {
            get { return m_FormOfAddress; }
            set
            {
                m_FormOfAddress = value;
                NotifyPropertyChanged("FormOfAddress");
            }
        }
        public int Title
        {
            get { return m_Title; }
            set
            {
                m_Title = value;
                NotifyPropertyChanged("Title");
            }
        }
        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value;
                NotifyPropertyChanged("Name");
            }
        }
        public string Race
        {
            get { return m_Race; }
            set
            {
                m_Race = value;
                NotifyPropertyChanged("Race");
            }
        }
        /// <summary>
        /// Gets the family name display string appended to the patient name in brackets.
        /// </summary>
        /// <remarks>
        /// For use in place of the family name property on UI wherever The patient name is
        /// being displayed as a string.
        /// </remarks>
        public String OwnerFamilyNameDisplayString
        {
            get
            {
                // A family name F gives "(F)"; null or "" gives an empty string, so no empty
                // brackets are shown.
                string returnValue = "";
                if (OwnerFamilyName != null && OwnerFamilyName != "")
                {
                    returnValue = "(" + OwnerFamilyName + ")";
                }

                return returnValue;
            }
        }

        public string OwnerGivenName
        {
            get { return m_OwnerGivenName; }
            set
            {
                m_OwnerGivenName = value;
                NotifyPropertyChanged("OwnerGivenName");
            }
        }

        public string OwnerFamilyName
        {
            get { return m_OwnerFamilyName; }
            set
            {
                m_OwnerFamilyName = value;
                NotifyPropertyChanged("OwnerFamilyName");
            }
        }
        /// <summary>
        /// Setting the date rewrites all three birth text parts from it, so a typed "07" is stored
        /// as "7" and padded again by the getters.
        /// </summary>
        public DateTime Birthday
        {
            get { return m_Birthday; }
            set
            {
                m_Birthday = value;
                // EMPTYDATE clears the parts to "", which the part setters read as "no date
                // entered".
                if (MasterDataBase.IsEmptyDate(m_Birthday))
                {
                    m_DayOfBirth = "";
                    m_MonthOfBirth = "";
                    m_YearOfBirth = "";
                }
                else
                {
                    m_DayOfBirth = m_Birthday.Day.ToString();
                    m_MonthOfBirth = m_Birthday.Month.ToString();
                    m_YearOfBirth = m_Birthday.Year.ToString();
                }
                NotifyPropertyChanged("Birthday");
            }
        }
        /// <summary>
        /// A new brush on every read: grey (153, 153, 153) while not editing, red while
        /// "DateOfBirth" is in the invalid list, black otherwise. It is re-read after
        /// NotifyInvalid, NotifyValid and IsEditing changes.
        /// </summary>
        public System.Windows.Media.SolidColorBrush DateOfBirth_ValidityColor
        {
            get
            {
                if (!IsEditing)
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 153, 153, 153));
                }
                else if (IsInvalid("DateOfBirth"))
                {
                    return new System.Windows.Media.SolidColorBrush(m_ColorInvalid);
                }
                else
                {
                    return new System.Windows.Media.SolidColorBrush(m_ColorValid);
                }
            }
        }
        /// <summary>
        /// Numeric text is padded to two digits, "7" giving "07"; empty or non-numeric text is
        /// returned as typed, so the user still sees a wrong entry.
        /// </summary>
        public string DayOfBirth
        {
            get
            {
                if (m_DayOfBirth == "" || !int.TryParse(m_DayOfBirth, out int number))
                {
                    return m_DayOfBirth;
                }
                else
                {
                    return (String.Format("{0:d2}", number));
                }
            }
            set
            {
                // The raw text is stored before validation, so a wrong entry stays visible and is
                // used again when another part changes.
                m_DayOfBirth = value;
                try
                {
                    // Only when all three parts are empty is the date cleared; this counts as
                    // valid input.
                    if (m_DayOfBirth == "" && m_MonthOfBirth == "" && m_YearOfBirth == "")
                    {
                        Birthday = MasterDataBase.EMPTYDATE;
                    }
                    else
                    {
                        // Convert.ToInt32 throws FormatException for "" or for non-numeric text,
                        // and OverflowException for numbers beyond the int range; the DateTime
                        // constructor throws ArgumentOutOfRangeException for impossible dates.
                        // Example: day "29", month "2", year "2023" fails because 2023 is not a
                        // leap year, while year "2024" succeeds. A half-filled entry such as day
                        // "5" with empty month and year stays invalid until all three parts are
                        // filled.
                        DateTime bd = new DateTime(System.Convert.ToInt32(m_YearOfBirth), System.Convert.ToInt32(m_MonthOfBirth), System.Convert.ToInt32(m_DayOfBirth));
                        // Also turns dates at the extreme lower end of the DateTime range, such as
                        // 1 January of year 1, into the same out-of-range failure so they are
                        // marked invalid.
                        if (bd <= DateTime.MinValue.ToUniversalTime() || bd >= DateTime.MaxValue)
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                        // Reaches the Birthday setter, which re-derives the text parts and
                        // notifies Birthday; m_Birthday changes only on success.
                        Birthday = bd;
                    }
                    // Clears a previous invalid mark for the whole date, not just for this part.
                    NotifyValid("DateOfBirth");
                }
                catch (ArgumentOutOfRangeException)
                {
                    // NotifyInvalid adds the key only once, so repeated wrong entries raise no
                    // extra notifications.
                    NotifyInvalid("DateOfBirth");
                }
                catch (Exception exception) when (exception is FormatException || exception is OverflowException)
                {
                    NotifyInvalid("DateOfBirth");
                }
            }
        }
        /// <summary>
        /// Same parsing and padding as DayOfBirth; any of the three parts can complete or break the
        /// birth date.
        /// </summary>
        public string MonthOfBirth
        {
            get
            {
                if (m_MonthOfBirth == "" || !int.TryParse(m_MonthOfBirth, out int number))
                {
                    return m_MonthOfBirth;
                }
                else
                {
                    return (String.Format("{0:d2}", number));
                }
            }
            set
            {
                // Same rebuild as the DayOfBirth setter, using the stored day and year text with
                // the new month.
                m_MonthOfBirth = value;
                try
                {
                    if (m_DayOfBirth == "" && m_MonthOfBirth == "" && m_YearOfBirth == "")
                    {
                        Birthday = MasterDataBase.EMPTYDATE;
                    }
                    else
                    {
                        DateTime bd = new DateTime(System.Convert.ToInt32(m_YearOfBirth), System.Convert.ToInt32(m_MonthOfBirth), System.Convert.ToInt32(m_DayOfBirth));
                        if (bd <= DateTime.MinValue.ToUniversalTime() || bd >= DateTime.MaxValue)
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                        Birthday = bd;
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
        /// <summary>
        /// Padded to four digits: "98" gives "0098" and is built as the year 98, not 1998.
        /// </summary>
        public string YearOfBirth
        {
            get
            {
                if (m_YearOfBirth == "" || !int.TryParse(m_YearOfBirth, out int number))
                {
                    return m_YearOfBirth;
                }
                else
                {
                    return (String.Format("{0:d4}", number));
                }
            }
            set
            {
                // Same rebuild as the DayOfBirth setter, using the stored day and month text with
                // the new year.
                m_YearOfBirth = value;
                try
                {
                    if (m_DayOfBirth == "" && m_MonthOfBirth == "" && m_YearOfBirth == "")
                    {
                        Birthday = MasterDataBase.EMPTYDATE;
                    }
                    else
                    {
                        DateTime bd = new DateTime(System.Convert.ToInt32(m_YearOfBirth), System.Convert.ToInt32(m_MonthOfBirth), System.Convert.ToInt32(m_DayOfBirth));
                        if (bd <= DateTime.MinValue.ToUniversalTime() || bd >= DateTime.MaxValue)
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                        Birthday = bd;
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
        /// <summary>
        /// "?" for no date; otherwise the short date pattern of the current culture.
        /// </summary>
        public String DateOfBirthShortString
        {
            get
            {
                if (MasterDataBase.IsEmptyDate(m_Birthday))
                {
                    return ("?");
                }
                else
                {
                    return (m_Birthday.ToString("d", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat));
                }
            }
        }
        public String Street
        {
            get { return m_Street; }
            set
            {
                m_Street = value;
                NotifyPropertyChanged("Street");
            }
        }
        public String HouseNumber
        {
            get { return m_HouseNumber; }
            set
            {
                m_HouseNumber = value;
                NotifyPropertyChanged("HouseNumber");
            }
        }
        public String PostalCode
        {
            get { return m_PostalCode; }
            set
            {
                m_PostalCode = value;
                NotifyPropertyChanged("PostalCode");
            }
        }
        public String City
        {
            get { return m_City; }
            set
            {
                m_City = value;
                NotifyPropertyChanged("City");
            }
        }
        public int State
        {
            get { return m_State; }
            set
            {
                m_State = value;
                NotifyPropertyChanged("State");
            }
        }
        public String Country
        {
            get { return m_Country; }
            set
            {
                m_Country = value;
                NotifyPropertyChanged("Country");
            }
        }
        public int CountryIndex
        {
            get { return m_CountryIndex; }
            set
            {
                m_CountryIndex = value;
                NotifyPropertyChanged("CountryIndex");
            }
        }
        public String TelephoneNumber
        {
            get { return m_TelephoneNumber; }
            set
            {
                m_TelephoneNumber = value;
                NotifyPropertyChanged("TelephoneNumber");
            }
        }
        public String MobileNumber
        {
            get { return m_MobileNumber; }
            set
            {
                m_MobileNumber = value;
                NotifyPropertyChanged("MobileNumber");
            }
        }
        public String EmailAddress
        {
            get { return m_EmailAddress; }
            set
            {
                m_EmailAddress = value;
                NotifyPropertyChanged("EmailAddress");
            }
        }
        public UInt16 Height
        {
            get { return m_Height; }
            set
            {
                m_Height = value;
                NotifyPropertyChanged("Height");
            }
        }
        /// <summary>
        /// Text view of Height for input boxes; 0 is shown as "".
        /// </summary>
        public String HeightText
        {
            get
            {
                if (Height == 0)
                {
                    return "";
                }
                else
                {
                    return Height.ToString();
                }
            }
            set
            {
                // An empty string stores 0, the "not entered" value.
                if (value == "")
                {
                    Height = 0;
                }
                else
                {
                    // Convert.ToUInt16 throws FormatException for non-numeric text and
                    // OverflowException for negative numbers or numbers above 65535; these are not
                    // caught here and reach the caller.
                    Height = System.Convert.ToUInt16(value);
                }
                // Height raises its own notification through its setter; this one refreshes the
                // text view.
                NotifyPropertyChanged("HeightText");
            }
        }
        public Double Weight
        {
            get { return m_Weight; }
            set
            {
                m_Weight = value;
                NotifyPropertyChanged("Weight");
            }
        }
        public String WeightText
        {
            get
            {
                if (Weight == 0)
                {
                    return "";
                }
                else
                {
                    return Weight.ToString();
                }
            }
            set
            {
                if (value == "")
                {
                    Weight = 0;
                }
                else
                {
                    // Non-numeric text throws FormatException, which is not caught here.
                    Weight = System.Convert.ToDouble(value);
                }
                NotifyPropertyChanged("WeightText");
            }
        }

        public String HoofSize
        {
            get { return m_HoofSize; }
            set
            {
                m_HoofSize = value;
                NotifyPropertyChanged("HoofSize");
            }
        }
        public String Insoles
        {
            get { return m_Insoles; }
            set
            {
                m_Insoles = value;
                NotifyPropertyChanged("Insoles");
            }
        }
        /// <summary>
        /// With remark items, builds one text block per item numbered from 1, each as "- #n ( stamp
        /// ):", a line break, the item text and a blank line. Without items it returns m_Remarks.
        /// </summary>
        public String Remarks
        {
            get
            {
                if (RemarkList != null && RemarkList.Count > 0)
                {
                    string remarks = "";
                    int counter = 1;
                    foreach (var item in RemarkList)
                    {
                        string stampStr = item.CreationDateTimeString;
                        // The last-changed time is appended only when it differs from the creation
                        // time, giving "created / changed".
                        if (!item.CreationDateTime.Equals(item.LastChangedDateTime))
                        {
                            stampStr += " / " + item.LastChangedDateTimeString;
                        }
                        string str = String.Format("- #{0} ( {1} ):" + System.Environment.NewLine + "{2}" + System.Environment.NewLine + System.Environment.NewLine, counter.ToString(), stampStr, item.Text);
                        remarks += (str);
                        ++counter;
                        
                    }
                    return remarks;
                }
                else
                {
                    return m_Remarks;
                }
            }
            // Stores only m_Remarks and raises no notification; while RemarkList has items, the
            // getter does not show this value.
            set
            {
                m_Remarks = value;
            }
        }
        
        public System.Collections.Generic.List<RemarkItem> RemarkList
        {
            get { return m_RemarkList; }
            set { m_RemarkList = value; }
        }

        /// <summary>
        /// One-line preview for lists: the first remark with line breaks removed, cut at 50
        /// characters. Example: a 60-character text gives its first 50 characters plus "...", 30
        /// characters are returned whole.
        /// </summary>
        public string RemarksShortString
        {
            get
            {
                if (RemarkList != null && RemarkList.Count > 0)
                {
                    if (RemarkList[0].Text.Replace(System.Environment.NewLine, "").Length <= 50)
                    {
                        return RemarkList[0].Text.Replace(System.Environment.NewLine, "");
                    }
                    else
                    {
                        return RemarkList[0].Text.Replace(System.Environment.NewLine, "").Substring(0, 50) + "...";
                    }
                }
                else if (Remarks!=null)
                {
                    if (m_Remarks.Replace(System.Environment.NewLine, "").Length <= 50)
                    {
                        // Texts of at most 50 characters after removing line breaks are returned
                        // as stored, line breaks included; only longer texts are flattened and
                        // cut.
                        return m_Remarks;
                    }
                    else
                    {
                        return m_Remarks.Replace(System.Environment.NewLine, "").Substring(0, 50) + "...";
                    }
                }
                return "";
            }
        }

        public String LastUsedDeviceSetId
        {
            get { return m_LastUsedDeviceSetId; }
            set
            {
                m_LastUsedDeviceSetId = value;
                NotifyPropertyChanged("LastUsedDeviceSetId");
            }
        }
        public String HealthInsurance
        {
            get { return m_HealthInsurance; }
            set
            {
                m_HealthInsurance = value;
                NotifyPropertyChanged("HealthInsurance");
            }
        }
        public String HealthInsuranceId
        {
            get { return m_HealthInsuranceId; }
            set
            {
                m_HealthInsuranceId = value;
                NotifyPropertyChanged("HealthInsuranceId");
            }
        }
        /// <summary>
        /// Besides the date, all three expiry text properties are notified, so bound part boxes
        /// show the re-derived text, for example "5" for a typed "05".
        /// </summary>
        public DateTime DateOfExpireInsuranceCard
        {
            get { return m_DateOfExpireInsuranceCard; }
            set
            {
                m_DateOfExpireInsuranceCard = value;
                if (MasterDataBase.IsEmptyDate(m_DateOfExpireInsuranceCard))
                {
                    m_DayOfExpiryInsuranceCard = "";
                    m_MonthOfExpiryInsuranceCard = "";
                    m_YearOfExpiryInsuranceCard = "";
                }
                else
                {
                    m_DayOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Day.ToString();
                    m_MonthOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Month.ToString();
                    m_YearOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Year.ToString();
                }
                NotifyPropertyChanged("DateOfExpireInsuranceCard");
                NotifyPropertyChanged("DayOfExpiryInsuranceCard");
                NotifyPropertyChanged("MonthOfExpiryInsuranceCard");
                NotifyPropertyChanged("YearOfExpiryInsuranceCard");
            }
        }
        /// <summary>
        /// Same colour rule as DateOfBirth_ValidityColor, keyed by "DateOfExpiryInsuranceCard".
        /// </summary>
        public System.Windows.Media.SolidColorBrush DateOfExpiryInsuranceCard_ValidityColor
        {
            get
            {
                if (!IsEditing)
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 153, 153, 153));
                }
                else if (IsInvalid("DateOfExpiryInsuranceCard"))
                {
                    return new System.Windows.Media.SolidColorBrush(m_ColorInvalid);
                }
                else
                {
                    return new System.Windows.Media.SolidColorBrush(m_ColorValid);
                }
            }
        }
        /// <summary>
        /// Same two-digit padding as DayOfBirth.
        /// </summary>
        public string DayOfExpiryInsuranceCard
        {
            get
            {
                if (m_DayOfExpiryInsuranceCard == "" || !int.TryParse(m_DayOfExpiryInsuranceCard, out int number))
                {
                    return m_DayOfExpiryInsuranceCard;
                }
                else
                {
                    return (String.Format("{0:d2}", number));
                }
            }
            set
            {
                // Same rebuild logic as the birth date parts: all empty clears the date, otherwise
                // the three parts must form a valid date or the key is marked invalid.
                m_DayOfExpiryInsuranceCard = value;
                try
                {
                    if (m_DayOfExpiryInsuranceCard == "" && m_MonthOfExpiryInsuranceCard == "" && m_YearOfExpiryInsuranceCard == "")
                    {
                        DateOfExpireInsuranceCard = MasterDataBase.EMPTYDATE;
                    }
                    else
                    {
                        DateTime d = new DateTime(System.Convert.ToInt32(m_YearOfExpiryInsuranceCard), System.Convert.ToInt32(m_MonthOfExpiryInsuranceCard), System.Convert.ToInt32(m_DayOfExpiryInsuranceCard));
                        if (d <= DateTime.MinValue.ToUniversalTime() || d >= DateTime.MaxValue)
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                        DateOfExpireInsuranceCard = d;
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
        /// <summary>
        /// Same two-digit padding as MonthOfBirth.
        /// </summary>
        public string MonthOfExpiryInsuranceCard
        {
            get
            {
                if (m_MonthOfExpiryInsuranceCard == "" || !int.TryParse(m_MonthOfExpiryInsuranceCard, out int number))
                {
                    return m_MonthOfExpiryInsuranceCard;
                }
                else
                {
                    return (String.Format("{0:d2}", number));
                }
            }
            set
            {
                // Same rebuild as the DayOfExpiryInsuranceCard setter with the new month text.
                m_MonthOfExpiryInsuranceCard = value;
                try
                {
                    if (m_DayOfExpiryInsuranceCard == "" && m_MonthOfExpiryInsuranceCard == "" && m_YearOfExpiryInsuranceCard == "")
                    {
                        DateOfExpireInsuranceCard = MasterDataBase.EMPTYDATE;
                    }
                    else
                    {
                        DateTime d = new DateTime(System.Convert.ToInt32(m_YearOfExpiryInsuranceCard), System.Convert.ToInt32(m_MonthOfExpiryInsuranceCard), System.Convert.ToInt32(m_DayOfExpiryInsuranceCard));
                        if (d <= DateTime.MinValue.ToUniversalTime() || d >= DateTime.MaxValue)
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                        DateOfExpireInsuranceCard = d;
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
        /// <summary>
        /// Padded to four digits, as YearOfBirth.
        /// </summary>
        public string YearOfExpiryInsuranceCard
        {
            get
            {
                if (m_YearOfExpiryInsuranceCard == "" || !int.TryParse(m_YearOfExpiryInsuranceCard, out int number))
                {
                    return m_YearOfExpiryInsuranceCard;
                }
                else
                {
                    return (String.Format("{0:d4}", number));
                }
            }
            set
            {
                // Same rebuild as the DayOfExpiryInsuranceCard setter with the new year text.
                m_YearOfExpiryInsuranceCard = value;
                try
                {
                    if (m_DayOfExpiryInsuranceCard == "" && m_MonthOfExpiryInsuranceCard == "" && m_YearOfExpiryInsuranceCard == "")
                    {
                        DateOfExpireInsuranceCard = MasterDataBase.EMPTYDATE;
                    }
                    else
                    {
                        DateTime d = new DateTime(System.Convert.ToInt32(m_YearOfExpiryInsuranceCard), System.Convert.ToInt32(m_MonthOfExpiryInsuranceCard), System.Convert.ToInt32(m_DayOfExpiryInsuranceCard));
                        if (d <= DateTime.MinValue.ToUniversalTime() || d >= DateTime.MaxValue)
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                        DateOfExpireInsuranceCard = d;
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
        /// <summary>
        /// "?" for no expiry date; otherwise the current culture's short date.
        /// </summary>
        public String DateOfExpiryICShortString
        {
            get
            {
                if (MasterDataBase.IsEmptyDate(m_DateOfExpireInsuranceCard))
                {
                    return ("?");
                }
                else
                {
                    return (m_DateOfExpireInsuranceCard.ToString("d", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat));
                }
            }
        }
        public String CareInsurance
        {
            get { return m_CareInsurance; }
            set
            {
                m_CareInsurance = value;
                NotifyPropertyChanged("CareInsurance");
            }
        }
        public String CareInsuranceId
        {
            get { return m_CareInsuranceId; }
            set
            {
                m_CareInsuranceId = value;
                NotifyPropertyChanged("CareInsuranceId");
            }
        }
        public String OtherInsurance
        {
            get { return m_OtherInsurance; }
            set
            {
                m_OtherInsurance = value;
                NotifyPropertyChanged("OtherInsurance");
            }
        }
        public String OtherInsuranceId
        {
            get { return m_OtherInsuranceId; }
            set
            {
                m_OtherInsuranceId = value;
                NotifyPropertyChanged("OtherInsuranceId");
            }
        }
        /// <summary>
        /// Unlike its neighbours, the setter raises no change notification.
        /// </summary>
        public int InsuredClassification
        {
            get { return m_InsuredClassification; }
            set { m_InsuredClassification = value; }
        }
        public String ExtendedInsuredClassification
        {
            get { return m_ExtendedInsuredClassification; }
            set
            {
                m_ExtendedInsuredClassification = value;
                NotifyPropertyChanged("ExtendedInsuredClassification");
            }
        }
        public UInt16 CareLevel
        {
            get { return m_CareLevel; }
            set
            {
                m_CareLevel = value;
                NotifyPropertyChanged("CareLevel");
            }
        }
        public int Gender
        {
            get { return m_Gender; }
            set
            {
                m_Gender = value;
                NotifyPropertyChanged("Gender");
            }
        }
        
        public String ExtendedInsuranceCardId
        {
            get { return m_ExtendedInsuranceCardId; }
            set
            {
                m_ExtendedInsuranceCardId = value;
                NotifyPropertyChanged("ExtendedInsuranceCardId");
            }
        }

        #endregion

        /// <summary>
        ///     Does further initialization of loaded, serialized PersonalData class.
        /// </summary>
        public override void InitializeMasterData(ref IVisuPressSettings defaultSettings)
        {
            // Settings are required; a null reference throws before any other state is touched.
            if (defaultSettings != null)
            {
                m_VisuPressSettings = defaultSettings;
            }
            else
            {
                throw (new Exception("Parameter settings is null. Should be reference to application settings!"));
            }

            // Throws if the base class property VisuPressSettings yields null even after the field
            // has been set.
            if (VisuPressSettings == null)
            {
                throw (new Exception("Settings class of the application does not implement IVisuPressSettings interface!"));
            }

            // Recreates the invalid list, so any earlier invalid marks are dropped without change
            // notifications.
            m_lstInvalidProperties = new System.Collections.Generic.List<String>();
            m_ColorInvalid = System.Windows.Media.Colors.Red;
            m_ColorValid = System.Windows.Media.Colors.Black;


            // Rebuilds the not-serialized text parts straight into the fields, with the same
            // mapping as the Birthday setter but without notifications.
            if (MasterDataBase.IsEmptyDate(m_Birthday))
            {
                m_DayOfBirth = "";
                m_MonthOfBirth = "";
                m_YearOfBirth = "";
            }
            else
            {
                m_DayOfBirth = m_Birthday.Day.ToString();
                m_MonthOfBirth = m_Birthday.Month.ToString();
                m_YearOfBirth = m_Birthday.Year.ToString();
            }

            // Same rebuild for the expiry date parts.
            if (MasterDataBase.IsEmptyDate(m_DateOfExpireInsuranceCard))
            {
                m_DayOfExpiryInsuranceCard = "";
                m_MonthOfExpiryInsuranceCard = "";
                m_YearOfExpiryInsuranceCard = "";
            }
            else
            {
                m_DayOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Day.ToString();
                m_MonthOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Month.ToString();
                m_YearOfExpiryInsuranceCard = m_DateOfExpireInsuranceCard.Year.ToString();

            }

            // Moves a plain remark into the list only when the list is missing. An existing empty
            // list is left as it is, and m_Remarks stays set.
            if (RemarkList == null)
            {
                RemarkList = new System.Collections.Generic.List<RemarkItem>();
                if (Remarks != null && Remarks.Length > 0)
                {
                    // The list is empty here, so the label is always "#1"; Remarks returns
                    // m_Remarks because the list has no items yet.
                    RemarkItem item = new RemarkItem("#" + (RemarkList.Count + 1).ToString(), Remarks);
                    // Stamped with the current UTC time, as the stored creation time of the plain
                    // remark is not known.
                    item.CreationDateTime = DateTime.UtcNow;
                    RemarkList.Add(item);
                }
            }

            // Try to load image file
            _ = InitMasterDataImageAsync();
        }

        /// <summary>
        /// Performs some corrections and preparations in order to ensure a continous run.
        /// </summary>
        /// <param name="newVersion">Version number of the application.</param>
        /// <returns></returns>
        public bool CorrectionCheck(double newVersion)
        {
            // Returns true when anything was changed, so the caller knows the record differs from
            // what was loaded.
            bool bCorrected = false;


            // -1 marks an unset choice; gender falls back to male, form of address and title to 0.
            if (m_Gender == -1)
            {
                m_Gender = (int)PatientGender.male;
                bCorrected = true;
            }
            if (m_FormOfAddress == -1)
            {
                m_FormOfAddress = 0;
                bCorrected = true;
            }
            if (m_Title == -1)
            {
                m_Title = 0;
                bCorrected = true;
            }
            // Set through the property, so this one raises a change notification.
            if (HealthInsuranceId == null)
            {
                HealthInsuranceId = "";
                bCorrected = true;
            }
            // Keeps the care level within 0 to 5.
            if (m_CareLevel > 5)
            {
                m_CareLevel = 0;
                bCorrected = true;
            }

            // Records from before version 1 get their care level reset as well.
            if (m_Version < 1)
            {
                m_CareLevel = 0;
                bCorrected = true;
            }

            #region test version 3
            // Runs only when the stored version is exactly 1 and the target is 3; it is checked
            // before the stored version is raised below.
            if (this.Version==1 && newVersion == 3)
            {
                if (RemarkList != null && RemarkList.Count > 0)
                {
                    // update the datetimeing...
                    for (int index = 0; index < RemarkList.Count; ++index)
                    {
                        // Only items of remark version 2 are replaced; null items and other
                        // versions stay untouched.
                        if(RemarkList[index] != null && RemarkList[index].Version==2)
                        {
                            RemarkItem newItem = new RemarkItem(RemarkList[index].Label, RemarkList[index].Text);
                            newItem.IsMarker = RemarkList[index].IsMarker;
                            newItem.SymbolText = RemarkList[index].SymbolText;
                            // Keeps the same tick values but marks them as UTC, so the clock time
                            // is reinterpreted, not shifted: 10:00 stays 10:00 and is now read as
                            // UTC.
                            newItem.CreationDateTime = new DateTime(RemarkList[index].CreationDateTime.Ticks, System.DateTimeKind.Utc);
                            newItem.LastChangedDateTime = new DateTime(RemarkList[index].LastChangedDateTime.Ticks, System.DateTimeKind.Utc);
                            RemarkList[index] = newItem;
                        }
                    }
                    // Set whenever the list has items, even if no item was replaced.
                    bCorrected = true;
                }
            }
            #endregion
            
            // The version is only ever raised: a stored 3 with newVersion 2 stays 3.
            if (newVersion > m_Version)
            {
                m_Version = newVersion;
            }

            return bCorrected;
        }

        public bool IsEditing
        {
            get { return m_bIsEditing; }
            set
            {
                // Both validity brushes depend on this flag, so they are refreshed along with it.
                m_bIsEditing = value;
                this.NotifyPropertyChanged("DateOfBirth_ValidityColor");
                this.NotifyPropertyChanged("DateOfExpiryInsuranceCard_ValidityColor");
                this.NotifyPropertyChanged("IsEditing");
            }
        }

        #region Master Data Picture Element

        /// <summary>
        /// First character of Name, "Bella" giving "B"; "?" when the name is null or empty.
        /// </summary>
        public string Initials
        {
            get
            {
                string returnValue = "";
                if (Name != null && Name != "")
                {
                    returnValue = Name.First().ToString();
                }
                else
                {
                    returnValue = "?";
                }

                return returnValue;
            }
        }

        public System.Windows.Media.ImageSource PatientImage
        {
            get { return m_PatientImage; }
            set
            {
                m_PatientImage = value;
                NotifyPropertyChanged("PatientImage");
            }
        }

        /// <summary>
        /// Unloads the masterdata image.
        /// </summary>
        public void UnloadPersonalImage()
        {
            // Clearing the picture raises PatientImage, so bound image views empty as well.
            this.PatientImage = null;
        }

        /// <summary>
        /// Sets the masterdata image to the cattle type associated default image.
        /// </summary>
        /// <returns>True if no individual image file is set and the default image was applied.</returns>
        public bool LoadDefaultMasterDataImage()
        {
            // Applies only when no individual picture is set or the reference starts with
            // "Assets"; otherwise it returns false and leaves PatientImage alone.
            if (MasterDataImageFile == null || MasterDataImageFile.StartsWith("Assets"))
            {
                string imgFileName = "";
                // Horse and Sheep have their own pictures; Cow and every other value use the
                // cattle pictures.
                switch (CattleType)
                {
                    case CattleType.Horse:
                        {
                            // Only the male and female genders pick a file; any other gender value
                            // leaves the name "" for the resource lookup.
                            switch (Gender)
                            {
                                case (int)PatientGender.male:
                                    {
                                        imgFileName = "StallionDefaultImage.png";
                                        break;
                                    }
                                case (int)PatientGender.female:
                                    {
                                        imgFileName = "MareDefaultImage.png";
                                        break;
                                    }
                            }
                        }
                        break;
                    case CattleType.Sheep:
                        {
                            switch (Gender)
                            {
                                case (int)PatientGender.male:
                                    {
                                        imgFileName = "RamDefaultImage.png";
                                        break;
                                    }
                                case (int)PatientGender.female:
                                    {
                                        imgFileName = "SheepDefaultImage.png";
                                        break;
                                    }
                            }
                        }
                        break;
                    case CattleType.Cow:
                    default:
                        {
                            switch (Gender)
                            {
                                case (int)PatientGender.male:
                                    {
                                        imgFileName = "BullDefaultImage.png";
                                        break;
                                    }
                                case (int)PatientGender.female:
                                    {
                                        imgFileName = "CowDefaultImage.png";
                                        break;
                                    }
                            }
                        }
                        break;
                }

                // Returns true once a default picture has been requested, whatever the lookup
                // yields.
                PatientImage = (System.Windows.Media.Imaging.BitmapImage)ImageUtil.GetImageSourceFromResource(imgFileName);
                return true;
            }

            return false;
        }



        /// <summary>
        /// Initializes the default masterdata image.
        /// </summary>
        /// <returns>True on success, false if loading the image failed.</returns>
        public async Task<bool> InitMasterDataImageAsync()
        {
            // Picks the picture in order: a default when no individual picture is set, then the
            // picture stored by the collection, then a gender-based default. InitializeMasterData
            // starts it without awaiting, so failures only show up in the log.
            try
            {
                // first priority -> set default image
                if (LoadDefaultMasterDataImage())
                {
                    return true;
                }

                // A null file name makes the loader ask the owning collection instead of the data
                // folder.
                System.Windows.Media.Imaging.BitmapImage img = await this.LoadPatientDataImageFileAsync(null);
                if (img != null)
                {
                    PatientImage = img;
                }
                else
                {
                    string defaultImageFile = "";
                    switch (Gender)
                    {
                        case (int)PatientGender.male:
                            {
                                // Same default mapping as LoadDefaultMasterDataImage, used when
                                // the collection returns no picture.
                                defaultImageFile = (CattleType == CattleType.Horse) ? "StallionDefaultImage.png" : (CattleType == CattleType.Sheep) ? "RamDefaultImage.png" : "BullDefaultImage.png";
                                break;
                            }
                        case (int)PatientGender.female:
                            {
                                defaultImageFile = (CattleType == CattleType.Horse) ? "MareDefaultImage.png" : (CattleType == CattleType.Sheep) ? "SheepDefaultImage.png" : "CowDefaultImage.png";
                                break;
                            }
                    }
                    PatientImage = (System.Windows.Media.Imaging.BitmapImage)ImageUtil.GetImageSourceFromResource(defaultImageFile);
                }
                // Reached without an exception, even when a gender other than male or female left
                // the file name empty.
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into a false result.
                Logger.LogException("InitMasterDataImageAsync(...) failed!", ex);
            }

            return false;
        }



        /// <summary>
        /// Without a file name, loads the picture the collection stores for this Id; with one,
        /// loads that file from the data folder if it exists. Returns null when there is no folder
        /// or file, or when loading fails.
        /// </summary>
        public async Task<System.Windows.Media.Imaging.BitmapImage> LoadPatientDataImageFileAsync(String dataImageFilename = null)
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage result = null;
                if (dataImageFilename == null)
                {
                    result = await this.LoadMasterDataImageAsync();
                }
                else
                {
                    String dataFolder = this.GetDataFolder();
                    if (dataFolder == null)
                    {
                        return null;
                    }

                    // The name is combined with the folder, so a plain file name is looked up
                    // inside the data folder.
                    String file = System.IO.Path.Combine(dataFolder, dataImageFilename);
                    if (System.IO.File.Exists(file))
                    {
                        result = (System.Windows.Media.Imaging.BitmapImage)ImageUtil.GetImageSourceFromLocalFile(file);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("LoadPatientDataImageFileAsync(...) failed!", ex);
            }

            return null;
        }

        /// <summary>
        /// Loads the stored image for the masterdata file from the collection.
        /// </summary>
        /// <returns></returns>
        protected override async Task<System.Windows.Media.Imaging.BitmapImage> LoadMasterDataImageAsync()
        {
            // Picks up the typed collection from the base class on first use; a base collection of
            // another type makes the cast throw, which is logged and gives null.
            try
            {
                if (MasterDataBaseCollection == null && base.MasterDataBaseCollection != null)
                {
                    MasterDataBaseCollection = (CattlePatientDataCollection)base.MasterDataBaseCollection;
                }
                if (MasterDataBaseCollection != null)
                {
                    // The collection looks up the picture by this record's Id.
                    return await this.MasterDataBaseCollection.LoadImageDataAsync(this.Id);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("LoadMasterDataImageAsync(...) failed!", ex);
            }

            return null;
        }

        /// <summary>
        /// Saves the new changed image for the masterdata file.
        /// </summary>
        /// <param name="imageFile"></param>
        /// <returns></returns>
        internal override async Task<bool> SaveMasterDataImageAsync(System.Windows.Media.Imaging.BitmapImage imageFile)
        {
            try
            {

                // Same lazy pick-up of the typed collection as in LoadMasterDataImageAsync.
                if (MasterDataBaseCollection == null && base.MasterDataBaseCollection != null)
                {
                    MasterDataBaseCollection = (CattlePatientDataCollection)base.MasterDataBaseCollection;
                }
                if (MasterDataBaseCollection != null)
                {
                    // Returns the collection's result; without a collection, or on an exception,
                    // the result is false.
                    return await this.MasterDataBaseCollection.SaveImageDataAsync(this.Id, imageFile);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveMasterDataImageAsync(...) failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Saves the new changed image for the masterdata file.
        /// </summary>
        /// <param name="imageFile"></param>
        /// <returns></returns>
        internal async Task<bool> SaveNewMasterDataImageAsync(System.Windows.Media.Imaging.BitmapImage imageFile)
        {
            try
            {
                // Passes the result of SaveMasterDataImageAsync through; an exception is logged
                // and gives false.
                return await this.SaveMasterDataImageAsync(imageFile);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveNewMasterDataImageAsync(...) failed!", ex);
            }

            return false;
        }



        #endregion

        #region MasterDataBase

        public override string MasterDataFullDisplayString
        {
            get
            {
                // Example: Name "Bella", owner family name F and no birth date give "Bella (F)
                // (?)". The brackets are always written, so an empty owner name gives "Bella ()
                // (?)".
                return this.Name + " (" + this.OwnerFamilyName + ") ("+ DateOfBirthShortString+")";
            }
        }

        public override string MasterDataShortDisplayString
        {
            get
            {
                // Name with the owner family name in brackets; the brackets are written even when
                // the family name is empty.
                return Name + " (" + OwnerFamilyName + ")";
            }
        }

        #endregion

        // Leap year issue (29.02. when no leap year is set)
        private bool CheckLeapYearIssue(int year, int month, int day)
        {
            // True only for 29 February in a non-leap year: (2023, 2, 29) gives true, (2024, 2,
            // 29) gives false.
            if ((DateTime.IsLeapYear(year) == false) && (month == 2) && (day == 29))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same lazy pick-up of the typed collection as the picture methods.
        /// </summary>
        internal async Task<bool> SaveMasterDataAsync()
        {
            if(MasterDataBaseCollection==null && base.MasterDataBaseCollection != null)
            {
                MasterDataBaseCollection = (CattlePatientDataCollection) base.MasterDataBaseCollection;
            }
            if (MasterDataBaseCollection != null)
            {
                // IsDirty is cleared only after the collection has saved; an exception from
                // SaveDataAsync propagates and leaves IsDirty unchanged.
                await this.MasterDataBaseCollection.SaveDataAsync(this);
                this.IsDirty = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Relies on the naming rule key + "_ValidityColor": the key "DateOfBirth" refreshes
        /// DateOfBirth_ValidityColor, so renaming a key or a brush property breaks the link.
        /// </summary>
        private void CheckValidity(string propName)
        {
            this.NotifyPropertyChanged(propName + "_ValidityColor");
            this.NotifyPropertyChanged("IsUserDataValid");
        }

        private bool IsInvalid(string propName)
        {
            // The list may be null after loading, so it is created on demand before the lookup.
            if (m_lstInvalidProperties == null)
            {
                m_lstInvalidProperties = new System.Collections.Generic.List<string>();
            }
            if (m_lstInvalidProperties.Contains(propName))
            {
                return true;
            }
            return false;
        }

        public void NotifyInvalid(string propName)
        {
            // Adds the key and notifies only when it is not yet marked, so the list never holds
            // duplicates.
            if (!IsInvalid(propName))
            {
                m_lstInvalidProperties.Add(propName);
                CheckValidity(propName);
            }
        }

        public void NotifyValid(string propName)
        {
            // Notifies only when the key was marked and has actually been removed.
            if (IsInvalid(propName))
            {
                if (m_lstInvalidProperties.Remove(propName))
                {
                    CheckValidity(propName);
                }
            }
        }

        private void ClearInvalidity()
        {
            if (m_lstInvalidProperties == null)
            {
                m_lstInvalidProperties = new System.Collections.Generic.List<String>();
            }
            // Works on a copy because NotifyValid removes entries from the live list; changing the
            // list while enumerating it would throw InvalidOperationException.
            foreach (String item in m_lstInvalidProperties.ToList())
            {
                NotifyValid(item);
            }
        }

        /// <summary>
        /// True while no date group is marked invalid; notified through CheckValidity whenever a
        /// mark is added or removed.
        /// </summary>
        public bool IsUserDataValid
        {
            get
            {
                if (m_lstInvalidProperties == null)
                {
                    m_lstInvalidProperties = new System.Collections.Generic.List<String>();
                }
                if (m_lstInvalidProperties.Count > 0)
                {
                    return false;
                }
                return true;
            }
        }

    }

}
