/*
 * Carries one connection diagnostics report as event data: manager name, connection id, status and
 * message. Properties have private setters, so only the constructor assigns them, and the
 * DataMember attributes let a data contract serializer carry all five.
 */
using System;
using System.Runtime.Serialization;

namespace GalraRix
{
    [DataContract]
    public sealed class SemConnectionDiagnosticsEventArgs : EventArgs
    {
        public SemConnectionDiagnosticsEventArgs(string managerName, string connectionId, SemConnectionDiagnosticsStatus status, string connectionMessage)
        {
            ManagerName = managerName;
            ConnectionId = connectionId;
            Status = status;
            Message = connectionMessage;
            // Stamped with local time when the object is constructed; it is not a constructor
            // argument, so callers cannot supply their own time.
            EventTimeStamp = DateTime.Now;
        }

        [DataMember]
        public string ManagerName { get; private set; }

        [DataMember]
        public DateTime EventTimeStamp { get; private set; }

        [DataMember]
        public string ConnectionId { get; private set; }

        [DataMember]
        public SemConnectionDiagnosticsStatus Status { get; private set; }

        [DataMember]
        public string Message { get; private set; }
    }
}
