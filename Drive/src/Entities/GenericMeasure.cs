namespace Drive.Entities
{
    /// <summary>
    /// A formatted value and its unit, shown side by side (e.g. "250" and "m").
    /// </summary>
    public class GenericMeasure
    {
        public string Value { get; set; }
        public string Unit { get; set; }
    }
}
