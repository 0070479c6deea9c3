using System.ComponentModel;
using System.Runtime.Serialization;

namespace MasterDataComponents
{
    /// <summary>
    /// CattleType
    /// </summary>
    [DataContract]
    public enum CattleType
    {
        /// <summary>
        /// Cow
        /// </summary>
        [EnumMember]
        [Description("Cow")]
        Cow,
        /// <summary>
        /// Sheep
        /// </summary>
        [EnumMember]
        [Description("Sheep")]
        Sheep,
        /// <summary>
        /// Horse
        /// </summary>
        [EnumMember]
        [Description("Horse")]
        Horse,
    }
}
