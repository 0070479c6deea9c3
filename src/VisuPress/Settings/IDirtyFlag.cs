namespace VisuPress
{
    /// <summary>
    /// An object that knows whether it has changes since the last save.
    /// </summary>
    public interface IDirtyFlag
    {
        /// <summary>
        /// Gets or sets whether the object has changes since the last save.
        /// </summary>
        bool IsDirty { get; set; }
    }
}
