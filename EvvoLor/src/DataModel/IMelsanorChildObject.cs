/*
 * Contract for model objects that expose a settable Parent reference.
 */
namespace EvvoLor.DataModel
{
    internal interface IScbeChildObject
    {
        Parent parent { get; set; }
    }
}
