/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace CydeNo.UIComponents.SampleData.HereAccount
{
    internal class FacebookTransitionViewModelSampleData
    {
    }
}
