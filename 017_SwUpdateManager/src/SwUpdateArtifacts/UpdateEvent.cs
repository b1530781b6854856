/*
 * Event payload raised through OnArtifactEvent, pairing a progress stage with a user-facing
 * message.
 */
using System;

namespace SwUpdateManager.SwUpdateArtifacts
{
    public class UpdateEvent : EventArgs
    {
        public Events.UpdateStatus Status;
        public string Message;
    }
}
