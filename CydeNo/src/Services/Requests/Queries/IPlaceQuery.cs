namespace CydeNo.Services.Requests.Queries
{
    using CydeNo.Services.Entities.Place;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Query for the details of one place; the answer lands in Result.
    /// </summary>
    public interface IPlaceQuery : IQuery
    {
        /// <summary>
        /// Expected media requests per page
        /// </summary>
        Int32 Size { get; set; }
        /// <summary>
        /// List of predescribed imageDimensions
        /// </summary>
        List<MediaImageSize> ImageDimensions { get; set; }
        /// <summary>
        /// Format of media description
        /// </summary>
        RichTextFormat TextFormat { get; set; }
        /// <summary>
        /// Filled with the fetched place once the query has completed.
        /// </summary>
        Place Result { get; set; }
        Guid RequestStateHandle { get; set; }
    }
}
