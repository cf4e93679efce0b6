/*
 * A query starts through either StartAsync overload and is stopped with CancelAsync, and
 * QueryCompleted signals its completion.
 */
namespace CydeNo.Services.Requests.Queries
{
    using CydeNo.Services.Entities;
    using System;

    public interface IQuery
    {
        event EventHandler<QueryCompletedEventArgs> QueryCompleted;

        void StartAsync();

        void CancelAsync();

        void StartAsync(AnalyticsContent obj);
    }
}
