using System.Runtime.Serialization;
using CydeNo.Extensions;

namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Class that describes a category
    /// </summary>
    [DataContract(Name = "Category")]
    public class Category : Link, System.IEquatable<Category>
    {
        public const string CategoryIdAdministrativeRegion = "administrative-region";

        public const string CategoryIdCityTownVillage = "city-town-village";

        /// <summary>
        /// Raw representaion of the category data
        /// </summary>
        [DataMember(Name = "serializedCategory")]
        public string SerializedCategory { get; set; }

        /// <summary>
        /// Overrides the default equals behaviour for categories
        /// </summary>
        /// <param name="other">another category</param>
        /// <returns>
        /// Value Condition Equivalent <c>true</c> if the object is equivalent to the same instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Category other)
        {
            // Compares by the first field that both sides have set, in this order: Id, Title,
            // Href. SerializedCategory comes last and needs to be set only on this side. For
            // example, the same Id with different Titles counts as equal. Two categories with
            // nothing set are not equal.
            if (object.ReferenceEquals(this, other))
            {
                return true;
            }
            if (other == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(other.Id))
            {
                return Id == other.Id;
            }
            else if (!string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(other.Title))
            {
                return Title == other.Title;
            }
            else if (!string.IsNullOrEmpty(Href) && !string.IsNullOrEmpty(other.Href))
            {
                return Href == other.Href;
            }
            else if (!string.IsNullOrEmpty(SerializedCategory))
            {
                return SerializedCategory.Equals(other.SerializedCategory);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Overriden the default gethash code
        /// </summary>
        /// <returns>Hash code of the category</returns>
        public override int GetHashCode()
        {
            // Equals matches on whichever field both sides have set, so two equal categories may
            // share no field at all (one with Id and Title, one with the same Title only). Only a
            // hash that is the same for every category agrees with it.
            return 0;
        }

        /// <summary>
        /// Set associated icon for category
        /// </summary>
        /// <param name="iconInfo">Place category icon information</param>
        public void SetIcon(ManagedIconInfo iconInfo)
        {
            // Only assigns the inherited Icon property.
            Icon = iconInfo;
        }
    }
}
