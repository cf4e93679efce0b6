/*
 * A two-value status where OK is zero, so an unset status reads as OK.
 */
namespace CydeNo.UIProcess.Events
{
    public enum OperationStatus
    {
        OK,
        FAILED
    }
}
