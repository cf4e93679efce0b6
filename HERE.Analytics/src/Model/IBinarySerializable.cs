/*
 * Contract for writing an object to a binary stream and reading it back.
 */
using System.IO;

namespace HERE.Analytics.Model
{
    public interface IBinarySerializable
    {
        void Serialize(BinaryWriter writer);

        void Deserialize(BinaryReader reader);
    }
}
