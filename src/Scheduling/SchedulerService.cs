using System;
using System.Collections.Generic;
using System.Globalization;

namespace belreren.Scheduling;

public static class SchedulerService
{
    private static readonly List<ScheduleEntry> Schedules = new();

    /// <summary>
    ///     Clears all scheduled entries.
    /// </summary>
    public static void ClearSchedules()
    {
        Schedules.Clear();
    }

    /// <summary>
    ///     Schedules recording to start at <paramref name="startRecording"/> and optionally stop recording at
    ///     <paramref name="endRecording"/>.
    /// </summary>
    /// <param name="startRecording">The time at which recording should start.</param>
    /// <param name="endRecording">The time at which recording should stop.</param>
    public static void ScheduleRecording(DateTime startRecording, DateTime? endRecording)
    {
        var recordingId = Guid.NewGuid();
        Schedules.Add(new ScheduleEntry
        {
            OperaionId = recordingId,
            Action = ScheduledAction.StartRecording,
            ActionTime = startRecording,
            StartAt = startRecording.ToString(CultureInfo.InvariantCulture)
        });

        if (endRecording != null)
            Schedules.Add(new ScheduleEntry
            {
                OperaionId = recordingId,
                Action = ScheduledAction.StopRecording,
                ActionTime = (DateTime)endRecording,
                StopAt = endRecording.Value.ToString(CultureInfo.InvariantCulture)
            });
    }

    public static int RemoveOperation(Guid operationId)
    {
        return Schedules.RemoveAll(x => x.OperaionId == operationId);
    }

    public static int RemoveAction(ScheduledAction scheduledAction)
    {
        return Schedules.RemoveAll(x => x.Action == scheduledAction);
    }

    public static List<ScheduleEntry> GetAllSchedules()
    {
        if (Schedules.Count > 0)
        {
            var l = new List<ScheduleEntry>(Schedules.Count);
            l.AddRange(Schedules);
            l.Sort((x, y) => DateTime.Compare(x.ActionTime, y.ActionTime));
            return l;
        }

        return null;
    }

    public static bool HasScheduledTasks()
    {
        return Schedules.Count > 0;
    }

    public static ScheduledAction CheckSchedules()
    {
        var n = GetNextEntry();

        if (n != null && n.ActionTime <= DateTime.Now)
        {
            Schedules.Remove(n);
            return n.Action;
        }

        return ScheduledAction.None;
    }

    public static ScheduleEntry GetNextEntry()
    {
        var c = Schedules.Count;
        if (c > 0)
        {
            if (c > 1) Schedules.Sort((x, y) => DateTime.Compare(x.ActionTime, y.ActionTime));

            return Schedules[0];
        }

        return null;
    }
}
