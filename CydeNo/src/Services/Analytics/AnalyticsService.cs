/*
 * Collects usage analytics for the app's place, map, AR and venue features and hands them to a
 * HacLogger as string parameters. Once enabled, it binds to app lifecycle, frame navigation, place
 * service requests and results, favorites, map, AR and venue events, and to events and commands
 * raised through its own API. Each handler builds an activity with object-keyed parameters, which
 * LogHacEvent enriches from the current place and filters before logging. Every request kind has
 * an AnalyticsRequestInfo holding handle, start time and request id, and results are stamped with
 * that id. Two stacks that follow page navigation keep the current place and recommendation
 * results, so later actions such as calls, directions or sharing can be traced back to the request
 * that found the place. StartService must run first: it publishes Current, creates the request
 * objects and polls for the root frame; tracking state is saved on deactivation and restored on
 * activation.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using HERE.Analytics;
using HERE.Analytics.Phone;
using HERE.Analytics.Service.VO;
using HERE.Common;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using CydeNo.Extensions;
using CydeNo.OneWorld;
using CydeNo.OneWorld.Venue.Controls;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.OneWorld.Venue.ViewModels;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Events;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Routes.RouteEngines;
using CydeNo.UIProcess.Commands;
using CydeNo.UIProcess.ViewModels;
using CydeNo.UIProcess.Views;

namespace CydeNo.Services.Analytics{
	/// <summary>
	/// The instance last started is published through Current. All tracking state lives in fields
	/// of this instance and is touched from event handlers, dispatcher callbacks and a timer.
	/// </summary>
	public class AnalyticsService:IApplicationService,IAnalyticsService{
		/// <summary>
		/// Isolated storage file holding the JSON-serialized UserIdInfo, read by GetUserId and
		/// rewritten by CreateAndSaveNewUserInfo.
		/// </summary>
		private const string SavedUserIdInfo="SavedUserInfo.json";
		/// <summary>
		/// Key under which Tombstone saves AnalyticsPersistentData. Closing clears it, so a later
		/// start finds no saved state to restore.
		/// </summary>
		private const string AnalyticsStateStorageKey="AnalyticsStateStorageKey";
		/// <summary>
		/// The unescaped dot matches any character before "xaml". GetPageFromUri uses this so that
		/// "/Views/SearchPage.xaml?id=1" yields "SearchPage".
		/// </summary>
		private static readonly Regex PageNameRegex=new Regex(@"[\w]+.xaml",RegexOptions.Compiled);
		/// <summary>
		/// Fallback for URIs without a xaml page: the leading slashes plus the first word. For
		/// example, "/Place?id=3" matches "/Place", and the slashes are then stripped to give
		/// "Place".
		/// </summary>
		private static readonly Regex MapperNameRegex=new Regex(@"^/+\b\w+\b",RegexOptions.Compiled);
		/// <summary>
		/// These page names are compared with GetPageFromUri output, so they must equal the xaml
		/// file names without extension.
		/// </summary>
		private const string DirectionsPageName="DirectionsPage";
		private const string MainPageName="Main";
		private const string NearbyPageName="NearbyPage";
		private const string PlaceDetailsPageName="PlaceDetailsPage";
		private const string SearchPageName="SearchPage";
		/// <summary>
		/// Level that GetImportanceLevel returns for the activities it lists. AllowLogging requires
		/// at least this level; every other activity gets 0 and fails.
		/// </summary>
		private const int MinImportanceLevel=1;
		/// <summary>
		/// Used by ExtractHacObjectInfo to mark the context of an action on a favorite place, built
		/// from a context such as "map".
		/// </summary>
		private const string FavTemplate="{0}-favorite";
		/// <summary>
		/// Output key that FilterNacParameters uses instead of the XNoSEClientRequestID enum name.
		/// </summary>
		private const string CustomRequestKey="X-NoSE-Client-RequestID";
		/// <summary>
		/// Longest value, in characters, that FilterNacParameters forwards. Longer values are cut
		/// to this length and their key is listed under ParameterTruncated.
		/// </summary>
		private const int MaxLogLength=999;
		/// <summary>
		/// Hex digit count for generated user and request ids. GetRandomHexNumber draws 8 random
		/// bytes for 16 digits.
		/// </summary>
		private const int RandomHexIdLength=16;
		/// <summary>
		/// Age in days after which GetUserId replaces a saved user id.
		/// </summary>
		private const int MaxUserIdLifetime=30;
		/// <summary>
		/// The constructor sets the four formats. newIdFormat marks ids created when no readable
		/// saved id existed, adding a trailing "i". idFormat is used after an id expires or history
		/// is cleared.
		/// </summary>
		private readonly string newIdFormat;
		private readonly string idFormat;
		private readonly string requestIdFormat;
		/// <summary>
		/// Joins query, rank and previous page with colons for GetRequestContext.
		/// </summary>
		private readonly string requestContextFormat;
		/// <summary>
		/// Startup duration received through a StartupTime event. It is reported at close only when
		/// above zero, and it is carried across tombstoning.
		/// </summary>
		private long startupTime;
		/// <summary>
		/// Cache behind CurrentPageName; every navigation overwrites it.
		/// </summary>
		private string pageName;
		/// <summary>
		/// Page that was showing when the last New navigation began. It feeds the request context
		/// and is the page reported at close.
		/// </summary>
		private string previousPage;
		/// <summary>
		/// Last content returned by GetCurrentAnalyticsContent.
		/// </summary>
		private AnalyticsContent currentAnalyticsCopy;
		/// <summary>
		/// Root frame, found lazily by the timer or by GetCurrentAnalyticsContent; the navigation
		/// handlers are attached to it.
		/// </summary>
		private PhoneApplicationFrame root;
		/// <summary>
		/// Ticks every 50 ms from StartService until TryAssignRootVisual finds the root frame and
		/// stops it. It is also the lock object in that method.
		/// </summary>
		private readonly DispatcherTimer timer=new DispatcherTimer();
		private readonly HacLogger hacLogger;
		/// <summary>
		/// One entry per PlaceDetailsPage level. OnAppNavigating pushes an empty entry on each New
		/// navigation to that page and pops on Back. Recommended-place requests and results fill
		/// the top entry.
		/// </summary>
		private Stack<AnalyticsRequestInfo> recRequestStack=new Stack<AnalyticsRequestInfo>();
		/// <summary>
		/// Places the user opened or acted on, with the current one on top. Each entry holds the
		/// place as Results and the context it was reached from, and supplies request id and
		/// context to later actions.
		/// </summary>
		private Stack<AnalyticsRequestInfo> placeRequestStack=new Stack<AnalyticsRequestInfo>();
		private AnalyticsLogLevel logLevel;
		/// <summary>
		/// Place from a SharePlace event, held until a later SharePlace event that carries no place
		/// reuses it.
		/// </summary>
		private Place tempPlace;
		/// <summary>
		/// Each of these fields tracks the latest request of one kind: handle, start time, request
		/// id and count this session. Results arrive through the place service handlers.
		/// </summary>
		private AnalyticsRequestInfo nearbyRequest;
		private AnalyticsRequestInfo searchRequest;
		private AnalyticsRequestInfo placeRequest;
		private AnalyticsRequestInfo exploreRequest;
		private AnalyticsRequestInfo suggestionRequest;
		private AnalyticsRequestInfo routeRequest;
		private AnalyticsRequestInfo revGeoRequest;
		private AnalyticsRequestInfo uploadPhotoRequest;
		private AnalyticsRequestInfo uploadReviewRequest;
		/// <summary>
		/// AR session data. Results holds the pair [entry point, exit reason], Context holds the
		/// page AR opened from, and RequestsThisSession counts the around-me queries made while it
		/// was open.
		/// </summary>
		private AnalyticsRequestInfo arActivityInfo;
		private AnalyticsRequestInfo aroundMeRequest;
		/// <summary>
		/// Taken from the root frame in OnAppNavigating. When set, GetPageFromUri maps URIs through
		/// it first.
		/// </summary>
		private UriMapperBase uriMapper;
		/// <summary>
		/// MinValue means no AR playback is running; any other value is the time the current
		/// playback began.
		/// </summary>
		private DateTime arPlaybackStartTime=DateTime.MinValue;
		/// <summary>
		/// Seconds of playback carried over a tombstone. They are added to the next logged playback
		/// duration.
		/// </summary>
		private double arPlaybackDuration;
		/// <summary>
		/// This is a struct, so Id is null until GetUserId loads or creates one.
		/// </summary>
		private UserIdInfo userInfo;

		/// <summary>
		/// Only the formats and the logger are set here. Request objects, event bindings and
		/// Current come from StartService.
		/// </summary>
		public AnalyticsService(){
			newIdFormat="uid{0}i";
			idFormat="uid{0}";
			requestIdFormat="rid{0}_{1}";
			requestContextFormat="{0}:{1}:{2}";
			hacLogger=new HacLogger();
			}

		public static AnalyticsService Current{get;
			private set;}

		#region IService

		/// <summary>
		/// The getter reads the logger's enabled state. The setter compares with that state before
		/// calling SetEnabled, so events are bound only on a false-to-true change and unbound only
		/// on true-to-false. Setting the same value again only passes it on to PlaceService and the
		/// logger.
		/// </summary>
		public bool AnalyticsEnabled{
			get{
				return hacLogger.Enabled;
				}
			set{
				if (PlaceService.Current!=null){
					PlaceService.Current.TrackingEnabled=value;
					}
				if (value&&!hacLogger.Enabled){			//never switch on more than one time!
					BindEvents();
					}
				else if (!value&&hacLogger.Enabled){
					UnbindEvents();
					}
				// Runs after binding, so the logger receives the page name resolved at that
				// moment.
				hacLogger.SetEnabled(value,CurrentPageName);
				}
			}

		/// <summary>
		/// When nothing is cached, derives the page from the root frame's current source. It stays
		/// null or empty until the frame is known.
		/// </summary>
		private string CurrentPageName{
			get{
				if (String.IsNullOrEmpty(pageName)&&root!=null&&root.CurrentSource!=null){
					pageName=GetPageFromUri(root.CurrentSource.OriginalString);
					}
				return pageName;
				}
			set{
				pageName=value;
				}
			}

		#endregion

		#region NAC HAC
		/// <summary>
		/// Returns MinImportanceLevel (1) for the listed activities and 0 for all others.
		/// AllowLogging drops level-0 activities; they are still logged when they arrive through
		/// GetSearchActivity or are FatalException.
		/// </summary>
		private int GetImportanceLevel(HACActivity activity){
			switch (activity){
				case HACActivity.SearchQuery:
				case HACActivity.NearbyPlaceQuery:
				case HACActivity.PinToStart:
				case HACActivity.VisitPlaceWebsite:
				case HACActivity.PDCAccessed:
				case HACActivity.AdditionalSessionParameters:
				case HACActivity.SharePlace:
				case HACActivity.DirectionsQuery:
				case HACActivity.UploadPhoto:
				case HACActivity.AroundMe:
				case HACActivity.UploadReview:
				case HACActivity.WalkGuidanceStart:
				case HACActivity.WalkGuidanceCancel:
				case HACActivity.DriveAppStarted:
				case HACActivity.PTAppStart:
				case HACActivity.FavoriteAdded:
				case HACActivity.FavoriteModified:
				case HACActivity.FavoriteRemoved:
				case HACActivity.PTStationTapped:
				case HACActivity.ARPlayback:
				case HACActivity.VenueDownload:
				case HACActivity.VenueTap:
				case HACActivity.TypeAheadSearchSelect:
					return MinImportanceLevel;
				default:
					return 0;
					}
			}

		/// <summary>
		/// Maps an activity to the one LogHacEvent logs a second time with event type "Search".
		/// Some activities are renamed, for example SearchQuery becomes Search and PDCAccessed
		/// becomes PlaceDetailPageAccessed; the others listed map to themselves; everything else
		/// gives None and no second event. That second event skips AllowLogging, so importance-0
		/// activities such as CallPlace, ComposeEmailToPlace or ARSummary still reach the logger
		/// this way.
		/// </summary>
		public HACActivity GetSearchActivity(HACActivity activity){
			switch(activity){
				case HACActivity.SearchQuery:
					return HACActivity.Search;
				case HACActivity.PDCAccessed:
					return HACActivity.PlaceDetailPageAccessed;
				case HACActivity.DriveAppStarted:
					return HACActivity.DriveAppStart;
				case HACActivity.PTAppStart:
					return HACActivity.PtAppStart;
				case HACActivity.TypeAheadSearchSelect:
					return HACActivity.VenueSwitchFloor;
				case HACActivity.NearbyPlaceQuery:
				case HACActivity.PinToStart:
				case HACActivity.CallPlace:
				case HACActivity.VisitPlaceWebsite:
				case HACActivity.ComposeEmailToPlace:
				case HACActivity.AdditionalSessionParameters:
				case HACActivity.SharePlace:
				case HACActivity.DirectionsQuery:
				case HACActivity.UploadPhoto:
				case HACActivity.UploadReview:
				case HACActivity.WalkGuidanceStart:
				case HACActivity.WalkGuidanceCancel:
				case HACActivity.WalkGuidanceFinish:
				case HACActivity.FavoriteAdded:
				case HACActivity.FavoriteModified:
				case HACActivity.FavoriteRemoved:
				case HACActivity.ARSummary:
				case HACActivity.ApplicationContextSwitch:
				case HACActivity.ARPlayback:
				case HACActivity.VenueDownload:
				case HACActivity.VenueTap:
				case HACActivity.VenueOpenDirectory:
				case HACActivity.AdCallToActionFired:
				case HACActivity.AdDetails:
				case HACActivity.AdError:
					return activity;
				default:
					return HACActivity.None;
					}
			}

		#endregion

		/// <summary>
		/// The handlers dereference the request objects created here, so this must run before any
		/// tracked event. The log level is read from app resources only when the app is activated;
		/// otherwise logLevel keeps its default None (0).
		/// </summary>
		public void StartService(ApplicationServiceContext context){
			Current=this;

			if (PhoneApplicationService.Current.StartupMode==StartupMode.Activate){
				ResolveLogLevelFromSettings();
				}
			// Creates fresh request objects. RestoreTombstone then replaces them with saved ones
			// when a snapshot exists.
			InitializeRequestInfoObjects();
			if (AnalyticsEnabled){
				RestoreTombstone();
				BindEvents();
				}

			// The root frame may not exist yet. Each tick calls TryAssignRootVisual until the
			// frame is found and the timer is stopped.
			timer.Interval=TimeSpan.FromMilliseconds(50);
			timer.Tick+=OnTimerTicked;
			timer.Start();

			hacLogger.TryInitialize();
			}

		/// <summary>
		/// Only detaches handlers; the logger itself is not stopped here.
		/// </summary>
		public void StopService(){
			UnbindEvents();
			}

		/// <summary>
		/// Restores saved request state and page, then reinitializes the logger with that page as
		/// its startup screen.
		/// </summary>
		public void PhoneServiceIsActivated(){
			RestoreTombstone();
			hacLogger.StartupScreenName=CurrentPageName;
			hacLogger.TryInitialize();
			}

		/// <summary>
		/// Supplies user id, a new request id and a context string for outgoing place requests.
		/// Only nearby, recommended, search, suggestion and around-me requests get content, and
		/// only while analytics is enabled. Any other type, or disabled analytics, returns null.
		/// </summary>
		public AnalyticsContent GetCurrentAnalyticsContent(CommunicationRequestType type,
		                                                   SearchResult result=null){
			if (type==CommunicationRequestType.GetPlacesNearby||type==CommunicationRequestType.GetRecommendedPlaces||
				type==CommunicationRequestType.GetSearchPlaces||type==CommunicationRequestType.GetPlaceSuggestions||
				type==CommunicationRequestType.GetAroundMePlaces){
				if (AnalyticsEnabled){
					// Attaches navigation tracking now if the timer has not found the frame yet,
					// before the context is built.
					if (root==null){
						TryAssignRootVisual();
						}
					currentAnalyticsCopy=new AnalyticsContent(GetUserId(),
					                                          GetRequestId(),
					                                          GetRequestContext(type,result));
					return currentAnalyticsCopy;
					}
				}
			return null;
			}

		public void LaunchFeedbackPage(NavigationService navigator,FeedbackConfig config){
			hacLogger.LaunchFeedbackPage(navigator,config);
			}

		/// <summary>
		/// The body runs under a lock on the timer. forceAssignCurrentPage reruns the page setup on
		/// an already known frame. Detaching before attaching keeps each navigation handler
		/// attached once, however often this runs.
		/// </summary>
		private void TryAssignRootVisual(bool forceAssignCurrentPage=false){
			lock (timer){
				if (root==null||forceAssignCurrentPage){
					if (root==null){
						root=Application.Current.GetRootFrame();
						}

					if (root!=null){
						root.Navigated-=OnAppNavigated;
						root.Navigating-=OnAppNavigating;
						root.Navigated+=OnAppNavigated;
						root.Navigating+=OnAppNavigating;

						// Synthetic navigation with IsNavigationInitiator false. It only sets
						// CurrentPageName from the current source and logs no PageView.
						OnAppNavigated(root,new NavigationEventArgs(root.CurrentSource,root.CurrentSource,NavigationMode.New,false));
						if (String.IsNullOrEmpty(pageName)&&root.CurrentSource!=null){
							pageName=GetPageFromUri(root.CurrentSource.OriginalString);
							}
						// Once the frame is known, polling is no longer needed.
						if (timer.IsEnabled){
							timer.Stop();
							}
						}
					}
				}
			}

		/// <summary>
		/// Builds "query:rank:previousPage", or an empty string when no query is found. A search
		/// picked from suggestions uses the suggestion request id and the picked rank. Otherwise a
		/// given result is looked up among the stored results of the previous page to get its
		/// request id and rank. A recommended-places request uses the place request's id. For
		/// example, query "q" with rank 2 from NearbyPage gives "q:2:NearbyPage".
		/// </summary>
		private string GetRequestContext(CommunicationRequestType type,SearchResult result){
			string query=string.Empty;
			string rank=string.Empty;
			if (type==CommunicationRequestType.GetSearchPlaces&&searchRequest.SuggestionRank>-1){
				query=suggestionRequest.RequestQuery;
				rank=searchRequest.SuggestionRank.ToString(CultureInfo.InvariantCulture);
				}
			else if (result!=null&&!string.IsNullOrEmpty(previousPage)){
				SearchResult target=FindSearchResultByPage(previousPage,result);

				if (target!=null&&!string.IsNullOrEmpty(target.RequestQuery)){
					query=target.RequestQuery;
					// Rank -1 means unranked and is sent as an empty string, giving for example
					// "q::SearchPage".
					rank=result.Rank>-1?result.Rank.ToString(CultureInfo.InvariantCulture):string.Empty;
					}
				}
			else if (type==CommunicationRequestType.GetRecommendedPlaces){
				query=placeRequest.RequestQuery;
				}

			if (string.IsNullOrEmpty(query)){
				return string.Empty;
				}
			return string.Format(CultureInfo.InvariantCulture,requestContextFormat,query,rank,previousPage);
			}

		#region logging
		/// <summary>
		/// An activity passes when logLevel is at most the activity's level (UsageEvents for all
		/// but None) and its importance is at least 1. For example, logLevel UsageEvents (1) with
		/// PinToStart gives 1&lt;=1 and importance 1, so it is logged.
		/// </summary>
		private bool AllowLogging(HACActivity activity){
			return(logLevel<=GetLogLevelForActivity(activity)&&GetImportanceLevel(activity)>=MinImportanceLevel);
			}

		/// <summary>
		/// Logs the activity as "AppUsage", then as "Search" when GetSearchActivity maps it. Both
		/// calls get the same dictionary, so when the first is logged the second sees the changes
		/// made by ExtractHacObjectInfo and FilterNacParameters.
		/// </summary>
		private void LogHacEvent(HACActivity activity,Dictionary<object,object> eventParams){
			LogHacEvent(activity,eventParams,false);
			HACActivity relatedActivity=GetSearchActivity(activity);
			if (relatedActivity!=HACActivity.None){
				LogHacEvent(relatedActivity,eventParams,true);
				}
			}

		/// <summary>
		/// isSearchActivity skips the AllowLogging check, and FatalException is always logged. The
		/// object-keyed dictionary is enriched first and then reduced to string pairs for the
		/// logger.
		/// </summary>
		private void LogHacEvent(HACActivity activity,Dictionary<object,object> eventParams,bool isSearchActivity){
			if (isSearchActivity||AllowLogging(activity)||activity==HACActivity.FatalException){
				eventParams=ExtractHacObjectInfo(eventParams);
				Dictionary<string,string> filteredParams=FilterNacParameters(eventParams);
				string eventType=isSearchActivity?"Search":"AppUsage";
				// A fatal exception is logged as a crash (saved at once, with no location lookup on
				// the blocked UI thread) and then shuts the logger down, so nothing is logged after it.
				if (activity==HACActivity.FatalException){
					hacLogger.LogEvent(CurrentPageName,activity.ToString(),filteredParams,eventType,
					                   AnalyticsEvent.EventType.Crash,true);
					hacLogger.Shutdown();
					}
				else{
					hacLogger.LogEvent(CurrentPageName,activity.ToString(),filteredParams,eventType,AnalyticsEvent.EventType.STEERED,false);
					}
				}
			}

		/// <summary>
		/// Converts object keys into log parameters in place and returns the same dictionary.
		/// Context becomes a log parameter unless it is "none", and PageUri becomes a TargetPage
		/// page name. The place comes from the top of placeRequestStack unless SkipPlaceStackCheck
		/// is present; otherwise it comes from the Place or SearchResult entries. Request id, rank,
		/// place id and a favorite-marked context are then added for that place.
		/// </summary>
		private Dictionary<object,object> ExtractHacObjectInfo(Dictionary<object,object> eventParams){
			object outObj;
			string context=null;
			if (eventParams.TryGetValue(HACObjectKeys.Context,out outObj)){
				context=outObj.ToString();
				eventParams.Remove(HACObjectKeys.Context);
				if (context==ActionContext.none.ToString()){
					context=null;
					}
				else {
					eventParams.AddOrUpdate(HACLogParameters.Context,context);
					}
				}
			// Only non-null PageUri values are converted. The PageUri key itself stays, and
			// FilterNacParameters drops it because it is not a log parameter.
			if (eventParams.TryGetValue(HACObjectKeys.PageUri,out outObj)&&(outObj!=null)){
				eventParams.AddOrUpdate(HACLogParameters.TargetPage,GetPageFromUri(outObj.ToString()));
				}

			SearchResult searchResult=null;
			// The stack top wins over a place passed in the parameters. Handlers that log
			// something unrelated to the current place add SkipPlaceStackCheck so it is not picked
			// up.
			if (placeRequestStack.Count>0&&!eventParams.ContainsKey(HACObjectKeys.SkipPlaceStackCheck)){
				searchResult=placeRequestStack.Peek().Results as SearchResult;
				}
			else if (eventParams.TryGetValue(HACObjectKeys.Place,out outObj)){
				searchResult=outObj as SearchResult;
				}
			else if (eventParams.TryGetValue(HACObjectKeys.SearchResult,out outObj)){
				searchResult=outObj as SearchResult;
				}
			// A non-empty XNoSEClientRequestID already in the parameters is kept. A missing one is
			// set from the place's RequestQuery, and an empty one is filled from the place. Rank
			// is added only when the chosen id is non-empty and the rank is not -1.
			if (searchResult!=null){
				string requestId=searchResult.RequestQuery;
				string xNoSERequestId=string.Empty;
				if (eventParams.TryGetValue(HACLogParameters.XNoSEClientRequestID,out outObj)){
					xNoSERequestId=outObj as string;
					requestId=String.IsNullOrEmpty(xNoSERequestId)?requestId:xNoSERequestId;
					}
				if (!String.IsNullOrEmpty(requestId)){
					if (!eventParams.ContainsKey(HACLogParameters.XNoSEClientRequestID)){
						eventParams.AddOrUpdate(HACLogParameters.XNoSEClientRequestID,searchResult.RequestQuery);
						}
					else if (string.IsNullOrEmpty(xNoSERequestId)) {
						eventParams.AddOrUpdate(HACLogParameters.XNoSEClientRequestID,requestId);
						}
					if (searchResult.Rank>-1){
						eventParams.AddOrUpdate(HACLogParameters.Rank,searchResult.Rank);
						}
					}
				if (!String.IsNullOrEmpty(searchResult.Id)){
					eventParams.AddOrUpdate(HACLogParameters.PlaceId,searchResult.Id);
					}
				// Uses the context kept before it became a log parameter, so an action on a
				// favorite replaces a context such as "list" with one built from FavTemplate.
				if (searchResult.IsFavorite&&!string.IsNullOrEmpty(context)){
					eventParams.AddOrUpdate(HACLogParameters.Context,Helper.Template(FavTemplate,context));
					}
				}
			return eventParams;
			}

		/// <summary>
		/// Produces the string pairs sent to the logger. Only keys whose runtime type is
		/// HACLogParameters pass, so HACObjectKeys entries are dropped. Values are converted with
		/// ToString, and empty values and a Context of "none" are skipped. CurrentPage is first
		/// written into the caller's dictionary, overwriting any value given.
		/// </summary>
		private Dictionary<string,string> FilterNacParameters(Dictionary<object,object> eventParams){
			Dictionary<string,string> filteredParams=new Dictionary<string,string>();
			eventParams.AddOrUpdate(HACLogParameters.CurrentPage,CurrentPageName);
			foreach (KeyValuePair<object,object> pair in eventParams){
				if (pair.Key.GetType()==typeof(HACLogParameters)){
					string key=pair.Key.ToString();
					string value=(pair.Value!=null)?pair.Value.ToString():string.Empty;
					bool ignore=((HACLogParameters)pair.Key==HACLogParameters.Context)&&(value==ActionContext.none.ToString());

					if (!string.IsNullOrEmpty(value)){
						// A 1200-character value is cut to 999 characters, and its key is appended
						// to the ParameterTruncated list, for example "Context" and then
						// "Context,PlaceId". The list is stored only while it is shorter than 999
						// characters; once it reaches that size, it stops being updated.
						if (value.Length>MaxLogLength){
							value=value.Substring(0,MaxLogLength);
							string truncatedList2;
							if (filteredParams.TryGetValue(HACLogParameters.ParameterTruncated.ToString(),out truncatedList2)){
								truncatedList2+=string.Format(CultureInfo.InvariantCulture,",{0}",key);
								}
							truncatedList2=truncatedList2??key;
							if (truncatedList2.Length<MaxLogLength){
								filteredParams.AddOrUpdate(HACLogParameters.ParameterTruncated.ToString(),truncatedList2);
								}
							}
						// The request id is sent under CustomRequestKey instead of its enum name,
						// and only the first such value is kept.
						if ((HACLogParameters)pair.Key==HACLogParameters.XNoSEClientRequestID&&!filteredParams.ContainsKey(CustomRequestKey)){
							filteredParams.Add(CustomRequestKey,value);
							}
						else if (!ignore&&!filteredParams.ContainsKey(key)){
							filteredParams.Add(key,value);
							}
						}
					}
				}
			return filteredParams;
			}

		#endregion

		#region logLevel
		/// <summary>
		/// Searches the results of the request made on the given page for the stored copy of a
		/// result, to recover its request id. PlaceDetailsPage searches every recommendation level
		/// from the top down. NearbyPage tries nearby, then around-me. Search and directions pages
		/// use the search request, and other pages use the nearby request. Returns null for an
		/// empty page or a null result.
		/// </summary>
		private SearchResult FindSearchResultByPage(string page,SearchResult result){
			if (!String.IsNullOrEmpty(page)&&result!=null){
				SearchResult target=null;
				if (page==PlaceDetailsPageName){
					AnalyticsRequestInfo[] recInfo=recRequestStack.ToArray();
					for (int i=0;target==null&&i<recInfo.Length;i++){
						target=FindSearchResultInRequestInfo(recInfo[i],result);
						}
					}
				else if (page==NearbyPageName){
					target=FindSearchResultInRequestInfo(nearbyRequest,result)??FindSearchResultInRequestInfo(aroundMeRequest,result);
					}
				else if (page==SearchPageName||page==DirectionsPageName){
					target=FindSearchResultInRequestInfo(searchRequest,result);
					}
				else{
					target=FindSearchResultInRequestInfo(nearbyRequest,result)??FindSearchResultInRequestInfo(nearbyRequest,result);
					}
				return target;
				}
			return null;
			}

		/// <summary>
		/// Matches by SearchResult.Equals, and only when the stored Results is a SearchResult
		/// array; a single Place or a dictionary in Results never matches.
		/// </summary>
		private SearchResult FindSearchResultInRequestInfo(AnalyticsRequestInfo info,SearchResult target){
			if (target!=null&&info.Results!=null){
				SearchResult[] results=info.Results as SearchResult[];
				for (int i=0;results!=null&&i<results.Length;i++){
					if (target.Equals(results[i])){
						return results[i];
						}
					}
				}
			return null;
			}

		#endregion

		#region internalMethods

		/// <summary>
		/// Only None maps to AnalyticsLogLevel.None; every other activity counts as a usage event.
		/// </summary>
		private AnalyticsLogLevel GetLogLevelForActivity(HACActivity activity){
			switch (activity){
				case HACActivity.None:
					return AnalyticsLogLevel.None;
				default:
					return AnalyticsLogLevel.UsageEvents;
				}
			}

		/// <summary>
		/// Reads the integer resource IAALogLevel. Values 0 to 3 map to the enum in order, and any
		/// other number gives None. The unboxing cast requires the resource to be an int.
		/// </summary>
		private void ResolveLogLevelFromSettings(){
			int logLevelBuffer=(int)Application.Current.Resources["IAALogLevel"];
			switch (logLevelBuffer){
				case 0:
					logLevel=AnalyticsLogLevel.None;
					break;
				case 1:
					logLevel=AnalyticsLogLevel.UsageEvents;
					break;
				case 2:
					logLevel=AnalyticsLogLevel.KeyPerformanceIndicators;
					break;
				case 3:
					logLevel=AnalyticsLogLevel.All;
					break;
				default:
					logLevel=AnalyticsLogLevel.None;
					break;
				}
			}

		/// <summary>
		/// Turns a navigation URI into the page name used throughout this class. The URI is mapped
		/// through uriMapper when one is known. The xaml file name without extension is taken, or
		/// else the first path word; an empty string is returned when neither pattern matches.
		/// </summary>
		private string GetPageFromUri(string uri){

			string pageName=string.Empty;
			string resolvedUri=uriMapper?.MapUri(new Uri(uri,UriKind.RelativeOrAbsolute)).OriginalString??uri;

			if (!string.IsNullOrEmpty(resolvedUri)){
				if (PageNameRegex.IsMatch(resolvedUri)){
					Match m=PageNameRegex.Match(resolvedUri);
					return m.Value.Replace(".xaml",string.Empty);
					}
				else if (MapperNameRegex.IsMatch(resolvedUri)){
					Match m=MapperNameRegex.Match(resolvedUri);
					return m.Value.Replace("/",string.Empty);
					}
				}
			return pageName;
			}

		#endregion

		#region callbackswhatsnew

		/// <summary>
		/// Each tick retries finding the root frame until TryAssignRootVisual stops the timer.
		/// </summary>
		private void OnTimerTicked(object sender,EventArgs e){
			TryAssignRootVisual();
			}

		/// <summary>
		/// Runs when the app closes. It reports the per-session request counts, peak memory,
		/// startup duration, favorite and collection counts and the zoom control setting as one
		/// AdditionalSessionParameters event, then stops the logger. Clearing the tombstone key
		/// means a later start has nothing to restore.
		/// </summary>
		private void OnPhoneServiceClosing(object sender,ClosingEventArgs e){
			// Prefers the page left by the last New navigation, and stores it as the current page
			// so the session event is attributed to it.
			string page=string.IsNullOrEmpty(previousPage)?CurrentPageName:previousPage;
			CurrentPageName=page;

			Dictionary<object,object> sessionEventParams=new Dictionary<object,object>();

			sessionEventParams.Add(HACLogParameters.SearchesPerSession,searchRequest.RequestsThisSession);
			sessionEventParams.Add(HACLogParameters.NearbyQueriesPerSession,nearbyRequest.RequestsThisSession);
			sessionEventParams.Add(HACLogParameters.DirectionsQueriesPerSession,routeRequest.RequestsThisSession);
			sessionEventParams.Add(HACLogParameters.AroundMeQueriesPerSession,aroundMeRequest.RequestsThisSession);
			// Converts bytes to whole megabytes by integer division; for example, 157286400 gives
			// 150.
			sessionEventParams.Add(HACLogParameters.MemoryConsumptionPeak,DeviceStatus.ApplicationPeakMemoryUsage/1024/1024);
			Storage.ClearPersistentKey(AnalyticsStateStorageKey);

			if (startupTime>0){
				sessionEventParams.Add(HACLogParameters.AppStartupDuration,startupTime);
				}
			if (ScbeService.Current!=null&&ScbeService.Current.FavoritesFetched){
				IList<SearchResult> favorites=ScbeService.Current.GetAllFavorites();
				sessionEventParams.Add(HACLogParameters.FavoriteCount,favorites==null?0:favorites.Count);

				// The collections the fetched favorites were read with; the phone ends the app when
				// this handler returns, so nothing here may wait for a sync.
				IList<Collection> collections =ScbeService.Current.GetAllCollections();
				if (collections!=null){
					sessionEventParams.Add(HACLogParameters.CollectionCount,collections.Count);
					if (collections.Count>0){
						// One favorite count per collection, joined by commas. For example, three
						// collections holding 3, 0 and 5 favorites give "3,0,5".
						sessionEventParams.Add(HACLogParameters.CollectionDistribution,string.Join(",",collections.Select(coll=>ScbeService.Current.GetAllFavoritesForCollection(coll).Count)));
						}
					}
				}
			sessionEventParams.Add(HACLogParameters.ZoomControlsVisible,SettingsService.Current.SdkSettings.IsZoomControlVisible);
			// AdditionalSessionParameters has importance 1 and maps to itself in
			// GetSearchActivity, so it is logged as both AppUsage and Search.
			LogHacEvent(HACActivity.AdditionalSessionParameters,sessionEventParams);

			// This call runs after the session event. It uses the page captured at the start of
			// the handler.
			hacLogger.StopAnalyticsOnApplicationClose(page);
			}

		/// <summary>
		/// Saves tracking state before shutting the logger down with the current page, so
		/// RestoreTombstone can resume on activation.
		/// </summary>
		private void OnPhoneServiceDeactivated(object sender,DeactivatedEventArgs e){
			Tombstone();

			string currentPage=CurrentPageName;
			hacLogger.ShutdownWithEvent(currentPage,AnalyticsEvent.EventType.APP_LOST_FOCUS);
			}

		/// <summary>
		/// Snapshot of every request object, both stacks, the page and the startup time. Playback
		/// still running is folded in: 4 carried seconds plus 6 running seconds are saved as 10.
		/// </summary>
		private void Tombstone(){
			AnalyticsPersistentData data=new AnalyticsPersistentData{
				CurrentPageName=CurrentPageName,
				StartupTime=startupTime,
				AroundMeRequest=aroundMeRequest,
				ARActivityInfo=arActivityInfo,
				PlaceRequests=placeRequestStack.ToArray(),
				RecommendationRequests=recRequestStack.ToArray(),
				NearbyRequest=nearbyRequest,
				SearchRequest=searchRequest,
				SuggestionRequest=suggestionRequest,
				PlaceRequest=placeRequest,
				RouteRequest=routeRequest,
				UploadPhotoRequest=uploadPhotoRequest,
				ExploreRequest=exploreRequest,
				RevGeoRequest=revGeoRequest,
				UploadReviewRequest=uploadReviewRequest,
				ArPlaybackDuration=arPlaybackDuration+(arPlaybackStartTime!=DateTime.MinValue?DateTime.Now.Subtract(arPlaybackStartTime).TotalSeconds:0)
				};

			Storage.SetPersistentKey(AnalyticsStateStorageKey,data);
			}

		/// <summary>
		/// Rebuilds state from the snapshot, using fresh request objects for anything missing. With
		/// no snapshot, only the fresh objects are set and both stacks keep their current contents.
		/// </summary>
		private void RestoreTombstone(){
			AnalyticsPersistentData data=Storage.GetPersistentKey<AnalyticsPersistentData>(AnalyticsStateStorageKey,null);

			InitializeRequestInfoObjects();

			if (data==null){
				return;
				}

			CurrentPageName=data.CurrentPageName;
			startupTime=data.StartupTime;
			// ToArray returned the stacks top-first and new Stack(items) pushes in order, so the saved
			// arrays are pushed reversed to bring back the same top.
			placeRequestStack=(data.PlaceRequests==null)
				?new Stack<AnalyticsRequestInfo>()
				:new Stack<AnalyticsRequestInfo>(data.PlaceRequests.Reverse());
			recRequestStack=(data.RecommendationRequests==null)
				?new Stack<AnalyticsRequestInfo>()
				:new Stack<AnalyticsRequestInfo>(data.RecommendationRequests.Reverse());
			aroundMeRequest=data.AroundMeRequest??new AnalyticsRequestInfo();
			searchRequest=data.SearchRequest??new AnalyticsRequestInfo();
			nearbyRequest=data.NearbyRequest??new AnalyticsRequestInfo();
			suggestionRequest=data.SuggestionRequest??new AnalyticsRequestInfo();
			routeRequest=data.RouteRequest??new AnalyticsRequestInfo();
			placeRequest=data.PlaceRequest??new AnalyticsRequestInfo();
			uploadPhotoRequest=data.UploadPhotoRequest??new AnalyticsRequestInfo();
			uploadReviewRequest=data.UploadReviewRequest??new AnalyticsRequestInfo();
			exploreRequest=data.ExploreRequest??new AnalyticsRequestInfo();
			revGeoRequest=data.RevGeoRequest??new AnalyticsRequestInfo();
			arActivityInfo=data.ARActivityInfo??new AnalyticsRequestInfo();

			// A carried duration restarts the playback clock at restore time, so the next
			// end-of-playback event adds the time since then.
			arPlaybackDuration=data.ArPlaybackDuration;
			arPlaybackStartTime=data.ArPlaybackDuration>0?DateTime.Now:DateTime.MinValue;
			}

		#endregion

		#region IAnalyticsService

		/// <summary>
		/// Inverse view of AnalyticsEnabled. Setting it goes through that setter, with its binding
		/// side effects.
		/// </summary>
		public bool OptOut{
			get{
				return !AnalyticsEnabled;
				}
			set{
				AnalyticsEnabled=!value;
				}
			}

		public bool IsProbeDisabled{get;set;}

		#endregion

		/// <summary>
		/// Goes straight to the logger, bypassing AllowLogging and parameter filtering.
		/// </summary>
		public void RecordEvent(AnalyticsEvent ev,int importanceLevel){
			hacLogger.LogEvent(ev,false);
			}

		#region events

		/// <summary>
		/// Raised through FireAnalyticsEvent. OnAnalyticsEventFired listens to it only while events
		/// are bound.
		/// </summary>
		public event EventHandler<AnalyticsEventArgs> AnalyticsEventFired;
		/// <summary>
		/// Raised when a command registered through AddCommand executes. OnAnalyticsCommandExecuted
		/// listens to it only while events are bound.
		/// </summary>
		public event EventHandler<AnalyticsEventArgs> AnalyticsCommandExecuted;

		public void FireAnalyticsEvent(object sender,AnalyticsEventArgs e){
			AnalyticsEventFired?.Invoke(sender,e);
			}

		/// <summary>
		/// Null commands are ignored. UnbindEvents does not undo this registration; disabling stops
		/// the reports because this service's own handler for AnalyticsCommandExecuted is detached.
		/// </summary>
		public void AddCommand(AnalyticsCommand command){
			if (command==null){
				return;
				}
			command.Executed+=OnServiceAnalyticsCommandExecuted;
			}

		private void OnServiceAnalyticsCommandExecuted(object sender,AnalyticsEventArgs e){
			AnalyticsCommandExecuted?.Invoke(sender,e);
			}

		/// <summary>
		/// Unbinds first, so a second call does not attach the handlers again. Sources missing at
		/// this moment, such as null services or no map control, are skipped and stay unattached
		/// until BindEvents runs again.
		/// </summary>
		private void BindEvents(){
			UnbindEvents();
			if ((PhoneApplicationService.Current!=null)){
				PhoneApplicationService.Current.Deactivated+=OnPhoneServiceDeactivated;
				PhoneApplicationService.Current.Closing+=OnPhoneServiceClosing;
				}
			if (PlaceService.Current!=null){
				PlaceService.Current.ResultReceived+=OnPlaceServiceResultReceived;
				PlaceService.Current.RequestQueued+=OnPlaceServiceRequestQueued;
				}
			#region analytics
			AnalyticsCommandExecuted+=OnAnalyticsCommandExecuted;
			AnalyticsEventFired+=OnAnalyticsEventFired;
			#endregion
			if ((MapService.Current.RevGeoCoderService!=null)){
				MapService.Current.RevGeoCoderService.LookupResultReady+=OnRevGeoRequestReceived;
				}

			ScbeService scbe=ScbeService.Current;
			if (scbe!=null){
				scbe.FavoriteAdded+=OnScbeFavoriteChanged;
				scbe.FavoriteRemoved+=OnScbeFavoriteChanged;
				scbe.FavoriteRenamed+=OnScbeFavoriteChanged;
				scbe.CollectionAdded+=OnScbeCollectionChanged;
				scbe.CollectionRenamed+=OnScbeCollectionChanged;
				scbe.CollectionRemoved+=OnScbeCollectionChanged;
				}
			CydeNo.UIComponents.MapControl mapControl=MapService.Current.MapControl;
			if (mapControl!=null){
				mapControl.ObjectTap+=OnMapEngineObjectTap;
				mapControl.LiveSight.IsVisibleChanging+=OnMapControlIsLiveSightIsVisibleChanging;
				mapControl.LiveSight.ViewChanged+=OnLiveSightLayerViewChanged;
				mapControl.Layers.VenueLayer.BuildingCollection.NacVenueDownload+=OnNacVenueDownload;
				mapControl.Layers.VenueLayer.BuildingCollection.FloorLevelChanged+=OnNacVenueFloorChanged;
				mapControl.Layers.VenueLayer.BuildingSelected+=OnNacVenueTap;
				}
			}

		/// <summary>
		/// Detaches everything BindEvents attaches.
		/// </summary>
		private void UnbindEvents(){
			if (PhoneApplicationService.Current!=null){
				PhoneApplicationService.Current.Deactivated-=OnPhoneServiceDeactivated;
				PhoneApplicationService.Current.Closing-=OnPhoneServiceClosing;
				}
			if (PlaceService.Current!=null){
				PlaceService.Current.ResultReceived-=OnPlaceServiceResultReceived;
				PlaceService.Current.RequestQueued-=OnPlaceServiceRequestQueued;
				}
			#region Analytics
			AnalyticsCommandExecuted-=OnAnalyticsCommandExecuted;
			AnalyticsEventFired-=OnAnalyticsEventFired;
			#endregion
			if ((MapService.Current.MapControl!=null)&&(MapService.Current.RevGeoCoderService!=null)){
				MapService.Current.RevGeoCoderService.LookupResultReady-=OnRevGeoRequestReceived;
				}
			ScbeService scbe=ScbeService.Current;
			if (scbe!=null){
				scbe.FavoriteAdded-=OnScbeFavoriteChanged;
				scbe.FavoriteRemoved-=OnScbeFavoriteChanged;
				scbe.FavoriteRenamed-=OnScbeFavoriteChanged;
				scbe.CollectionAdded-=OnScbeCollectionChanged;
				scbe.CollectionRenamed-=OnScbeCollectionChanged;
				scbe.CollectionRemoved-=OnScbeCollectionChanged;
				}
			CydeNo.UIComponents.MapControl mapControl=MapService.Current.MapControl;
			if (mapControl!=null){
				mapControl.ObjectTap-=OnMapEngineObjectTap;
				mapControl.LiveSight.ViewChanged-=OnLiveSightLayerViewChanged;
				mapControl.LiveSight.IsVisibleChanging-=OnMapControlIsLiveSightIsVisibleChanging;
				mapControl.Layers.VenueLayer.BuildingCollection.NacVenueDownload-=OnNacVenueDownload;
				mapControl.Layers.VenueLayer.BuildingCollection.FloorLevelChanged-=OnNacVenueFloorChanged;
				mapControl.Layers.VenueLayer.BuildingSelected-=OnNacVenueTap;
				}
			}

		#region events
		/// <summary>
		/// Updates the cached page on every navigation. A PageView is attempted only for
		/// user-initiated New or Back navigations, with the navigation mode and the page left as
		/// parameters.
		/// </summary>
		private void OnAppNavigated(object sender,NavigationEventArgs e){
			string page=CurrentPageName;
			CurrentPageName=GetPageFromUri(e.Uri.OriginalString);
			if (e.IsNavigationInitiator){
				if ((e.NavigationMode==NavigationMode.New)||(e.NavigationMode==NavigationMode.Back)){
					LogHacEvent(HACActivity.PageView,new Dictionary<object,object>{{HACLogParameters.NavMode,e.NavigationMode},{HACLogParameters.PreviousPageName,page}});
					}
				}
			}

		/// <summary>
		/// Runs before the page changes, so root.CurrentSource is still the page being left. The
		/// dispatcher callback runs later; when the frame was not known, it attaches to the root
		/// frame and takes its UriMapper, so this call uses root as it was.
		/// </summary>
		private void OnAppNavigating(object sender,NavigatingCancelEventArgs e){
			Deployment.Current.Dispatcher.BeginInvoke(() =>{
				if (root==null){
					root=Application.Current.GetRootFrame();
					if (root!=null){
						root.Navigating+=OnAppNavigating;
						root.Navigated+=OnAppNavigated;
						uriMapper=root.UriMapper;
						}
					}
				});
			// Keeps the stacks in step with navigation. A New navigation records previousPage and
			// opens a recommendation level when entering PlaceDetailsPage. A user Back out of
			// PlaceDetailsPage drops the top of both stacks. Back from DirectionsPage to Main
			// clears both.
			if ((root!=null)&&(root.CurrentSource!=null)){
				string page=GetPageFromUri(root.CurrentSource.OriginalString);
				string targetPage=GetPageFromUri(e.Uri.OriginalString);
				if (e.NavigationMode==NavigationMode.New){
					previousPage=page;
					if (targetPage==PlaceDetailsPageName){
						recRequestStack.Push(new AnalyticsRequestInfo());
						}
					}
				else if ((page==PlaceDetailsPageName)&&(e.NavigationMode==NavigationMode.Back)&&e.IsNavigationInitiator){
					if (recRequestStack.Count>0){
						recRequestStack.Pop();
						}
					if (placeRequestStack.Count>0){
						placeRequestStack.Pop();
						}
					}
				else if ((page==DirectionsPageName)&&(targetPage==MainPageName)&&(e.NavigationMode==NavigationMode.Back)){
					ClearPlaceRequestStacks();
					}
				}
			}

		/// <summary>
		/// Handles events raised through FireAnalyticsEvent; NmaaStatistics and events without
		/// parameters are ignored. Events with an Activity key are preprocessed per activity and
		/// logged unless the case turns passThrough off. Events with only a Context are stored as
		/// caller parameters, later merged into place-details and reverse-geocode logging.
		/// </summary>
		private void OnAnalyticsEventFired(object sender,AnalyticsEventArgs e){
			if ((e==null)||(e.CustomParameters==null)){
				return;
				}
			if (e.EventType==HACActivity.NmaaStatistics){
				return;
				}
			object arg;
			if (e.CustomParameters.TryGetValue(HACObjectKeys.Activity,out arg)){
				// The exact type is checked: an Activity value of any other type leaves the event
				// unhandled, with the key still in place.
				if (arg.GetType()==typeof(HACActivity)){
					HACActivity activity=(HACActivity)arg;
					bool passThrough=true;
					e.CustomParameters.Remove(HACObjectKeys.Activity);
					object result;
					switch (activity){
						// Only stores the duration for the close-time session event. The value
						// must be a boxed long for the cast to succeed.
						case HACActivity.StartupTime:
							passThrough=false;
							if (e.CustomParameters.TryGetValue(HACLogParameters.AppStartupDuration,out result)){
								startupTime=(long)result;
								}
							break;
						// Finds the position of the picked suggestion in the last suggestion list;
						// for example, "car" in ["cafe","car","cat"] gives 1. A missing list or
						// query leaves -1. The rank is sent with the next search result.
						case HACActivity.Suggestion:
							passThrough=false;
							searchRequest.SuggestionRank=-1;
							if (suggestionRequest.Results is string[]&&e.CustomParameters.TryGetValue(HACObjectKeys.Context,out arg)){
								string query=arg as string;
								if (!string.IsNullOrEmpty(query)){
									List<string> suggestions=new List<string>((string[])suggestionRequest.Results);
									searchRequest.SuggestionRank=suggestions.IndexOf(query);
									}
								}
							break;
						case HACActivity.HistoryCleared:
							passThrough=false;
							ClearUserId();
							break;
						// Logged only when Media is present. An event with a Place remembers it;
						// an event without one reuses the remembered place with the current
						// request id and context, then forgets it.
						case HACActivity.SharePlace:
							passThrough=e.CustomParameters.ContainsKey(HACLogParameters.Media);
							if (e.CustomParameters.TryGetValue(HACObjectKeys.Place,out arg)){
								tempPlace=arg as Place;
								}
							else if (tempPlace!=null){
								e.CustomParameters.AddOrUpdate(HACObjectKeys.Place,tempPlace);
								e.CustomParameters.AddOrUpdate(HACLogParameters.XNoSEClientRequestID,GetCurrentPlaceRequestId());
								e.CustomParameters.AddOrUpdate(HACLogParameters.Context,GetCurrentPlaceContext());
								tempPlace=null;
								}
							break;
						// Not logged here. The parameters, with request id and context added when
						// a place is given, are kept on the upload request and become the event
						// parameters when the upload result arrives.
						case HACActivity.UploadPhoto:
						case HACActivity.UploadReview:
							passThrough=false;
							if (e.CustomParameters.TryGetValue(HACObjectKeys.Place,out arg)){
								e.CustomParameters.AddOrUpdate(HACLogParameters.XNoSEClientRequestID,GetCurrentPlaceRequestId());
								e.CustomParameters.AddOrUpdate(HACLogParameters.Context,GetCurrentPlaceContext());
								}
							if (activity==HACActivity.UploadReview){
								uploadReviewRequest.Results=e.CustomParameters;
								}
							else {
								uploadPhotoRequest.Results=e.CustomParameters;
								}
							break;
						// Looks up request id and context for the given search result anywhere in
						// placeRequestStack, not only at its top.
						case HACActivity.WalkGuidanceCancel:
						case HACActivity.WalkGuidanceFinish:
							bool hasSearchResult=e.CustomParameters.TryGetValue(HACObjectKeys.SearchResult,out arg);
							e.CustomParameters.AddOrUpdate(HACLogParameters.XNoSEClientRequestID,GetCurrentPlaceRequestId(hasSearchResult,arg as SearchResult));
							e.CustomParameters.AddOrUpdate(HACLogParameters.Context,GetCurrentPlaceContext(hasSearchResult,arg as SearchResult));
							break;
						default:
							break;
						}
					if (passThrough){
						LogHacEvent(activity,e.CustomParameters);
						}
					}
				}
			else if (e.CustomParameters.TryGetValue(HACObjectKeys.Context,out arg)){
				placeRequest.Results=e.CustomParameters;
				revGeoRequest.Results=e.CustomParameters;
				}
			}

		/// <summary>
		/// Reporting path for commands registered through AddCommand. The activity comes from the
		/// parameters and is replaced according to the command's type, and place-related commands
		/// get the current place's request id and context. Nothing is logged when the activity
		/// stays None.
		/// </summary>
		private void OnAnalyticsCommandExecuted(object sender,AnalyticsEventArgs e){
			if ((e==null)||(e.CustomParameters==null)){
				return;
				}
			// A missing Activity value, or one that is not a HACActivity, gives None.
			HACActivity activity=(HACActivity)(e.CustomParameters.ContainsKey(HACObjectKeys.Activity)&&(e.CustomParameters[HACObjectKeys.Activity]is HACActivity)?(HACActivity)e.CustomParameters[HACObjectKeys.Activity]:HACActivity.None);
			bool addRequestId=false;
			bool hasSearchResult=false;
			object searchResult=null;

			if (sender is CallPhoneCommand){
				activity=HACActivity.CallPlace;
				addRequestId=true;
				}
			else if (sender is NavigateWebsiteCommand){
				activity=HACActivity.VisitPlaceWebsite;
				addRequestId=true;
				}
			else if (sender is ComposeEmailCommand){
				activity=HACActivity.ComposeEmailToPlace;
				addRequestId=true;
				}
			else if (sender is PinPlaceCommand){
				activity=HACActivity.PinToStart;
				addRequestId=true;
				}
			else if (sender is DirectionsCommand){
				// Counts toward the session's directions total. The place becomes current when
				// directions start from a list, or from the map when the place is the destination.
				activity=HACActivity.DirectionsQuery;
				addRequestId=true;
				routeRequest.RequestsThisSession++;
				if (e.CustomParameters!=null&&e.CustomParameters.TryGetValue(HACObjectKeys.Context,out searchResult)){
					string ctx=searchResult.ToString();
					e.CustomParameters.AddOrUpdate(HACLogParameters.Context,searchResult);
					if ((ctx==ActionContext.list.ToString())||(ctx==ActionContext.map.ToString()
						&&e.CustomParameters.TryGetValue(HACObjectKeys.IsDirectionsDestination,out searchResult)
						&&((searchResult is bool)&&((bool)searchResult)))){
						AddPlaceToStack(e.CustomParameters);
						}
					}
				}
			else if (sender is NavigateToPlaceCommand){
				// Only makes the place current; the activity stays whatever the parameters gave.
				AddPlaceToStack(e.CustomParameters);
				}
			else if (sender is MapCommand){
				// Showing nearby on the search page turns the top recommendation entry into the
				// search request, then empties both stacks.
				if (e.CustomParameters!=null&&e.CustomParameters.TryGetValue(HACObjectKeys.ShowNearbyOnSearchPage,out searchResult)&&(bool)searchResult){
					if (recRequestStack.Count>0){
						searchRequest=recRequestStack.Pop();
						}
					ClearPlaceRequestStacks();
					}
				}
			else if (sender is StartGuidanceCommand){
				// Modes other than car, public transport and walk keep the activity from the
				// parameters, though the request id is still added.
				object routeMode;
				if (e.CustomParameters.TryGetValue(HACObjectKeys.TransportMode,out routeMode)){
					RouteProvider.TransportMode transportMode=(RouteProvider.TransportMode)routeMode;
					addRequestId=true;
					hasSearchResult=e.CustomParameters.TryGetValue(HACObjectKeys.SearchResult,out searchResult);
					switch (transportMode){
						case RouteProvider.TransportMode.Car:
							activity=HACActivity.DriveAppStarted;
							break;
						case RouteProvider.TransportMode.Pt:
							activity=HACActivity.PTAppStart;
							break;
						case RouteProvider.TransportMode.Walk:
							activity=HACActivity.WalkGuidanceStart;
							break;
						}
					}
				}
			else if ((sender is ContextChangeCommand)&&e.CustomParameters.TryGetValue(HACObjectKeys.IsDirectionsDestination,out searchResult)){
				// A context change that makes a place the directions destination is first reported
				// as a map DirectionsCommand, using a copy of the parameters. The original is then
				// stripped of context and search result and marked SkipPlaceStackCheck, so its own
				// event does not pick up the place.
				e.CustomParameters.Remove(HACObjectKeys.IsDirectionsDestination);
				OnAnalyticsCommandExecuted(new DirectionsCommand(ActionContext.map,(PlacesViewModel)null,ActionType.DirectionsDestination),new AnalyticsEventArgs(new Dictionary<object,object>(e.CustomParameters)));
				e.CustomParameters.Remove(HACObjectKeys.Context);
				e.CustomParameters.Remove(HACObjectKeys.SearchResult);
				e.CustomParameters.AddOrUpdate(HACObjectKeys.SkipPlaceStackCheck,true);
				}

			// When a search result was given, the whole place stack is searched for it; otherwise
			// the stack top is used.
			if (addRequestId){
				e.CustomParameters.AddOrUpdate(HACLogParameters.XNoSEClientRequestID,GetCurrentPlaceRequestId(hasSearchResult,searchResult as SearchResult));
				e.CustomParameters.AddOrUpdate(HACLogParameters.Context,GetCurrentPlaceContext(hasSearchResult,searchResult as SearchResult));
				}

			if (activity!=HACActivity.None){
				LogHacEvent(activity,e.CustomParameters);
				}
			}

		/// <summary>
		/// Makes a place current at the top of placeRequestStack. If it equals the current top, the
		/// top is replaced rather than stacked again, and the parameters are rewritten to carry,
		/// under SearchResult, whichever copy has a request id. The parameters also become
		/// placeRequest.Results, and their Context is recorded on the stack entry for
		/// GetCurrentPlaceContext.
		/// </summary>
		private void AddPlaceToStack(Dictionary<object,object> customParams=null,SearchResult result=null){
			object tmp;
			if (result==null&&customParams!=null){
				if (customParams.TryGetValue(HACObjectKeys.Place,out tmp)||customParams.TryGetValue(HACObjectKeys.SearchResult,out tmp)){
					result=tmp as SearchResult;
					}
				}
			AnalyticsRequestInfo currentInfo;
			SearchResult prevPlace=placeRequestStack.Count>0?placeRequestStack.Peek().Results as SearchResult:null;
			if (prevPlace!=null&&prevPlace.Equals(result)){
				currentInfo=placeRequestStack.Pop();
				SearchResult place=null;
				if (!string.IsNullOrEmpty(prevPlace.RequestQuery)){
					place=prevPlace;
					}
				else if ((currentInfo!=null)&&(currentInfo.Results is SearchResult)&&!String.IsNullOrEmpty(((SearchResult)currentInfo.Results).RequestQuery)){
					place=currentInfo.Results as SearchResult;
					}
				else if ((result!=null)&&!string.IsNullOrEmpty(result.RequestQuery)){
					place=result;
					}
				if (place!=null){
					if (customParams==null){
						customParams=new Dictionary<object,object>();
						}
					customParams.Remove(HACObjectKeys.Place);
					customParams.AddOrUpdate(HACObjectKeys.SearchResult,place);
					}
				}
			else {
				currentInfo=new AnalyticsRequestInfo{Results=result};
				}
			if ((customParams!=null)&&(placeRequest!=null)){
				placeRequest.Results=customParams;
				if (customParams.TryGetValue(HACObjectKeys.Context,out tmp)&&(currentInfo!=null)){
					currentInfo.Context=tmp.ToString();
					}
				}
			placeRequestStack.Push(currentInfo);
			}

		/// <summary>
		/// Back and Tap give exit reasons, External and User give entry points, and other reasons
		/// give null. The value is stored in whichever slot this change fills;
		/// HandleArControlStopped replaces nulls with defaults.
		/// </summary>
		private void OnMapControlIsLiveSightIsVisibleChanging(object sender,LiveSightIsVisibleEventArgs e){
			Object obj=null;
			switch (e.Reason){
				case LiveSightChangeReason.Back:
					obj=ARExitReason.Back;
					break;
				case LiveSightChangeReason.External:
					obj=EntryPoint.InfoBubble;
					break;
				case LiveSightChangeReason.User:
					obj=EntryPoint.MapOptions;
					break;
				case LiveSightChangeReason.Tap:
					obj=ARExitReason.MapTapped;
					break;
				default:
					break;
				}
			// Opening records the start time, resets the around-me counter and remembers the page.
			// The [entry, exit] pair is created only if none is pending.
			if (e.IsVisible){
				if (arActivityInfo.Results==null){
					arActivityInfo.Results=new object[]{obj,null};
					}
				if (arActivityInfo!=null){
					arActivityInfo.StartRequestTime=DateTime.Now;
					arActivityInfo.RequestsThisSession=0;
					arActivityInfo.Context=CurrentPageName;
					}
				}
			else {
				// Closing fills the exit slot of the pair, then logs the AR summary.
				object[] routeData=arActivityInfo==null?null:arActivityInfo.Results as object[];
				if ((routeData!=null)&&(routeData.Length==2)){
					routeData[1]=obj;
					}
				HandleArControlStopped();
				}
			}

		/// <summary>
		/// Entering playback starts the clock and logs the playback angle, or 0 without LiveSight.
		/// Leaving playback logs the total duration, including time carried over a tombstone, then
		/// resets both fields.
		/// </summary>
		private void OnLiveSightLayerViewChanged(object sender,LiveSightViewChangedEventArgs e){
			if (e.Current==LiveSightView.Playback){
				arPlaybackStartTime=DateTime.Now;
				LogHacEvent(HACActivity.ARPlayback,new Dictionary<object,object>{{HACLogParameters.ArPlaybackAngle,MapService.Current.MapControl.LiveSight==null?0d:MapService.Current.MapControl.LiveSight.PlaybackMeasure}});
				}
			else if ((e.Previous==LiveSightView.Playback)&&arPlaybackStartTime!=DateTime.MinValue){
				LogHacEvent(HACActivity.ARPlayback,new Dictionary<object,object>{{HACLogParameters.Duration,DateTime.Now.Subtract(arPlaybackStartTime).TotalSeconds+arPlaybackDuration}});
				arPlaybackDuration=0;
				arPlaybackStartTime=DateTime.MinValue;
				}
			}

		/// <summary>
		/// Does nothing unless AR was opened, meaning the start time is set. Duration is in seconds
		/// with invariant formatting, for example "12.5". A missing exit reason becomes
		/// ContextChange when the page changed since AR opened, else Other.
		/// </summary>
		private void HandleArControlStopped(){
			if ((arActivityInfo==null)||(arActivityInfo.StartRequestTime==DateTime.MinValue)){
				return;
				}
			string tSpan=String.Format(CultureInfo.InvariantCulture,"{0}",DateTime.Now.Subtract(arActivityInfo.StartRequestTime).TotalSeconds);
			Dictionary<object,object> eventParams;
			object[] routeSummary=arActivityInfo.Results as object[];
			if ((routeSummary==null)||(routeSummary.Length!=2)){
				routeSummary=new object[]{EntryPoint.Other,ARExitReason.Other};
				}
			eventParams=new Dictionary<object,object>{
				{HACLogParameters.ArEntryContext,arActivityInfo.Context},
				{HACLogParameters.AREntryFeature,routeSummary[0]??EntryPoint.Other},
				{HACLogParameters.ARExitFeature,routeSummary[1]??(arActivityInfo.Context==CurrentPageName?ARExitReason.Other:ARExitReason.ContextChange)},
				{HACLogParameters.Duration,tSpan},
				{HACLogParameters.AroundMeQueriesPerSession,arActivityInfo.RequestsThisSession},
				{HACObjectKeys.SkipPlaceStackCheck,true}
				};
			// All AR fields are reset before logging, so the next opening starts clean.
			arActivityInfo.Results=null;
			arActivityInfo.StartRequestTime=DateTime.MinValue;
			arActivityInfo.RequestsThisSession=0;
			LogHacEvent(HACActivity.ARSummary,eventParams);
			}

		/// <summary>
		/// Only add, rename and remove are reported, and only when the data is a Place. Request id
		/// and context come from the current place.
		/// </summary>
		private void OnScbeFavoriteChanged(object sender,ScbeResultArgs e){
			if (e==null){
				return;
				}
			HACActivity activity;
			switch (e.RequestType){
				case CommunicationRequestType.FavoriteAdded:
					activity=HACActivity.FavoriteAdded;
					break;
				case CommunicationRequestType.FavoriteRenamed:
					activity=HACActivity.FavoriteModified;
					break;
				case CommunicationRequestType.FavoriteRemoved:
					activity=HACActivity.FavoriteRemoved;
					break;
				default:
					return;
				}
			var place=e.Data as Place;
			if (place!=null){
				Dictionary<object,object> eventParams=new Dictionary<object,object>{{HACObjectKeys.Place,place},{HACLogParameters.XNoSEClientRequestID,GetCurrentPlaceRequestId()},{HACLogParameters.Context,GetCurrentPlaceContext()}};
				LogHacEvent(activity,eventParams);
				}
			}

		/// <summary>
		/// Other request types are ignored. The event carries SkipPlaceStackCheck, so no place data
		/// is attached.
		/// </summary>
		private void OnScbeCollectionChanged(object sender,ScbeResultArgs e){
			if (e==null){
				return;
				}
			HACActivity activity;
			switch (e.RequestType){
				case CommunicationRequestType.CollectionAdded:
					activity=HACActivity.CollectionAdded;
					break;
				case CommunicationRequestType.CollectionRenamed:
					activity=HACActivity.CollectionModified;
					break;
				case CommunicationRequestType.CollectionRemoved:
					activity=HACActivity.CollectionRemoved;
					break;
				default:
					return;
				}
			LogHacEvent(activity,new Dictionary<object,object>{{HACObjectKeys.SkipPlaceStackCheck,true}});
			}

		/// <summary>
		/// Counts only while the place details page is showing. Parameters start from the caller
		/// dictionary stored by OnAnalyticsEventFired, which is modified in place. An error gives
		/// CommunicationException, and a missing start location gives NoResults. The result is
		/// logged as PDCAccessed, timed from the start of the reverse-geocode request.
		/// </summary>
		private void OnRevGeoRequestReceived(object sender,RevGeoEntityEventArgs e){
			if (CurrentPageName==PlaceDetailsPageName){
				Dictionary<object,object> tResultsList=revGeoRequest.Results as Dictionary<object,object>??new Dictionary<object,object>();
				tResultsList.AddOrUpdate(HACLogParameters.Type,"Address");
				if (e!=null){
					if (e.Error==null){
						tResultsList.AddOrUpdate(HACLogParameters.QueryOutcome,(e.StartLocation==null)?HACEventOutcome.NoResults:HACEventOutcome.Success);
						}
					else {
						tResultsList.AddOrUpdate(HACLogParameters.QueryOutcome,HACEventOutcome.CommunicationException);
						}
					}
				LogRequestResults(revGeoRequest,HACActivity.PDCAccessed,tResultsList,DateTime.Now);
				}
			}

		/// <summary>
		/// Marks the start of a request: its handle, time, request id and session count go on the
		/// request object for its type. A recommended request updates the top recommendation level,
		/// creating one if the stack is empty. Around-me also saves the query as its category and
		/// counts toward the open AR session.
		/// </summary>
		private void OnPlaceServiceRequestQueued(object sender,CommunicationResultArgs e){
			switch (e.RequestType){
				case CommunicationRequestType.UploadPhoto:
					uploadPhotoRequest=UpdateAnalyticsRequestInfo(uploadPhotoRequest,e);
					break;
				case CommunicationRequestType.UploadReview:
					uploadReviewRequest=UpdateAnalyticsRequestInfo(uploadReviewRequest,e);
					break;
				case CommunicationRequestType.GetPlaceSuggestions:
					suggestionRequest=UpdateAnalyticsRequestInfo(suggestionRequest,e);
					break;
				case CommunicationRequestType.GetRecommendedPlaces:
					AnalyticsRequestInfo info=recRequestStack.Count>0?recRequestStack.Pop():new AnalyticsRequestInfo();
					recRequestStack.Push(UpdateAnalyticsRequestInfo(info,e));
					break;
				case CommunicationRequestType.GetExtendedPlaceInformation:
					placeRequest=UpdateAnalyticsRequestInfo(placeRequest,e);
					break;
				case CommunicationRequestType.GetSearchPlaces:
					searchRequest=UpdateAnalyticsRequestInfo(searchRequest,e);
					break;
				case CommunicationRequestType.GetPlacesNearby:
					nearbyRequest=UpdateAnalyticsRequestInfo(nearbyRequest,e);
					break;
				case CommunicationRequestType.GetExplorePlaces:
					exploreRequest=UpdateAnalyticsRequestInfo(exploreRequest,e);
					break;
				case CommunicationRequestType.GetAroundMePlaces:
					aroundMeRequest.Results=e.Query;
					aroundMeRequest=UpdateAnalyticsRequestInfo(aroundMeRequest,e);
					arActivityInfo.RequestsThisSession++;
					break;
				default:
					break;
				}
			}

		/// <summary>
		/// Turns a successful place service result into a logged activity with outcome, response
		/// time and request id. Failed results return at once.
		/// </summary>
		private void OnPlaceServiceResultReceived(object sender,CommunicationResultArgs e){
			if (e.Failed){
				return;
				}
			DateTime requestReceivedTime=DateTime.Now;
			HACActivity activity=HACActivity.None;
			AnalyticsRequestInfo requestInfo=null;
			ResultOrigin resultOrigin=ResultOrigin.Unknown;
			Dictionary<object,object> eventParams=new Dictionary<object,object>();
			switch (e.RequestType){
				case CommunicationRequestType.GetPlaceSuggestions:
					eventParams.Add(HACLogParameters.SuggestionQuery,e.Query);
					eventParams.AddOrUpdate(HACObjectKeys.SkipPlaceStackCheck,true);
					suggestionRequest.Results=e.Result;
					requestInfo=suggestionRequest;
					break;
				case CommunicationRequestType.GetExtendedPlaceInformation:
					var place=e.Result as Place;
					if (place!=null){
						// Queued to the dispatcher, so it runs later. It sets requestInfo itself
						// and does its own outcome and logging step at the end.
						Deployment.Current.Dispatcher.BeginInvoke(() => {
							// Prefers a request id found for this place on the pages of the
							// navigation back stack.
							string backstackRequestId=GetLastRequestIdInBackstack(place);
							placeRequest.RequestQuery=string.IsNullOrEmpty(backstackRequestId)?placeRequest.RequestQuery:backstackRequestId;
							activity=HACActivity.PDCAccessed;
							// Without an id: online gives Address, and offline gives Region with a
							// valid bounding box, else Place. With an id: Region with a valid box,
							// else Place.
							string placeType=(string.IsNullOrEmpty(place.Id))?(!place.IsOffline?"Address":((place.IsBoundingBoxValid)?"Region":"Place"))
							                  :((place.IsBoundingBoxValid)?"Region":"Place");
							resultOrigin=(place.IsOffline)?ResultOrigin.Offline:ResultOrigin.Online;
							if (placeRequest.Results is Dictionary<object,object>){
								Dictionary<object,object> callerParams=placeRequest.Results as Dictionary<object,object>;
								foreach (KeyValuePair<object,object> pair in callerParams){
									if ((pair.Key!=null)&&(pair.Value!=null)){
										eventParams.AddOrUpdate(pair.Key,pair.Value);
										}
									}
								}
							eventParams.AddOrUpdate(HACLogParameters.Type,placeType);
							eventParams.AddOrUpdate(HACLogParameters.PlaceId,place.Id);
							eventParams.Add(HACLogParameters.ResultOrigin,resultOrigin);
							// Makes the place current, so later actions on it carry its request id
							// and context.
							AddPlaceToStack(placeRequest.Results as Dictionary<object,object>,place);
							requestInfo=placeRequest;
							// Same ticket check as the shared one below, repeated here because
							// this branch finishes on the dispatcher.
							if (requestInfo!=null&&e.RequestTicket==requestInfo.Handle){
								AddQueryOutcomeForCommunicationResult(ref eventParams,e);
								LogRequestResults(requestInfo,activity,eventParams,requestReceivedTime);
								}
							});
						}
					break;
				case CommunicationRequestType.GetSearchPlaces:
					activity=HACActivity.SearchQuery;
					requestInfo=searchRequest;
					// The rank of a picked suggestion is sent once, then reset so later searches
					// do not repeat it.
					if (searchRequest.SuggestionRank>-1){
						eventParams.Add(HACLogParameters.SearchSuggestionRank,searchRequest.SuggestionRank);
						searchRequest.SuggestionRank=-1;
						}
					// Clears the suggestions, so a later Suggestion event finds no list to rank
					// against and leaves -1.
					suggestionRequest.Results=null;
					searchRequest=UpdateRequestInfoWithResults(searchRequest,e,ref resultOrigin);
					eventParams.Add(HACLogParameters.ResultOrigin,resultOrigin);
					eventParams.AddOrUpdate(HACObjectKeys.SkipPlaceStackCheck,true);
					break;
				// Stores the results on the top level only. The activity stays None, so
				// LogRequestResults returns without logging.
				case CommunicationRequestType.GetRecommendedPlaces:
					AnalyticsRequestInfo info=recRequestStack.Count>0?recRequestStack.Pop():new AnalyticsRequestInfo();
					recRequestStack.Push(UpdateRequestInfoWithResults(info,e,ref resultOrigin));
					requestInfo=recRequestStack.Peek();
					eventParams.Add(HACLogParameters.ResultOrigin,resultOrigin);
					break;
				case CommunicationRequestType.GetPlacesNearby:
					activity=HACActivity.NearbyPlaceQuery;
					nearbyRequest=UpdateRequestInfoWithResults(nearbyRequest,e,ref resultOrigin);
					requestInfo=nearbyRequest;
					eventParams.Add(HACLogParameters.NearbyPlaceQueryCategory,e.Query);
					eventParams.Add(HACLogParameters.ResultOrigin,resultOrigin);
					eventParams.AddOrUpdate(HACObjectKeys.SkipPlaceStackCheck,true);
					break;
				case CommunicationRequestType.UploadPhoto:
					activity=HACActivity.UploadPhoto;
					requestInfo=uploadPhotoRequest;
					// Uses the parameters saved by OnAnalyticsEventFired. When none were saved,
					// LogRequestResults gets null and uses an empty dictionary, and no outcome is
					// added.
					eventParams=uploadPhotoRequest.Results as Dictionary<object,object>;
					break;
				case CommunicationRequestType.UploadReview:
					activity=HACActivity.UploadReview;
					requestInfo=uploadReviewRequest;
					eventParams=uploadReviewRequest.Results as Dictionary<object,object>;
					break;
				case CommunicationRequestType.GetAroundMePlaces:
					activity=HACActivity.AroundMe;
					requestInfo=aroundMeRequest;
					// The category saved when the request was queued, read before the results
					// replace Results.
					eventParams.AddOrUpdate(HACLogParameters.AroundMeCategoryId,aroundMeRequest.Results);
					aroundMeRequest=UpdateRequestInfoWithResults(aroundMeRequest,e,ref resultOrigin);
					eventParams.AddOrUpdate(HACObjectKeys.SkipPlaceStackCheck,true);
					break;
				default:
					break;
				}
			// Only the latest request of a type is logged. For example, if a second search is
			// queued before the first answers, the first result's ticket no longer equals
			// searchRequest.Handle and it is dropped.
			if (requestInfo!=null&&e.RequestTicket==requestInfo.Handle){
				AddQueryOutcomeForCommunicationResult(ref eventParams,e);
				LogRequestResults(requestInfo,activity,eventParams,requestReceivedTime);
				}
			}

		/// <summary>
		/// Public transport station taps on the map are logged with map context.
		/// </summary>
		private void OnMapEngineObjectTap(object sender,MapObjectTappedEventArgs args){
			if ((args!=null)&&(args.MapObject is PtInfoBubbleData)){
				LogHacEvent(HACActivity.PTStationTapped,new Dictionary<object,object>{{HACLogParameters.Context,ActionContext.map}});
				}
			}

		/// <summary>
		/// Anything other than a venue object as sender is ignored.
		/// </summary>
		private void OnNacVenueDownload(object sender,EventArgs eventArgs){
			VenueObject venue=sender as VenueObject;
			if (venue==null){
				return;
				}
			Dictionary<object,object> eventParams=ExtractVenueParams(venue,HACActivity.VenueDownload);
			if (eventParams!=null){
				LogHacEvent(HACActivity.VenueDownload,eventParams);
				}
			}

		private void OnNacVenueTap(object sender,EventArgs e){
			VenueCoreLayer coreLayer=sender as VenueCoreLayer;
			if (coreLayer==null){
				return;
				}
			Building building=(coreLayer.BuildingCollection.SelectedBuilding!=null)?coreLayer.BuildingCollection.SelectedBuilding.Building:null;
			if (building==null){
				return;
				}
			Dictionary<object,object> eventParams=ExtractVenueParams(building.ToVenueObject(),HACActivity.VenueTap);
			if (eventParams!=null){
				LogHacEvent(HACActivity.VenueTap,eventParams);
				}
			}

		/// <summary>
		/// Floor switches are logged as TypeAheadSearchSelect with the floor index;
		/// GetSearchActivity reports them as VenueSwitchFloor.
		/// </summary>
		private void OnNacVenueFloorChanged(object sender,EventArgs eventArgs){
			Floor floor=sender as Floor;
			if (floor==null){
				return;
				}
			var coreLayer=MapService.Current.MapControl.Layers.VenueLayer;
			Building building=(coreLayer.BuildingCollection.SelectedBuilding!=null)?coreLayer.BuildingCollection.SelectedBuilding.Building:null;
			if (building==null){
				return;
				}
			Dictionary<object,object> eventParams=ExtractVenueParams(building.ToVenueObject(),HACActivity.TypeAheadSearchSelect);
			if (eventParams!=null){
				eventParams.Add(HACLogParameters.VenueFloor,floor.Index);
				LogHacEvent(HACActivity.TypeAheadSearchSelect,eventParams);
				}
			}

		/// <summary>
		/// Any exception while reading venue or location data yields null, and the callers then
		/// skip logging. City and country code are joined with a comma and space. User-inside is
		/// added only for downloads and taps.
		/// </summary>
		private Dictionary<object,object> ExtractVenueParams(VenueObject venue,HACActivity activity){
			Dictionary<object,object> eventParams=null;
			try{
				bool userInside=CydeNo.UIComponents.Helper.LocationHelper.IsPositioningEnabled&&MapMathHelper.IsInside(venue.VenueData.BuildingBoundingBox,MapService.Current.MapControl.LocationSource.Location);
				eventParams=new Dictionary<object,object>{
					{HACLogParameters.VenueId,venue.Id},
					{HACLogParameters.VenueName,venue.Title},
					{HACLogParameters.VenueCityCountry,venue.Address.City+", "+venue.Address.CountryCode}
					};
				if (activity==HACActivity.VenueDownload||activity==HACActivity.VenueTap){
					eventParams.Add(HACLogParameters.VenueIsUserInside,userInside);
					}
				}
			catch (Exception){
				}
			return eventParams;
			}

		/// <summary>
		/// A non-failed result counts as Success when it is a non-empty object array or any other
		/// non-null object, else NoResults. Failed results map their fail reason, with UnknownError
		/// for reasons not listed. The dictionary is modified in place.
		/// </summary>
		private void AddQueryOutcomeForCommunicationResult(ref Dictionary<object,object> eventParams,CommunicationResultArgs args){
			if ((args==null)||(eventParams==null)){
				return;
				}
			if (!args.Failed){
				bool success=(args.Result is object[])?(args.Result as object[]).Any():(args.Result!=null);
				eventParams.AddOrUpdate(HACLogParameters.QueryOutcome,success?HACEventOutcome.Success:HACEventOutcome.NoResults);
				return;
				}
			HACEventOutcome failReason=HACEventOutcome.UnknownError;
			switch (args.FailReason){
				case CommunicationFailReason.CommunicationException:
					failReason=HACEventOutcome.CommunicationException;
					break;
				case CommunicationFailReason.CommunicationTimeout:
					failReason=HACEventOutcome.CommunicationTimeout;
					break;
				case CommunicationFailReason.CommunicationNoNetwork:
					failReason=HACEventOutcome.CommunicationNoNetwork;
					break;
				case CommunicationFailReason.CommunicationAborted:
					failReason=HACEventOutcome.CommunicationAborted;
					break;
				case CommunicationFailReason.AddContentFailed:
					failReason=HACEventOutcome.AddContentFailed;
					break;
				default:
					break;
				}
			eventParams.AddOrUpdate(HACLogParameters.QueryOutcome,failReason);
			}

		/// <summary>
		/// Stores the result on the request object and reports its origin. A SearchResult array is
		/// stored only when the request has an id; each result is stamped with that id so later
		/// events can trace it. Origin comes from the first result and is left unchanged for an
		/// empty array. A single Place is stored as is; anything else leaves Results null.
		/// </summary>
		private AnalyticsRequestInfo UpdateRequestInfoWithResults(AnalyticsRequestInfo info,CommunicationResultArgs e,ref ResultOrigin resultOrigin){
			if (info==null){
				return null;
				}
			SearchResult[] results=e.Result as SearchResult[];
			info.Results=null;

			if (results!=null&&info.RequestQuery!=null){
				foreach (SearchResult r in results){
					r.RequestQuery=info.RequestQuery;
					}
				info.Results=results;
				if (results.Length > 0) {
					resultOrigin = results [0].IsOffline ? ResultOrigin.Offline : ResultOrigin.Online;
					}
				}
			else {
				Place place=e.Result as Place;
				if (place!=null){
					info.Results=place;
					resultOrigin=place.IsOffline?ResultOrigin.Offline:ResultOrigin.Online;
					}
				}
			return info;
			}

		/// <summary>
		/// Counts the request and records its handle, start time and request id. The id is empty
		/// without content, and a null info is returned unchanged.
		/// </summary>
		private AnalyticsRequestInfo HandleUpdateAnalyticsRequestInfo(Guid requestId,AnalyticsRequestInfo info,AnalyticsContent content){
			if (info!=null){
				info.RequestsThisSession++;
				info.Handle=requestId;
				info.StartRequestTime=DateTime.Now;
				info.RequestQuery=(content==null)?string.Empty:content.RequestId;
				}
			return info;
			}

		/// <summary>
		/// The content is read from the queued request's Result; anything other than an
		/// AnalyticsContent gives an empty request id.
		/// </summary>
		private AnalyticsRequestInfo UpdateAnalyticsRequestInfo(AnalyticsRequestInfo info,CommunicationResultArgs args){
			return HandleUpdateAnalyticsRequestInfo(args.RequestTicket,info,args.Result as AnalyticsContent);
			}

		/// <summary>
		/// Walks the root frame's back stack from its top and returns the first non-empty request
		/// id found for this place among a page's stored results. Returns empty when the back stack
		/// is not a Stack of journal entries or is empty.
		/// </summary>
		private string GetLastRequestIdInBackstack(SearchResult place){
			if ((root!=null)&&(root.BackStack!=null)){
				var stack=root.BackStack as Stack<JournalEntry>;
				JournalEntry[] journal=(stack!=null)&&stack.Any()?stack.ToArray():null;
				if (journal!=null){
					string requestId=string.Empty;
					int i=0;
					while (((i<journal.Length-1)&&(string.IsNullOrEmpty(requestId))))
					{
						JournalEntry entry=journal[i++];
						string page=(entry!=null)&&(entry.Source!=null)?GetPageFromUri(entry.Source.OriginalString):string.Empty;
						SearchResult target=FindSearchResultByPage(page,place);
						if (target!=null){
							requestId=target.RequestQuery;
							}
						}
					return requestId;
					}
				}
			return string.Empty;
			}

		/// <summary>
		/// Empties both stacks. Called on Back from directions to main and when nearby is shown on
		/// the search page.
		/// </summary>
		private void ClearPlaceRequestStacks(){
			if (placeRequestStack.Count>0){
				placeRequestStack.Clear();
				}
			if (recRequestStack.Count>0){
				recRequestStack.Clear();
				}
			}

		/// <summary>
		/// Adds WaitForResponseDuration in milliseconds and, unless one is present, the request's
		/// id, then logs. For example, a request started 350 ms before logTime gives "350"; the
		/// value is empty when either time is unset. Nothing is logged without an activity or a
		/// request.
		/// </summary>
		private void LogRequestResults(AnalyticsRequestInfo request,HACActivity activity,
		                               Dictionary<object,object> eventParams,DateTime logTime){
			if ((activity==HACActivity.None)||(request==null)){
				return;
				}
			if (eventParams==null){
				eventParams=new Dictionary<object,object>();
				}
			string waitFor=String.Format(CultureInfo.InvariantCulture,"{0}",logTime.Subtract(request.StartRequestTime).TotalMilliseconds);
			if (logTime==DateTime.MinValue||request.StartRequestTime==DateTime.MinValue){
				waitFor=string.Empty;
				}
			if (eventParams.ContainsKey(HACLogParameters.WaitForResponseDuration)){
				eventParams[HACLogParameters.WaitForResponseDuration]=waitFor;
				}
			else {
				eventParams.Add(HACLogParameters.WaitForResponseDuration,waitFor);
				}
			string requestId=request.RequestQuery;
			if (!string.IsNullOrEmpty(requestId)&&!eventParams.ContainsKey(HACLogParameters.XNoSEClientRequestID)){
				eventParams.Add(HACLogParameters.XNoSEClientRequestID,requestId);
				}
			LogHacEvent(activity,eventParams);
			}

		/// <summary>
		/// With searchBackstack set and a target, scans the place stack from the top for a place
		/// with the same Id and returns its request id. Otherwise it uses the top place, falling
		/// back to the navigation back stack when that place has no id. Returns empty when the
		/// stack is empty or nothing matches.
		/// </summary>
		private string GetCurrentPlaceRequestId(bool searchBackstack=false,SearchResult target=null){
			if (placeRequestStack.Count>0){
				if (searchBackstack&&target!=null){
					foreach (AnalyticsRequestInfo info in placeRequestStack){
						SearchResult place=info.Results as SearchResult;
						if ((place!=null)&&(target.Id==place.Id)){
							return place.RequestQuery;
							}
						}
					}
				else {
					AnalyticsRequestInfo requestInfo=placeRequestStack.Peek();
					SearchResult requestPlace=requestInfo.Results as SearchResult;
					if (requestPlace!=null){
						return String.IsNullOrEmpty(requestPlace.RequestQuery)?GetLastRequestIdInBackstack(requestPlace)
							:requestPlace.RequestQuery;
						}
					}
				}
			return string.Empty;
			}

		/// <summary>
		/// Same lookup as GetCurrentPlaceRequestId, but returns the context stored on the matching
		/// stack entry.
		/// </summary>
		private string GetCurrentPlaceContext(bool searchBackstack=false,SearchResult target=null){
			if (placeRequestStack.Count>0){
				if (searchBackstack&&target!=null){
					foreach (AnalyticsRequestInfo info in placeRequestStack){
						SearchResult place=info.Results as SearchResult;
						if ((place!=null)&&(target.Id==place.Id)){
							return info.Context;
							}
						}
					}
				else {
					AnalyticsRequestInfo requestInfo=placeRequestStack.Peek();
					return requestInfo.Context;
					}
				}
			return string.Empty;
			}
		#endregion

		/// <summary>
		/// Recreates every single-request object; the two stacks are left untouched.
		/// </summary>
		private void InitializeRequestInfoObjects(){
			searchRequest=new AnalyticsRequestInfo();
			placeRequest=new AnalyticsRequestInfo();
			suggestionRequest=new AnalyticsRequestInfo();
			routeRequest=new AnalyticsRequestInfo();
			uploadPhotoRequest=new AnalyticsRequestInfo();
			uploadReviewRequest=new AnalyticsRequestInfo();
			nearbyRequest=new AnalyticsRequestInfo();
			exploreRequest=new AnalyticsRequestInfo();
			revGeoRequest=new AnalyticsRequestInfo();
			arActivityInfo=new AnalyticsRequestInfo();
			aroundMeRequest=new AnalyticsRequestInfo();
			}

		/// <summary>
		/// Returns the cached id; otherwise a saved id younger than 30 days; otherwise a new id,
		/// which is saved. An empty or unreadable file gives the newIdFormat form, and an expired
		/// id gives the idFormat form. For example, an id created 31 days ago fails 30&gt;31 and is
		/// replaced.
		/// </summary>
		public string GetUserId(){
			if (!string.IsNullOrEmpty(userInfo.Id)){
				return userInfo.Id;
				}
			bool forceClear=false;
			try{
				using (IsolatedStorageFile storeFile=IsolatedStorageFile.GetUserStoreForApplication()){
					using (IsolatedStorageFileStream fileStream=storeFile.OpenFile(SavedUserIdInfo,FileMode.OpenOrCreate)){
						if (fileStream.Length>0){
							DataContractJsonSerializer serializer=new DataContractJsonSerializer(typeof(UserIdInfo));
							UserIdInfo data=(UserIdInfo)serializer.ReadObject(fileStream);
							if (MaxUserIdLifetime>DateTime.Now.Subtract(data.CreatedDate).TotalDays){
								userInfo=data;
								return data.Id;
								}
							}
						else {
							forceClear=true;
							}
						}
					}
				}
			catch {
				forceClear=true;
				}
			userInfo=CreateAndSaveNewUserInfo(forceClear);
			return userInfo.Id;
			}

		/// <summary>
		/// Replaces the user id with a fresh idFormat id when history is cleared.
		/// </summary>
		private void ClearUserId(){
			userInfo=CreateAndSaveNewUserInfo(false);
			}
		#endregion

		/// <summary>
		/// Saving overwrites the file. Storage errors are ignored, and the new id is still
		/// returned.
		/// </summary>
		private UserIdInfo CreateAndSaveNewUserInfo(bool saveAsNew){
			UserIdInfo info=new UserIdInfo{
				Id=string.Format(CultureInfo.InvariantCulture,saveAsNew?newIdFormat:idFormat,GetRandomHexNumber(RandomHexIdLength)),
				CreatedDate=DateTime.Now
				};
			try{
				using (IsolatedStorageFile storeFile=IsolatedStorageFile.GetUserStoreForApplication()){
					using (IsolatedStorageFileStream fileStream=storeFile.CreateFile(SavedUserIdInfo)){
						DataContractJsonSerializer serializer=new DataContractJsonSerializer(typeof(UserIdInfo));
						serializer.WriteObject(fileStream,info);
						}
					}
				}
			catch {
				}
			return info;
			}

		/// <summary>
		/// "rid", 16 random hex digits, an underscore, then milliseconds since the Unix epoch in
		/// UTC, rounded to a whole number by the "#" format.
		/// </summary>
		private string GetRequestId(){
			return string.Format(CultureInfo.InvariantCulture,requestIdFormat,GetRandomHexNumber(RandomHexIdLength),
				DateTime.UtcNow.Subtract(new DateTime(1970,1,1,0,0,0)).TotalMilliseconds.ToString("#"));
			}

		/// <summary>
		/// Draws enough random bytes for the digits and trims the excess. 16 digits take 8 bytes; 5
		/// digits take 3 bytes, giving 6 hex characters cut to 5. Digits are uppercase.
		/// </summary>
		private string GetRandomHexNumber(int digits){
			byte[] buffer=new byte[(digits+1)/2];
			RNGCryptoServiceProvider rng=new RNGCryptoServiceProvider();
			rng.GetBytes(buffer);
			string result=buffer.Aggregate(string.Empty,(current,b) =>(current+b.ToString("X2")));
			return result.Substring(0,digits);
			}

		#region Nested Type
		/// <summary>
		/// Written and read by DataContractJsonSerializer through its public fields.
		/// </summary>
		public struct UserIdInfo{
			public string Id;
			public DateTime CreatedDate;
			}

		/// <summary>
		/// Exit reasons for the AR summary; Other and ContextChange are the fallbacks.
		/// </summary>
		[DontObfuscate]
		public enum ARExitReason{
			Other,MapTapped,ContextChange,Back
			}

		/// <summary>
		/// Compared as strings; "none" means no context and is dropped from logged parameters.
		/// </summary>
		[DontObfuscate]
		public enum ActionContext{
			map,list,homescreen,ar,none
			}

		[DontObfuscate]
		public enum AdActionPlacement{
			InfoBubbleSecondaryAction,MapTeaser,ListTeaser,PageTeaser
			}

		[DontObfuscate]
		public enum AdActionType{
			Web,Directions,Call
			}

		[DontObfuscate]
		public enum AdErrorType{
			Teaser,Details
			}

		/// <summary>
		/// Lower values let more through in AllowLogging, and the numbers match the IAALogLevel
		/// resource values.
		/// </summary>
		[DontObfuscate]
		public enum AnalyticsLogLevel{
			None=0,UsageEvents,KeyPerformanceIndicators,All
			}

		[DontObfuscate]
		public enum EntryPoint{
			Other,ApplicationBar,InfoBubble,MapOptions,MapTeaser,ListTeaser
			}

		/// <summary>
		/// Member names are sent as the logged activity name via ToString, so renaming a member
		/// changes what is logged.
		/// </summary>
		[DontObfuscate]
		public enum HACActivity{
			None=0,SearchQuery,Suggestion,NearbyPlaceQuery,PinToStart,CallPlace,
			VisitPlaceWebsite,ComposeEmailToPlace,PDCAccessed,AdditionalSessionParameters,
			SharePlace,DirectionsQuery,ExploreCategoriesQuery,RecommendedPlacesQuery,
			UploadPhoto,AroundMe,UploadReview,WalkGuidanceStart,WalkGuidanceCancel,WalkGuidanceFinish,
			DriveAppStarted,PTAppStart,StartupTime,FavoriteAdded,FavoriteModified,FavoriteRemoved,
			CollectionAdded,CollectionModified,CollectionRemoved,HistoryCleared,ARSummary,
			PTStationTapped,ApplicationContextSwitch,PageView,ARPlayback,VenueDownload,VenueTap,
			TypeAheadSearchSelect,VenueOpenDirectory,NmaaStatistics,FatalException,
			AdCallToActionFired,AdDetails,AdError,AppDeactivated,AppClosed,Search,PlaceDetailPageAccessed,DriveAppStart,PtAppStart,VenueSwitchFloor,
			}

		[DontObfuscate]
		public enum HACEventOutcome{
			UnknownError = 0,
			NoResults = 1,
			Success = 2,
			CommunicationException = 3,
			CommunicationTimeout = 4,
			CommunicationNoNetwork = 5,
			CommunicationAborted = 6,
			AddContentFailed = 7,
			}

		/// <summary>
		/// Member names become the parameter keys sent to the logger, except XNoSEClientRequestID,
		/// which is sent under CustomRequestKey.
		/// </summary>
		[DontObfuscate]
		public enum HACLogParameters{
			XNoSEClientRequestID,
			PlaceId,Context,Rank,Duration,WaitForResponseDuration,
			QueryOutcome,CurrentPage,SearchSuggestionRank,
			NearbyPlaceQueryCategory,SuggestionQuery,Type,Media,
			SearchesPerSession,NearbyQueriesPerSession,
			DirectionsQueriesPerSession,AroundMeQueriesPerSession,
			MemoryConsumptionPeak,AppStartupDuration,MapType,
			FavoriteCount,CollectionCount,CollectionDistribution,ResultOrigin,
			ZoomControlsVisible,ParameterTruncated,AroundMeCategoryId,ExploreCategoryId,ArEntryContext,
			AREntryFeature,ARExitFeature,EntryPoint,TargetPage,PreviousPageName,NavMode,ArPlaybackAngle,VenueId,
			VenueName,VenueCityCountry,VenueFloor,VenueIsUserInside,AdActionType,AdActionPlacement,AdErrorType,AdErrorDetails,
			ExceptionMessage,ExceptionStackTrace,Exception,
			PinnedTileMap,PinnedTileAR,
			}

		/// <summary>
		/// Keys for objects passed between handlers; FilterNacParameters never forwards them.
		/// </summary>
		[DontObfuscate]
		public enum HACObjectKeys{
			Place,SearchResult,SearchResults,Context,Activity,ShowNearbyOnSearchPage,
			SkipPlaceStackCheck,IsDirectionsDestination,PageUri,TransportMode,EntryPoint,ExceptionMessage,ExceptionStackTrace,
			}

		/// <summary>
		/// Unknown stays in place when a result carries nothing to read the origin from.
		/// </summary>
		[DontObfuscate]
		public enum ResultOrigin{
			Unknown,Offline,Online
			}
		#endregion
		}
	}
