/*
 * Runs one asynchronous place lookup, by id, by serialized request or by absolute href, through a
 * place service and reports it through QueryCompleted. A factory sets the key and the caller
 * subscribes, then calls StartAsync, which tags the request with a fresh Guid. The service raises
 * ResultReceived for every reply it handles, so OnResultReceived keeps only the reply whose ticket
 * and request type match. It then stores the result and raises QueryCompleted. After the first
 * matching reply the query stops listening to the service, so it completes at most once per
 * instance.
 */
namespace CydeNo.Services.Requests.Queries
{
    /// <summary>
    /// Carries the outcome to QueryCompleted handlers; Result is the query's stored Result, which
    /// stays null when no reply has carried data.
    /// </summary>
    public class QueryCompletedEventArgs : System.EventArgs
    {
        public QueryCompletedEventArgs(
            Entities.Place.Place result,
            System.Net.HttpStatusCode statusCode,
            bool fail,
            CommunicationFailReason failReason)
        {
            Result = result;
            StatusCode = statusCode;
            Fail = fail;
            FailReason = failReason;
        }

        public Entities.Place.Place Result { get; private set; }

        public System.Net.HttpStatusCode StatusCode { get; private set; }

        public bool Fail { get; private set; }

        public CommunicationFailReason FailReason { get; private set; }
    }

    public class PlaceQuery : IPlaceQuery, IQuery, System.IDisposable
    {
        /// <summary>
        /// Shared PlaceService.Current when one exists, so many queries may listen to the same
        /// service and see each other's replies.
        /// </summary>
        private readonly PlaceService placeService;
        /// <summary>
        /// Ticket of the outstanding request: Empty before StartAsync and again after a matching
        /// reply, which is what CancelAsync checks.
        /// </summary>
        private System.Guid requestHandle;
        private System.EventHandler<QueryCompletedEventArgs> queryCompletedHandlers;

        public PlaceQuery()
        {
            // Subscribing here, not in StartAsync, means the query listens from construction until
            // a matching reply or Dispose.
            placeService = PlaceService.Current ?? new PlaceService();
            placeService.ResultReceived += OnResultReceived;

            // Defaults sent with every service call unless the caller replaces them before
            // StartAsync.
            ImageDimensions = new System.Collections.Generic.List<MediaImageSize>
            {
                new MediaImageSize(99, 99, true),
                new MediaImageSize(800, 800),
            };

            TextFormat = RichTextFormat.Plain;
            Size = 12;
        }

        ~PlaceQuery()
        {
            Dispose();
        }

        public event System.EventHandler<QueryCompletedEventArgs> QueryCompleted
        {
            // Lock-free add: combine with a snapshot and publish only if the field still holds
            // that snapshot, otherwise retry with the newer value, so concurrent subscribers are
            // not lost.
            add
            {
                System.EventHandler<QueryCompletedEventArgs> expected;
                System.EventHandler<QueryCompletedEventArgs> current = queryCompletedHandlers;
                do
                {
                    expected = current;
                    var combined =
                        (System.EventHandler<QueryCompletedEventArgs>)
                        System.Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked
                        .CompareExchange(ref queryCompletedHandlers, combined, expected);
                } while (current != expected);
            }

            // Same retry loop for removal; Delegate.Remove returns the list unchanged when value
            // is not in it.
            remove
            {
                System.EventHandler<QueryCompletedEventArgs> expected;
                System.EventHandler<QueryCompletedEventArgs> current = queryCompletedHandlers;

                do
                {
                    expected = current;
                    var reduced =
                        (System.EventHandler<QueryCompletedEventArgs>)
                        System.Delegate.Remove(expected, value);
                    current =
                        System.Threading.Interlocked
                            .CompareExchange(ref queryCompletedHandlers, reduced, expected);
                } while (current != expected);
            }
        }

        public System.Collections.Generic.List<MediaImageSize> ImageDimensions { get; set; }

        public int Size { get; set; }

        public Entities.Place.Place Result { get; set; }

