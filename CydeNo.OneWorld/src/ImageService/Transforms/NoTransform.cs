/*
 * Identity transform whose instances all compare equal and share one hash code, so every
 * NoTransform maps to the same key in dictionaries such as those in ImageVariants.
 */
namespace CydeNo.OneWorld.ImageService.Transforms
{
    using System.Threading.Tasks;

    internal class NoTransform : ImageTransform
    {
        public static bool operator ==(NoTransform first, NoTransform second)
        {
            // Null checks come first so that a null left operand never calls Equals.
            if (object.ReferenceEquals(first, null))
            {
                return object.ReferenceEquals(second, null);
            }

            return first.Equals(second);
        }

        public static bool operator !=(NoTransform first, NoTransform second)
        {
            return !(first == second);
        }

        public override byte[] Transform(byte[] buffer)
        {
            // Returns the same array, so callers share the input buffer.
            return buffer;
        }

        public override Task<byte[]> TransformAsync(byte[] buffer)
        {
            return Task.FromResult(buffer);
        }

        public override int GetHashCode()
        {
            return 963258741;
        }

        public override bool Equals(object obj)
        {
            var valueItem = obj as NoTransform;
            return !object.ReferenceEquals(valueItem, null) && this.Equals(valueItem);
        }

        public bool Equals(NoTransform other)
        {
            // Any non-null NoTransform is equal, as the type carries no state.
            return !object.ReferenceEquals(other, null);
        }

        public override string ToString()
        {
            return "NoTransform";
        }
    }
}
