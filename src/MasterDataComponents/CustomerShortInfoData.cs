/*
 * Wraps a customer's short record as master data, exposing its name, birthday, gender and account
 * number and deriving display strings and initials from it. Each constructor stores the record, an
 * identifier and an optional image, then calls InitializeMasterData, which picks the picture shown
 * as PatientImage: the supplied image when it has a stream source, otherwise a gender-specific
 * default resource. Property setters raise change notifications so bound views refresh.
 * LoadPatientDataImageFileAsync separately reads a picture file from the data folder on request.
 */
using Helpers;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using static MasterDataComponents.MasterDataBase;

namespace MasterDataComponents
{
    public class CustomerShortInfoData : MasterDataBase
    {
        private  CustomerShortInfo m_ShortInfo;
        private BitmapImage m_CustomerImage;
        /// <summary>
        /// Holds the picture actually displayed, while m_CustomerImage keeps the image handed to
        /// the constructor.
        /// </summary>
        private System.Windows.Media.ImageSource m_PatientImage;
        private string m_PersonalImageFile;

        public CustomerShortInfoData(ref VisuPress.IVisuPressSettings defaultSettings, CustomerShortInfoData other) : base(ref defaultSettings)
        {
            this.ShortInfo = other.ShortInfo;
            // Takes over the identifier directly instead of parsing it from ShortInfo.Id again.
            this.m_guid = other.m_guid;
            this.CustomerImage = other.CustomerImage;
            // PatientImage and MasterDataImageFile are not taken from the other instance;
            // PatientImage is chosen again here from the copied CustomerImage.
            this.InitializeMasterData(ref defaultSettings);
       }
 
        /// <summary>
        /// Declared with new, so it hides the base property; code holding a MasterDataBase
        /// reference still sees the base member.
        /// </summary>
        internal new HumanPatientDataCollection MasterDataBaseCollection { get; set; }
       
        public CustomerShortInfoData(ref VisuPress.IVisuPressSettings defaultSettings, CustomerShortInfo shortInfo, BitmapImage customerImage) : base(ref defaultSettings)
        {
            this.m_ShortInfo = shortInfo;
            // Guid(string) throws on a null or unparsable Id, so the record must carry a GUID
            // string.
            this.m_guid = new Guid(this.m_ShortInfo.Id);
            m_CustomerImage = customerImage;
            this.InitializeMasterData(ref defaultSettings);
        }

        public CustomerShortInfo ShortInfo { get => m_ShortInfo; protected set { m_ShortInfo = value; NotifyPropertyChanged(nameof(ShortInfo)); } }

        public BitmapImage CustomerImage
        {
            get
            {
                return m_CustomerImage;
            }
            set
            {
                m_CustomerImage = value;
                NotifyPropertyChanged(nameof(CustomerImage));
            }
        }

        /// <summary>
        /// For example "Anna Berg (3/7/1980)" under an en-US culture, or "Anna Berg (?)" when the
        /// birthday is empty.
        /// </summary>
        public override string MasterDataFullDisplayString { get { return (this.ShortInfo.GivenName + " " + this.ShortInfo.FamilyName + " (" + this.DateOfBirthShortString + ")"); } }

        public override string MasterDataShortDisplayString { get { return (this.ShortInfo.GivenName + " " + this.ShortInfo.FamilyName); } }

        public string DateOfBirthShortString
        {
            get
            {
                // The "d" short-date pattern follows the current culture, so the same birthday
                // renders differently per user locale.
                return (IsEmptyDate(this.ShortInfo.Birthday) ? "?" : this.ShortInfo.Birthday.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat));
            }
        }

        public System.Windows.Media.ImageSource PatientImage
        {
            get
            {
                return m_PatientImage;
            }
            set
            {
                m_PatientImage = value;
                NotifyPropertyChanged(nameof(PatientImage));
            }
        }

        public string MasterDataImageFile
        {
            get
            {
                return m_PersonalImageFile;
            }
            set
            {
                m_PersonalImageFile = value;
                NotifyPropertyChanged(nameof(MasterDataImageFile));
            }
        }

