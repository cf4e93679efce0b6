/*
 * Holds an optional saved Mcc, which is nullable so that no value can be stored, plus a delete
 * call.
 */
namespace Drive.Services.Interfaces
{
    public interface IMccStorage
    {
        int? Mcc { get; set; }
        void DeleteSavedMcc();
    }
}
