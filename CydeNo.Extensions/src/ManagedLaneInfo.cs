/*
 * Lane guidance event data. ManagedLaneInfoEventArgs keeps the library arguments and turns each
 * ILaneInfo into a ManagedLaneInfo, whose Directions and IsOnRoute are copied at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public sealed class ManagedLaneInfo
    {
        internal ManagedLaneInfo(ILaneInfo laneInfo)
        {
            this.Directions = laneInfo.Directions;
            this.IsOnRoute = laneInfo.IsOnRoute;
        }

        public int Directions { get; protected set; }

        public bool IsOnRoute { get; protected set; }
    }

    public class ManagedLaneInfoEventArgs : EventArgs
    {
        readonly ILaneInfoArgs args;
        internal ManagedLaneInfoEventArgs(ILaneInfoArgs args)
        {
            this.args = args;
        }

        public IEnumerable<ManagedLaneInfo> LaneInfo
        {
            get
            {
                // A deferred query: each enumeration reads args.LaneInfo again and builds new
                // ManagedLaneInfo objects.
                return from x in args.LaneInfo select new ManagedLaneInfo(x);
            }
        }
    }
}
