using System;
using System.Runtime.Serialization;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// The short info of a customer, as the web API lists it.
    /// </summary>
    [DataContract]
    public class CustomerShortInfo
    {
        /// <summary>
        /// The customer's Guid as a string.
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// The account number.
        /// </summary>
        [DataMember]
        public string AccountNumber { get; set; }

        /// <summary>
        /// The given name.
        /// </summary>
        [DataMember]
        public string GivenName { get; set; }

        /// <summary>
        /// The family name.
        /// </summary>
        [DataMember]
        public string FamilyName { get; set; }

        /// <summary>
        /// The birthday.
        /// </summary>
        [DataMember]
        public DateTime Birthday { get; set; }

        /// <summary>
        /// The gender (<see cref="EGenderType"/>).
        /// </summary>
        [DataMember]
        public int Gender { get; set; }
    }
}
