/*
 * Keeps an in-memory cache of CattlePatientData records in step with a folder-per-record store
 * under the configured database folder, where each record's folder holds one serialized master
 * data file and optionally one PNG image. LoadCollectionAsync clears the cache and rebuilds it
 * from every top-level subfolder through LoadDataAsync, keeping only records whose CattleType
 * matches the current VisuPressMode. SaveDataAsync and the image methods write back to disk, and
 * ExportDataAsync zips selected record folders into the temp folder. LoadDataAsync runs
 * InitializeMasterData and a version CorrectionCheck on every record it reads and saves corrected
 * records at once, so reading can also write files. When a disk step fails during delete or
 * recache, the cache entry is restored, and MasterDataTagList grows as tagged records are saved or
 * loaded into the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Helpers;
using Talmevio.AppConstructionKit;
using VisuPress.Logging;
using VisuPress.Serializing;

namespace MasterDataComponents
{
    /// <summary>
    /// The methods here change the cached list only through AddData, RemoveData and ClearAllData,
    /// and look up records with GetDataById.
    /// </summary>
    public class CattlePatientDataCollection : MasterDataCollectionBase
    {
        /// <summary>
        /// Each read builds a new ObservableCollection from the cached items that are
        /// CattlePatientData. Adding to or removing from the returned collection does not change
        /// the cache, and bindings must read the property again to see later changes.
        /// </summary>
        public ObservableCollection<CattlePatientData> Collection
        {
            get { return new  ObservableCollection<CattlePatientData>(m_MasterDataCollection.OfType<CattlePatientData>()); }
        }

        /// <summary>
        /// The settings reference is handed on to the base class, and the methods here later pass
        /// m_VisuPressSettings by ref into InitializeMasterData of each record they load.
        /// </summary>
        public CattlePatientDataCollection(ref VisuPress.IVisuPressSettings defaultSettings)
        : base(ref defaultSettings)
        {

        }

        /// <summary>
        /// Builds an account number from the prefix, the separator, today's date as yyyy-MM-dd, the
        /// separator again and a three-digit counter. It returns the first candidate that no cached
        /// record already uses.
        /// </summary>
        public string GenerateAccountNumber(string prefix = "AN", string seperator = "-")
        {
            // Here we generate an random entry
            string tmpResult = string.Empty;
            // The date comes from the local clock, so numbers made on different days never compare
            // equal even when they share a counter.
            string tmpDate = DateTime.Now.ToString("yyyy-MM-dd");
            try
            {
                // we need to check till we find an non existing entry ... becouse it will be a  DB write
                for (int i = 0; i < 999; i++)
                {
                    // Counter i runs from 0 to 998 and is padded to three digits, so with the
                    // default arguments the candidates are AN-<date>-000, AN-<date>-001 and so on.
                    // Only the cache is searched, not the folders on disk.
                    string tmpString = string.Format("{0:000}", i);
                    // example  AN-2021-01-29-001
                    string tmpResultToTestExists = string.Format("{0}{3}{1}{3}{2}", prefix, tmpDate, tmpString, seperator);
                    // Every cached item is cast to CattlePatientData. An item of another type
                    // makes the cast throw, the catch logs it, and an empty string is returned.
                    // Each candidate scans the whole cache.
                    if(! m_MasterDataCollection.Exists(it => String.Equals(((CattlePatientData)it).AccountNumber, tmpResultToTestExists)))
                    {
                        tmpResult = tmpResultToTestExists;
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                 VisuPress.Logging.Logger.LogException("GenerateAccountNumber(...) failed!", ex);
            }
            // An empty string means either that all 999 counters for today are taken or that the
            // search threw, and callers have to treat it as no number.
            return tmpResult;
        }

        /// <summary>
        /// Replaces a cached record with a fresh copy read from its folder. The old object is
        /// dropped from the cache only, the folder is read again with includeToMasterDataCollection
        /// true, and the new object is added in its place.
        /// </summary>
        public async override Task<bool> RecacheDataAsync(MasterDataBase dataToRecache)
        {
            if(dataToRecache == null)
            {
                return false;
            }
            try
            {
                // The path is taken from the old object before any change, so the same folder is
                // read back even though the object leaves the cache.
                string tmpDataFolderName = dataToRecache.DataFolderPath;
                // DeleteCachedDataAsync touches no files. If it reports false, the method falls
                // through to the final return false and the old object stays as it was.
                if (await DeleteCachedDataAsync(dataToRecache))
                {
                    // Reading with true merges the record's tags into MasterDataTagList and sets
                    // its back-reference, but does not add it to the cache, which is why AddData
                    // follows.
                    MasterDataBase tmpNewCachedMasterDataBase = await LoadDataAsync(tmpDataFolderName, true);
                    if(tmpNewCachedMasterDataBase == null)
                    {
                        await VisuPress.Logging.Logger.LogErrorAsync("RecacheDataAsync() failed! Reading : " + tmpDataFolderName + "failed!");
                        // On a failed read the old object goes back into the cache, so the record
                        // does not vanish from the list just because its file could not be read
                        // again.
                        AddData(dataToRecache);
                        return false;
                    }
                    AddData((CattlePatientData)tmpNewCachedMasterDataBase);
                    // LoadDataAsync has already run InitializeMasterData and CorrectionCheck on
                    // this object. They run here a second time on the cached instance, and a
                    // correction found now is saved right away.
                    tmpNewCachedMasterDataBase.InitializeMasterData(ref m_VisuPressSettings);
                    if (((CattlePatientData)tmpNewCachedMasterDataBase).CorrectionCheck(MasterDataComponents.Properties.Settings.Default.MasterDataVersion))
                    {
                        await VisuPress.Logging.Logger.LogDebugAsync("MasterData was corrected and will be saved with new version!");
                        if (!await SaveDataAsync(tmpNewCachedMasterDataBase))
                        {
                            VisuPress.Logging.Logger.LogError("Corrected MasterData could not be saved with new version!");
                            // A failed save of the correction makes the method return false, even
                            // though the new object is already in the cache.
                            return false;
                        }
                    }
                    return true;
                }
            }
            catch(Exception ex)
            {
                VisuPress.Logging.Logger.LogException("RecacheDataAsync(...) failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Removes a record from the in-memory cache only and leaves its folder on disk. The work
        /// runs on a thread-pool thread through Task.Run.
        /// </summary>
        public async override Task<bool> DeleteCachedDataAsync(MasterDataBase dataToDelete)
        {
            try
            {
                return await Task.Run(() =>
                {
                    CattlePatientData tmpCachedMasterData = dataToDelete as CattlePatientData;
                    // When RemoveData reports false, the snapshot from Collection decides the
                    // result. A record that is not there counts as already removed and yields
                    // true, and one that is still there yields false.
                    if (!RemoveData(tmpCachedMasterData))
                    {
                        if (Collection.Contains(tmpCachedMasterData))
                        {
                            // couldn't remove it!
                            return false;
                        }
                    }
                    return true;
                });
            }
            catch(Exception ex)
            {
                VisuPress.Logging.Logger.LogException("DeleteCachedDataAsync(...) failed!", ex);
                return false;
            }
        }

        /// <summary>
        /// Removes a record from the cache and then deletes its folder under the database folder.
        /// The record is put back into the cache when the folder survives, so cache and disk agree
        /// after a failure.
        /// </summary>
        public async override Task<bool> DeleteDataAsync(MasterDataBase dataToDelete)
        {
            try
            {
                return await Task.Run(() =>
                {
                    CattlePatientData tmpCachedMasterData = dataToDelete as CattlePatientData;
                    string tmpMasterDataCollectionFolder = tmpCachedMasterData.DataFolderName;
                    // The folder path is rebuilt from the configured database folder plus
                    // DataFolderName, the same rule SaveDataAsync uses to create it.
                    string tmpMasterDataCollectionFolderPath = Path.Combine(GeneralSettings.GetVisuPressDatabaseFolder(), tmpMasterDataCollectionFolder);
                    // The cache entry goes first. As in DeleteCachedDataAsync, a record already
                    // missing from the cache is treated as removed.
                    if(!RemoveData(tmpCachedMasterData))
                    {
                        if(Collection.Contains(tmpCachedMasterData))
                        {
                            // couldn't remove it!
                            return false;
                        }
                    }
                    // Delete files and folder
                    if(Directory.Exists(tmpMasterDataCollectionFolderPath))
                    {
                        DirectoryInfo tmpMasterDataCollectionFolderInfo = new DirectoryInfo(tmpMasterDataCollectionFolderPath);
                        // Only files directly in the folder are deleted. DirectoryInfo.Delete()
                        // without the recursive flag throws IOException when a subfolder remains,
                        // and that exception ends in the catch below.
                        foreach(FileInfo oFile in tmpMasterDataCollectionFolderInfo.GetFiles())
                        {
                            oFile.Delete();
                        }
                        tmpMasterDataCollectionFolderInfo.Delete();
                    }
                    // A second existence check covers a folder that stayed in place without an
                    // exception. In that case the record is added back and false is returned.
                    if (Directory.Exists(tmpMasterDataCollectionFolderPath))
                    {
                        AddData(tmpCachedMasterData);
                        return false;
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the Task.Run lambda reach this catch through the await.
                VisuPress.Logging.Logger.LogException("DeleteData(...) failed!", ex);
                // the folder could not be deleted: keep its data, as above
                if (dataToDelete is CattlePatientData && GetDataById(dataToDelete.Id) == null)
                {
                    AddData(dataToDelete);
                }
                return false;
            }
        }

        /// <summary>
        /// Writes one record to the master data file inside its folder under the database folder,
        /// creating the folder on first save. On success it marks the record as belonging to this
        /// collection and no longer dirty.
        /// </summary>
        public async override Task<bool> SaveDataAsync(MasterDataBase dataToSave)
        {
            bool tmpResult = false;
            try
            {
                CattlePatientData tmpDataToSave = dataToSave as CattlePatientData;
                string tmpMasterDataCollectionFolder = tmpDataToSave.DataFolderName;
                string tmpMasterDataCollectionFolderPath = Path.Combine(GeneralSettings.GetVisuPressDatabaseFolder(), tmpMasterDataCollectionFolder);

                // Creating the folder here lets the first save of a fresh record succeed without
                // any other setup.
                if (!Directory.Exists(tmpMasterDataCollectionFolderPath))
                {
                    Directory.CreateDirectory(tmpMasterDataCollectionFolderPath);
                }
                string tmpMasterDataFileName = GeneralSettings.GetVisuPressMasterDataFilename();
                string tmpMasterDataFilePath = Path.Combine(tmpMasterDataCollectionFolderPath, tmpMasterDataFileName);
                // The serializer result decides everything that follows. On false, the tags are
                // not merged and IsDirty stays as it was, so the record still shows unsaved
                // changes.
                tmpResult = await CustomSerializer.SaveToFile(tmpDataToSave, tmpMasterDataFilePath, false, false, true);
                if (tmpResult)
                {
                    // insert in master TagList, if not exists
                    if (tmpDataToSave.TagList != null)
                        foreach (string oTag in tmpDataToSave.TagList)
                        {
                            // Tags are merged one by one with a Contains check, so this method
                            // adds no duplicate to MasterDataTagList. Tags a record has dropped
                            // are not removed from it here.
                            if (!MasterDataTagList.Contains(oTag))
                                MasterDataTagList.Add(oTag);
                        }
                    // The back-reference is set on every successful save, including saves of
                    // records that have not been added to the cache.
                    tmpDataToSave.MasterDataBaseCollection = this;
                    tmpDataToSave.IsDirty = false;
                }
                return tmpResult;
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("SaveData(...) failed!", ex);
                return false;
            }
        }

        /// <summary>
        /// Reads one record from a folder given as a full path and returns it. It returns null when
        /// the path is empty, the folder or its master data file is missing, or reading throws. The
        /// record is not added to the cache here; callers decide that.
        /// </summary>
        public async override Task<MasterDataBase> LoadDataAsync(string dataFoldername, bool includeToMasterDataCollection = false)
        {
            try
            {
                if ((dataFoldername == null) || (dataFoldername.Equals(string.Empty)))
                {
                    return null;
                }

                if (!Directory.Exists(dataFoldername))
                {
                    return null;
                }

                CattlePatientData tmpMasterData;
                string tmpMasterDataFilename = GeneralSettings.GetVisuPressMasterDataFilename();
                // A null or empty configured file name is rejected before it can be combined with
                // the folder path.
                if ((tmpMasterDataFilename == null) || (tmpMasterDataFilename.Equals(string.Empty)))
                {
                    return null;
                }
                string tmpMasterDataFilepath = Path.Combine(dataFoldername, tmpMasterDataFilename);
                if (!File.Exists(tmpMasterDataFilepath))
                {
                    return null;
                }
                tmpMasterData = await CustomSerializer.LoadFromFile<CattlePatientData>(tmpMasterDataFilepath, false, false, true);
                if (tmpMasterData != null)
                {
                    // InitializeMasterData gets the shared settings by ref before CorrectionCheck
                    // compares the record against MasterDataVersion from the application settings.
                    // A true result means the object was changed, and it is written back at once.
                    tmpMasterData.InitializeMasterData(ref m_VisuPressSettings);
                    if (tmpMasterData.CorrectionCheck(MasterDataComponents.Properties.Settings.Default.MasterDataVersion))
                    {
                        await VisuPress.Logging.Logger.LogDebugAsync("MasterData was corrected and will be saved with new version!");
                        // Because SaveDataAsync merges tags and sets the back-reference and
                        // IsDirty on success, a corrected record leaves this method in that state
                        // even when includeToMasterDataCollection is false. A failed save is only
                        // logged, and the corrected object is still returned.
                        if (!await SaveDataAsync(tmpMasterData))
                        {
                            VisuPress.Logging.Logger.LogError("Corrected MasterData could not be saved with new version!");
                        }
                    }
                    // With true, the record is prepared for the cache the same way SaveDataAsync
                    // does after a write, but AddData is still left to the caller.
                    if (includeToMasterDataCollection)
                    {
                        // insert in master TagList, if not exists
                        if (tmpMasterData.TagList != null)
                            foreach (string oTag in tmpMasterData.TagList)
                            {
                                if (!MasterDataTagList.Contains(oTag))
                                    MasterDataTagList.Add(oTag);
                            }
                        tmpMasterData.MasterDataBaseCollection = this;
                        tmpMasterData.IsDirty = false;
                    }
                }
                return tmpMasterData;
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("LoadData(...) failed!", ex);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the cache from disk. Every top-level subfolder of the database folder is read
        /// with LoadDataAsync, and each record is kept only when its CattleType matches the current
        /// VisuPressMode.
        /// </summary>
        public async override Task<bool> LoadCollectionAsync(VisuPress.PercentProgressCallback percentLoadedCallback = null)
        {
            try
            {
                // clear all data in the current collection
                ClearAllData();

                // Load all the master data needed ...
                // Therfore we need to read from database file folder ...
                string tmpMasterDataBaseFilepath = GeneralSettings.GetVisuPressDatabaseFolder();
                List<string> tmpFolderStrings = Helpers.FileAndFolderHelper.GetDirectories(tmpMasterDataBaseFilepath, "*", SearchOption.TopDirectoryOnly);
                int progressed = 0;
                // With no subfolders the loop never runs, so the percent division by foldersCount
                // is never reached.
                int foldersCount = tmpFolderStrings.Count;
                for (int i = 0; i < foldersCount; i++)
                {
                    string tmpMasterDataFolder = tmpFolderStrings[i];
                    // Reading with false skips the tag merge, so MasterDataTagList only gains tags
                    // here through the saves made for corrected records.
                    MasterDataBase tmpLoadedMasterData = await LoadDataAsync(tmpMasterDataFolder, false);
                    if (tmpLoadedMasterData == null)
                    {
                        // A folder that cannot be read is logged and skipped, and the method still
                        // returns true at the end. True therefore means the scan finished, not
                        // that every folder loaded.
                        await VisuPress.Logging.Logger.LogErrorAsync("LoadCollection() failed! Reading : " + tmpMasterDataFolder + " failed! Try to continue ...");
                    }
                    else
                    {
                        // The mode picks one animal type. CattleUngulaH_Measuring keeps horses,
                        // CattleUngulaS_Measuring keeps sheep, and CattleUngulaC_Measuring and
                        // every other mode keep cows. Records of other types stay on disk but are
                        // left out of the cache.
                        switch (VisuPressSettings.VisuPressMode)
                        {
                            case "CattleUngulaH_Measuring":
                                {
                                    if (((CattlePatientData)tmpLoadedMasterData).CattleType == CattleType.Horse)
                                    {
                                        tmpLoadedMasterData.MasterDataBaseCollection = this;
                                        tmpLoadedMasterData.IsDirty = false;
                                        AddData((CattlePatientData)tmpLoadedMasterData);
                                        if (percentLoadedCallback != null)
                                        {
                                            // Progress counts scanned folders, not kept records,
                                            // and uses integer division: with 3 folders the values
                                            // are 33, 66 and 100. It is reported only when it
                                            // rises and only after a kept record, so a run where
                                            // just the last folder matches reports 100 once.
                                            int perccurrent = (100 * (i + 1)) / foldersCount;
                                            if (perccurrent > progressed)
                                                await percentLoadedCallback(perccurrent);
                                            progressed = perccurrent;
                                        }
                                    }
                                    break;
                                }
                            case "CattleUngulaS_Measuring":
                                {
                                    if (((CattlePatientData)tmpLoadedMasterData).CattleType == CattleType.Sheep)
                                    {
                                        tmpLoadedMasterData.MasterDataBaseCollection = this;
                                        tmpLoadedMasterData.IsDirty = false;
                                        AddData((CattlePatientData)tmpLoadedMasterData);
                                        if (percentLoadedCallback != null)
                                        {
                                            int perccurrent = (100 * (i + 1)) / foldersCount;
                                            if (perccurrent > progressed)
                                                await percentLoadedCallback(perccurrent);
                                            progressed = perccurrent;
                                        }
                                    }
                                    break;
                                }
                            case "CattleUngulaC_Measuring":
                                {
                                    if (((CattlePatientData)tmpLoadedMasterData).CattleType == CattleType.Cow)
                                    {
                                        tmpLoadedMasterData.MasterDataBaseCollection = this;
                                        tmpLoadedMasterData.IsDirty = false;
                                        AddData((CattlePatientData)tmpLoadedMasterData);
                                        if (percentLoadedCallback != null)
                                        {
                                            int perccurrent = (100 * (i + 1)) / foldersCount;
                                            if (perccurrent > progressed)
                                                await percentLoadedCallback(perccurrent);
                                            progressed = perccurrent;
                                        }
                                    }
                                    break;
                                }
                            // The default branch is the same as CattleUngulaC_Measuring, so an
                            // unknown or empty mode loads cows.
                            default:
                                {
                                    if (((CattlePatientData)tmpLoadedMasterData).CattleType == CattleType.Cow)
                                    {
                                        tmpLoadedMasterData.MasterDataBaseCollection = this;
                                        tmpLoadedMasterData.IsDirty = false;
                                        AddData((CattlePatientData)tmpLoadedMasterData);
                                        if (percentLoadedCallback != null)
                                        {
                                            int perccurrent = (100 * (i + 1)) / foldersCount;
                                            if (perccurrent > progressed)
                                                await percentLoadedCallback(perccurrent);
                                            progressed = perccurrent;
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("LoadCollection(...) failed!", ex);
                return false;
            }
        }

        /// <summary>
        /// Stores an image for a cached record as a single-frame PNG in the record's folder, then
        /// saves the record so it names the image file.
        /// </summary>
        public async override Task<bool> SaveImageDataAsync(Guid dataId, BitmapImage imageFileToSave)
        {
            try
            {
                // The cast throws for a cached item of another type; like any other exception
                // here, it is logged and the method returns false.
                CattlePatientData tmpDataToSave = (CattlePatientData)GetDataById(dataId);
                if (tmpDataToSave == null)
                {
                    return false;
                }
                // save the image
                string tmpMasterDataImageFilename = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png";
                // The file name is the configured image name plus .png, the same rule
                // LoadImageDataAsync and DeleteImageDataAsync use to find the file.
                string tmpMasterDataCollectionFolderPath = tmpDataToSave.DataFolderPath;
                if (tmpMasterDataCollectionFolderPath == null)
                {
                    return false;
                }
                else
                {
                    // The image are always saved in PngFormat.
                    BitmapEncoder tmpEncoder = new PngBitmapEncoder();
                    tmpEncoder.Frames.Add(BitmapFrame.Create(imageFileToSave));

                    // Save the image to the FileStream.
                    using (System.IO.FileStream tmpImageStream = new System.IO.FileStream(Path.Combine(tmpMasterDataCollectionFolderPath, tmpMasterDataImageFilename), System.IO.FileMode.Create))
                    {
                        // FileMode.Create overwrites an image saved earlier for the same record,
                        // so each record has at most one image file under this name.
                        tmpEncoder.Save(tmpImageStream);
                    }
                    // Only the file name is stored on the record, and the folder is found again
                    // through DataFolderPath. The method returns the result of the record save,
                    // and the image written to disk stays there even when that save fails.
                    tmpDataToSave.MasterDataImageFile = tmpMasterDataImageFilename;
                    return await SaveDataAsync(tmpDataToSave);

                }
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("SaveImageDataAsync(...) failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns the record's PNG image, or null when the record, its folder path or the file is
        /// missing, or when loading throws.
        /// </summary>
        public async override Task<BitmapImage> LoadImageDataAsync(Guid dataId)
        {
            try
            {
                CattlePatientData tmpDataToLoad = (CattlePatientData)GetDataById(dataId);
                if (tmpDataToLoad == null)
                {
                    return null;
                }

                string tmpMasterDataImageFilename = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png";
                string tmpMasterDataCollectionFolderPath = tmpDataToLoad.DataFolderPath;
                if (tmpMasterDataCollectionFolderPath == null)
                {
                    return null;
                }
                else
                {
                    string tmpImageFilepath = Path.Combine(tmpMasterDataCollectionFolderPath, tmpMasterDataImageFilename);
                    if (File.Exists(tmpImageFilepath))
                    {
                        // The helper result is cast to BitmapImage; any other ImageSource type
                        // would throw and end in the catch, giving null.
                        return (BitmapImage)Helpers.ImageUtil.GetImageSourceFromLocalFile(tmpImageFilepath);
                    } 
                }
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("LoadImageDataAsync(...) failed!", ex);
            }
            return null;
        }

        /// <summary>
        /// Deletes a record's PNG image, resets the record to its default image and saves the
        /// record.
        /// </summary>
        public async override Task<bool> DeleteImageDataAsync(Guid dataId)
        {
            bool tmpResult = false;
            try
            {
                CattlePatientData tmpDataToDeleteImage = (CattlePatientData)GetDataById(dataId);
                if (tmpDataToDeleteImage == null)
                {
                    return false;
                }
                string tmpMasterDataImageFilename = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png";
                string tmpMasterDataCollectionFolderPath = tmpDataToDeleteImage.DataFolderPath;
                if (tmpMasterDataCollectionFolderPath == null)
                {
                    return false;
                }
                else
                {
                    string tmpImageFilepath = Path.Combine(tmpMasterDataCollectionFolderPath, tmpMasterDataImageFilename);
                    if (File.Exists(tmpImageFilepath))
                        File.Delete(tmpImageFilepath);
                    // This check also passes when there never was an image file, so a record
                    // without an image is still reset and saved. If the file is still present
                    // after Delete, the record is left unchanged and false is returned.
                    if(!File.Exists(tmpImageFilepath))
                    {
                        tmpDataToDeleteImage.MasterDataImageFile = null;
                        tmpDataToDeleteImage.LoadDefaultMasterDataImage();
                        // The return value is that of this save, and MasterDataImageFile is
                        // already null in memory even if the save fails.
                        tmpResult = await SaveDataAsync(tmpDataToDeleteImage);
                    }
                }
                return tmpResult;
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("DeleteImageDataAsync(...) failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Packs the folders of the selected records into one zip file in the user's temp folder
        /// and returns its full path. It returns null when the list is null or any step throws.
        /// </summary>
        public async override Task<string> ExportDataAsync(List<Guid> lstMasterDataToExport, VisuPress.PercentProgressCallback percentProgressedCallback = null)
        {
            if(lstMasterDataToExport == null)
            {
                return null;
            }
            try
            {
                List<string> tmpSelectedPatientDataFolders = new List<string>();
                foreach(Guid childId in lstMasterDataToExport)
                {
                    // Each id is resolved through the cache. If GetDataById yields null for an id,
                    // reading DataFolderPath throws and the method returns null before any file is
                    // opened.
                    tmpSelectedPatientDataFolders.Add(GetDataById(childId).DataFolderPath);
                }
                int progressed = 0;
                int foldersCount = tmpSelectedPatientDataFolders.Count;

                string tmpTempPath = Path.GetTempPath();
                // The zip is placed directly in Path.GetTempPath() under the name from
                // CreateExportFilename.
                string tmpExportFilename = CreateExportFilename();
                string tmpExportFilepathName = Path.Combine(tmpTempPath, tmpExportFilename);
                // FileMode.OpenOrCreate with ZipArchiveMode.Update opens an existing file of the
                // same name as an archive and adds to it, instead of starting empty.
                using (var exportZipToOpen = new FileStream(tmpExportFilepathName, FileMode.OpenOrCreate))
                {
                    // The archive is disposed before the stream, which writes the zip's central
                    // directory. The path is returned only after both using blocks close, so the
                    // file is complete when the caller gets it.
                    using (var archive = new System.IO.Compression.ZipArchive(exportZipToOpen, System.IO.Compression.ZipArchiveMode.Update))
                    {
                        for (int i = 0; i < foldersCount; i++)
                        {
                            string tmpPatientDataFolder = tmpSelectedPatientDataFolders[i];
                            // Each folder is read again from disk to check its CattleType, using
                            // the same mode filter as LoadCollectionAsync. This read can also save
                            // a corrected record.
                            MasterDataBase tmpExportData = await LoadDataAsync(tmpPatientDataFolder, false);
                            if (tmpExportData == null)
                            {
                                await VisuPress.Logging.Logger.LogErrorAsync("LoadCollection() failed! Reading : " + tmpPatientDataFolder + "failed! Try to continue ...");
                            }
                            else
                            {
                                switch (VisuPressSettings.VisuPressMode)
                                {
                                    case "CattleUngulaH_Measuring":
                                        {
                                            if (((CattlePatientData)tmpExportData).CattleType == CattleType.Horse)
                                            {
                                                // Matching folders are added to the archive through
                                                // CreateEntryFromAny; non-matching records are
                                                // skipped without a log entry.
                                                archive.CreateEntryFromAny(tmpPatientDataFolder, System.IO.Compression.CompressionLevel.Optimal, "");
                                                if (percentProgressedCallback != null)
                                                {
                                                    // This percent uses i rather than i + 1, so it
                                                    // trails the work. With 4 folders it is 0, 25, 50
                                                    // and 75; the 0 is not reported because it does not
                                                    // rise above progressed, and 100 is not sent.
                                                    int perccurrent = (100 * i) / foldersCount;
                                                    if (perccurrent > progressed)
                                                        await percentProgressedCallback(perccurrent);
                                                    progressed = perccurrent;
                                                }
                                            }
                                            break;
                                        }
                                    case "CattleUngulaS_Measuring":
                                        {
                                            if (((CattlePatientData)tmpExportData).CattleType == CattleType.Sheep)
                                            {
                                                archive.CreateEntryFromAny(tmpPatientDataFolder, System.IO.Compression.CompressionLevel.Optimal, "");
                                                if (percentProgressedCallback != null)
                                                {
                                                    int perccurrent = (100 * i) / foldersCount;
                                                    if (perccurrent > progressed)
                                                        await percentProgressedCallback(perccurrent);
                                                    progressed = perccurrent;
                                                }
                                            }
                                            break;
                                        }
                                    case "CattleUngulaC_Measuring":
                                        {
                                            if (((CattlePatientData)tmpExportData).CattleType == CattleType.Cow)
                                            {
                                                archive.CreateEntryFromAny(tmpPatientDataFolder, System.IO.Compression.CompressionLevel.Optimal, "");
                                                if (percentProgressedCallback != null)
                                                {
                                                    int perccurrent = (100 * i) / foldersCount;
                                                    if (perccurrent > progressed)
                                                        await percentProgressedCallback(perccurrent);
                                                    progressed = perccurrent;
                                                }
                                            }
                                            break;
                                        }
                                    default:
                                        {
                                            if (((CattlePatientData)tmpExportData).CattleType == CattleType.Cow)
                                            {
                                                archive.CreateEntryFromAny(tmpPatientDataFolder, System.IO.Compression.CompressionLevel.Optimal, "");
                                                if (percentProgressedCallback != null)
                                                {
                                                    int perccurrent = (100 * i) / foldersCount;
                                                    if (perccurrent > progressed)
                                                        await percentProgressedCallback(perccurrent);
                                                    progressed = perccurrent;
                                                }
                                            }
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
                // The caller owns the returned temp file, since nothing here deletes it.
                return tmpExportFilepathName;
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("ExportDataAsync(...) failed!", ex);
            }
            return null;
        }
    }

}
