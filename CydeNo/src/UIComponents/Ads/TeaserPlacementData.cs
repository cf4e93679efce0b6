using System;
using CydeNo.Services.Dto.Ads;

namespace CydeNo.UIComponents.Ads
{
    /// <summary>
    /// Encapsulates Teaser Placement Response.
    /// </summary>
    public class TeaserPlacementData
    {
        /// <summary>
        /// Private constructor
        /// </summary>
        private TeaserPlacementData()
        {
        }

        /// <summary>
        /// Gets the spot type of the <see cref="TeaserPlacementData"/> instance.
        /// </summary>
        public TeaserSpotType Spot { get; private set; }

        /// <summary>
        /// Creates a new <see cref="TeaserPlacementData"/> instance.
        /// </summary>
        /// <param name="placementResponse">Teaser Placement Response instance</param>
        /// <exception cref="ArgumentException"> Is thrown when the placementResponse specifies an unsupported spot type.</exception>
        /// <returns>Instance of <see cref="TeaserPlacementData"/>.</returns>
        public static TeaserPlacementData Create(TeaserPlacementResponse placementResponse)
        {
            // A null response is reported with ArgumentNullException, separately from the
            // ArgumentException thrown for an unknown spot.
            if (placementResponse == null)
            {
                throw new ArgumentNullException("placementResponse", "The TeaserPlacementResponse is null");

            }

            TeaserSpotType spot;

            // The match is exact and case-sensitive. "Map", an empty string or a null Spot falls
            // to the default case and throws.
            switch (placementResponse.Spot)
            {
                case "map":
                    spot = TeaserSpotType.Map;
                    break;

                case "list":
                    spot = TeaserSpotType.List;
                    break;

                default:
                    throw new ArgumentException("Only map and list spot types are supported");
            }

            // Instances are built only here, so Spot is always Map or List.
            return new TeaserPlacementData()
            {
                Spot = spot
            };
        }
    }
}
