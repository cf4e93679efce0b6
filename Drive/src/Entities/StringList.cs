/*
 * Gives a plain List<string> a type of its own, adding no members.
 */
namespace Drive.Entities
{
    using System.Collections.Generic;

    public class StringList : List<string>
    {
    }
}
