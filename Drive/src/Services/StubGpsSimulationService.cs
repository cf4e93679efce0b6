/*
 * Implements the GPS simulation interface with no behaviour: getters return fixed empty, zero or
 * false values, setters discard what they receive, and Initialize, Play and Stop do nothing.
 */
using Drive.Services.Interfaces;
using System;

namespace Drive.Services
{
    public class StubGpsSimulationService : IGpsSimulationService
    {
        /// <summary>
        /// Empty rather than null, so callers can enumerate AvailableLogs without a null check.
        /// </summary>
        private String[] availableLogs = new String[] { };

        public String[] AvailableLogs
        {
            get
            {
                return availableLogs;
            }
        }

        public string File
        {
            get
            {
                // Returns an empty string whatever was last assigned.
                return "";
            }
            set
            {
            }
        }

        public void Initialize()
        {
        }

        public int IterationCount
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public bool Loop
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public void Play()
        {
        }

        public bool PlayAll
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Always false, since Play never starts anything.
        /// </summary>
        public bool Running
        {
            get
            {
                return false;
            }
        }

        public int SpeedUp
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public void Stop()
        {
        }
    }
}
