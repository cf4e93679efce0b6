/*
 * Wraps a Camera.Status in event arguments. The status is fixed at construction and exposed
 * read-only.
 */
using System;
using CydeNo.OneWorld.AugmentedReality.Services;

namespace CydeNo.OneWorld.AugmentedReality.Events
{
    internal class CameraStatusEventArgs : EventArgs
    {
        private readonly Camera.Status status;

        public CameraStatusEventArgs(Camera.Status status)
        {
            this.status = status;
        }

        public Camera.Status Status
        {
            get { return status; }
        }
    }
}
