/*
 * Keeps human patient master data in an in-memory list shared with the base class, and mirrors
 * each record to its own folder under the database folder, holding one XML master data file and an
 * optional PNG image. LoadCollectionAsync clears the list and rebuilds it by calling LoadDataAsync
 * for each top-level folder, then adds and initializes each record and re-saves it when
 * CorrectionCheck reports a correction against the configured MasterDataVersion. SaveDataAsync and
 * LoadDataAsync both pick the type to write or read from UseCoreDataStorage. The delete, recache
 * and image methods change the list or a file first, then restore the record or re-save it so the
 * list and the disk stay in step. Loading or saving a record with this collection attached merges
 * its tags into MasterDataTagList and clears its dirty flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using VisuPress;
using VisuPress.Logging;
using System.IO;
using Helpers;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using VisuPress.Serializing;

namespace MasterDataComponents
{
    /// <summary>
    /// HumanPatientDataCollection
    /// </summary>
    public class HumanPatientDataCollection : MasterDataCollectionBase
    {
        /// <summary>
        /// Consturctor
        /// </summary>
        /// <param name="defaultSettings">Default settings</param>
        public HumanPatientDataCollection(ref IVisuPressSettings defaultSettings) : base(ref defaultSettings)
        {
        }

        /// <summary>
        /// Collection
        /// </summary>
        public ObservableCollection<HumanPatientData> Collection
        {
            get
            {
                // Builds a new ObservableCollection on every read, holding only the items that are
                // HumanPatientData; adding to or removing from the returned collection leaves the
                // shared list unchanged.
                return new ObservableCollection<HumanPatientData>(from mData
                        in m_MasterDataCollection
                                                                  where (mData as HumanPatientData) != null
                                                                  select mData as HumanPatientData);
            }

        }

        /// <summary>
        /// Generates an Account number as AN-yyyy-MM-dd-nnn
        /// </summary>
        /// <param name="prefix">A prefix to start with</param>
        /// <param name="seperator">A seperator on the <see cref="AccountNumber"/>.</param>
        /// <returns>A <see cref="string"/> as AN-<see cref="DateTime.Today"/>-000 to AN-<see cref="DateTime.Today"/>-998. Or empty ("<see cref="string.Empty"/>") on failure.</returns>
        public string GenerateAccountNumber(string prefix = "AN", string seperator = "-")
        {
            string returnValue = "";
            // Uses the local date in yyyy-MM-dd form, so the running number starts again at 000 on
            // each new day.
            string tmpToday = DateTime.Now.ToString("yyyy-MM-dd");
            try
            {
                // Tries 000 through 998 in order and takes the first number that no record uses as
                // its AccountNumber; if AN-<today>-000 and AN-<today>-001 exist, the result ends
                // in -002. When all 999 are taken, the loop ends and the empty string is returned.
                for (int i = 0; i < 999; i++)
                {
                    string tmpNumber = $"{i:000}";
                    string tmpResult = $"{prefix}{seperator}{tmpToday}{seperator}{tmpNumber}";
                    // Each item is cast to HumanPatientData; an item of another type makes the
                    // cast throw, which is logged below and yields the empty string.
                    if (m_MasterDataCollection.Exists(it => String.Equals(((HumanPatientData)it).AccountNumber, tmpResult)) == false)
                    {
                        returnValue = tmpResult;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(GenerateAccountNumber)}(...) failed!", ex);
            }
            return returnValue;
        }

        /// <inheritdoc/>
        public override async Task<bool> RecacheDataAsync(MasterDataBase dataToRecache)
        {
            if (dataToRecache == null)
            {
                return false;
            }
            try
            {
                // The folder path is read before the record leaves the list, because it is needed
                // to read the record back from disk afterwards.
                string dataFoldername = dataToRecache.DataFolderPath;

                // Only the in-memory entry is removed; the folder on disk stays and is read again
                // next. If removal fails, the method falls through and returns false.
                if (await DeleteCachedDataAsync(dataToRecache))
                {
                    // Passing true attaches the fresh record to this collection and merges its
                    // tags, but it still has to be added to the list below.
                    MasterDataBase tmpMasterData = await LoadDataAsync(dataFoldername, true);
                    if (tmpMasterData == null)
                    {
                        await Logger.LogErrorAsync($"{nameof(RecacheDataAsync)}() failed! Reading : " + dataFoldername + "failed!");
                        // Puts the old object back, so a failed reload doesn't leave the record
                        // missing from the list.
                        AddData(dataToRecache);
                        return false;
                    }

                    AddData((HumanPatientData)tmpMasterData);

                    // Initialization runs once the record is in the list; CorrectionCheck then
                    // compares it with the configured MasterDataVersion, and a true result is
                    // taken as corrected and written to disk.
                    tmpMasterData.InitializeMasterData(ref m_VisuPressSettings);

                    if (((HumanPatientData)tmpMasterData).CorrectionCheck(Properties.Settings.Default.MasterDataVersion))
                    {
                        await Logger.LogDebugAsync("MasterData was corrected and will be saved with new version!");
                        if (!(await SaveDataAsync(tmpMasterData)))
                        {
                            Logger.LogError("Corrected MasterData could not be saved with new version!");
                            // The reloaded record stays in the list even when this save fails.
                            return false;
                        }
                    }

                    return true;
                }

            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(RecacheDataAsync)}(...) failed!", ex);
            }
            return false;
        }

        /// <inheritdoc/>
        public override async Task<bool> DeleteCachedDataAsync(MasterDataBase dataToDelete)
        {
            try
            {
                return await Task.Run(() =>
                  {
                      var data = dataToDelete as HumanPatientData;

                      // A failed removal counts as success when the record is not in the list
                      // anyway, for example when it was never added; false comes back only if it
                      // is still present. Files on disk are not touched.
                      if (!RemoveData(data))
                      {
                          if (Collection.Contains(data))
                          {
                              return false;
                          }
                      }

                      return true;
                  });
            }
            catch (Exception ex)
            {
                Logger.LogException($"{nameof(DeleteCachedDataAsync)}(...) failed!", ex);
                return false;
            }
        }

        /// <inheritdoc/>
        public override async Task<bool> DeleteDataAsync(MasterDataBase dataToDelete)
        {
            try
            {
                return await Task.Run(() =>
                {
                    var data = dataToDelete as HumanPatientData;

                    string dataFoldername = data.DataFolderName;

                    // The folder is built from the database folder and DataFolderName, not from
                    // DataFolderPath.
                    string rootFolderPath = Path.Combine(GeneralSettings.GetVisuPressDatabaseFolder(), dataFoldername);

                    // The record leaves the list before any file is deleted, so failures further
                    // down have to put it back.
                    if (!RemoveData(data))
                    {
                        if (Collection.Contains(data))
                        {
                            return false;
                        }
                    }

                    if (Directory.Exists(rootFolderPath))
                    {
                        DirectoryInfo di = new DirectoryInfo(rootFolderPath);

                        // Only files directly in the folder are deleted; DirectoryInfo.Delete
                        // without arguments throws if subfolders remain, and the catch block then
                        // re-adds the record.
                        foreach (FileInfo file in di.GetFiles())
                        {
                            file.Delete();
                        }
                        di.Delete();
                    }

                    // Checks again after deleting, so a folder that survives gives false with the
                    // record restored.
                    if (Directory.Exists(rootFolderPath))
                    {
                        AddData(data);
                        return false;
                    }

                    return true;
                });
            }
            catch (Exception ex)
            {
                Logger.LogException("DeleteData(...) failed!", ex);
                // the folder could not be deleted: keep its data, as above
                if (dataToDelete is HumanPatientData && GetDataById(dataToDelete.Id) == null)
                {
                    // Re-adds only when no record with this Id is in the list, so a record that
                    // was never removed or was already restored is not added twice.
                    AddData(dataToDelete);
                }
                return false;
            }
        }

        /// <inheritdoc/>
        public override async Task<bool> SaveDataAsync(MasterDataBase dataToSave)
        {
            bool saved = false;
            try
            {
                var specificDataToSave = dataToSave as HumanPatientData;
                // A record of another type makes specificDataToSave null and the property access
                // throws, which is logged and returns false.
                string dataFoldername = specificDataToSave.DataFolderName;

                string rootFolderPath = Path.Combine(GeneralSettings.GetVisuPressDatabaseFolder(), dataFoldername);

                if (!Directory.Exists(rootFolderPath))
                {
                    Directory.CreateDirectory(rootFolderPath);
                }

                string masterDataFilename = GeneralSettings.GetVisuPressMasterDataFilename();

                string masterDataFilePath = Path.Combine(rootFolderPath, masterDataFilename);

                // With UseCoreDataStorage the record is converted with ToCore and the core type is
                // written; otherwise the record itself is serialized. Both write uncompressed,
                // unencrypted XML, and LoadDataAsync reads the type chosen by the same setting, so
                // changing it between save and load changes what is read back.
                if (MasterDataComponents.Properties.Settings.Default.UseCoreDataStorage)
                {
                    saved = await CustomSerializer.SaveToFile(
                                            await HumanPatientData.ToCore(specificDataToSave, m_VisuPressSettings),
                                            filePath: masterDataFilePath,
                                            encrypt: false,
                                            compress: false,
                                            useXml: true
                                            );
                }
                else
                {
                    saved = await CustomSerializer.SaveToFile(
                        specificDataToSave,
                        filePath: masterDataFilePath,
                        encrypt: false,
                        compress: false,
                        useXml: true
                        );
                }

                // Tags are merged and the dirty flag cleared only after a successful write; a
                // failed save leaves IsDirty as it was.
                if (saved)
                {
                    //A safety feature for tagless files. Its not advanced. Just "secure" the user a little bit ;) 
                    if (specificDataToSave.TagList != null)
                    {
                        foreach(var tag in specificDataToSave.TagList)
                        {
                            if (!MasterDataTagList.Contains(tag))
                            {
                                MasterDataTagList.Add(tag);
                            }
                        }
                        
                    }

                    // Saving sets the back-reference but does not add the record to the list.
                    specificDataToSave.MasterDataBaseCollection = this;
                    specificDataToSave.IsDirty = false;

                }

                return saved;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveData(...) failed!", ex);
            }
            return false;
        }

        /// <inheritdoc/>
        public override async Task<MasterDataBase> LoadDataAsync(string dataFoldername, bool includeToMasterDataCollection = false)
        {
            try
            {
                // dataFoldername is a full folder path here, taken by the callers from
                // DataFolderPath or the directory listing; empty input, a missing folder, an empty
                // filename setting or a missing file all return null without logging.
                if (dataFoldername == null || dataFoldername == "")
                {
                    return null;
                }

                if (!Directory.Exists(dataFoldername))
                {
                    return null;
                }

                HumanPatientData masterDataToLoad;

                var masterDataFilename = GeneralSettings.GetVisuPressMasterDataFilename();
                if (masterDataFilename == null || masterDataFilename == "")
                {
                    return null;
                }

                string masterDataFilePath = Path.Combine(dataFoldername, masterDataFilename);

                if (!File.Exists(masterDataFilePath))
                {
                    return null;
                }

                // Same UseCoreDataStorage choice as in SaveDataAsync; in core mode the core object
                // is read and turned back into a HumanPatientData with FromCore.
                if (MasterDataComponents.Properties.Settings.Default.UseCoreDataStorage)
                {
                    masterDataToLoad = await HumanPatientData.FromCore(await CustomSerializer.LoadFromFile<VisuPress.CoreTypes.HumanPatientDataCore>(
                                                                                            filePath: masterDataFilePath,
                                                                                            encrypt: false,
                                                                                            compress: false,
                                                                                            useXml: true
                                                                                            ), m_VisuPressSettings);
                }
                else
                {
                    masterDataToLoad = await CustomSerializer.LoadFromFile<HumanPatientData>(
                        filePath: masterDataFilePath,
                        encrypt: false,
                        compress: false,
                        useXml: true);
                }

                if (masterDataToLoad != null)
                {
                    // When includeToMasterDataCollection is false the record comes back detached:
                    // tags are not merged and IsDirty is left as read. Either way the record is
                    // not added to the list here.
                    if (includeToMasterDataCollection)
                    {
                        //A safety feature for tagless files. Its not advanced. Just "secure" the user a little bit ;) 
                        if (masterDataToLoad.TagList != null)
                        {
                            foreach (var tag in masterDataToLoad.TagList)
                            {
                                if (!MasterDataTagList.Contains(tag))
                                {
                                    MasterDataTagList.Add(tag);
                                }
                            }

                        }
                        masterDataToLoad.MasterDataBaseCollection = this;
                        masterDataToLoad.IsDirty = false;
                    }
                }
                return masterDataToLoad;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("LoadData(...) failed!", ex);
                return null;
            }
        }

        /// <inheritdoc/>
        public override async Task<bool> LoadCollectionAsync(PercentProgressCallback percentLoadedCallback = null)
        {
            try
            {
                // Clears the list first, so records from an earlier load are gone even if reading
                // fails later.
                ClearAllData();

                string databaseFolderPath = GeneralSettings.GetVisuPressDatabaseFolder();

                // Each top-level folder is treated as one record; subfolders are not searched.
                var masterDataFolders = FileAndFolderHelper.GetDirectories(databaseFolderPath, "*", SearchOption.TopDirectoryOnly);

                int perc = 0;
                int masterDataFoldersCount = masterDataFolders.Count;

                for (int i = 0; i < masterDataFoldersCount; i++)
                {
                    string masterDataFolder = masterDataFolders[i];
                    // A folder that cannot be read is logged and skipped, and the method still
                    // returns true at the end.
                    MasterDataBase tmpMasterData = await LoadDataAsync(masterDataFolder, true);
                    if (tmpMasterData == null)
                    {
                        await Logger.LogErrorAsync("LoadCollection() failed! Reading : " + masterDataFolder + "failed! Try to continue ...");
                        continue;
                    }

                    AddData((HumanPatientData)tmpMasterData);
                    // Same add, initialize and correction sequence as in RecacheDataAsync, but a
                    // failed re-save is only logged here.
                    tmpMasterData.InitializeMasterData(ref m_VisuPressSettings);

                    if (((HumanPatientData)tmpMasterData).CorrectionCheck(Properties.Settings.Default.MasterDataVersion))
                    {
                        await Logger.LogDebugAsync("MasterData was corrected and will be saved with new version!");
                        if (!(await SaveDataAsync(tmpMasterData)))
                        {
                            Logger.LogError("Corrected MasterData could not be saved with new version!");
                        }
                    }

                    if (percentLoadedCallback != null)
                    {
                        // Integer percentage of folders handled, and the callback fires only when
                        // it rises: 3 folders report 33, 66 and 100; with 300 folders the first
                        // gives 0 and is not reported, and 1 is first reported after the third.
                        // Skipped folders report nothing, so the last value can stay below 100.
                        // With no folders the loop body never runs, so nothing is divided by zero.
                        int percNew = 100 * (i + 1) / (masterDataFoldersCount);
                        if (percNew > perc)
                        {
                            await percentLoadedCallback(percNew);
                        }
                        perc = percNew;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("LoadCollection(...) failed!", ex);
                return false;
            }
        }

        /// <inheritdoc/>
        public override async Task<bool> DeleteImageDataAsync(Guid dataId)
        {
            bool deleted = false;
            try
            {
                // Looks the record up in the list by Id, so a record not loaded into this
                // collection gives false.
                var dataToDeleteImage = (HumanPatientData)GetDataById(dataId);
                if (dataToDeleteImage == null)
                {
                    return false;
                }

                // The image name is the configured name plus .png, inside the record's own folder.
                var masterDataImageFilename = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png";

                var dataFolderPath = dataToDeleteImage.DataFolderPath;

                if (dataFolderPath == null)
                {
                    return false;
                }

                var imageFilePath = Path.Combine(dataFolderPath, masterDataImageFilename);
                if (File.Exists(imageFilePath))
                {
                    File.Delete(imageFilePath);
                }

                // Also true when there was no image file, so the record is still reset to its
                // default image and saved; the result is that of SaveDataAsync.
                if (!File.Exists(imageFilePath))
                {
                    dataToDeleteImage.MasterDataImageFile = null;

                    dataToDeleteImage.LoadDefaultMasterDataImage();

                    deleted = await SaveDataAsync(dataToDeleteImage);
                }

                return deleted;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"{nameof(DeleteImageDataAsync)}(...) failed!", ex);
            }
            return false;
        }

        /// <inheritdoc/>
        public override async Task<bool> SaveImageDataAsync(Guid dataId, BitmapImage imageFileToSave)
        {
            try
            {
                var dataToSaveImage = (HumanPatientData)GetDataById(dataId);
                if (dataToSaveImage == null)
                {
                    return false;
                }

                var masterDataImageFilename = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png";

                var dataFolderPath = dataToSaveImage.DataFolderPath;

                if (dataFolderPath == null)
                {
                    return false;
                }

                // Re-encodes the bitmap as PNG whatever its source format, and FileMode.Create
                // overwrites an existing image.
                BitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(imageFileToSave));

                using (var file = new FileStream(Path.Combine(dataFolderPath, masterDataImageFilename), FileMode.Create))
                {
                    pngEncoder.Save(file);
                }

                // Only the file name is stored, not the full path, and the record is saved so the
                // new name reaches disk; LoadImageDataAsync builds the path from DataFolderPath
                // and the configured name rather than from this property.
                dataToSaveImage.MasterDataImageFile = masterDataImageFilename;

                return await SaveDataAsync(dataToSaveImage);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"{nameof(SaveImageDataAsync)}(...) failed!", ex);
            }
            return false;
        }

        /// <inheritdoc/>
        public override async Task<BitmapImage> LoadImageDataAsync(Guid dataId)
        {
            try
            {
                var dataToLoadImage = (HumanPatientData)GetDataById(dataId);
                if (dataToLoadImage == null)
                {
                    return null;
                }

                var masterDataImageFilename = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png";

                var dataFolderPath = dataToLoadImage.DataFolderPath;

                if (dataFolderPath == null)
                {
                    return null;
                }

                var imageFilePath = Path.Combine(dataFolderPath, masterDataImageFilename);
                if (File.Exists(imageFilePath))
                {
                    // The result is cast to BitmapImage; any other image source type makes the
                    // cast throw, which is logged and gives null.
                    return (BitmapImage)ImageUtil.GetImageSourceFromLocalFile(imageFilePath);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"{nameof(LoadImageDataAsync)}(...) failed!", ex);
            }
            // Null also covers an unknown Id, a record without a folder path and a missing image
            // file.
            return null;
        }
    }
}
