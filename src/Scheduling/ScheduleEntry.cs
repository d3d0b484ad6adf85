/*
 * Describes one scheduled recording operation: its id, action, time and the start and stop text.
 * ToString picks which text to show based on the action.
 */
namespace belreren.Scheduling
{
    using libmpv.Extensions;
    using System;

    public class ScheduleEntry
    {
        public ScheduleEntry()
        {
        }

        public Guid OperationId { get; set; }

        public ScheduledAction Action { get; set; }

        public DateTime ActionTime { get; set; }

        public string StartAt { get; set; }

        public string StopAt { get; set; }

        /// <summary>
        /// StartRecording shows StartAt and StopRecording shows StopAt, each after its own prefix.
        /// Any other action value gives Strings.None.
        /// </summary>
        public override string ToString()
        {
            switch (this.Action)
            {
                case ScheduledAction.StartRecording:
                    return Strings.StartPrefix + this.StartAt;
                case ScheduledAction.StopRecording:
                    return Strings.StopPrefix + this.StopAt;
                default:
                    return Strings.None;
            }
        }
    }
}