        public string Initials
        {
            get
            {
                // Takes the first character of each name, substituting "?" for a null or empty
                // one: "Anna" and "Berg" give "AB", a missing given name with "Berg" gives "?B".
                string sRet = "";
                if ((ShortInfo.GivenName != null) && ShortInfo.GivenName != "")
                {
                    sRet = ShortInfo.GivenName.First().ToString();
                }
                else
                {
                    sRet = "?";
                }
                if ((ShortInfo.FamilyName != null) && ShortInfo.FamilyName != "")
                {
                    sRet = sRet + ShortInfo.FamilyName.First();
                }
                else
                {
                    sRet = sRet + "?";
                }

                return sRet;
            }
        }

        public string AccountNumber
        {
            get
            {
                return ShortInfo.AccountNumber;
            }
        }

        public DateTime Birthday
        {
            get
            {
                return ShortInfo.Birthday;
            }
        }

        public string FamilyName
        {
            get
            {
                return ShortInfo.FamilyName;
            }
        }

        public string GivenName
        {
            get
            {
                return ShortInfo.GivenName;
            }
        }

        public int Gender
        {
            get
            {
                return (ShortInfo.Gender);
            }
        }

        #region INT

        /// <summary>
        /// Initialize the internal master data.
        /// </summary>
        /// <param name="defaultSettings">Default settings as provided by the environment (mandatory).</param>
        public override void InitializeMasterData(ref VisuPress.IVisuPressSettings defaultSettings)
        {
            // An image without a StreamSource is treated as absent, so the gender default is used
            // instead.
            if (this.CustomerImage != null && this.CustomerImage.StreamSource != null)
            {
                // The result is discarded; because LoadMasterDataImageAsync contains no await, it
                // runs to completion synchronously and catches its own exceptions, so PatientImage
                // is already set when the constructor returns.
                _ = this.LoadMasterDataImageAsync(this.CustomerImage);
            }
            else
            {
                _ = this.LoadMasterDataImageAsync(null);
            }
        }

        public async Task<bool> LoadMasterDataImageAsync(BitmapImage userImage)
        {
            try
            {
                if (userImage  != null)
                {
                    PatientImage = userImage;
                    return (true);
                }
                // Defaultbild
                string sDefaultImage = "";                

                // Gender is stored as an int and compared against EGenderType values; any other
                // value leaves the resource name empty before the lookup.
                switch (this.ShortInfo.Gender)
                {
                    case (int)EGenderType.Male:
                        sDefaultImage = "MaleDefaultImage.png";
                        break;
                    case (int)EGenderType.Female:
                        sDefaultImage = "FemaleDefaultImage.png";
                        break;
                    case (int)EGenderType.Other:
                        sDefaultImage = "OtherDefaultImage.png";
                        break;
                    default:
                        break;
                }

                // The cast requires the resource lookup to return a BitmapImage; a failed cast or
                // lookup is caught below and reported as false.
                this.PatientImage = (BitmapImage)ImageUtil.GetImageSourceFromResource(sDefaultImage, null);
                return (true);
            }
            catch (Exception ex)
            {
                Logger.LogException("LoadUserImage(...) failed!", ex);
            }

            // Reached only after an exception was logged; callers get false and PatientImage keeps
            // its previous value.
            return false;
        }

        public async Task<BitmapImage> LoadPatientDataImageFileAsync(string dataImageFilename = null)
        {
            try
            {
                BitmapImage userImage = null;
                if (dataImageFilename == null)
                {
                    userImage = await LoadMasterDataImageAsync();
                }
                else
                {
                    // A null data folder skips the file lookup, leaving the result null.
                    string dataPathFolder = GetDataFolder();
                    if (dataPathFolder != null)
                    {
                        string sUserImageFile = Path.Combine(dataPathFolder, dataImageFilename);
                        if (File.Exists(sUserImageFile))
                        {
                            // The file is read only when it exists, so a missing file yields null
                            // rather than an exception.
                            userImage = (BitmapImage)ImageUtil.GetImageSourceFromLocalFile(sUserImageFile);
                        }
                    }
                }

                // Null here means no folder, no file, or no image produced; callers must check
                // before use.
                return (userImage);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveUserImage(...) failed!", ex);
            }
            return (null);
        }
        #endregion
    }
}
