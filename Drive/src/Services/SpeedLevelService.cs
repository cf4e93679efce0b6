using System;

namespace Drive.Services
{
    using System.Device.Location;
    using System.Linq;
    using static Drive.ApplicationContext;
    using Drive.FrameworkExtensions;
    using Drive.Services.Interfaces;

    /// <summary>
    /// This class determines the current speed level based on speed.
    /// </summary>
    public class SpeedLevelService : ISpeedLevelService
    {
        #region Events
        public event EventHandler<EventArgs> SpeedLevelChanged;
        #endregion

        #region Fields
        /// <summary>
        /// Speed in km/h; -1 marks that no position has been received yet.
        /// </summary>
        private int lastSpeed;

        // a 5 level diagram to support 4 breaking points
        private int[] currentTable;

        // this is the intervals used to get the current level based on acceleration
        private int[] accelerationTable = new int[] { 15, 35, 60, 85, 115 };
        
        // this is the table to use when breaking
        private int[] breakingTable = new int[] { 0, 25, 50, 75, 105 };

        // The current acceleration level
        private int accelerationLevel;

        // The current breaking level
        private int breakingLevel = 1;
        private bool started;
        #endregion

        #region Services
        private readonly IPositioningService positioning;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the current level
        /// </summary>
        public int CurrentLevel
        {
            get
            {
                // Follows the table matching the last change in speed; equal speed counts as
                // slowing.
                return isAccelerating ? accelerationLevel : breakingLevel;
            }
        }
        private bool isAccelerating;
        #endregion

        #region Constructors

        public SpeedLevelService()
        {
            positioning = ApplicationContext.Services.Positioning;

            this.currentTable = accelerationTable;

            this.started = false;
        }
        #endregion

        #region Methods

        public void Start()
        {
            if (!started)
            {
                // -1 puts both levels in their lowest band and marks the first fix, which then
                // raises no event.
                int fallingSpeed = -1;
                accelerationLevel = GetAccelerationLevel(fallingSpeed);
                breakingLevel = GetBreakingLevel(fallingSpeed);
                lastSpeed = fallingSpeed;
                positioning.PositionChanged += OnPositionChanged;
                started = true;
            }
        }

        /// <summary>
        /// Not guarded by started; calling it twice only removes a handler that is already gone.
        /// </summary>
        public void Stop()
        {
            started = false;
            positioning.PositionChanged -= OnPositionChanged;
        }

        // Helper method to get the current "acceleration" level
        private int GetAccelerationLevel(int speed)
        {
            return GetLevel(this.accelerationTable, speed);
        }

        // Helper method to get the current "breaking" level
        private int GetBreakingLevel(int speed)
        {
            // Speeds below 0 match no band and fall through to 4; only the -1 start value reaches
            // that case.
            if ((speed >= this.breakingTable[0]) && (speed < this.breakingTable[1]))
            {
                return 0;
            }

            if ((speed >= this.breakingTable[1]) && (speed < this.breakingTable[2]))
            {
                return 1;
            }

            if ((speed >= this.breakingTable[2]) && (speed < this.breakingTable[3]))
            {
                return 2;
            }

            if ((speed >= this.breakingTable[3]) && (speed < this.breakingTable[4]))
            {
                return 3;
            }

            return 4;
        }

        private int GetLevel(int[] diagram, int speed)
        {
            if (speed <= diagram[0])
            {
                return 0;
            }

            if ((speed > diagram[0]) && (speed <= diagram[1]))
            {
                return 1;
            }

            if ((speed > diagram[1]) && (speed <= diagram[2]))
            {
                return 2;
            }

            if ((speed > diagram[2]) && (speed <= diagram[3]))
            {
                return 3;
            }

            if ((speed > diagram[3]) && (speed <= diagram[4]))
            {
                return 4;
            }

            return 5;
        }

        // When we get a new position update, calculate the new level. Fire event if different from last level.
        private void OnPositionChanged(object sender, EventArgs<System.Device.Location.GeoCoordinate> e)
        {
            if (double.IsNaN(e.Value.Speed))
            {
                return;
            }

            // current speed in kph
            int currentSpeed = (int)(e.Value.Speed * 3.6);
            int lastAccelerationLevel = this.accelerationLevel;
            int lastBreakingLevel = this.breakingLevel;
            this.isAccelerating = currentSpeed > lastSpeed;
            bool isFirstSpeed = lastSpeed < 0;
            
            // shifts the tables
            this.currentTable = this.isAccelerating ? this.accelerationTable : this.breakingTable;
            this.accelerationLevel = this.GetAccelerationLevel(currentSpeed);
            this.breakingLevel = this.GetBreakingLevel(currentSpeed);
            this.lastSpeed = currentSpeed;

            if (!isFirstSpeed)
            {
                // notify only if there was a change in the level
                if ((this.isAccelerating && accelerationLevel != lastAccelerationLevel)
                    || (!isAccelerating && breakingLevel != lastBreakingLevel))
                {
                    if (SpeedLevelChanged != null)
                    {
                        SpeedLevelChanged(this, new EventArgs());
                    }
                }
            }
        }

        #endregion
    }
}
