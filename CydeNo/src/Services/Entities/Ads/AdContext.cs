using System.Device.Location;
using Microsoft.Phone.Maps.Controls;

namespace CydeNo.Services.Entities.Ads
{
  /// <summary>
  /// The context of a particular ad call to NAVSDK.
  /// </summary>
  public class AdContext
  {
    /// <summary>
    /// Position around which the ad should be fetched based on context. 
    /// </summary>
    public GeoCoordinate Position { get; set; }

    /// <summary>
    /// The bounding box for displaying ad.
    /// </summary>
    public LocationRectangle BoundingBox { get; set; }

    /// <summary>
    /// A free form query text that should be used for sponsored ad matching.
    /// </summary>
    public string Query { get; set; }

    /// <summary>
    /// A category ID should be used for sponsored ad matching.
    /// </summary>
    public string PlaceCategory { get; set; }

    /// <summary>
    /// The user selected category name.
    /// </summary>
    public string UserSelectedCategory { get; set; }

    /// <summary>
    /// Type of search.
    /// </summary>
    public SearchType SearchType { get; set; }

    /// <summary>
    /// Determines whether the given object is an ad context with the same values as this instance.
    /// </summary>
    /// <returns>
    /// <c>true</c> if all values are equal; otherwise, <c>false</c>.
    /// </returns>
    /// <param name="obj">An object to compare with this instance.</param>
    public override bool Equals(object obj)
    {
      // Value equality over all six properties. Null, or an object that is not an AdContext, gives
      // false.
      if (obj != null)
      {
        var other = obj as AdContext;

        if (other == null) return false;

        // The reference check comes first, so two nulls or the same instance count as equal. If
        // only this side is null, the contexts differ; otherwise Equals decides.
        if (Position != other.Position)
        {
          if (Position == null) return false;

          if (!Position.Equals(other.Position)) return false;
        }

        if (BoundingBox != other.BoundingBox)
        {
          if (BoundingBox == null) return false;

          if (!BoundingBox.Equals(other.BoundingBox)) return false;
        }

        // String comparison is ordinal and case-sensitive, and null equals only null.
        if (Query != other.Query) return false;

        if (PlaceCategory != other.PlaceCategory) return false;

        if (UserSelectedCategory != other.UserSelectedCategory) return false;

        if (SearchType != other.SearchType) return false;

        return true;
      }
      return false;
    }
  }
}
