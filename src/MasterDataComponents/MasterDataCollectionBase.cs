using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using Helpers;
using VisuPress;
using VisuPress.Logging;
using VisuPress.Extensions;


namespace MasterDataComponents
{
    /// <summary>
    /// Base for collections of master data held in memory, plus zip import and export of their data
    /// folders below the database folder.
    /// </summary>
    public abstract class MasterDataCollectionBase : INotifyPropertyChanged
    {
        protected GeneralSettingsBase   m_GeneralSettings;
        protected IVisuPressSettings    m_VisuPressSettings;
        /// <summary>
        /// Static, so shared by every collection type in the process.
        /// </summary>
        protected static bool           is_initialized;

        /// <summary>
        /// Re loads the input MasterData from the Local Database!<br></br>
        /// <br></br>
        /// ATTENTION: Async definition required in C#, to be able to use the input parameter as an output parameter in lambda functions!!!
        /// </summary>
        /// <param name="dataToRecache">Reference to the input MasterData</param>
        /// <returns>true if reloading failed</returns>
        public abstract Task<bool> RecacheDataAsync(MasterDataBase dataToRecache);

        /// <summary>
        /// Removes the MasterData from the IN-MEMORY collection
        /// </summary>
        /// <param name="dataToDelete">Reference to the MasterData to remove</param>
        /// <returns>true if MasterData has been removed. Otherwise false if data does not exist or could not be removed yet</returns>
        public abstract Task<bool> DeleteCachedDataAsync(MasterDataBase dataToDelete);

        /// <summary>
        /// Removes the MasterData from the connected database
        /// </summary>
        /// <param name="dataToDelete">Reference to the MasterData to remove</param>
        /// <returns>true if MasterData has been removed. Otherwise false if data does not exist or could not be removed yet</returns>
        public abstract Task<bool> DeleteDataAsync(MasterDataBase dataToDelete);


        /// <summary>
        /// Deletes an image from the database
        /// </summary>
        public abstract Task<bool> DeleteImageDataAsync(System.Guid dataId);


        /// <summary>
        /// Saves the input MasterData to the connected database
        /// </summary>
        /// <param name="dataToSave">Reference to the input MasterData</param>
        public abstract Task<bool> SaveDataAsync(MasterDataBase dataToSave);


        /// <summary>
        /// Loads the MasterData from the database, specified by a foldername
        /// </summary>
        /// <param name="dataFoldername">Foldername to read MasterData from</param>
        /// <param name="includeToMasterDataCollection">Parameter to indicate, that MasterData should be included to the internal collection</param>
        /// <returns>null if loading was not successfull. Otherwise the provided MasterData</returns>
        public abstract Task<MasterDataBase> LoadDataAsync(string dataFoldername, bool includeToMasterDataCollection = false);


        /// <summary>
        /// Loads MasterData collection from the local database<br></br>
        /// <br></br>
        /// ATTENTION: When a different underlying collection type is used, we must override the Add functionality inside the DataBase-Class,
        /// otherwise this method would not work!
        /// </summary>
        /// <param name="percentLoadedCallback">Function, that will be called after each data import to provide progress information</param>
        /// <returns>
        /// true if loading was successfull, otherwise false</returns>
        public abstract Task<bool> LoadCollectionAsync(PercentProgressCallback percentLoadedCallback=null);

        public abstract Task<bool> SaveImageDataAsync(Guid dataId, BitmapImage imageFileToSave);

        public abstract Task<BitmapImage> LoadImageDataAsync(Guid dataId);

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Counts null entries too, since AddData does not reject null.
        /// </summary>
        public int Count
        {
            get
            {
                return this.m_MasterDataCollection.Count;
            }
        }



        public virtual GeneralSettingsBase GeneralSettings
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

        protected List<MasterDataBase> m_MasterDataCollection = new List<MasterDataBase>();

        /// <summary>
        /// Store all unique MasterData tags (for fast binding and access)
        /// </summary>
        private List<string> m_MasterDataTagList = new List<string>();


