using System;
using System.Linq;
using belreren.Scheduling;
using Xunit;

namespace BifElevator.Tests
{
    public sealed class SchedulerServiceTests : IDisposable
    {
        public SchedulerServiceTests() => SchedulerService.ClearSchedules();

        public void Dispose() => SchedulerService.ClearSchedules();

        [Fact]
        public void RecordingsGiveStartAndStopEntriesSortedByTime()
        {
            var now = DateTime.Now;
            SchedulerService.ScheduleRecording(now.AddHours(2), now.AddHours(3));
            SchedulerService.ScheduleRecording(now.AddHours(1), null);

            var all = SchedulerService.GetAllSchedules();

            Assert.Equal(new[] { ScheduledAction.StartRecording, ScheduledAction.StartRecording, ScheduledAction.StopRecording },
                all.Select(x => x.Action));
            Assert.Equal(all.Select(x => x.ActionTime).OrderBy(x => x), all.Select(x => x.ActionTime));
        }

        [Fact]
        public void CheckSchedulesReturnsADueActionOnceThenNone()
        {
            SchedulerService.ScheduleRecording(DateTime.Now.AddMinutes(-1), DateTime.Now.AddHours(1));

            Assert.Equal(ScheduledAction.StartRecording, SchedulerService.CheckSchedules());
            Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
            Assert.Equal(ScheduledAction.StopRecording, SchedulerService.GetNextEntry().Action);
        }

        [Fact]
        public void RemoveOperationDropsBothEntriesOfOneRecording()
        {
            SchedulerService.ScheduleRecording(DateTime.Now.AddHours(1), DateTime.Now.AddHours(2));
            SchedulerService.ScheduleRecording(DateTime.Now.AddHours(3), DateTime.Now.AddHours(4));
            var first = SchedulerService.GetNextEntry().OperationId;

            Assert.Equal(2, SchedulerService.RemoveOperation(first));
            Assert.All(SchedulerService.GetAllSchedules(), x => Assert.NotEqual(first, x.OperationId));
        }
    }
}
