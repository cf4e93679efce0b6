using System.Collections.Generic;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Theme types list for <see cref="Map"/>.
    /// </summary>
    public class ThemeTypeList : List<ThemeType>
    {
    }
}