        public MasterDataCollectionBase(ref IVisuPressSettings defaultSettings)
        {
            ActiveDataId = Guid.Empty;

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

            // is_initialized is static, so this replacement runs only for the first instance
            // created in the process. Later instances keep the list from the field initializer.
            if (!is_initialized)
            {
                m_MasterDataCollection = new List<MasterDataBase>();
                is_initialized = true;
            }
        }


        #region Methods

        /// <summary>
        /// Re loads the MasterData from the Local Database!<br></br>
        /// </summary>
        /// <param name="dataId">ID of the MasterData to reload</param>
        /// <returns>true if reloading successful. Otherwise false, if data does not exist.</returns>
        public virtual async Task<bool> ReloadOriginalData(Guid dataId)
        {
            try
            {
                // Guid.Empty is never looked up and yields false.
                if (m_MasterDataCollection != null && dataId != Guid.Empty)
                {
                    for (int i = 0; i < m_MasterDataCollection.Count; i++)
                    {
                        if (m_MasterDataCollection[i].Id.CompareTo(dataId) == 0)
                        {
                            // Replaces the entry at the same index, so the order of the collection
                            // is kept.
                            MasterDataBase reloadedData = await LoadDataAsync(m_MasterDataCollection[i].DataFolderPath, true);
                            if (reloadedData == null)
                            {
                                return false;
                            }
                            m_MasterDataCollection[i] = reloadedData;
                            return true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                await Logger.LogExceptionAsync($"ReloadOriginalData({dataId.ToString()}) failed unexpected!", exception);
            }
            return false;
        }

        /// <summary>
        /// List allows duplicates, so adding the same instance twice stores it twice.
        /// </summary>
        public bool AddData(MasterDataBase masterDataToAdd)
        {
            m_MasterDataCollection.Add(masterDataToAdd);
            return m_MasterDataCollection.Contains(masterDataToAdd);
        }

        public bool RemoveData(MasterDataBase masterDataToDelete)
        {
            // Matched by Id, so the stored instance with that Id is removed even when a different
            // object is passed. An unknown Id returns false unless the list holds a null entry.
            var masterDataExisting = GetDataById(masterDataToDelete.Id);
            return m_MasterDataCollection.Remove(masterDataExisting);
        }

        public virtual void ClearAllData()
        {
            m_MasterDataCollection.Clear();
        }

        public List<Guid> GetDataIds()
        {
            var allMasterDataIds = new List<Guid>();
            foreach (var masterData in m_MasterDataCollection)
            {
                allMasterDataIds.Add(masterData.Id);
            }
            return allMasterDataIds;
        }

        public void DeselectAllData()
        {
            foreach(var masterData in m_MasterDataCollection)
            {
                masterData.IsSelected = false;
            }
        }

        public void SelectAllData()
        {
            foreach (var masterData in m_MasterDataCollection)
            {
                masterData.IsSelected = true;
            }
        }


        public Guid ActiveDataId { get; set; }

        /// <summary>
        /// Returns null for an empty list or no match; null entries are skipped. Break stops new
        /// iterations from starting once a match is found, but iterations already running may still
        /// finish.
        /// </summary>
        public MasterDataBase GetDataById(Guid dataId)
        {
            MasterDataBase masterData = null;

            Parallel.ForEach(
                m_MasterDataCollection,
                (it, state) =>
                {
                    if (it != null)
                    {
                        if (it.Id.CompareTo(dataId) == 0)
                        {
                            masterData = it;
                            state.Break();
                        }
                    }
                }
            );
            return masterData;
        }

        public async Task<bool> DeleteDataAsync(List<Guid> lstMasterDataToDelete, PercentProgressCallback percentProgressedCallback = null)
        {
            bool bResAll = true;

            if (lstMasterDataToDelete == null)
            {
                return false;
            }

            try
            {
                int perc = 0;
                int dataItemsToDeleteCount = lstMasterDataToDelete.Count;
                for (int i = 0; i < dataItemsToDeleteCount; i++)
                {
                    // A failed delete does not stop the loop; the overall result turns false and
                    // stays false. An exception aborts the remaining items and returns false.
                    bool bRes = await DeleteDataAsync(GetDataById(lstMasterDataToDelete[i]));
                    if (!bRes)
                    {
                        bResAll = bRes;
                    }
                    if (percentProgressedCallback != null)
                    {
                        // Progress is computed before the current item counts, so it never reaches
                        // 100. Four items report 25, 50 and 75, and zero is never reported because
                        // only rises are.
                        int percNew = (100 * i) / (dataItemsToDeleteCount);
                        if (percNew > perc)
                        {
                            await percentProgressedCallback(percNew);
                        }
                        perc = percNew;
                    }
                }
            }
            catch (Exception exception)
            {
                await Logger.LogExceptionAsync($"DeleteDataAsync(...) failed!", exception);
                return false;
            }
            return bResAll;
        }



        /// <summary>
        /// Returns false for a null or empty path and for any failure, which is logged. Files
        /// extracted before a failure are kept.
        /// </summary>
        public virtual async Task<bool> ImportCollectionAsync(string importFilepathName, PercentProgressCallback percentProgressedCallback = null)
        {
            try
            {
                if (importFilepathName == null)
                {
                    return false;
                }
                else if (importFilepathName == "")
                {
                    return false;
                }
                // Entries are extracted below the database folder, using each entry's full name as
                // the relative path.
                var controllerDataFolder = GeneralSettings.GetVisuPressDatabaseFolder();
                string extractPath = Path.GetFullPath(controllerDataFolder);

                if (!extractPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    // The trailing separator makes the containment check below reject siblings
                    // that share a prefix. With extractPath "C:\Data\", a path in "C:\Data2\" no
                    // longer passes.
                    extractPath += Path.DirectorySeparatorChar;
                }

                // Decompress the .zip file and overwrite existing files
                // For .NET Core you need to add a dependency to System.IO.Compression.ZipFile
                using (ZipArchive archive = ZipFile.OpenRead(importFilepathName))
                {
                    var actEntryIdx = 0;
                    var lastProgressed = 0;
                    var patientDataFoldersCount = archive.Entries.Count;
                    // A record export is recognised by any entry whose name ends with
                    // "VPExport_RecordData".
                    bool isRecordExport = archive.Entries.ToList().Exists(x=>x.Name.EndsWith("VPExport_RecordData"));
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // filter export meta data from import
                        if (!entry.Name.StartsWith("VPExport_"))
                        {
                            // GetFullPath resolves ".." segments, so the StartsWith check below
                            // sees the real target.
                            string destinationPath = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));
                            if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                            }

                            // be sure, that unpacked data files are extractet to directory only
                            if (destinationPath.StartsWith(extractPath, StringComparison.Ordinal))
                            {
                                // in case of a record export, existing MasterData meta and image files are not overwritten
                                bool isMasterDataMetaFile = File.Exists(destinationPath) && destinationPath.EndsWith(this.GeneralSettings.GetVisuPressMasterDataFilename());
                                // Both checks require the file to exist already, so a record
                                // export still writes meta and image files for records not present
                                // yet.
                                bool isMasterDataImageFile = File.Exists(destinationPath) && destinationPath.EndsWith(this.GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png");

                                if (isRecordExport && (isMasterDataMetaFile || isMasterDataImageFile))
                                {
                                    // Skipped entries do not advance actEntryIdx and report no
                                    // progress.
                                    continue;
                                }
                                // a folder entry (no file name) only needs its folder, created above
                                if (entry.Name != "")
                                {
                                    entry.ExtractToFile(destinationPath, overwrite: true);
                                }
                            }
                            if (percentProgressedCallback != null)
                            {
                                // The divisor counts every archive entry, including the skipped
                                // marker entries, so the reported value stays below 100.
                                int calcProgress = (100 * actEntryIdx) / (patientDataFoldersCount);
                                if (calcProgress > lastProgressed)
                                {
                                    await percentProgressedCallback(calcProgress);
                                }
                                lastProgressed = calcProgress;
                            }
                            actEntryIdx++;
                        }
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                await Logger.LogExceptionAsync($"ImportCollectionAsync(...) failed!", exception);
                return false;
            }
        }

        /// <summary>
        /// Exports all available MasterData to the platform-specific temporary folder
        /// </summary>
        /// <param name="percentProgressedCallback">Optional callback to follow up export progress</param>
        /// <returns>Path of the export file if the export was successfull; Otherwise null</returns>
        public async Task<string> ExportCollectionAsync(PercentProgressCallback percentProgressedCallback = null)
        {
            try
            {
                // Exports every record currently in memory.
                return await ExportDataAsync(GetDataIds(), percentProgressedCallback);
            }
            catch (Exception exception)
            {
                await Logger.LogExceptionAsync($"ExportCollectionAsync(...) failed!", exception);
            }
            return null;
        }



        public virtual async Task<string> ExportDataAsync(List<Guid> lstMasterDataToExport, PercentProgressCallback percentProgressedCallback = null)
        {
            // A null list yields null without creating a file.
            if (lstMasterDataToExport == null)
            {
                return null;
            }

            try
            {
                // get folders of protocol data
                List<string> patientDataFolders = new List<string>();
                foreach (var guid in lstMasterDataToExport)
                {
                    // An unknown Id makes GetDataById return null. The resulting exception is
                    // logged and null returned before any file is created.
                    patientDataFolders.Add(GetDataById(guid).DataFolderPath);
                }

                // save protocol data
                int lastProgressed = 0;


                int patientDataFoldersCount = patientDataFolders.Count;
                string tempDir = Path.GetTempPath();
                string exportFilepathName = Path.Combine(tempDir, CreateExportFilename());

                // OpenOrCreate with Update mode opens an existing file of the same name and adds
                // entries to it rather than replacing it.
                using (FileStream exportZipToOpen = new FileStream(exportFilepathName, FileMode.OpenOrCreate))
                {
                    using (ZipArchive archive = new ZipArchive(exportZipToOpen, ZipArchiveMode.Update))
                    {
                        // Marker entry whose "VPExport_" prefix makes ImportCollectionAsync skip
                        // it on import.
                        var exportMetaData = archive.CreateEntry("VPExport_MasterData");
                        using (StreamWriter writer = new StreamWriter(exportMetaData.Open()))
                        {
                            writer.WriteLine("This is a VisuPress MasterData Export");
                        }

                        for (int i = 0; i < patientDataFoldersCount; i++)
                        {
                            string pdataPath = patientDataFolders[i];
                            archive.CreateEntryFromAny(pdataPath, CompressionLevel.Optimal, "");
                            if (percentProgressedCallback != null)
                            {
                                // Same scheme as in DeleteDataAsync: computed before the folder
                                // counts, so 100 is never reported.
                                int calcProgress = (100 * i) / (patientDataFoldersCount);
                                if (calcProgress > lastProgressed)
                                {
                                    await percentProgressedCallback(calcProgress);
                                }
                                lastProgressed = calcProgress;
                            }
                        }
                    }
                }

                return exportFilepathName;
            }
            catch (Exception exception)
            {
                await Logger.LogExceptionAsync($"ExportDataAsync(...) failed!", exception);
            }
            return null;
        }

        public virtual string CreateExportFilename()
        {
            // Colons, dots and spaces are stripped or turned into underscores so the timestamp is
            // usable in a file name. Colons are not allowed in Windows file names.
            return $"VisuPress Export {DateTime.Now.AsTimestampString(false).Replace(":", "").Replace(".", "").Replace(" ", "_")}{GeneralSettings.GetVisuPressArchivDataFileExtension()}";
        }

        public void RefreshMasterDataTagList()
        {
            List<string> actualTagCollection = new List<string>();
            foreach (var item in m_MasterDataCollection)
            {
                if (item != null)
                {
                    // Each non-null item must have a non-null TagList, since AddRange throws
                    // ArgumentNullException otherwise.
                    actualTagCollection.AddRange(item.TagList);
                }
            }
            // Distinct is case-sensitive and keeps first-occurrence order. Assigning through the
            // property raises the change notification.
            MasterDataTagList = actualTagCollection.Distinct().ToList();
        }

        public List<string> MasterDataTagList
        {
            set
            {
                this.m_MasterDataTagList = value;
                NotifyPropertyChanged(nameof(MasterDataTagList));
            }

            get
            {
                return this.m_MasterDataTagList;
            }
        }

        #endregion Methods
    }
}
