/*
 * Keeps a session start time and four raw timer counts (ECG, accelerometer, SYNC and BPTA), which
 * are fed through the internal Timer properties. From these it derives the session position and
 * timestamp using whichever source ranks best. SessionTicks, SessionMilliseconds and AccuracyTicks
 * share one precedence: ECG, then accelerometer, both skipped while SyncLockStatus is true, then
 * SYNC, with BPTA as the fallback. A zero count means a source has not started, so each setter
 * seeds a newly started timer from one already running. Reset clears the counts and restarts the
 * clock; its overload also takes a recorded start time.
 */
using System;

namespace GalraRix
{
    /// <summary>
    /// Synchronization time/timestamp piece of the Summary report for the recording session.
    /// </summary>
    public class SessionTimer
    {
        private Boolean _synchLockStatus; // When true, SyncFrameTimestamp clock is not reset with ECG reference clock.
        private DateTime _startTime;
        private Boolean _isRealTimeClockVerified;

        /// <summary>
        /// Zero means "not started" in every getter and setter below.
        /// </summary>
        private Double  _timerRawECG;
        private Double  _timerRawAccelerometer;
        private Int64   _timerRawSYNC;
        private Int64   _latestBPTATick;

        #region Properties
        /// <summary>
        /// Lock's the timers (the SessionTimestamp is not corrected by ECG synch).
        /// </summary>
        public Boolean SyncLockStatus { get { return this._synchLockStatus; } set { this._synchLockStatus = value; } }

        /// <summary>
        /// Gets or sets the session's natural start time (this can update when the RTC is set through sync packet.
        /// </summary>
        public DateTime StartTime { get { return this._startTime; } internal set { this._startTime = value; } }

        /// <summary>
        /// True if the real-time clock has been verified or set, otherwise current time format is bogus (equal to the date of dotnet base impelementation).
        /// </summary>
        public Boolean IsRealTimeClockVerified { get { return this._isRealTimeClockVerified; } internal set { this._isRealTimeClockVerified = value; } }

        public static String CreateDTMetaMessage( DateTime timeStamp )
        {
            // Fields are day first and unpadded, and milliseconds are dropped, so two stamps
            // within the same second produce the same message.
            return String.Format( "DT:{0},{1},{2},{3},{4},{5}", timeStamp.Day, timeStamp.Month, timeStamp.Year, timeStamp.Hour, timeStamp.Minute, timeStamp.Second );
        }

        /// <summary>
        /// Uses CurrentTime, so the message follows whichever timer source is currently selected.
        /// </summary>
        public String CreateDTMetaMessage() { return CreateDTMetaMessage( this.CurrentTime ); }

        /// <summary>
        /// Get the current timestamp based on the best marker
        /// </summary>
        public DateTime CurrentTime { get { return StartTime.AddTicks( (Int64)( this.SessionMilliseconds * TimeSpan.TicksPerMillisecond ) ); } }

        public Int64 SessionTicks
        {
            get
            {
                // BPTA is the fallback and is returned even when it is zero.
                var _timerBestCurrentTicks = this._latestBPTATick;

                // Example: with ECG at 1500.5, SYNC at 1400 and no lock, the result is 1501
                // (rounded away from zero); with the lock set, the ECG and accelerometer branches
                // are skipped and 1400 is returned.
                if ( !this.SyncLockStatus && this._timerRawECG != 0 )
                    _timerBestCurrentTicks = (Int64)( Math.Round( this._timerRawECG, 0, MidpointRounding.AwayFromZero ) );
                else if ( !this.SyncLockStatus && this._timerRawAccelerometer != 0 )
                    _timerBestCurrentTicks = (Int64)( Math.Round( this._timerRawAccelerometer, 0, MidpointRounding.AwayFromZero ) );
                else if ( this._timerRawSYNC != 0 )
                    _timerBestCurrentTicks = this._timerRawSYNC;

                return _timerBestCurrentTicks;
            }
        }

        public Double SessionMilliseconds
        {
            get
            {
                // Returns the same source value as SessionTicks but unrounded; CurrentTime adds it
                // to StartTime as milliseconds.
                Double _timerBestCurrentMs = this._latestBPTATick;

                if ( !this.SyncLockStatus && this._timerRawECG != 0 )
                    _timerBestCurrentMs = this._timerRawECG;
                else if ( !this.SyncLockStatus && this._timerRawAccelerometer != 0 )
                    _timerBestCurrentMs = this._timerRawAccelerometer;
                else if ( this._timerRawSYNC != 0 )
                    _timerBestCurrentMs = this._timerRawSYNC;

                return _timerBestCurrentMs;
            }
        }

