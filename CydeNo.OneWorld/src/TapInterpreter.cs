using System;
using System.Windows;

namespace CydeNo.OneWorld
{
    internal class TapInterpreter : IDisposable
    {
        /// <summary>
        /// Ticks from DateTime.Now are converted to milliseconds before being compared with this
        /// limit.
        /// </summary>
        internal const long DoubleClickSpeed = 350; // ms; default speed according to msdn
        private const double MaxMoveDistance = 50;

        private object singleClickSender;
        private Point singleClickPoint;
        /// <summary>
        /// Times are stored in ticks of 100 ns; 350 ms equals 3,500,000 ticks.
        /// </summary>
        private long singleClickSenderLastClick;

        private object dblClickSender;
        private Point dblClickPoint;
        private long dblClickSenderLastClick;

        /// <summary>
        /// Ensure that any reference to the tap senders is dereferenced.
        /// </summary>
        public void Dispose()
        {
            singleClickSender = null;
            dblClickSender = null;
        }

        internal void RegisterSingleTapEvent(object sender, Point pt)
        {
            singleClickSender = sender;
            singleClickPoint = pt;
            singleClickSenderLastClick = DateTime.Now.Ticks;
        }

        internal void RegisterDoubleTapEvent(object sender, Point pt)
        {
            dblClickSender = sender;
            dblClickPoint = pt;
            dblClickSenderLastClick = DateTime.Now.Ticks;
        }

        internal bool IsDoubleTap()
        {
            if (dblClickSender != null && 
                singleClickSender != null)
            {
                // Absolute difference, so the order of the two registrations does not matter.
                long dif = Math.Abs((dblClickSenderLastClick - singleClickSenderLastClick));
                long difMs = dif / TimeSpan.TicksPerMillisecond;
                bool isSpeedMet = difMs <= DoubleClickSpeed;
                bool isObjectMatch = dblClickSender != null && this.singleClickSender.Equals(dblClickSender);                                          

                // when clicking two different objects the first call is a single tap and the second is a double tap.
                // a single tap on the same object which is followed by a tap on a different object 
                // results in a call of two single taps
                if (isObjectMatch && isSpeedMet && Extensions.Distance(singleClickPoint, dblClickPoint) <= MaxMoveDistance)
                {
                    return true;
                }                
            }
            return false;
        }
    }
}
