/*
 * A serializable floor with a numeric Index and a display Name.
 */
using System.Runtime.Serialization;

namespace CydeNo.OneWorld.Venue.Dto
{
    [DataContract(Name = "Floor")]
    public class Floor
    {
        /// <summary>
        /// One shared instance with Index 0 and Name "0". Its setters are public, so changing
        /// ZeroFloor changes it for every user.
        /// </summary>
        private static Floor zeroFloor = new Floor(0, "0");

        public Floor(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public static Floor ZeroFloor
        {
            get
            {
                return zeroFloor;
            }
        }

        [DataMember(Name = "Index")]
        public int Index { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }
    }
}
