namespace Drive.Common.Entities
{
    /// <summary>
    /// One stretch of a commute track: its traffic level and its share of the track length.
    /// </summary>
    public class TrafficInfo
    {
        public TrafficInfo(uint level, double percentLength)
        {
            Level = level;
            PercentLength = percentLength;
        }

        public uint Level { get; private set; }
        public double PercentLength { get; private set; }
    }
}
