using Drive.Entities;
using Drive.Utils;

namespace Drive.Converters
{
    /// <summary>
    /// Converter from a distance in meters to a readable distance, e.g. "1.2 km".
    /// </summary>
    public static class DistanceConverter
    {
        public static string ConvertDistance(double meters)
        {
            GenericMeasure measure = DistanceHelper.GetReadableDistanceMeasure(meters);
            return string.Format("{0} {1}", measure.Value, measure.Unit);
        }
    }
}
