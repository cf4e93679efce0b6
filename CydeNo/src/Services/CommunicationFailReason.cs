/*
 * Reasons a communication failed. None is zero, so default(CommunicationFailReason) and any field
 * left unset read as None.
 */
namespace CydeNo.Services
{
    public enum CommunicationFailReason
    {
        None,
        Unknown,
        CommunicationException,       
        CommunicationTimeout,
        CommunicationNoNetwork,
        CommunicationNoRoaming,
        CommunicationAborted,
        AddContentFailed
    }
}
