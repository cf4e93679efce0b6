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
    }
}
