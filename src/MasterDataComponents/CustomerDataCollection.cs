/*
 * Keeps a local cache of customer records and their short-info entries in step with a web API
 * server, and moves customer folders into and out of zip archives. Loading runs through
 * LoadDataAsync, which fetches a customer's core data, image and short info by account number;
 * LoadCollectionAsync, RecacheDataAsync and ReloadOriginalData all build on it and then place the
 * result in the cache themselves. Saving and deleting first check the cached record and then call
 * the server, using the account number as the server-side key. Import and export go through fixed
 * folders under the temp path, which are deleted at the start of each run. The import progress
 * fields are shared with InternalImportDatabasePercent, so that method only reports meaningful
 * values while an import is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Helpers;
using MasterDataComponents.Properties;
using VisuPress;
using VisuPress.Authentication;
using VisuPress.CoreTypes;
using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPress.Serializing;
using WebAPIClientCommunication;
using static System.IO.Directory;

namespace MasterDataComponents
{
    /// <summary>
    /// Customer-specific collection over the human patient base collection; every cast in this
    /// class expects the cached and passed records to be HumanPatientData, and an
    /// InvalidCastException is caught by the surrounding try blocks and turned into a failure
    /// result.
    /// </summary>
    public class CustomerDataCollection : HumanPatientDataCollection
    {
        #region MasterDataWebAPIClient Member
        /// <summary>
        /// Created once in the constructor and never replaced, so the null checks on
        /// MasterDataWebAPIClient only matter when a derived class overrides the property.
        /// </summary>
        private VisuPressWebAPIClient m_WebAPIClient;
        /// <summary>
        /// Virtual so a derived class can supply another IMasterDataClient; every server call in
        /// this class goes through this property rather than the field.
        /// </summary>
        protected virtual IMasterDataClient MasterDataWebAPIClient => m_WebAPIClient;
        #endregion MasterDataWebAPIClient Member

        /// <summary>
        /// Empties both the record cache and the short-info list, but leaves MasterDataTagList
        /// unchanged, so tags collected from earlier loads stay available.
        /// </summary>
        public override void ClearAllData()
        {
            m_MasterDataCollection.Clear();
            m_CustomerShortInfoDataCollection.Clear();
        }

        /// <summary>
        /// Holds at most one short-info entry per record Id as long as additions go through
        /// LoadDataAsync, which removes the old entry before it adds the new one.
        /// </summary>
        private List<CustomerShortInfoData> m_CustomerShortInfoDataCollection = new List<CustomerShortInfoData>();
        /// <summary>
        /// Builds a new ObservableCollection on every read, so changes to the returned collection
        /// never reach the internal list; OfType also drops any null entries.
        /// </summary>
        public ObservableCollection<CustomerShortInfoData> ShortInfoCollection =>
            new ObservableCollection<CustomerShortInfoData>(m_CustomerShortInfoDataCollection.OfType<CustomerShortInfoData>());
              
        /// <summary>
        /// The settings are passed by reference to the base class; the web client gets the host,
        /// the API prefix and the optional user for its requests.
        /// </summary>
        public CustomerDataCollection(ref IVisuPressSettings defaultSettings, string serverHostAddress, string apiPrefix, UserModel authorizedUser = null) : base(ref defaultSettings)
        {
            m_WebAPIClient = new VisuPressWebAPIClient(serverHostAddress, apiPrefix, authorizedUser);
        }


        /// <summary>
        /// Replaces a cached record with a fresh server copy: it drops the cached entry, reloads by
        /// account number, adds the result, and saves it again if a version correction changed it.
        /// Returns false for null input, a failed uncache, a failed reload or a failed save.
        /// </summary>
        public override async Task<bool> RecacheDataAsync(MasterDataBase dataToRecache)
        {
            if (dataToRecache == null)
            {
                return false;
            }

            try
            {
                // The account number is read before uncaching because it is the only key the
                // reload can use.
                HumanPatientData customerSpecific = (HumanPatientData)dataToRecache;
                string accountNumber = customerSpecific.AccountNumber;
                // If the record cannot be removed from the cache, nothing is reloaded and the
                // method falls through to return false.
                if (await DeleteCachedDataAsync(customerSpecific))
                {
                    // Passing true makes LoadDataAsync link the record to this collection and
                    // merge its tags, but it does not add it; that happens in the branches below.
                    MasterDataBase tmpMasterData = await LoadDataAsync(accountNumber, true);
                    if (tmpMasterData == null)
                    {
                        await Logger.LogErrorAsync("RecacheDataAsync() failed! Reading account with AccountNumber: " + accountNumber + " failed!");
                        // Puts the old object back so that a failed reload leaves the cache as it
                        // was before the call instead of losing the customer.
                        AddData(customerSpecific);
                        return false;
                    }
                    else
                    {
                        AddData((HumanPatientData)tmpMasterData);
                        // Initialization runs after AddData, so the record is already in the cache
                        // when it is initialized and checked for version correction.
                        tmpMasterData.InitializeMasterData(ref m_VisuPressSettings);

                        // Check if masterdata version needs to be corrected! Correction will be done within HumanPatientData - Class
                        // Saving is needed if version was adjusted
                        if (((HumanPatientData)tmpMasterData).CorrectionCheck(Settings.Default.MasterDataVersion))
                        {
                            await Logger.LogDebugAsync("MasterData was corrected and will be saved with new version!");
                            if (!await SaveDataAsync(tmpMasterData))
                            {
                                Logger.LogError("Corrected MasterData could not be saved with new version!");
                                return false;
                            }
                        }
                        // Otherwise all was fine, but no force saving neccessary
                        return true;
                    }
                }
                // Currently not cached version was deleted - no recaching option
            }
            catch(Exception e)
            {
                Logger.LogException("RecacheDataAsync(...) failed!", e);
            }
            
            return false;            
        }
        /// <summary>
        /// Removes a record only from the local cache and its short-info list; the server is not
        /// touched. Returns true when the record is no longer in Collection afterwards, even if
        /// RemoveData reported nothing removed.
        /// </summary>
        public override async Task<bool> DeleteCachedDataAsync(MasterDataBase dataToDelete) // Just uncached it - will be realoaded on call of Collection by server backendserver           
        {
            try
            {
                // The removal runs on a thread-pool thread; exceptions from the cast or removal
                // propagate through the await into the catch below.
                return await Task.Run(() =>
                {
                    HumanPatientData customerDataToDelete = (HumanPatientData)dataToDelete;
                    RemoveCustomerShortInfoData(customerDataToDelete);            
                    // A false result from RemoveData alone is not a failure: the call only fails
                    // when the object is still found in Collection.
                    if (!RemoveData(customerDataToDelete))
                    {
                        // Check if MasterDataId was deleted, but customerDataToDeleted is still present???
                        if (Collection.Contains(customerDataToDelete))
                        {
                            return false;
                        }
                        // Otherwise everything is fine and customer was deleted all from cache
                    }
                    return true;
                });
            }
            catch (Exception e)
            {
                Logger.LogException("DeleteCachedDataAsync(...) failed!", e);
            }
            return false;                        
        }

        /// <summary>
        /// Removes the short-info entry whose Id equals the given record's Id and returns true if
        /// one was removed; the argument must not be null because its Id is read first.
        /// </summary>
        public bool RemoveCustomerShortInfoData(MasterDataBase masterDataToDelete)
        {
            bool bRes = false;
            Guid dataId = masterDataToDelete.Id;
            // Iterates a snapshot copy so the real list can be changed inside the loop; several
            // worker threads may test entries at the same time.
            Parallel.ForEach(m_CustomerShortInfoDataCollection.ToList(), (it, state) =>
            {
                if (it != null)
                {
                    if (it.Id.CompareTo(dataId) == 0)
                    {
                        // List<T> is not thread-safe, so removal and the update of the shared
                        // result are serialized on the list itself.
                        lock (m_CustomerShortInfoDataCollection)
                        {
                            bRes = m_CustomerShortInfoDataCollection.Remove(it) || bRes;
                        }
                        // Break stops new iterations from starting after the first match, but
                        // iterations already running may still finish and remove further matches.
                        state.Break();
                    }
                }
            });
            return bRes;
        }

        #region Data-Communication-Section
        /// <summary>
        /// Deletes a customer from the cache and from the server, then deletes its image on the
        /// server. Returns true only when all three steps succeed; null input or a missing client
        /// returns false before anything changes.
        /// </summary>
        public override async Task<bool> DeleteDataAsync(MasterDataBase dataToDelete) // Remove from cache and delete on server
        {
            if (dataToDelete == null)
            {
                return false;
            }

            if (MasterDataWebAPIClient == null)
            {
                return false;
            }

            try
            {
                HumanPatientData specificDataToDelete = (HumanPatientData)dataToDelete;

                // The cache removal happens first and is not undone, so a failed server delete
                // still leaves the record uncached.
                bool isRemovedFromCache = await DeleteCachedDataAsync(specificDataToDelete);

                // The server identifies the customer by account number, not by the internal Guid.
                bool bResDeleteCustomer = await MasterDataWebAPIClient.Http_DeleteCustomerAsync(specificDataToDelete.AccountNumber);

                bool bResDeleteImage = false;
                if (!bResDeleteCustomer)
                {
                    await Logger.LogErrorAsync("Http_DeleteCustomerAsync(...) failed! Could not delete customer.");
                }
                else
                {
                    // The image is only deleted after the customer itself was deleted; if the
                    // customer delete fails, the image delete result stays false.
                    bResDeleteImage = await MasterDataWebAPIClient.Http_DeleteCustomerImageAsync(specificDataToDelete.AccountNumber);
                    if (!bResDeleteImage)
                    {
                        await Logger.LogErrorAsync("Http_DeleteCustomerImageAsync(...) failed! Could not delete customer image.");
                    }
                }

                // A customer with no image on the server can make this false, depending on what
                // the image delete call returns.
                return (isRemovedFromCache && bResDeleteCustomer && bResDeleteImage);
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("DeleteData(...) failed!", e);
            }
            return false;
        }        

        /// <summary>
        /// Rebuilds the whole cache from the server: it clears local data, checks the connection,
        /// fetches the customer list, then loads and adds each customer one by one. Single failed
        /// customers are logged and skipped, and the method still returns true.
        /// </summary>
        public override async Task<bool> LoadCollectionAsync(PercentProgressCallback percentLoadedCallback = null)
        {
            if (MasterDataWebAPIClient == null)
            {
                return false;
            }
            if (MasterDataWebAPIClient.WebAPIPrefix == null)
            {
                return false;
            }

            try
            {
                // The cache is cleared before the connection check, so an unreachable server
                // leaves the collection empty and returns false.
                ClearAllData();
                if(!await MasterDataWebAPIClient.CheckWebAPIServerConnection())
                {
                    return false;
                }
                // A null list means the request failed; an empty list skips the loop and returns
                // true with an empty cache, without any division by zero.
                List<CustomerShortInfo> lstCustomerShortInfoList = await MasterDataWebAPIClient.Http_GetCustomerListAsync();     
                if(lstCustomerShortInfoList == null)
                {
                    return false;
                }
                int perc = 0;
                int masterDataCount = lstCustomerShortInfoList.Count;
                for (int i = 0; i < masterDataCount; i++)
                {
                    CustomerShortInfo currentCustomerInfo = lstCustomerShortInfoList[i];
                    // Each customer costs several requests inside LoadDataAsync (short info, core
                    // data, image); this loop awaits them in turn, not in parallel.
                    HumanPatientData tmpMasterData = (HumanPatientData)await LoadDataAsync(currentCustomerInfo.AccountNumber, true);
                    if (tmpMasterData == null)
                    {
                        await Logger.LogErrorAsync("LoadCollection() failed! Reading customer #" + i + " failed! Try to continue ...");                          
                    }
                    else
                    {
                        AddData(tmpMasterData);
                        if (percentLoadedCallback != null)
                        {
                            // Percent of the list processed so far, counting from one: with 3
                            // customers the values are 33, 66 and 100. The callback only fires
                            // when the value rises, and nothing is reported for customers that
                            // failed to load.
                            int percNew = (100 * (i + 1)) / masterDataCount;
                            if (percNew > perc)
                            {
                                await percentLoadedCallback.Invoke(percNew);
                            }
                            perc = percNew;
                        }
                    }       
                }

                
                // A true result means the list was read, not that every customer loaded; compare
                // the cache count with the server list to detect skipped entries.
                return true;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("LoadCollection(...) failed!", e);
            }
           
            return false;
        }

        

        /// <summary>
        /// Fetches one customer by account number and builds the full record with its image,
        /// replacing the matching short-info entry as a side effect. The record itself is never
        /// added to the cache here; callers do that. Returns null for a null account number,
        /// missing client or prefix, missing server data, or any exception.
        /// </summary>
        public override async Task<MasterDataBase> LoadDataAsync(string accountNumber, bool includeToMasterDataCollection = false)
        {
            if (MasterDataWebAPIClient == null)
            {
                return null;
            }
            if (MasterDataWebAPIClient.WebAPIPrefix == null)
            {
                return null;
            }
            if (accountNumber == null)
            {
                return null;
            }
            HumanPatientData resultMasterData = null;

            try
            {
                // The short info and the core data are fetched separately; the short info may be
                // null, and it is passed on without a check.
                CustomerShortInfo customerShortInfo = await MasterDataWebAPIClient.Http_GetCustomerShortInfoAsync(accountNumber);
                HumanPatientDataCore tmpMasterData = await MasterDataWebAPIClient.Http_GetCustomerAsync(accountNumber);
                if (tmpMasterData != null)
                {                
                    // FromCore turns the transport object into the cached object type, using the
                    // current settings.
                    resultMasterData = await HumanPatientData.FromCore(tmpMasterData, m_VisuPressSettings);
                    if (resultMasterData != null)
                    {
                        // The image is fetched even when includeToMasterDataCollection is false,
                        // because the short-info entry needs it too.
                        BitmapImage customerImage = await MasterDataWebAPIClient.Http_GetCustomerImageAsync(accountNumber);
                        await resultMasterData.TrySetMasterDataImageAsync(customerImage);

                        // The short-info entry is built and stored whatever the flag says, so even
                        // a plain lookup refreshes ShortInfoCollection.
                        CustomerShortInfoData tmpShortInfo = new CustomerShortInfoData(ref m_VisuPressSettings, customerShortInfo, customerImage);
                        // Removing by the full record's Id before adding keeps a single short-info
                        // entry per customer across repeated loads.
                        RemoveCustomerShortInfoData(resultMasterData);
                        m_CustomerShortInfoDataCollection.Add(tmpShortInfo);
                        // When set, the record's tags are merged into the shared tag list without
                        // duplicates and the record is linked to this collection.
                        if (includeToMasterDataCollection)
                        {
                            // Tags prüfen, wenn Tags nicht vorhanden, dann allen Tags zum MasterMaterTagList-Cache hinzufügen
                            if (resultMasterData.TagList != null)
                            {
                                foreach (string tag in resultMasterData.TagList)
                                {
                                    if (!MasterDataTagList.Contains(tag))
                                    {
                                        MasterDataTagList.Add(tag);
                                    }
                                }
                            }
                            // The back-reference and the cleared dirty flag mark the record as an
                            // unchanged cache member; without them edits would not be tracked
                            // against this collection.
                            resultMasterData.MasterDataBaseCollection = this;
                            resultMasterData.IsDirty = false;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                await Logger.LogExceptionAsync("LoadData(...) failed!", e);
                return null;
            }
            return resultMasterData;                                                                                                                               
        }

        /// <summary>
        /// Replaces a cached record with the server version at the same list index, throwing away
        /// local edits. Returns false for Guid.Empty, no matching Id, or a failed reload.
        /// </summary>
        public override async Task<bool> ReloadOriginalData(Guid dataId)
        {
            try
            {
                if (m_MasterDataCollection != null && dataId != Guid.Empty)
                {
                    for (int i = 0; i < m_MasterDataCollection.Count; i++)
                    {
                        // Linear search by Id; only the first match is replaced.
                        if (m_MasterDataCollection[i].Id.CompareTo(dataId) == 0)
                        {
                            string accountNumber = ((HumanPatientData)m_MasterDataCollection[i]).AccountNumber;
                            // LoadDataAsync does not add to the cache, so the index assignment
                            // below is the only change to m_MasterDataCollection and the record
                            // keeps its position.
                            MasterDataBase reloadedData = await LoadDataAsync(accountNumber, true);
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
            catch (Exception e)
            {
                await Logger.LogExceptionAsync(string.Format("ReloadOriginalData({0}) failed unexpected!", dataId.ToString()), e);
            }
            return false;
        }

        /// <summary>
        /// Converts a customer to its transport form and posts it to the server under its account
        /// number, then merges its tags into the shared tag list. Returns the server result; a
        /// missing client, prefix or account number, or a failed conversion, returns false.
        /// </summary>
        public override async Task<bool> SaveDataAsync(MasterDataBase dataToSave)
        {
            if (MasterDataWebAPIClient == null)
            {
                return false;
            }
            if (MasterDataWebAPIClient.WebAPIPrefix == null)
            {
                return false;
            }
            if (dataToSave == null)
            {
                return false;
            }

            bool bRes = false;
            try
            {                                                                  
                HumanPatientData customer = (HumanPatientData)dataToSave;
                if (customer == null)
                {
                    return false;
                }
                // The account number is the key of the server call below, so an empty one is
                // refused before any conversion.
                if (customer.AccountNumber == null || customer.AccountNumber == "")
                {
                    await Logger.LogErrorAsync("SaveDataAsync(...) failed! AccountNumber as identifier is null or empty.");
                    return false;
                }

                HumanPatientDataCore tmpMasterData = await HumanPatientData.ToCore(customer, m_VisuPressSettings);
                if(tmpMasterData == null)
                {
                    return false;
                }
                // Looks up a cached record with the same internal Guid to catch two customers
                // sharing one Guid.
                HumanPatientData existingMasterData = (HumanPatientData)GetDataById(tmpMasterData.Guid);
                if (existingMasterData != null && tmpMasterData.AccountNumber != null && tmpMasterData.AccountNumber != "")
                {
                    // The comparison ignores case: cached "AB12" and incoming "ab12" pass, while
                    // "AB12" and "AB13" cancel the save.
                    if(existingMasterData.AccountNumber.ToLower() != tmpMasterData.AccountNumber.ToLower())
                    {
                        await Logger.LogErrorAsync(string.Format("SaveDataAsync(...) of Customer (Accountnumber: {0}) canceled! Existing Customer(Accountnumber: {1}) with same internal Guid and different Accountnumber was found!", tmpMasterData.Guid, existingMasterData.AccountNumber));
                        return false;
                    }
                }
                // The record is posted under the account number of the passed object, which the
                // guard above has matched against any cached record with the same Guid.
                bRes = await MasterDataWebAPIClient.Http_PostCustomerAsync(customer.AccountNumber, tmpMasterData);

                // Neue Tags setzen
                if (dataToSave.TagList != null)
                {
                    // Tags are merged even when the post failed, so the tag list can hold tags
                    // that never reached the server.
                    foreach (string tag in dataToSave.TagList)
                    {
                        if (!MasterDataTagList.Contains(tag))
                        {
                            MasterDataTagList.Add(tag);
                        }
                    }
                }                
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("LoadData(...) failed!", e);
            }
            return bRes;                        
        }


        /// <summary>
        /// Uploads an image for a cached customer, then stores the image filename in the record and
        /// saves the record, so the server-side record points at the uploaded file. Returns false
        /// if the record is not cached or either request fails.
        /// </summary>
        public override async Task<bool> SaveImageDataAsync(Guid dataId, BitmapImage imageFileToSave)
        {
            if (MasterDataWebAPIClient == null)
            {
                return false;
            }
            if (MasterDataWebAPIClient.WebAPIPrefix == null)
            {
                return false;
            }

            bool bRes = false;
            try
            {
                HumanPatientData masterdata = (HumanPatientData)GetDataById(dataId);
                if (masterdata == null)
                {
                    return false;
                }

                // The image is always stored under the fixed master data image name with a .png
                // extension, whatever the format of the BitmapImage passed in.
                string masterDataImageFilename = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png";
                bRes = await MasterDataWebAPIClient.Http_PutCustomerImageAsync(masterdata.AccountNumber, imageFileToSave, masterDataImageFilename);
                if (bRes)
                {
                    // The filename is set only after a successful upload; if the following save
                    // fails, the cached record keeps the new filename while the method returns
                    // false.
                    masterdata.MasterDataImageFile = masterDataImageFilename;
                    bRes = await SaveDataAsync(masterdata);
                }
                return bRes;
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("SaveImageDataAsync(...) failed!", e);
            }
            return false;            
        }

        /// <summary>
        /// Reads the image for a cached customer straight from the server; returns null if the
        /// record is not cached or the request throws.
        /// </summary>
        public override async Task<BitmapImage> LoadImageDataAsync(Guid dataId)
        {
            try
            {
                HumanPatientData masterdata = (HumanPatientData)GetDataById(dataId);
                if (masterdata == null)
                {
                    return null;
                }
                // There is no client null check here; a missing client raises an exception that
                // the catch below turns into null.
                return await MasterDataWebAPIClient.Http_GetCustomerImageAsync(masterdata.AccountNumber);
            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("LoadImageDataAsync(...) failed!", e);
            }
            return null;
            
        }
        /// <summary>
        /// Deletes the customer's image on the server, then clears the filename, restores the
        /// default image and saves the record. Returns false if the record is not cached or either
        /// server call fails.
        /// </summary>
        public override async Task<bool> DeleteImageDataAsync(Guid dataId)
        {
            bool bRes = false;
            try
            {
                HumanPatientData masterdata = (HumanPatientData)GetDataById(dataId);
                if (masterdata == null)
                {
                    return false;
                }
                bRes = await MasterDataWebAPIClient.Http_DeleteCustomerImageAsync(masterdata.AccountNumber);
                if (bRes)
                {
                    masterdata.MasterDataImageFile = null;
                    // The default image is loaded before saving so the cached object has an image
                    // again right away.
                    masterdata.LoadDefaultMasterDataImage();
                    bRes = await SaveDataAsync(masterdata);
                }
                return bRes;
            }
            catch(Exception e)
            {
                await Logger.LogExceptionAsync("DeleteImageDataAsync(...) failed!", e);
            }

            return false;
        }

        /// <summary>
        /// Import progress state shared between ImportCollectionAsync and
        /// InternalImportDatabasePercent; importPerc is the base percentage of the current phase.
        /// </summary>
        int importPerc = 0;
        int importProgressIdx = 0;
        int importCompleteCount = 0;
        PercentProgressCallback importPercentProgressedCallback;
        /// <summary>
        /// Imports customers from a zip archive in two phases: first the entries are extracted into
        /// a temp folder, then every top-level folder is read as one customer, posted to the server
        /// and added to the cache. Progress is meant to cover 0-50 for extraction and 50-100 for
        /// posting. Records that fail are skipped, and the method returns true unless an exception
        /// ends the run.
        /// </summary>
        public override async Task<bool> ImportCollectionAsync(string importFilepathName, PercentProgressCallback percentProgressedCallback = null)
        {
            if (importFilepathName == null)
            {
                return false;
            }
            if (importFilepathName == "")
            {
                return false;
            }
            try
            {
                //make tempdir to extract zip file
                string tmpRoot = Path.GetTempPath();
                string tmpPath = "VisuPress Import Tmp";
                string extractPath = Path.GetFullPath(Path.Combine(tmpRoot, tmpPath));
                if (!extractPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    extractPath = extractPath + Path.DirectorySeparatorChar;
                }
                // Any leftover content from an earlier import is deleted so that only this
                // archive's files are processed.
                if (Exists(extractPath))
                {
                    Delete(extractPath, true);
                }

                importPerc = 0;
                importProgressIdx = 0;
                importCompleteCount = 0;
                importPercentProgressedCallback = percentProgressedCallback;

                await Task.Run(async () =>
                {
                    using (ZipArchive archive = ZipFile.OpenRead(importFilepathName))
                    {
                        // The step count is doubled while the formula below multiplies by 50: with
                        // 10 entries it is 20, and the last value reported is 50 * 9 / 20 = 22.
                        importCompleteCount = archive.Entries.Count * 2;
                        // Set when any entry name ends with the record-export marker; it turns on
                        // the skip check for master data and image files below.
                        bool isRecordExport = archive.Entries.ToList().Exists(x => x.Name.EndsWith("VPExport_RecordData"));
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // Marker and info entries are neither extracted nor counted as
                            // progress steps; the export below writes one such entry.
                            if (!entry.Name.StartsWith("VPExport_")) // Skip Infofiles from export content
                            {
                                // The entry's path is combined with the extraction folder and
                                // fully resolved, so relative segments in the entry name are
                                // resolved before the check below.
                                string destinationFilepath = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));
                                if(!Exists(Path.GetDirectoryName(destinationFilepath)))
                                {
                                    CreateDirectory(Path.GetDirectoryName(destinationFilepath));
                                }
                                // Only entries whose resolved path lies under the extraction
                                // folder are written; the ordinal prefix test relies on
                                // extractPath ending with a separator.
                                if (destinationFilepath.StartsWith(extractPath, StringComparison.Ordinal))
                                {
                                    // Because the folder was deleted at the start, an existing
                                    // file here can only come from an earlier entry of the same
                                    // archive, so in record exports the first master data or png
                                    // image written for a folder is kept.
                                    if(isRecordExport &&
                                        ((File.Exists(destinationFilepath) && destinationFilepath.EndsWith(GeneralSettings.GetVisuPressMasterDataFilename())) ||
                                         (File.Exists(destinationFilepath) && destinationFilepath.EndsWith(GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png"))))
                                    {
                                        continue;
                                    }

                                    entry.ExtractToFile(destinationFilepath, true);
                                }

                                // progress
                                if (importPercentProgressedCallback != null)
                                {
                                    // This continue also skips the progress update, so a skipped
                                    // entry does not advance importProgressIdx.
                                    int percNew = (50 * importProgressIdx) / importCompleteCount;
                                    if (percNew > importPerc)
                                    {
                                        await importPercentProgressedCallback(percNew);
                                    }
                                    importPerc = percNew;
                                }
                                importProgressIdx++;
                            }
                        }
                    }
                });

                // The second phase runs only if at least one non-marker entry reached the progress
                // step above.
                if (importProgressIdx > 0)
                {
                    // Get List of all Directories - each one is a single Customer
                    string[] directoryList = GetDirectories(extractPath);
                    if (directoryList.Length > 0)
                    {
                        // The second phase starts from a base of 50 and counts one step per
                        // customer folder.
                        importPerc = 50;
                        importProgressIdx = 0;
                        importCompleteCount = directoryList.Length;
                        int perc = 0;

                        foreach (string entry in directoryList)
                        {
                            string visuPressMasterDataFilename = GeneralSettings.GetVisuPressMasterDataFilename();
                            if (visuPressMasterDataFilename != null && visuPressMasterDataFilename != "")
                            {
                                string masterdataFile = Path.Combine(entry, visuPressMasterDataFilename);
                                if (File.Exists(masterdataFile))
                                {
                                    // The master data file is deserialized into the transport
                                    // type, then converted to a cached record; the record is
                                    // skipped when either result is null.
                                    HumanPatientDataCore coreDataLoaded = await CustomSerializer.LoadFromFile<HumanPatientDataCore>(masterdataFile, false, false, true);
                                    HumanPatientData resultMasterData = await HumanPatientData.FromCore(coreDataLoaded, m_VisuPressSettings);
                                    if (resultMasterData == null || coreDataLoaded == null)
                                    {
                                        continue;
                                    }
                                    // Workaround: If Import File was not saved in current System Format redo correct export handling
                                    if (coreDataLoaded.Birthday.Contains("/Date(") || coreDataLoaded.DateOfExpireInsuranceCard.Contains("/Date("))
                                    {
                                        // The record is converted back with ToCore, so the data
                                        // posted below is in the form the current code produces
                                        // rather than the form read from the file.
                                        coreDataLoaded = await HumanPatientData.ToCore(resultMasterData, m_VisuPressSettings);
                                    }
                                    if (resultMasterData == null || coreDataLoaded == null)
                                    {
                                        continue;
                                    }
                                    // Same-Guid check as in SaveDataAsync, but on a conflict the
                                    // import keeps the customer under a new Guid instead of
                                    // canceling.
                                    HumanPatientData existingMasterData = (HumanPatientData)GetDataById(coreDataLoaded.Guid);
                                    if(existingMasterData != null && coreDataLoaded.AccountNumber != null && coreDataLoaded.AccountNumber != "")
                                    {
                                        if (existingMasterData.AccountNumber.ToLower() != coreDataLoaded.AccountNumber.ToLower())
                                        {
                                            await Logger.LogErrorAsync($"Conflict while importing of Customer (Accountnumber: {coreDataLoaded.Guid})! Existing Customer(Accountnumber: {existingMasterData.AccountNumber}) with same internal Guid and different Accountnumber was found! Creating Clone with new internal Guid.");
                                            // The cached record must be rebuilt from the core
                                            // object after the Guid change, or it would still
                                            // carry the conflicting Id.
                                            coreDataLoaded.Guid = Guid.NewGuid();
                                            resultMasterData = await HumanPatientData.FromCore(coreDataLoaded, m_VisuPressSettings);
                                        }
                                    }
                                    // Customers without an account number take it from a cached
                                    // record with the same Guid, or else get their own Guid in
                                    // lower-case text form as account number, because the server
                                    // call needs a key.
                                    if (coreDataLoaded.AccountNumber == null || coreDataLoaded.AccountNumber == "")
                                    {
                                        if (existingMasterData != null && existingMasterData.AccountNumber != null && existingMasterData.AccountNumber != "")
                                        {
                                            resultMasterData.AccountNumber = existingMasterData.AccountNumber;
                                            coreDataLoaded.AccountNumber = existingMasterData.AccountNumber;
                                        }
                                        else
                                        {
                                            resultMasterData.AccountNumber = coreDataLoaded.Guid.ToString().ToLower();
                                            coreDataLoaded.AccountNumber = coreDataLoaded.Guid.ToString().ToLower();
                                        }
                                    }
                                    // Only customers accepted by the server are linked to this
                                    // collection and possibly added to the cache.
                                    if (await MasterDataWebAPIClient.Http_PostCustomerAsync(coreDataLoaded.AccountNumber, coreDataLoaded))
                                    {
                                        bool isDataAdded = false;                                                                             
                                        
                                        resultMasterData.MasterDataBaseCollection = this;
                                        resultMasterData.IsDirty = false;
                                        // A customer already cached under this Id is not added
                                        // again, and its image is not imported.
                                        if (GetDataById(resultMasterData.Id) == null)
                                        {
                                            isDataAdded = AddData(resultMasterData);
                                        }
                                        if (isDataAdded)
                                        {
                                            string visuPressMasterDataImageFilename = GeneralSettings.GetVisuPressMasterDataImageFilename();
                                            if (visuPressMasterDataImageFilename == null || visuPressMasterDataImageFilename == "")
                                            {
                                                continue;
                                            }
                                            string imgFile = Path.Combine(entry, visuPressMasterDataImageFilename);                                     
                                            // Extensions are tried in this order; the first
                                            // existing file ends the search, whether loading and
                                            // saving succeed or not.
                                            string[] imgExtensions = new string[] { ".png", ".PNG", ".jpg", ".JPG", ".jpeg", ".JPEG", ".bmp", ".BMP" };
                                            foreach (string extension in imgExtensions)
                                            {
                                                string imgFileWithExtension = imgFile + extension;
                                                if (File.Exists(imgFileWithExtension))
                                                {
                                                    // SaveNewMasterDataImageAsync must succeed before
                                                    // the image is set on the record; on failure the
                                                    // record keeps the image it had.
                                                    BitmapImage customerImage = (BitmapImage)ImageUtil.GetImageSourceFromLocalFile(imgFileWithExtension);
                                                    if (customerImage == null)
                                                    {
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        if(!await resultMasterData.SaveNewMasterDataImageAsync(customerImage))
                                                        {
                                                            break;
                                                        }
                                                        await resultMasterData.TrySetMasterDataImageAsync(customerImage);
                                                        break;
                                                    }
                                                }
                                            }                                           
                                        }
                                    } 
                                }
                                // progress
                                if (importPercentProgressedCallback != null)
                                {
                                    // Reported as the base plus half of this phase's percentage;
                                    // with 4 folders the values are 0, 25, 50 and 75, so 62, 75
                                    // and 87 are sent, since 0 is not a rise. Folders left by one
                                    // of the continue statements above skip this update.
                                    int percNew = (100 * importProgressIdx) / importCompleteCount;
                                    if (percNew > perc)
                                    {
                                        await importPercentProgressedCallback(importPerc + (percNew / 2));
                                    }
                                    perc = percNew;
                                }
                                importProgressIdx++;
                            }
                        }
                    }
                }
                // A true result means the archive was read and processed, not that every customer
                // was imported.
                return true;
            }
            catch(Exception e)
            {
                await Logger.LogExceptionAsync("ImportCollectionAsync(...) failed!", e);
                return false;
            }            
        }
        

        /// <summary>
        /// Reports progress relative to the base importPerc from the running import; dividing by 33
        /// maps 0-100 to 0-3, so the reported value is at most 3 above the base.
        /// </summary>
        public async Task InternalImportDatabasePercent(int percentLoaded)
        {

            int perc = percentLoaded / 33;
            if (importPercentProgressedCallback != null)
            {
                await importPercentProgressedCallback(importPerc + perc);
            }

        }

        /// <summary>
        /// Writes each requested cached customer as a folder named after its lower-case Guid,
        /// containing the serialized transport data and a png image, then zips these folders with a
        /// marker entry. Returns the zip path inside a temp folder, or null on null input or any
        /// exception.
        /// </summary>
        public override async Task<string> ExportDataAsync(List<Guid> lstMasterDataToExport, PercentProgressCallback percentProgressedCallback = null)
        {
            if (lstMasterDataToExport == null)
            {
                return null;
            }

            try
            {
                string tmpRoot = Path.GetTempPath();
                string tmpPath = "VisuPress Export Tmp";
                string exportPath = Path.GetFullPath(Path.Combine(tmpRoot, tmpPath));
                if (!exportPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    exportPath = exportPath + Path.DirectorySeparatorChar;
                }
                // The export folder is recreated each run, so the zip file below always starts out
                // new even though it is opened with OpenOrCreate.
                if (Exists(exportPath))
                {
                    Delete(exportPath, true);
                }
                CreateDirectory(exportPath);

                int perc = 0;
                int exportProgressIdx = 0;
                // Two steps per requested Id, one for writing the folder and one for zipping it;
                // with 2 Ids the values reported are 25, 50 and 75, and 100 is never sent.
                int exportCompleteCount = lstMasterDataToExport.Count * 2;

                string exportFilename = CreateExportFilename();
                string exportFilepathName = Path.Combine(exportPath, exportFilename);

                List<string> customerDataFolders = new List<string>();
                foreach (Guid exportId in lstMasterDataToExport)
                {
                    // Create new folder for each data
                    string customerFolder = Path.Combine(exportPath, exportId.ToString().ToLower());
                    string masterDataFilename = GeneralSettings.GetVisuPressMasterDataFilename();
                    HumanPatientData masterDataToSave = GetDataById(exportId) as HumanPatientData;
                    HumanPatientDataCore tmpMasterData = await HumanPatientData.ToCore(masterDataToSave, m_VisuPressSettings);
                    // Ids that are not cached or cannot be converted still advance progress but
                    // get no folder, so they are not part of the archive.
                    if (masterDataToSave == null || tmpMasterData == null || masterDataFilename == null || masterDataFilename == "")
                    {
                        if (percentProgressedCallback != null)
                        {
                            int percNew = (100 * exportProgressIdx) / exportCompleteCount;
                            if (percNew > perc)
                            {
                                await percentProgressedCallback(percNew);
                            }
                            perc = percNew;
                        }
                        exportProgressIdx++;
                        continue;
                    }
                    // Folders are listed only after the checks pass, so the zip loop adds just the
                    // records that were written.
                    CreateDirectory(customerFolder);
                    customerDataFolders.Add(customerFolder);                    
                    
                    string masterdataFilepathNameAndDataExtension = Path.Combine(customerFolder, masterDataFilename);
                    // The image is written only when the data file was saved; PatientImage must be
                    // a BitmapImage for the cast below.
                    if (await CustomSerializer.SaveToFile(tmpMasterData, masterdataFilepathNameAndDataExtension, false, false, true))
                    {
                        // save image               
                        if (masterDataToSave.PatientImage != null)
                        {
                            string customerImageFile = GeneralSettings.GetVisuPressMasterDataImageFilename() + ".png";
                            // The image is re-encoded as png whatever its source format, matching
                            // the .png name that import looks for first.
                            BitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create((BitmapImage)masterDataToSave.PatientImage));
                            using (FileStream fileStreamImageFile = new FileStream(Path.Combine(customerFolder, customerImageFile), FileMode.Create))
                            {
                                encoder.Save(fileStreamImageFile);
                            }
                        }
                    }
                    if (percentProgressedCallback != null)
                    {
                        int percNew = (100 * exportProgressIdx) / exportCompleteCount;
                        if (percNew > perc)
                        {
                            await percentProgressedCallback(percNew);
                        }
                        perc = percNew;
                    }
                    exportProgressIdx++;
                }

                // Update mode is required for entries written by CreateEntryFromAny; the archive
                // and the file are closed when the using blocks end.
                using (FileStream exportZipToOpen = new FileStream(exportFilepathName, FileMode.OpenOrCreate))
                {
                    using (ZipArchive archive = new ZipArchive(exportZipToOpen, ZipArchiveMode.Update))
                    {
                        // The marker entry name starts with the prefix that ImportCollectionAsync
                        // skips, so it is never extracted on import.
                        var exportMetaData = archive.CreateEntry("VPExport_MasterData");
                        using (StreamWriter writer = new StreamWriter(exportMetaData.Open()))
                        {
                            writer.WriteLine("This is a VisuPress MasterData Export");
                        }

                        foreach (string folder in customerDataFolders)
                        {
                            // Each customer folder is added to the archive by the shown extension
                            // method, with an empty string as its last argument.
                            ZipArchiveExtension.CreateEntryFromAny(archive, folder, CompressionLevel.Optimal, "");
                            if (percentProgressedCallback != null)
                            {
                                int percNew = (100 * exportProgressIdx) / exportCompleteCount;
                                if (percNew > perc)
                                {
                                    await percentProgressedCallback(percNew);
                                }
                                perc = percNew;
                            }
                            exportProgressIdx++;
                        }
                    }
                }
                // The zip file stays in the temp export folder; the next export deletes it with
                // the folder.
                return exportFilepathName;
            }
            catch(Exception e)
            {
                await Logger.LogExceptionAsync("ExportDataAsync(...) failed!", e);
            }
            return null;
        }
        /// <summary>
        /// Builds the export file name from a fixed prefix, the current timestamp made safe for
        /// file names, and the archive extension from the general settings.
        /// </summary>
        public override string CreateExportFilename()
        {
            // Colons and dots are removed and spaces become underscores, so a time part like
            // "14:05:09" turns into "140509".
            return "VisuPress Export " + DateTime.Now.AsTimestampString(false).Replace(":","").Replace(".","").Replace(" ","_") + GeneralSettings.GetVisuPressArchivDataFileExtension();
        }
        #endregion Data-Communication-Section
    }
}
