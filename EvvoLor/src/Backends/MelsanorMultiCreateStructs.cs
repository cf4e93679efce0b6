/*
 * Serializable envelopes: a multi-create request wrapping a data list, its response carrying data
 * and errors lists, a paged list envelope, and an error body with message and code.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvvoLor.Backends
{
    [DataContract]
    internal class ScbeMultiCreateRequestStructure<T>
    {
        /// <summary>
        /// With no Name set on DataMember, the serialized key is the property name itself, so
        /// renaming a property changes the wire format.
        /// </summary>
        [DataMember]
        public List<T> data { get; set; }
    }

    [DataContract]
    internal class ScbeMultiCreateResponseStructure<T>
    {
        [DataMember]
        public List<T> data { get; set; }

        [DataMember]
        public List<MelsanorMultiCreateError> errors { get; set; }
    }

    [DataContract]
    internal class ScbeListStructure<T>
    {
        [DataMember]
        public int total { get; set; }

        [DataMember]
        public int startIndex { get; set; }

        [DataMember]
        public int count { get; set; }

        [DataMember]
        public List<T> data { get; set; }
    }

    [DataContract]
    internal class MelsanorErrorStructure
    {
        [DataMember]
        public string errorMessage { get; set; }

        [DataMember]
        public string errorCode { get; set; }
    }
}
