/*
 * Posts each scheduled clock task as a work card through the registry client. On an accepted
 * answer it stores a WorkRecordHis, marks the task as executed and sends a punch record to the
 * punch-record server. ExecuteTask and SendErganiRegistry pick which tasks to post and both go
 * through PostTasks, which runs one batch at a time. SetRepeatAlarm generates today's tasks and
 * sets the daily alarm again, and Heartbeat reports to the punch-record server. Failures are
 * logged rather than thrown, so an alarm callback goes on to its next step.
 */
using EvriRex.Data;
using EvriRex.DataSqlLite;
using EvriRex.Models;
using EvriRex.Models.ApiObjects;
using EvriRex.Models.ErganiObjects;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace EvriRex.Services
{
    /// <summary>
    /// Posts clock tasks to the labour registry and does the work the alarms start.
    /// </summary>
    public class BackgroundService: IBackgroundService
    {
        // A card posted more than this many minutes after its time carries the late reason code.
        private const int LateAfterMinutes = 15;
        /// <summary>
        /// SendPunchRecord parses this code as a number, so "001" is sent as ReasonForLate 1.
        /// </summary>
        private const string LateReasonCode = "001";
        // Alarms that fire together would otherwise read the same waiting tasks and post them twice.
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public BackgroundService(ScheduleGeneratorService scheduleGenerator, IErganiClientInterface erganiClient, IPunchRecorderInterface punchRecorder, IHeartbeatInterface heartbeatSender, ILogger<BackgroundService> logger)
        {
            ScheduleGenerator = scheduleGenerator;
            ErganiClient = erganiClient;
            PunchRecorder = punchRecorder;
            HeartbeatSender = heartbeatSender;
            Logger = logger;
        }

        public ScheduleGeneratorService ScheduleGenerator { get; }
        public IErganiClientInterface ErganiClient { get; }
        public IPunchRecorderInterface PunchRecorder { get; }
        public IHeartbeatInterface HeartbeatSender { get; }
        public ILogger<BackgroundService> Logger { get; }

        /// <summary>
        /// Posts the task's card; IsExcuted of the answer tells whether the registry took it, and
        /// Protocol holds the registry's protocol or the failure text.
        /// </summary>
        public async Task<WorkAttendenceRecord> PostDocument(SchedulingTask task)
        {
            // The comparison is strict. For a task at 08:00, posting at 08:16 marks it late, but
            // posting at exactly 08:15 does not.
            string lateReason = DateTime.Now > task.OnTime.AddMinutes(LateAfterMinutes) ? LateReasonCode : null;
            string answer;
            try
            {
                // The client AFM and branch come from local settings, the third argument is an
                // empty string, and the task time is sent both as the reference day and as the
                // full date and time.
                var card = new PostDocument(App.LocalSetting.ClientAmf, App.LocalSetting.ClientBranchId, "", new CardDetails
                {
                    Afm = task.Afm,
                    Surname = task.Sirname,
                    Name = task.Name,
                    Type = task.ActionType,
                    ReferenceDate = task.OnTime.ToString("yyyy-MM-dd"),
                    Date = task.OnTime.ToString("yyyy-MM-ddTHH:mm:ss"),
                    LateReason = lateReason
                });

                // The task Id goes with the card as the record id, so the registry call and the
                // stored history share one key.
                answer = await ErganiClient.PostDocument(card, App.RegisterGuid, task.Id);

                // Any answer that does not parse as a submission list with a protocol counts as
                // not accepted, including error texts returned by the client.
                var submission = ReadSubmission(answer);
                if (submission != null)
                {
                    // The history row takes the task's Id. A SubmitDate that cannot be parsed with
                    // the invariant culture is stored as null.
                    var his = new WorkRecordHis
                    {
                        Id = task.Id,
                        Afm = task.Afm,
                        Name = task.Name,
                        Sirname = task.Sirname,
                        ActionType = task.ActionType,
                        ErganiId = submission.Id,
                        Protocol = submission.Protocol,
                        SubmitDate = DateTime.TryParse(submission.SubmitDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var submitDate) ? submitDate : null,
                        ExcutedAt = DateTime.Now,
                        DelayReason = lateReason
                    };

                    // Not disposed: closing it would close the connection the next call shares.
                    await new ScheduleDb().SaveWorkRecordHisAsync(his);
                    // Marked both in the database and on the object, so the caller's task also
                    // shows it as executed.
                    await ScheduleGenerator.MarkSchedulingTaskAsExcuted(task.Id);
                    task.IsExcuted = true;
                    Logger.LogInformation("Task {Id} posted, protocol {Protocol}", task.Id, his.Protocol);

                    // Sent only after the registry accepted the card. A failure here is logged
                    // inside SendPunchRecord and does not change the returned record.
                    await SendPunchRecord(task, his);

                    return new WorkAttendenceRecord(task)
                    {
                        ErganiId = his.ErganiId,
                        Protocol = his.Protocol,
                        SubmitDate = his.SubmitDate,
                        ExcutedAt = his.ExcutedAt,
                        DelayReason = his.DelayReason
                    };
                }
                // Falls through to the failure record below, with the registry's answer as its
                // Protocol.
                Logger.LogWarning("Task {Id} not accepted: {Answer}", task.Id, answer);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to post task {Id}", task.Id);
                answer = ex.Message;
            }

            // On failure only Protocol is set, to the registry's text or the exception message,
            // and ErganiId, SubmitDate and ExcutedAt stay unset.
            return new WorkAttendenceRecord(task) { Protocol = answer };
        }

        /// <summary>
        /// Each task alarm posts the single nearest task.
        /// </summary>
        public Task ExecuteTask() => PostTasks(() => ScheduleGenerator.GetNearestSchedulingTasksAsync(1));

        /// <summary>
        /// Posts the waiting tasks whose time has passed.
        /// </summary>
        public Task SendErganiRegistry() =>
            PostTasks(async () => (await ScheduleGenerator.GetSchedulingQueueAsync())?.Where(t => t.OnTime <= DateTime.Now).ToList());

        /// <summary>
        /// The semaphore makes a second caller wait until the running batch ends, so the same
        /// waiting tasks are not read twice. A null task list posts nothing.
        /// </summary>
        private async Task PostTasks(Func<Task<List<SchedulingTask>>> readTasks)
        {
            await _semaphore.WaitAsync();
            try
            {
                foreach (var task in await readTasks() ?? [])
                {
                    // PostDocument catches its own errors, so one rejected or failed task does not
                    // stop the rest of the batch.
                    await PostDocument(task);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to post the waiting tasks");
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task SetRepeatAlarm()
        {
            try
            {
                // Generation and re-arming share one try block, so if generating throws, the daily
                // alarm is not set again.
                var count = await ScheduleGenerator.GenerateTodayTasks(DateTime.Today);
                Logger.LogInformation("{Count} tasks generated for today", count);
                await ScheduleGenerator.SetRepeatAlarm();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to set the daily alarm");
            }
        }

        public async Task Heartbeat()
        {
            try
            {
                var answer = await HeartbeatSender.SendHeartbeatRequest(new Heartbeat
                {
                    RegisterGuid = App.RegisterGuid,
                    ClientAfm = App.LocalSetting.ClientAmf,
                    AtDateTime = DateTime.Now
                });
                // Only the exact text "OK" counts as accepted, which HeartbeatService returns for
                // any 2xx status.
                if (answer != "OK")
                    Logger.LogWarning("Heartbeat not accepted: {Answer}", answer);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to send the heartbeat");
            }
        }

        private async Task SendPunchRecord(SchedulingTask task, WorkRecordHis his)
        {
            try
            {
                // AtDateTime is the task's scheduled time, not the time of posting. ReasonForLate
                // is 0 when the task was on time and the parsed late code when it was late.
                var answer = await PunchRecorder.SendPunchRecordRequest(new PunchRecord
                {
                    AtDateTime = task.OnTime,
                    RegisterGuid = App.RegisterGuid,
                    ClientAfm = App.LocalSetting.ClientAmf,
                    BranchId = App.LocalSetting.ClientBranchId,
                    EmployeeName = $"{task.Name} {task.Sirname}",
                    EmployeeAfm = task.Afm,
                    ActionType = task.ActionType,
                    ErganiProtocal = his.Protocol,
                    ReasonForLate = his.DelayReason == null ? 0 : int.Parse(his.DelayReason),
                    IsSuccessfulySentToErgani = true
                });
                if (answer != "OK")
                    Logger.LogWarning("Punch record of task {Id} not accepted: {Answer}", task.Id, answer);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to send the punch record of task {Id}", task.Id);
            }
        }

        /// <summary>
        /// The registry's success answer: a JSON array whose first item has the protocol; null for
        /// anything else.
        /// </summary>
        private static Submission ReadSubmission(string answer)
        {
            try
            {
                // A null answer becomes an empty string, which fails to deserialize and ends in
                // the catch below, giving null.
                var submissions = JsonSerializer.Deserialize<List<Submission>>(answer ?? "");
                // An empty array or a null result gives no submission.
                var submission = submissions?.Count > 0 ? submissions[0] : null;
                // An item without a protocol, or with an empty one, is not treated as a success.
                return string.IsNullOrEmpty(submission?.Protocol) ? null : submission;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Only these three JSON properties are read, and any others in the answer are ignored.
        /// </summary>
        private class Submission
        {
            [JsonPropertyName("id")] public string Id { get; set; }
            [JsonPropertyName("protocol")] public string Protocol { get; set; }
            [JsonPropertyName("submitDate")] public string SubmitDate { get; set; }
        }
    }
}
