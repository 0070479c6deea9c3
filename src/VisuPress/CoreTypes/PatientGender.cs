namespace VisuPress.CoreTypes
{
    /// <summary>
    /// The gender of an animal.
    /// </summary>
    public enum PatientGender
    {
        /// <summary>
        /// male
        /// </summary>
        male = 0,
        /// <summary>
        /// female
        /// </summary>
        female = 1,
    }
}
