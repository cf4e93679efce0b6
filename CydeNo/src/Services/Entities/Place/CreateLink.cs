using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Link create to create new review object
    /// </summary>
    [DataContract(Name = "CreateLink")]
    public class CreateLink : Link
    {
        /// <summary>
        /// Read from the "method" key. Link supplies the remaining members.
        /// </summary>
        [DataMember(Name = "method")]
        public string Method { get; set; }
    }
}
