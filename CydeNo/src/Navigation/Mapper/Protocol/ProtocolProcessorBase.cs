/*
 * Base for protocol processors. Subclasses fill ActionHandlers and implement Handle. GetVersion
 * pairs MajorVersion with the handlers' largest MinorVersion, passing 0 as the second argument to
 * Max.
 */
using System;
using System.Collections.Generic;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    internal abstract class ProtocolProcessorBase
    {
        public abstract int MajorVersion
        { 
            get; 
        }

        public Version GetVersion()
        {
            return new Version(MajorVersion, ActionHandlers.Max(handler => handler.MinorVersion, 0));
        }

        public abstract Uri Handle(Uri uri, ProtocolVersion? version);

        protected readonly List<IActionNounUriHandler> ActionHandlers = new List<IActionNounUriHandler>();
    }
}
