/*
 * A plain data holder implementing IARLayoutScreenItem: bearing, distance, info angle and
 * visibility, an opacity hint, a uid, and six Vector3f points. Each point is kept in a backing
 * field that the P1 to P6 properties expose and that the UpdateP1 to UpdateP6 methods write
 * component by component.
 */
using CydeNo.OneWorld.AugmentedReality.Controls;
using Nokia.CALTATO;
using System.Windows;

namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    class ArLayoutScreenItem : IARLayoutScreenItem
    {
        public float Bearing { get; set; }
        public float Distance { get; set; }
        public float InfoAngle { get; set; }
        public bool IsInfoVisible { get; set; }
        public float OpacityHint { get; set; }
        public Vector3f P1 { get { return p1; } set { p1 = value; } }
        public Vector3f P2 { get { return p2; } set { p2 = value; } }
        public Vector3f P3 { get { return p3; } set { p3 = value; } }
        public Vector3f P4 { get { return p4; } set { p4 = value; } }
        public Vector3f P5 { get { return p5; } set { p5 = value; } }
        public Vector3f P6 { get { return p6; } set { p6 = value; } }
        public uint Uid { get; set; }
        /// <summary>
        /// These fields are written directly by the UpdatePn methods, and the P1 to P6 getters
        /// return whatever is stored here.
        /// </summary>
        private Vector3f p1;
        private Vector3f p2;
        private Vector3f p3;
        private Vector3f p4;
        private Vector3f p5;
        private Vector3f p6;


        /// <summary>
        /// Overwrites the X, Y and Z of p1 through the field rather than the property, with no
        /// validation and no change notification. The other five methods follow the same pattern
        /// for their own point.
        /// </summary>
        public void UpdateP1(float x, float y, float z)
        {
            p1.X = x;
            p1.Y = y;
            p1.Z = z;
        }
        public void UpdateP2(float x, float y, float z)
        {
            p2.X = x;
            p2.Y = y;
            p2.Z = z;
        }
        public void UpdateP3(float x, float y, float z)
        {
            p3.X = x;
            p3.Y = y;
            p3.Z = z;
        }
        public void UpdateP4(float x, float y, float z)
        {
            p4.X = x;
            p4.Y = y;
            p4.Z = z;
        }
        public void UpdateP5(float x, float y, float z)
        {
            p5.X = x;
            p5.Y = y;
            p5.Z = z;
        }
        public void UpdateP6(float x, float y, float z)
        {
            p6.X = x;
            p6.Y = y;
            p6.Z = z;
        }
        
    }
}
