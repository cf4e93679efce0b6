/*
 * Date converter fixed to the dd/MM/yyyy pattern and the invariant culture, used for birth dates
 * in both requests and responses.
 */
using System.Globalization;
using Newtonsoft.Json.Converters;

namespace HERE.Account.Model
{
    internal class JsonRequestDateConverter : IsoDateTimeConverter
    {
        public JsonRequestDateConverter()
        {
            Culture = CultureInfo.InvariantCulture;
            DateTimeFormat = "dd/MM/yyyy";
        }
    }
}
