namespace CydeNo.OneWorld.I18n
{
    /// <summary>
    /// Owner of the country names resource (Countries.resx), read through CountriesStrings.
    /// </summary>
    internal class Countries
    {
    }
}
