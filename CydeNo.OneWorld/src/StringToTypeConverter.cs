namespace CydeNo.OneWorld
{
    /// <summary>
    /// Provides a delegate signature for most common converters from System.String to other types.
    /// </summary>
    /// <typeparam name="T">Destination type of the conversion.</typeparam>
    /// <param name="input">Input string.</param>
    /// <param name="output">Converted value.</param>
    /// <returns>True if the conversion was successful; otherwise false.</returns>
    public delegate bool StringToTypeConverter<T>(string input, out T output);
}
