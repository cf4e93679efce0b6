/*
 * Wraps a map library line-attributes object and exposes its cap style, color, joint style and
 * width as app-level types. Each value is converted on every get and set, so the wrapper keeps no
 * second copy of the values. The static ConvertFrom pair translates between a wrapper and a
 * library object. The private enum mappings fall back to butt caps and miter joints for values
 * they do not name. Equality and hashing use the same four converted values, so equal wrappers
 * hash alike.
 */
using Nokia.CALTATO;
using RefLineAttributes = Nokia.CALTATO.LineAttributes;
using RefILineAttributes = Nokia.CALTATO.ILineAttributes;

namespace CydeNo.OneWorld
{
    public class LineAttribute
    {
        /// <summary>
        /// Created in the constructor and never replaced. All four properties read and write it
        /// directly, and LineAttributes hands out this same instance.
        /// </summary>
        private readonly ILineAttributes lineAttributes;

        public LineAttribute()
        {
            lineAttributes = new RefLineAttributes();
        }

        public LineCapStyle CapStyle
        {
            get { return CapStyleConvertFrom(lineAttributes.CapStyle); }
            set { lineAttributes.CapStyle = CapStyleConvertFrom(value); }
        }

        public System.Windows.Media.Color Color
        {
            get { return PolylineBase.ColorConvertFrom(lineAttributes.Color); }
            set { lineAttributes.Color = PolylineBase.ColorConvertFrom(value); }
        }

        public LineJointStyle JointStyle
        {
            get { return JointStyleConvertFrom(lineAttributes.JointStyle); }
            set { lineAttributes.JointStyle = JointStyleConvertFrom(value); }
        }

        public uint Width
        {
            get { return lineAttributes.Width; }
            set { lineAttributes.Width = value; }
        }

        /// <summary>
        /// Returns the live wrapped object, not a copy, so changes made through it show up in this
        /// wrapper's properties.
        /// </summary>
        internal ILineAttributes LineAttributes
        {
            get { return lineAttributes; }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as LineAttribute;
            if (other == null)
            {
                return false;
            }

            // Compares through the property getters, so two wrappers around different library
            // objects are equal when their converted cap, color, joint and width match.
            return CapStyle == other.CapStyle && Color == other.Color && JointStyle == other.JointStyle && Width == other.Width;
        }

        public override int GetHashCode()
        {
            // Combines with XOR the same four values that Equals compares, so objects that are
            // equal always get the same hash.
            int hashCode = CapStyle.GetHashCode();
            hashCode ^= Color.GetHashCode();
            hashCode ^= JointStyle.GetHashCode();
            hashCode ^= Width.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// Converts Nokia.NMAA.ILineAttributes to LineAttribute obj
        /// </summary>
        /// <param name="obj"> object to be converted </param>
        /// <returns> Converted LineAttribute obj</returns>
        internal static LineAttribute ConvertFrom(ILineAttributes obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Builds a wrapper with its own fresh backing object and copies each value through the
            // property setters, so the result shares no state with the argument.
            return new LineAttribute
            {
                CapStyle = CapStyleConvertFrom(obj.CapStyle),
                Color = PolylineBase.ColorConvertFrom(obj.Color),
                JointStyle = JointStyleConvertFrom(obj.JointStyle),
                Width = obj.Width
            };
        }

        /// <summary>
        /// Converts LineAttribute obj to Nokia.NMAA.ILineAttributes
        /// </summary>
        /// <param name="obj"> object to be converted </param>
        /// <returns> Converted ILineAttributes obj</returns>
        internal static ILineAttributes ConvertFrom(LineAttribute obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Creates a new library object rather than returning the wrapper's own backing
            // instance, so later edits to the wrapper don't reach the returned object.
            var lineAtt = new RefLineAttributes();

            lineAtt.CapStyle = CapStyleConvertFrom(obj.CapStyle);
            lineAtt.Color = PolylineBase.ColorConvertFrom(obj.Color);
            lineAtt.JointStyle = JointStyleConvertFrom(obj.JointStyle);
            lineAtt.Width = obj.Width;

            return lineAtt;
        }

        /// <summary>
        /// Any value outside the three named members maps to CAP_BUTT.
        /// </summary>
        private static CapStyle CapStyleConvertFrom(LineCapStyle obj)
        {
            switch (obj)
            {
                case LineCapStyle.ButtCap:
                    return Nokia.CALTATO.CapStyle.CAP_BUTT;

                case LineCapStyle.RoundCap:
                    return Nokia.CALTATO.CapStyle.CAP_ROUND;

                case LineCapStyle.SquareCap:
                    return Nokia.CALTATO.CapStyle.CAP_SQUARE;

                default:
                    return Nokia.CALTATO.CapStyle.CAP_BUTT;
            }
        }

        /// <summary>
        /// An unmatched library value reads back as ButtCap, so such values do not survive a round
        /// trip.
        /// </summary>
        private static LineCapStyle CapStyleConvertFrom(CapStyle obj)
        {
            switch (obj)
            {
                case Nokia.CALTATO.CapStyle.CAP_BUTT:
                    return LineCapStyle.ButtCap;

                case Nokia.CALTATO.CapStyle.CAP_ROUND:
                    return LineCapStyle.RoundCap;

                case Nokia.CALTATO.CapStyle.CAP_SQUARE:
                    return LineCapStyle.SquareCap;

                default:
                    return LineCapStyle.ButtCap;
            }
        }

        /// <summary>
        /// Any value outside the three named members maps to JOINT_MITER, the same default the
        /// reverse mapping uses.
        /// </summary>
        private static JointStyle JointStyleConvertFrom(LineJointStyle obj)
        {
            switch (obj)
            {
                case LineJointStyle.BevelJoint:
                    return Nokia.CALTATO.JointStyle.JOINT_BEVEL;

                case LineJointStyle.MiterJoint:
                    return Nokia.CALTATO.JointStyle.JOINT_MITER;

                case LineJointStyle.RoundJoint:
                    return Nokia.CALTATO.JointStyle.JOINT_ROUND;

                default:
                    return Nokia.CALTATO.JointStyle.JOINT_MITER;
            }
        }

        private static LineJointStyle JointStyleConvertFrom(JointStyle obj)
        {
            switch (obj)
            {
                case Nokia.CALTATO.JointStyle.JOINT_BEVEL:
                    return LineJointStyle.BevelJoint;

                case Nokia.CALTATO.JointStyle.JOINT_MITER:
                    return LineJointStyle.MiterJoint;

                case Nokia.CALTATO.JointStyle.JOINT_ROUND:
                    return LineJointStyle.RoundJoint;

                default:
                    return LineJointStyle.MiterJoint;
            }
        }
    }
}
