using System;
using System.Runtime.Serialization;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// The core form of a <see cref="RemarkItem"/>.
    /// </summary>
    [DataContract]
    public class RemarkItemCore
    {
        /// <summary>
        /// The core form of the remark item.
        /// </summary>
        public RemarkItemCore(RemarkItem item)
        {
            Label = item.Label;
            Text = item.Text;
            IsMarker = item.IsMarker;
            SymbolText = item.SymbolText;
            CreationDateTime = item.CreationDateTime;
            LastChangedDateTime = item.LastChangedDateTime;
            Version = item.Version;
        }

        /// <summary>
        /// The label.
        /// </summary>
        [DataMember]
        public string Label { get; set; }

        /// <summary>
        /// The text.
        /// </summary>
        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// Whether the remark is a marker.
        /// </summary>
        [DataMember]
        public bool IsMarker { get; set; }

        /// <summary>
        /// The symbol shown with the remark.
        /// </summary>
        [DataMember]
        public string SymbolText { get; set; }

        /// <summary>
        /// When the remark was created (UTC).
        /// </summary>
        [DataMember]
        public DateTime CreationDateTime { get; set; }

        /// <summary>
        /// When the remark was changed last (UTC).
        /// </summary>
        [DataMember]
        public DateTime LastChangedDateTime { get; set; }

        /// <summary>
        /// The version of the remark item.
        /// </summary>
        [DataMember]
        public double Version { get; set; }
    }
}
