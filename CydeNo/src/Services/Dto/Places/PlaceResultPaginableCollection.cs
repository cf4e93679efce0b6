using CydeNo.Services.Entities.Place;
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// Class that represents the available datatype for a result
    /// </summary>
    /// <typeparam name="TItems">The item type of the paginable collection.</typeparam>
    [DataContract(Name = "PlaceResultPaginableCollection")]
    public class PlaceResultPaginableCollection<TItems>
    {
        /// <summary>
        /// Gets or sets Total available
        /// </summary>
        [DataMember(Name = "available")]
        public int Total { get; set; }

        /// <summary>
        /// Gets or sets Link for data creation
        /// </summary>
        [DataMember(Name = "create")]
        public CreateLink Create { get; set; }

        /// <summary>
        /// Gets or sets Offset to fetch additional results
        /// </summary>
        [DataMember(Name = "offset")]
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets Items of the result
        /// </summary>
        [DataMember(Name = "items")]
        public TItems[] Items { get; set; }

        /// <summary>
        /// Gets or sets Reference to previous results
        /// </summary>
        public string Prev { get; set; }

        /// <summary>
        /// Gets or sets Reference to next results
        /// </summary>
        [DataMember(Name = "next")]
        public string Next { get; set; }
    }
}
