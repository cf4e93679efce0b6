/*
 * Declares one read-write CurrentCollection property of type Collection.
 */
using CydeNo.Services.Entities;

namespace CydeNo.UIProcess.ViewModels
{
    public interface ICollectionsViewModel
    {
        Collection CurrentCollection { get; set; }
    }
}
