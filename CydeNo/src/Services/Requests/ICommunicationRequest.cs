/*
 * Execute runs a request and Cancel stops it. ErrorRequest and SuccessfulRequest report the
 * outcome, and Error holds the exception.
 */
namespace CydeNo.Services.Requests
{
    using System;

    public interface ICommunicationRequest
    {
        event EventHandler ErrorRequest;
        event EventHandler SuccessfulRequest;

        String Query { get; }
        Exception Error { get; }
        Guid Handle { get; set; }

        void Cancel();

        void Execute();
    }
}
