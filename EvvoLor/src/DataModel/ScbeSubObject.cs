using System.Runtime.Serialization;

namespace EvvoLor.DataModel
{
    /// <summary>
    /// The name the newer value types use for MelsanorSubObject.
    /// </summary>
    [DataContract]
    public abstract class ScbeSubObject : MelsanorSubObject
    {
    }
}
