namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Converts the shoe size codes of a core data into their text.
    /// </summary>
    public delegate string ConvertShoeSizeCodes(ShoeSizeCodes shoeSizeCodes);
}
