namespace VisuPress.CoreTypes
{
    /// <summary>
    /// The gender of a person.
    /// </summary>
    public enum EGenderType
    {
        /// <summary>
        /// Male
        /// </summary>
        Male = 0,
        /// <summary>
        /// Female
        /// </summary>
        Female = 1,
        /// <summary>
        /// Other
        /// </summary>
        Other = 2,
    }
}
