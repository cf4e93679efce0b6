using System.Collections.Generic;
using System.Linq;

namespace CydeNo.OneWorld.ImageService.Transforms
{
    /// <summary>
    /// Groups a collection of ImageTransforms.
    /// </summary>
    internal class TransformGroup : ImageTransform
    {
        /// <summary>
        /// Initializes a new instance of the TransformGroup class.
        /// </summary>
        public TransformGroup()
        {
            Transforms = new List<ImageTransform>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformGroup"/> class.
        /// </summary>
        /// <param name="transform">The transform.</param>
        public TransformGroup(ImageTransform transform)
            : this()
        {
            Transforms.Add(transform);
        }

        /// <summary>
        /// Gets collection of ImageTransforms to combine in order to transform an image.
        /// </summary>
        public List<ImageTransform> Transforms { get; private set; }

        public static bool operator ==(TransformGroup first, TransformGroup second)
        {
            if (ReferenceEquals(first, null))
            {
                return ReferenceEquals(second, null);
            }

            // Equals with a null second argument returns false, so only two nulls compare equal.
            return first.Equals(second);
        }

        public static bool operator !=(TransformGroup first, TransformGroup second)
        {
            return !(first == second);
        }

        public override int GetHashCode()
        {
            // The XOR seed makes an empty group hash to 1 << 30, and because XOR ignores order,
            // groups with the same transforms in a different order share a hash.
            const int Start = 1 << 30;
            return Transforms.Aggregate(Start, (current, imageTransform) => current ^ imageTransform.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            var other = obj as TransformGroup;
            return !ReferenceEquals(other, null) && Equals(other);
        }

        public bool Equals(TransformGroup other)
        {
            // This uses the overloaded ==, which handles null on its own without recursing back
            // into this method.
            if (other == null)
            {
                return false;
            }

            var ts1 = Transforms;
            var ts2 = other.Transforms;
            if (ts1.Count != ts2.Count)
            {
                return false;
            }

            // Transforms are compared in order, since applying the same steps in a different
            // sequence can give a different image.
            return !ts1.Where(
                    (t, i) => !t.Equals(ts2[i])).Any();
        }

        /// <summary>
        /// Transforms an image.
        /// </summary>
        /// <param name="buffer">Image to transform in its original form.</param>
        /// <returns>Transformed image.</returns>
        public override byte[] Transform(byte[] buffer)
        {
            // An empty group returns the input buffer itself rather than a copy.
            var result = buffer;

            foreach (var transform in Transforms)
            {
                // Keep combining transforms
                result = transform.Transform(result);
                // A null from any step stops the chain and is returned, and later transforms never
                // see it.
                if (result == null)
                {
                    return null;
                }
            }

            return result;
        }
    }
}
