/*
 * Wraps one activity-count message for event handlers. The message's Data becomes the count, its
 * sub-type picks ZeroCrossing, TimeAbove or Integration, and the message itself is kept in
 * MessageInfo.
 */
using System;

namespace GalraRix
{
    public sealed class ActivityCountEventArgs : SemMessageEventArgs
    {
        public enum ActivityCountType
        {
            ZeroCrossing,
            Integration,
            TimeAbove
        }

        private int _activityCount = 0;
        private ActivityCountType _type;

        public ActivityCountEventArgs(SemMessage activityCount)
            : base()
        {
            this.ActivityCount = activityCount.Data;
            // A sub-type outside these three cases leaves Type at its default value, ZeroCrossing,
            // which is the first enum member.
            switch (activityCount.SubMessage)
            {
                case SemMessageSubType.ActivityCountZeroCrossing:
                    this.Type = ActivityCountType.ZeroCrossing;
                    break;
                case SemMessageSubType.ActivityCountTimeAbove:
                    this.Type = ActivityCountType.TimeAbove;
                    break;
                case SemMessageSubType.ActivityCountIntegration:
                    this.Type = ActivityCountType.Integration;
                    break;
                default:
                    break;
            }

            // MessageInfo holds the single source message as a one-element array.
            this.MessageInfo = new SemMessage[] { activityCount };
        }

        public int ActivityCount
        {
            get { return _activityCount; }
            set { _activityCount = value; }
        }

        public ActivityCountType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public override string ToString()
        {
            // For example, Data 42 from an integration message prints "ActivityCountEventArgs:
            // Data=42 Type=Integration".
            return "ActivityCountEventArgs: Data=" + this.ActivityCount + " Type=" + this.Type;
        }
    }
}
