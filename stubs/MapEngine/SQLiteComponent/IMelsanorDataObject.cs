// Stand-in for the vendor's native SQLite component: the row of a stored object.
namespace SQLiteComponent
{
    /// <summary>
    /// One stored object: its serialized data and the columns the local store queries.
    /// </summary>
    public interface IMelsanorDataObject
    {
        int localId { get; set; }
        string creatorId { get; set; }
        string type { get; set; }
        bool locallyModified { get; set; }
        string id { get; set; }
        string clientId { get; set; }
        bool deleted { get; set; }
        string data { get; set; }
        string localCollectionId { get; set; }
        string localCollectionIdAdded { get; set; }
        string localCollectionIdRemoved { get; set; }
    }
}
