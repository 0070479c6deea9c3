/*
 * Defines the serializable base for master-data records: each record carries an Id, a version and
 * a tag list, tracks selection and unsaved changes through property-change notifications, and
 * works out its own data folder under the application's database folder. The required settings
 * object is passed to the constructor and kept for the record's lifetime; GeneralSettings and the
 * folder logic read through it. Image loading and saving go through the owning
 * MasterDataCollectionBase, keyed by Id, so they only work once MasterDataBaseCollection is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using VisuPress;
using VisuPress.Extensions;
using Logger = VisuPress.Logging.Logger;

namespace MasterDataComponents
{
    [DataContract]
    public abstract class MasterDataBase : IMasterData, INotifyPropertyChanged, IDirtyFlag
    {
        /// <summary>Indicates whether the object has changed or not</summary>
        private bool m_IsDirty;

        #region Member

        protected GeneralSettingsBase   m_GeneralSettings;
        protected IVisuPressSettings    m_VisuPressSettings;

        /// <summary>
        /// Has no setter here; it is filled by data-contract deserialization or changed through
        /// ResetVersion.
        /// </summary>
        [DataMember(Name = "Version")]
        protected double                m_Version;

        /// <summary>
        /// Read-only through Id; it is filled by deserialization under the contract name "Id".
        /// </summary>
        [DataMember(Name = "Id")]
        protected Guid                  m_guid;

        /// <summary>
        /// The sentinel date that IsEmptyDate compares against. DateTime.Equals compares ticks only
        /// and ignores Kind, so any DateTime with exactly these ticks counts as empty.
        /// </summary>
        protected static DateTime EMPTYDATE = DateTime.MinValue.ToUniversalTime() + TimeSpan.FromSeconds(1);

        private bool m_bIsSelected;

        [DataMember(Name = "TagList")]
        protected List<string> m_TagList;

        #endregion Member

        public abstract void InitializeMasterData(ref IVisuPressSettings defaultSettings);

        public abstract string MasterDataFullDisplayString { get; }

        public abstract string MasterDataShortDisplayString { get; }

        /// <summary>
        /// Gets whether the object is dirty (i.e. has changes since the last save or not)
        /// and sets it
        /// </summary>
        public bool IsDirty
        {
            get { return m_IsDirty; }
            set
            {
                m_IsDirty = value;
                NotifyPropertyChanged(nameof(IsDirty));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs only while at least one handler is subscribed, so with no listeners neither the
        /// event nor the dirty flag changes. The first other property change sets IsDirty to true
        /// before it raises its own event. That nested IsDirty notification passes through here,
        /// and the name check stops it from recursing. Subscribers therefore see "IsDirty" first
        /// and then the original property name.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                if (!m_IsDirty && propertyName != nameof(IsDirty))
                {
                    // Set dirty flag if not already set (but not when the flag itself is cleared).
                    IsDirty = true;
                }
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Properties

        // Properties
        // ********************************************************************

        internal virtual MasterDataCollectionBase MasterDataBaseCollection { get; set; }

        /// <summary>
        /// Reads through the stored settings on each access. It throws instead of returning null,
        /// and GetDataFolder relies on it.
        /// </summary>
        internal virtual GeneralSettingsBase GeneralSettings
        {
            get
            {
                if (this.VisuPressSettings != null)
                {
                    return VisuPressSettings.GeneralSettings;
                }
                else
                {
                    throw new Exception("Settings class of the application does not implement IVisuPressSettings interface!");
                }
            }
        }

        public virtual IVisuPressSettings VisuPressSettings
        {
            get
            {
                return this.m_VisuPressSettings;
            }
        }

        #endregion Properties

        #region Constructors

        // Constructors
        // ********************************************************************

        public MasterDataBase(ref IVisuPressSettings defaultSettings)
        {
            // VisuPressSettings
            if (defaultSettings != null)
            {
                this.m_VisuPressSettings = defaultSettings;
            }
            else
            {
                throw new Exception("Parameter settings is null. Should be reference to application settings!");
            }

            if (VisuPressSettings == null)
            {
                throw new Exception("Settings class of the application does not implement IVisuPressSettings interface!");
            }
        }

        #endregion Constructors


        #region Properties

        // Properties
        // ********************************************************************

        public virtual double Version
        {
            get { return m_Version; }
        }

        /// <summary>
        /// Returns the value it was given so that callers can assign and use it in one expression.
        /// It raises no notification and does not mark the record dirty.
        /// </summary>
        internal double ResetVersion(double newVersion)
        {
            m_Version = newVersion;
            return newVersion;
        }

        public virtual Guid Id
        {
            get { return m_guid; }
        }

        public string ShowId
        {
            get
            {
                // Guid.ToString() gives the hyphenated lowercase hex form, and this upper-cases it
                // for display.
                return m_guid.ToString().ToUpper();
            }
        }

        public static bool IsEmptyDate(DateTime dateToCheck)
        {
            if (dateToCheck.Equals(EMPTYDATE))
            {
                return true;
            }
            return false;
        }

        public virtual bool IsSelected
        {
            get
            {
                return m_bIsSelected;
            }

            set
            {
                // Raising SelectionBrush as well makes bound views read the brush again, because
                // that brush is computed from IsSelected.
                m_bIsSelected = value;
                NotifyPropertyChanged("IsSelected");
                NotifyPropertyChanged("SelectionBrush");
            }
        }

        public SolidColorBrush SelectionBrush
        {
            get 
            {
                if (IsSelected)
                {
                    // A new brush is created on every read.
                    return new SolidColorBrush(Colors.Black);
                }
                else
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
            }
        }


        public virtual string DataFolderName
        {
            // The folder name is the Id in Guid.ToString() form, so each record gets its own
            // subfolder.
            get { return Id.ToString(); }
        }

        /// <summary>
        /// Stores the main file name. The Data File Name is separated from the MasterDataBase file name
        /// </summary>
        public virtual string RecordFileToOpen { get; set; }


        protected virtual async Task<BitmapImage> LoadMasterDataImageAsync()
        {
            try
            {
                // With no owning collection there is nothing to load from, and the method returns
                // null. An exception is logged and also gives null.
                if (MasterDataBaseCollection != null)
                {
                    var masterDataImage = await MasterDataBaseCollection.LoadImageDataAsync(Id);
                    return masterDataImage;
                }
            }
            catch (Exception exception)
            {
                await Logger.LogExceptionAsync($"LoadMasterDataImageAsync(...) failed!", exception);
            }
            return null;
        }

        /// <summary>
        /// saves new UserImage to local database
        /// </summary>
        internal virtual async Task<bool> SaveMasterDataImageAsync(BitmapImage imageFile)
        {
            try
            {
                if (MasterDataBaseCollection != null)
                {
                    // This gives false when there is no owning collection or when the call throws,
                    // so callers cannot tell those cases from a failed save.
                    return await MasterDataBaseCollection.SaveImageDataAsync(Id, imageFile);
                }
            }
            catch (Exception exception)
            {
                await Logger.LogExceptionAsync($"SaveUserImage(...) failed!", exception);
            }
            return false;
        }

        public virtual string DataFolderPath
        {
            // Reading this property can create a directory on disk as a side effect; see
            // GetDataFolder.
            get { return GetDataFolder(); }
        }



        protected string GetDataFolder()
        {
            var sFolder = DataFolderName;
            var calcPath = this.GeneralSettings.GetVisuPressDatabaseFolder();
            // When the settings report no database folder, no path is built and no directory is
            // created.
            if (calcPath == null)
            {
                return null;
            }
            // For example, a database folder "D:\db" and Id 1b2c...-... give "D:\db\1b2c...-...".
            // The folder is created when it is missing, so callers can write into it right away.
            string folderPath = System.IO.Path.Combine(calcPath, sFolder);
            if (!System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.CreateDirectory(folderPath);
            }

            return folderPath;
        }

        public List<string> TagList
        {
            set
            {
                // Stores the caller's list reference as given and does not copy it. The
                // collection's tag refresh merges each item's list into its distinct tag set.
                this.m_TagList = value;
            }

            get
            {
                return this.m_TagList;
            }
        }

        #endregion Properties


    }
}
