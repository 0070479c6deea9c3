using System;
using System.Globalization;
using System.Runtime.Serialization;
using VisuPress.CoreTypes;

namespace Talmevio.AppConstructionKit.AppControls
{
    /// <summary>
    /// A remark on a master data: a labeled text with its creation and last change times (UTC).
    /// </summary>
    [DataContract]
    public class RemarkItem
    {
        // The version of a new remark item.
        private const double CURRENTVERSION = 3.0;

        #region Member

        [DataMember(Name = "Label")]
        private string m_Label;

        [DataMember(Name = "Text")]
        private string m_Text;

        [DataMember(Name = "IsMarker")]
        private bool m_IsMarker;

        [DataMember(Name = "SymbolText")]
        private string m_SymbolText;

        [DataMember(Name = "CreationDateTime")]
        private DateTime m_CreationDateTime;

        [DataMember(Name = "LastChangedDateTime")]
        private DateTime m_LastChangedDateTime;

        [DataMember(Name = "Version")]
        private double m_Version;

        #endregion Member

        #region Constructors

        /// <summary>
        /// A new remark, created now.
        /// </summary>
        /// <param name="label">The label, for example "#1".</param>
        /// <param name="text">The text.</param>
        public RemarkItem(string label, string text)
        {
            m_Label = label;
            m_Text = text;
            m_SymbolText = string.Empty;
            m_CreationDateTime = DateTime.UtcNow;
            m_LastChangedDateTime = m_CreationDateTime;
            m_Version = CURRENTVERSION;
        }

        /// <summary>
        /// The remark of a core data.
        /// </summary>
        public RemarkItem(RemarkItemCore core)
        {
            m_Label = core.Label;
            m_Text = core.Text;
            m_IsMarker = core.IsMarker;
            m_SymbolText = core.SymbolText;
            m_CreationDateTime = core.CreationDateTime;
            m_LastChangedDateTime = core.LastChangedDateTime;
            m_Version = core.Version;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The label.
        /// </summary>
        public string Label
        {
            get { return m_Label; }
        }

        /// <summary>
        /// The text.
        /// </summary>
        public string Text
        {
            get { return m_Text; }
        }

        /// <summary>
        /// Whether the remark is a marker.
        /// </summary>
        public bool IsMarker
        {
            get { return m_IsMarker; }
            set { m_IsMarker = value; }
        }

        /// <summary>
        /// The symbol shown with the remark.
        /// </summary>
        public string SymbolText
        {
            get { return m_SymbolText; }
            set { m_SymbolText = value; }
        }

        /// <summary>
        /// When the remark was created (UTC).
        /// </summary>
        public DateTime CreationDateTime
        {
            get { return m_CreationDateTime; }
            set { m_CreationDateTime = value; }
        }

        /// <summary>
        /// When the remark was changed last (UTC).
        /// </summary>
        public DateTime LastChangedDateTime
        {
            get { return m_LastChangedDateTime; }
            set { m_LastChangedDateTime = value; }
        }

        /// <summary>
        /// The creation time for display, in local time.
        /// </summary>
        public string CreationDateTimeString
        {
            get { return m_CreationDateTime.ToLocalTime().ToString("g", CultureInfo.CurrentCulture); }
        }

        /// <summary>
        /// The last change time for display, in local time.
        /// </summary>
        public string LastChangedDateTimeString
        {
            get { return m_LastChangedDateTime.ToLocalTime().ToString("g", CultureInfo.CurrentCulture); }
        }

        /// <summary>
        /// The version of the remark item (2.0 items are rebuilt by the master data's correction check).
        /// </summary>
        public double Version
        {
            get { return m_Version; }
        }

        #endregion Properties
    }
}
