using System.Collections.Generic;
using Nokia.CALTATO;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents an individual statistics event for the map engine.
    /// Corresponds to a NMAA.Statistics event type.
    /// </summary>
    public class MapEngineStatisticsEvent
    {
        /// <summary>
        /// Name and Parameters are the only members visible outside this assembly, and only this
        /// assembly can set them.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets an <see cref="IReadOnlyDictionary{TKey,TValue}"/> of parameters which describe the event.
        /// </summary>
        public IReadOnlyDictionary<string, string> Parameters { get; internal set; }

        /// <summary>
        /// The figures below are copied one-to-one from the matching IStatisticsObject members and
        /// stay internal.
        /// </summary>
        internal double AvgRt { get; set; }

        internal double AvgValue { get; set; }

        internal int Count { get; set; }

        internal int Failures { get; set; }

        internal double MaxRt { get; set; }

        internal double MaxValue { get; set; }

        internal double MinRt { get; set; }

        internal double MinValue { get; set; }

        internal double SumRt { get; set; }

        internal double SumValue { get; set; }

        /// <summary>
        /// Factory method to convert <paramref name="obj"/> into <see cref="MapEngineStatisticsEvent"/>.
        /// </summary>
        internal static MapEngineStatisticsEvent FromNmaaStatisticsObject(IStatisticsObject obj)
        {
            // Null input gives null, and RetrieveEvents filters such results out.
            if (obj == null) {
                return null;
            }

            return new MapEngineStatisticsEvent
                   {
                       Name = obj.Name,
                       Parameters = obj.Parameters,
                       AvgRt = obj.AvgRT,
                       AvgValue = obj.AvgValue,
                       Count = obj.Count,
                       Failures = obj.Failures,
                       MaxRt = obj.MaxRT,
                       MaxValue = obj.MaxValue,
                       MinRt = obj.MinRT,
                       MinValue = obj.MinValue,
                       SumRt = obj.SumRT,
                       SumValue = obj.SumValue
                   };
        }
    }
}