        public RichTextFormat TextFormat { get; set; }

        public System.Guid RequestStateHandle { get; set; }

        protected string Id { get; set; }

        protected System.Uri Href { get; set; }

        protected string SerializedRequest { get; set; }

        public static IPlaceQuery CreateById(string placeId)
        {
            // Empty ids are rejected as well as null ones.
            if (string.IsNullOrEmpty(placeId))
            {
                throw new System.ArgumentNullException("Place id can't be null");
            }

            IPlaceQuery placeQuery = new PlaceQuery { Id = placeId };

            return placeQuery;
        }

        public static IPlaceQuery CreateByHref(System.Uri placeHref)
        {
            if (placeHref == null)
            {
                throw new System.ArgumentNullException("Place href can't be null");
            }

            // A relative href such as "places/1" fails here with ArgumentException.
            if (!placeHref.IsAbsoluteUri)
            {
                throw new System.ArgumentException("Place href should be absolute uri");
            }

            IPlaceQuery placeQuery = new PlaceQuery { Href = placeHref };

            return placeQuery;
        }

        /// <summary>
        /// Unchecked; a null or empty string makes StartAsync send nothing, because every branch
        /// there is skipped.
        /// </summary>
        public static IPlaceQuery CreateBySerializedRequest(string serializedRequest)
        {
            IPlaceQuery placeQuery = new PlaceQuery { SerializedRequest = serializedRequest };

            return placeQuery;
        }

        /// <summary>
        /// Repeat calls are harmless, since removing a handler that is no longer attached does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (placeService != null)
            {
                placeService.ResultReceived -= OnResultReceived;
            }
        }

        public void StartAsync()
        {
            StartAsync(null);
        }

        public void StartAsync(Entities.AnalyticsContent analytics)
        {
            // A new ticket per start means a reply to an earlier start no longer matches and is
            // ignored.
            requestHandle = System.Guid.NewGuid();
            // Id wins over SerializedRequest, which wins over Href; with none set no request is
            // sent and QueryCompleted is never raised.
            if (!string.IsNullOrEmpty(Id))
            {
                placeService.GetPlaceInformationById(
                    requestHandle,
                    Id,
                    ImageDimensions,
                    Size,
                    TextFormat,
                    analytics);
            }
            else if (!string.IsNullOrEmpty(SerializedRequest))
            {
                placeService.GetPlaceInformationBySerializedRequest(
                    requestHandle,
                    SerializedRequest,
                    ImageDimensions,
                    Size,
                    TextFormat,
                    analytics);
            }
            else if (Href != null)
            {
                placeService.GetPlaceInformationByUri(
                    requestHandle,
                    Href,
                    ImageDimensions,
                    Size,
                    TextFormat,
                    analytics);
            }
        }

        public void CancelAsync()
        {
            // Only a started, unanswered request is cancelled; after a matching reply the ticket
            // is Empty and this does nothing.
            if (requestHandle != System.Guid.Empty)
            {
                ((BaseService)placeService).CancelRequest(requestHandle);
            }
        }

        private void OnResultReceived(object sender, CommunicationResultArgs e)
        {
            // Replies for other queries or other request types arrive on the same shared event.
            if (!e.RequestTicket.Equals(requestHandle)
                || e.RequestType != CommunicationRequestType.GetExtendedPlaceInformation)
            {
                return;
            }

            // Detach and clear the ticket before notifying, so a handler that calls CancelAsync
            // finds nothing outstanding.
            placeService.ResultReceived -= OnResultReceived;
            requestHandle = System.Guid.Empty;
            // A reply with no data leaves Result as it was, and the event still reports the status
            // and failure.
            if (e.Result != null)
            {
                Result = (Entities.Place.Place)e.Result;
            }

            if (queryCompletedHandlers != null)
            {
                // Handlers run on whatever thread the service raises ResultReceived on.
                queryCompletedHandlers(this, new QueryCompletedEventArgs(Result, e.StatusCode, e.Failed, e.FailReason));
            }
        }
    }
}
