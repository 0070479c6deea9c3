using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// The shoe size codes of a text such as "42" or "EU 42; UK 8".
    /// </summary>
    [DataContract]
    public class ShoeSizeCodes
    {
        private const char SEPARATOR = ';';

        [DataMember(Name = "Codes")]
        private List<string> m_Codes = new List<string>();

        /// <summary>
        /// No codes.
        /// </summary>
        public ShoeSizeCodes()
        {
        }

        /// <summary>
        /// A copy of the other codes.
        /// </summary>
        public ShoeSizeCodes(ShoeSizeCodes other)
        {
            m_Codes = new List<string>(other.m_Codes);
        }

        /// <summary>
        /// The codes of the text: split at ";", each trimmed, blanks dropped.
        /// </summary>
        public ShoeSizeCodes(string shoeSizeCodesText)
        {
            m_Codes = (shoeSizeCodesText ?? string.Empty).Split(SEPARATOR)
                .Select(code => code.Trim())
                .Where(code => code.Length > 0)
                .ToList();
        }

        /// <summary>
        /// The codes joined by "; ".
        /// </summary>
        public string ShoeSizeCodesText
        {
            get { return string.Join(SEPARATOR + " ", m_Codes); }
        }
    }
}
