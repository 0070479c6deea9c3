using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// What a core data has in its database folder beside its master data file.
    /// </summary>
    [DataContract]
    public class CoreDataLinks
    {
        /// <summary>
        /// The file name of the master data image; empty if there is none.
        /// </summary>
        [DataMember]
        public string Image { get; set; } = string.Empty;

        /// <summary>
        /// The folder of the record files; empty if there are none.
        /// </summary>
        [DataMember]
        public string Records { get; set; } = string.Empty;
    }
}
