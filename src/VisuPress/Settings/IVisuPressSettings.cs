namespace VisuPress
{
    /// <summary>
    /// Settings of the VisuPress application. The application implements it and hands it in to every master data and collection class.
    /// </summary>
    public interface IVisuPressSettings
    {
        /// <summary>
        /// The product's folder and file names.
        /// </summary>
        GeneralSettingsBase GeneralSettings { get; }

        /// <summary>
        /// The measuring mode of the application, for example "CattleUngulaH_Measuring".
        /// </summary>
        string VisuPressMode { get; }
    }
}
