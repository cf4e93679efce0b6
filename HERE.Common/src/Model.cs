using System.Runtime.Serialization;

namespace HERE.Common
{
    /// <summary>
    /// Represents a model "class".
    /// </summary>
    [DataContract]
    public abstract class Model
    {
        /// <summary>
        /// Protected so only derived data contract types create instances.
        /// </summary>
        protected Model()
        {
        }
    }
}
