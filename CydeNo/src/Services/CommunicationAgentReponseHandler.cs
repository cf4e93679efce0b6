/*
 * An internal handler signature that takes a sender and CommunicationAgentReponseArgs.
 */
namespace CydeNo.Services
{
    using System;

    internal delegate void CommunicationAgentReponseHandler(Object sender, CommunicationAgentReponseArgs e);
}
