namespace VisuPress
{
    /// <summary>
    /// The product's folder and file names: the database folder given by the application and the product's fixed file names.
    /// </summary>
    public class GeneralSettingsBase
    {
        #region Member

        private readonly string m_VisuPressDatabaseFolder;

        #endregion Member

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="visuPressDatabaseFolder">The folder of the local master data database (one sub folder for each master data).</param>
        public GeneralSettingsBase(string visuPressDatabaseFolder)
        {
            m_VisuPressDatabaseFolder = visuPressDatabaseFolder;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The folder of the local master data database.
        /// </summary>
        public virtual string GetVisuPressDatabaseFolder()
        {
            return m_VisuPressDatabaseFolder;
        }

        /// <summary>
        /// The file name of the master data file inside a master data folder.
        /// </summary>
        public virtual string GetVisuPressMasterDataFilename()
        {
            return "MasterData.xml";
        }

        /// <summary>
        /// The file name of the master data image, without extension (callers add .png, .jpg or .jpeg).
        /// </summary>
        public virtual string GetVisuPressMasterDataImageFilename()
        {
            return "MasterDataImage";
        }

        /// <summary>
        /// The extension of an export archive.
        /// </summary>
        public virtual string GetVisuPressArchivDataFileExtension()
        {
            return ".vpexport";
        }

        /// <summary>
        /// The extension of a measuring record file.
        /// </summary>
        public virtual string GetVisuPressRecordDataFileExtension()
        {
            return ".vprecord";
        }

        #endregion Methods
    }
}
