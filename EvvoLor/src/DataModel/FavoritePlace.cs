namespace EvvoLor.DataModel
{
    /// <summary>
    /// FavoritePlace adds no members to Place. It maps to "favoritePlace", uses soft delete and can
    /// be added to collections.
    /// </summary>
    [ScbeType("favoritePlace")]
    [ScbeSoftDelete(true)]
    [ScbeCollectionMember(true)]

    public class FavoritePlace : Place
    {
        /// <summary>
        /// A copy of the place's data that is not stored yet (no local or client id).
        /// </summary>
        public object Clone()
        {
            return EvvoLor.JsonConverter.ScbeJsonConverter.Deserialize<FavoritePlace>(EvvoLor.JsonConverter.ScbeJsonConverter.Serialize(this));
        }
    }
}
