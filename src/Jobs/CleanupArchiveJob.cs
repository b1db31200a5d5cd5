/*
 * A Quartz job that calls the resource tracker's CleanupLeftovers and logs the start, the elapsed
 * time and the number of items deleted. Every exception is caught and logged, so a run never
 * reports failure to the scheduler: cancellation is logged as a warning and any other error as an
 * error. The static keys let QuartzConfiguration register the job and its trigger.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Interfaces;
using Quartz;

namespace Mddso.Common.Jobs;


public class CleanupArchiveJob : IJob
{
    /// <summary>
    /// The names here match JobsConstants.CleanupArchiveJobName and CleanUpArchiveTriggerKey. The
    /// trigger key has no group, so Quartz places it in its default group.
    /// </summary>
    public static readonly JobKey JobKey = new ("CleanupArchiveJob", JobsConstants.MaintenanceJobsGroup);
    public static readonly TriggerKey TriggerKey = new ("CleanupArchiveJob-periodic");

    private readonly IResourceTracker _scannedFileTracker;
    private readonly ILogger<CleanupArchiveJob> _logger;


    public CleanupArchiveJob(IResourceTracker scannedFileTracker, ILogger<CleanupArchiveJob> logger)
    {
        _scannedFileTracker = scannedFileTracker;
        _logger = logger;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        var stopwatch = Stopwatch.StartNew();
        var fireTime = context.FireTimeUtc;
        var nextFireTime = context.NextFireTimeUtc;

        // RetentionSeconds is the same value that QuartzConfiguration uses as the trigger
        // interval.
        _logger.LogInformation("{JobName} started. FireTime: {FireTimeUtc}, NextFireTime: {NextFireTimeUtc}, RetentionPeriod: {RetentionSeconds}s",
            JobKey.Name, fireTime, nextFireTime, JobsConstants.ArchivesRetentionPeriod);

        _logger.LogDebug("{JobName} configuration - TriggerKey: {TriggerKey}, JobKey: {JobKey}, RefireCount: {RefireCount}, Recovering: {Recovering}",
            JobKey.Name, context.Trigger.Key, context.JobDetail.Key, context.RefireCount, context.Recovering);

        try
        {
            var deletedCount = await _scannedFileTracker.CleanupLeftovers(context.CancellationToken);
            stopwatch.Stop();

            _logger.LogInformation("{JobName} completed in {ElapsedSeconds}s. DeletedCount: {DeletedCount}, FireTime: {FireTimeUtc}, NextFireTime: {NextFireTimeUtc}",
                JobKey.Name, stopwatch.Elapsed.TotalSeconds, deletedCount, fireTime, nextFireTime);
        }
        catch (OperationCanceledException ex)
        {
            stopwatch.Stop();
            _logger.LogWarning(ex, "{JobName} was cancelled. FireTime: {FireTimeUtc}, NextFireTime: {NextFireTimeUtc}",
                JobKey.Name, fireTime, nextFireTime);
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            _logger.LogError(ex, "{JobName} encountered an error. FireTime: {FireTimeUtc}, NextFireTime: {NextFireTimeUtc}",
                JobKey.Name, fireTime, nextFireTime);
        }
    }
}
