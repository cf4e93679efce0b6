using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Nokia.CALTATO;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents info bubble data for a <see cref="PtStop"/>.
    /// </summary>
    [InfoBubbleType(typeof(PtBubble))]
    [DataContract(Name = "PtInfoBubbleData")]
    public class PtInfoBubbleData : PositionInfoBubbleData, IEquatable<PtInfoBubbleData>
    {
        /// <summary>
        /// PT stop information.
        /// </summary>
        private ITransitStopInfo stopInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="PtInfoBubbleData"/> class.
        /// </summary>
        public PtInfoBubbleData()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PtInfoBubbleData"/> class.
        /// </summary>
        /// <param name="settings">MapsSDK settings.</param>
        public PtInfoBubbleData(IMapSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Gets or sets the PT stop information.
        /// </summary>
        internal ITransitStopInfo StopInfo
        {
            get
            {
                return this.stopInfo;
            }

            set
            {
                this.stopInfo = value;
                // The description is rebuilt from the line names on every set. A null stop or a
                // stop with no lines gives an empty string.
                this.Description = string.Join(", ", PtInfoBubbleData.GetLineNames(value));
                this.OnPropertyChanged("StopInfo");
            }
        }

        /// <summary>
        /// Check whether the object is equal to other PtIndoBubbleData
        /// </summary>
        /// <param name="other">PtInfoBubbleData object</param>
        /// <returns>Return true if the objects are equal</returns>
        public bool Equals(PtInfoBubbleData other)
        {
            if (this.StopInfo == null)
            {
                // Without stop info, equality depends on the base marker comparison alone.
                return base.Equals((IMarker)other);
            }
            
            // The cast to object makes this call the stop info's own Equals override instead of an
            // interface method.
            return base.Equals((IMarker)other) && other != null && ((object)this.StopInfo).Equals(other.StopInfo);
        }

        /// <summary>
        /// Gets PT stop's line names.
        /// </summary>
        /// <param name="stopInfo">PT stop information.</param>
        /// <returns>List of line names</returns>
        private static string[] GetLineNames(ITransitStopInfo stopInfo)
        {
            if (stopInfo == null || stopInfo.Lines == null)
            {
                return new string[0];
            }

            var lines = new string[stopInfo.Lines.Count];

            for (int i = 0; i < lines.Length; ++i)
            {
                // The names keep the order of the stop's lines; a null OfficialName is joined as
                // an empty entry.
                lines[i] = stopInfo.Lines[i].OfficialName;
            }

            return lines;
        }
    }
}
