/*
 * Holds the draft of a commute being created or edited, along with which part of it is being
 * edited. The edit state drives the lifecycle. Setting it to None through SetCurrentEditState
 * clears the draft endpoints, times and id, while other states leave the data in place. The Has
 * properties are null checks on the draft.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;

namespace Drive.Entities
{
    public class CommuteEditInfo
    {
        #region Properties

        public EditState CurrentEditState { get; set; }
        public uint CommuteId { get; set; }
        public Destination StartPoint { get; set; }
        public Destination EndPoint { get; set; }
        public DateTime? ToTime { get; set; }
        public DateTime? BackTime { get; set; }
        public GeoCoordinate SavedPosition { get; set; }
        public bool UseCurrentPosition { get; set; }
        public bool IsStartPointCurrentPosition { get; set; }
        public bool IsManualCreation { get; set; }
        /// <summary>
        /// Created empty in the constructor and not cleared by SetCurrentEditState, so ids
        /// collected here outlive an edit session.
        /// </summary>
        public List<uint> FreshCreatedCommutes { get; set; }

        public bool IsCommuteEditMode
        {
            get { return (CurrentEditState != EditState.None); }
        }

        public bool HasStartPoint
        {
            get { return (StartPoint != null); }
        }

        public bool HasEndPoint
        {
            get { return (EndPoint != null); }
        }

        public bool HasToTime
        {
            get { return (ToTime.HasValue); }
        }

        public bool HasBackTime
        {
            get { return (BackTime.HasValue); }
        }

        #endregion

        public CommuteEditInfo()
        {
            CurrentEditState = EditState.None;
            FreshCreatedCommutes = new List<uint>();
        }

        /// <summary>
        /// Writing CurrentEditState directly skips the reset, so leave edit mode through this
        /// method.
        /// </summary>
        public void SetCurrentEditState(EditState newEditState)
        {
            // if new state is to exit the commute editing mode - reset the commute
            if (newEditState == EditState.None)
            {
                // SavedPosition, UseCurrentPosition, IsStartPointCurrentPosition, IsManualCreation
                // and FreshCreatedCommutes are not reset here.
                StartPoint = null;
                EndPoint = null;
                ToTime = null;
                BackTime = null;
                CommuteId = 0;
            }

            CurrentEditState = newEditState;
        }

        #region Edit State enum

        public enum EditState
        {
            None,
            StartPoint,
            EndPoint,
            ToTime,
            BackTime
        }

        #endregion
    }
}
