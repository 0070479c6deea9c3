using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// An image sent with a core data.
    /// </summary>
    [DataContract]
    public class ImageDataCore
    {
        /// <summary>
        /// The image file, base64 encoded.
        /// </summary>
        [DataMember]
        public string Base64Image { get; set; }
    }
}
