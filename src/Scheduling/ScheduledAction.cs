namespace belreren.Scheduling;

/// <summary>
/// Action a schedule entry performs when due; None signals that nothing is due.
/// </summary>
public enum ScheduledAction
{
    None,
    StartRecording,
    StopRecording
}
