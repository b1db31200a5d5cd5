/*
 * Registers the cleanup job and a trigger that fires at startup and then every
 * ArchivesRetentionPeriod seconds, indefinitely.
 */
using Microsoft.Extensions.DependencyInjection;
using Quartz;

namespace Mddso.Common.Jobs;

public static class QuartzConfiguration
{

    public static IServiceCollection AddMaintenanceJobs(this IServiceCollection services)
    {
        services.AddQuartz(q =>
        {
            q.AddJob<CleanupArchiveJob>(opt =>
            {
                opt.WithIdentity(CleanupArchiveJob.JobKey);
            });
            q.AddTrigger(opt =>
            {
                opt.WithIdentity(CleanupArchiveJob.TriggerKey)
                   .ForJob(CleanupArchiveJob.JobKey)
                   .StartNow()
                   .WithSimpleSchedule(scheduler =>
                   {
                       // With a retention period of 3600, the job runs once at startup and then
                       // once every hour.
                       scheduler.WithIntervalInSeconds(JobsConstants.ArchivesRetentionPeriod)
                                .RepeatForever();
                   });
            });
        });

        return services;
    }
}
