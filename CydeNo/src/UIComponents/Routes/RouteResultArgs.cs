// --------------------------------------------------------------------------
// <summary>
// Route result event args.
// </summary>
// --------------------------------------------------------------------------

namespace CydeNo.UIComponents.Routes
{
    using System;
    using CydeNo.Extensions;
    using CydeNo.Services;

    /// <summary>
    /// Route result event args.
    /// </summary>
    public class RouteResultArgs : EventArgs
    {
        /// <summary>
        /// The empty
        /// </summary>
        public static readonly RouteResultArgs Empty = new RouteResultArgs();

        /// <summary>
        /// Result is null both for Empty and for failure args; a success built with a null route
        /// looks the same as Empty, so check FailReason and Result together.
        /// </summary>
        private readonly ManagedRoute result;
        private readonly CommunicationFailReason failReason;

        /// <summary>
        /// Initializes a new instance of the <see cref="RouteResultArgs" /> class.
        /// </summary>
        public RouteResultArgs()
        {
            // Same state as Empty: no route and FailReason None.
            this.failReason = CommunicationFailReason.None;
            this.result = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RouteResultArgs" /> class.
        /// </summary>
        /// <param name="result">The result.</param>
        public RouteResultArgs(ManagedRoute result)
        {
            this.failReason = CommunicationFailReason.None;
            this.result = result;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RouteResultArgs" /> class.
        /// </summary>
        /// <param name="failReason">The fail reason.</param>
        public RouteResultArgs(CommunicationFailReason failReason)
        {
            // Failure args never carry a route.
            this.failReason = failReason;
            this.result = null;
        }

        /// <summary>
        /// Gets the fail reason.
        /// </summary>
        /// <value>
        /// The fail reason.
        /// </value>
        public CommunicationFailReason FailReason
        {
            get
            {
                return this.failReason;
            }
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public ManagedRoute Result
        {
            get
            {
                return this.result;
            }
        }
    }
}
