/*
 * Keeps one process-wide, in-memory list of recording start and stop entries that every static
 * method reads or changes. ScheduleRecording adds a start entry and, when an end time is given, a
 * stop entry sharing one operation id. Entries can be removed by operation id or by action.
 * CheckSchedules sorts the list by time; if the earliest entry is due against local time, it
 * removes that entry and returns its action. Each call consumes at most one entry, so several due
 * entries need repeated calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace belreren.Scheduling;

public static class SchedulerService
{
    /// <summary>
    /// Shared by every method, and GetNextEntry re-sorts it in place, so its order changes between
    /// calls.
    /// </summary>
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
        // One id links the start and stop entries, so a single RemoveOperation call drops both.
        var recordingId = Guid.NewGuid();
        Schedules.Add(new ScheduleEntry
        {
            OperationId = recordingId,
            Action = ScheduledAction.StartRecording,
            ActionTime = startRecording,
            StartAt = startRecording.ToString(CultureInfo.InvariantCulture)
        });

        // Without an end time only the start entry exists, and no stop is ever scheduled for it.
        if (endRecording != null)
            Schedules.Add(new ScheduleEntry
            {
                OperationId = recordingId,
                Action = ScheduledAction.StopRecording,
                ActionTime = (DateTime)endRecording,
                StopAt = endRecording.Value.ToString(CultureInfo.InvariantCulture)
            });
    }

    /// <summary>
    /// Returns the number of entries removed: 0 for an unknown id, and at most 2 for one scheduled
    /// recording.
    /// </summary>
    public static int RemoveOperation(Guid operationId)
    {
        return Schedules.RemoveAll(x => x.OperationId == operationId);
    }

    public static int RemoveAction(ScheduledAction scheduledAction)
    {
        // Removes the matching action across all operations, for example every pending stop, and
        // returns how many entries went.
        return Schedules.RemoveAll(x => x.Action == scheduledAction);
    }

    public static List<ScheduleEntry> GetAllSchedules()
    {
        // Sorts a copy so the shared list keeps its order, and returns null rather than an empty
        // list when nothing is scheduled.
        if (Schedules.Count > 0)
        {
            var sorted = new List<ScheduleEntry>(Schedules.Count);
            sorted.AddRange(Schedules);
            sorted.Sort((x, y) => DateTime.Compare(x.ActionTime, y.ActionTime));
            return sorted;
        }

        return null;
    }

    public static bool HasScheduledTasks()
    {
        return Schedules.Count > 0;
    }

    public static ScheduledAction CheckSchedules()
    {
        var next = GetNextEntry();

        // Compares against local time. For example, an entry at 20:00 is returned by a check at
        // 20:00:05 but not by one at 19:59.
        if (next != null && next.ActionTime <= DateTime.Now)
        {
            Schedules.Remove(next);
            return next.Action;
        }

        return ScheduledAction.None;
    }

    public static ScheduleEntry GetNextEntry()
    {
        var count = Schedules.Count;
        if (count > 0)
        {
            // Sorting in place puts the earliest ActionTime at index 0. List.Sort is not stable,
            // so entries with equal times may swap places.
            if (count > 1) Schedules.Sort((x, y) => DateTime.Compare(x.ActionTime, y.ActionTime));

            return Schedules[0];
        }

        return null;
    }
}