        // Returns the timer accuracy
        public Int64 AccuracyTicks
        {
            get
            {
                // Picked by the same precedence as SessionTicks, so it describes the source
                // currently in use; 5000 applies when only BPTA, or nothing, is available.
                var _timerBestCurrentAccuracyTicks = 5000L;

                if ( !this.SyncLockStatus && this._timerRawECG != 0 )
                    _timerBestCurrentAccuracyTicks = 4L;
                else if ( !this.SyncLockStatus && this._timerRawAccelerometer != 0 )
                    _timerBestCurrentAccuracyTicks = 39L;
                else if ( this._timerRawSYNC != 0 )
                    _timerBestCurrentAccuracyTicks = 1000L;

                return _timerBestCurrentAccuracyTicks;
            }
        }
        #endregion

        internal void Reset()
        {
            this._timerRawECG = 0; this._timerRawAccelerometer = 0; this._timerRawSYNC = 0; this._latestBPTATick = 0;
            // StartTime falls back to the current UTC time and is marked unverified until a
            // recorded time is supplied.
            this.StartTime = DateTime.UtcNow;
            this.IsRealTimeClockVerified = false;
        }

        internal void Reset( DateTime utcWhenRecorded )
        {
            // Reset runs first, so StartTime is UtcNow unless replaced; after LockToCurrent(true)
            // it stays at UtcNow, yet the clock is still marked verified.
            Reset();

            if ( !this._lockToCurrent )
                this.StartTime = utcWhenRecorded;
            this.IsRealTimeClockVerified = true;
        }

        /// <summary>
        /// Read only by Reset(DateTime).
        /// </summary>
        private Boolean _lockToCurrent;

        internal void LockToCurrent( Boolean lockToCurrent )
        {
            this._lockToCurrent = lockToCurrent;
        }

        internal Double TimerECG
        {
            get { return this._timerRawECG; }
            set
            {
                // Example: with SYNC already at 1500 and ECG at 0, setting TimerECG to 20 stores
                // 1500, not 20; a later set of 1504 is stored as given. The incoming value is used
                // only when no other timer is running, and setting zero always stores zero.
                if ( this._timerRawECG == 0 && value != 0 )
                {
                    if ( this._timerRawAccelerometer != 0 ) this._timerRawECG = _timerRawAccelerometer;
                    else if ( this._timerRawSYNC != 0 ) this._timerRawECG = _timerRawSYNC;
                    else if ( this._latestBPTATick != 0 ) this._timerRawECG = this._latestBPTATick;
                    else this._timerRawECG = value;
                }
                else this._timerRawECG = value;
            }
        }

        internal Double TimerACC
        {
            get { return this._timerRawAccelerometer; }
            set
            {
                if ( this._timerRawAccelerometer == 0 && value != 0 )
                {
                    // The seed order here is ECG, then SYNC, then BPTA; the ECG value is rounded
                    // away from zero before it is stored.
                    if ( this._timerRawECG != 0 ) this._timerRawAccelerometer = (Int64)( Math.Round( _timerRawECG, 0, MidpointRounding.AwayFromZero ) );
                    else if ( this._timerRawSYNC != 0 ) this._timerRawAccelerometer = _timerRawSYNC;
                    else if ( this._latestBPTATick != 0 ) this._timerRawAccelerometer = this._latestBPTATick;
                    else this._timerRawAccelerometer = value;
                }
                else this._timerRawAccelerometer = value;
            }
        }

        internal Int64 TimerSYNC
        {
            get { return this._timerRawSYNC; }
            set
            {
                if ( this._timerRawSYNC == 0 && value != 0 )
                {
                    // Seeds from ECG, then accelerometer, then BPTA, rounding the double sources
                    // away from zero.
                    if ( this._timerRawECG != 0 ) this._timerRawSYNC = (Int64)( Math.Round( _timerRawECG, 0, MidpointRounding.AwayFromZero ) );
                    else if ( this._timerRawAccelerometer != 0 ) this._timerRawSYNC = (Int64)( Math.Round( this._timerRawAccelerometer, 0, MidpointRounding.AwayFromZero ) );
                    else if ( this._latestBPTATick != 0 ) this._timerRawSYNC = this._latestBPTATick;
                    else this._timerRawSYNC = value;
                }
                else this._timerRawSYNC = value;
            }
        }

        internal Int64 TimerBPTA
        {
            get { return this._latestBPTATick; }
            set
            {
                if ( this._latestBPTATick == 0 && value != 0 )
                {
                    // Seeds from ECG, then accelerometer, then SYNC.
                    if ( this._timerRawECG != 0 ) this._latestBPTATick = (Int64)( Math.Round( _timerRawECG, 0, MidpointRounding.AwayFromZero ) );
                    else if ( this._timerRawAccelerometer != 0 ) this._latestBPTATick = (Int64)( Math.Round( this._timerRawAccelerometer, 0, MidpointRounding.AwayFromZero ) );
                    else if ( this._timerRawSYNC != 0 ) this._latestBPTATick = _timerRawSYNC;
                    else this._latestBPTATick = value;
                }
                else this._latestBPTATick = value;
            }
        }
    }
}
