/*
 * The public handler signature for results carried in CommunicationResultArgs.
 */
namespace CydeNo.Services
{
    using System;

    public delegate void CommunicationResultHandler(Object sender, CommunicationResultArgs e);
}
