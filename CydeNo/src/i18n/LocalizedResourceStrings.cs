/*
 * Maps fixed text keys to display strings for the current language through one static lookup. Each
 * read-only static property passes its own literal key to GetString, which calls the
 * localizedString delegate. That delegate is bound once, when the type is initialized, to the
 * GetString method of the object AppResources.ResourceManager returns at that moment. Later reads
 * of AppResources.ResourceManager are not repeated. GetString turns a null or empty answer into
 * the key itself, and a null or empty key into string.Empty, so every property yields a non-null
 * string. The shown code never reassigns the delegate field, so properties can be read in any
 * order with no setup call.
 */
namespace CydeNo.i18n {

    /// <summary>
    /// Static lookup table for user-facing text. Every property reads through GetString on each
    /// access and nothing is cached, so a change to the language source shows up on the next read
    /// of any property. The string passed to GetString is the lookup key, and it is kept identical
    /// to the property name. When a property is renamed, the key string has to stay as it is, or
    /// the stored text must be renamed with it. Otherwise lookups miss and the screen shows the raw
    /// key.
    /// </summary>
    public class LocalizedResourceStrings {

        /// <summary>
        /// Every property below follows the same pattern: it passes a fixed key to GetString and
        /// returns the result. A key with no text in the current source comes back as the key
        /// itself, never as null or an empty string, so bindings always get a non-empty value.
        /// </summary>
        public static string wplegal_about_improvement_program_dialog { get { return GetString("wplegal_about_improvement_program_dialog"); } }

        /// <summary>
        /// The getter has no backing field. Two reads of this property in one method make two
        /// delegate calls and two lookups in the source. A caller that needs the same text several
        /// times can keep it in a local variable.
        /// </summary>
        public static string wplegal_about_improvement_program_join { get { return GetString("wplegal_about_improvement_program_join"); } }

        /// <summary>
        /// Only a string comes back from this getter. No navigation target, command or formatting
        /// is attached here, so any action tied to the text has to be wired up by the code that
        /// reads it.
        /// </summary>
        public static string wplegal_about_improvement_program_more_info_link { get { return GetString("wplegal_about_improvement_program_more_info_link"); } }

        /// <summary>
        /// Header and title keys in this group are separate entries, and a miss on one never
        /// borrows text from another. GetString tries only the exact key it is given and then
        /// returns that key.
        /// </summary>
        public static string wplegal_about_improvement_program_participation_header { get { return GetString("wplegal_about_improvement_program_participation_header"); } }

        /// <summary>
        /// If the source has no text for this key in any language it can reach, a view that shows
        /// this property displays the text wplegal_about_improvement_program_title as written, with
        /// its lowercase letters and underscores.
        /// </summary>
        public static string wplegal_about_improvement_program_title { get { return GetString("wplegal_about_improvement_program_title"); } }

        /// <summary>
        /// The getter takes no parameters, so the key is the same on every call and no language or
        /// culture can be passed in. The language of the result is whatever the bound source picks
        /// at the time of the call.
        /// </summary>
        public static string wplegal_about_notices { get { return GetString("wplegal_about_notices"); } }

        /// <summary>
        /// Notice keys in this group are looked up one at a time. The class never joins several
        /// notices into one string, so the caller decides how they are combined and in what order.
        /// </summary>
        public static string wplegal_about_notices_copyright_nokia { get { return GetString("wplegal_about_notices_copyright_nokia"); } }

        /// <summary>
        /// The key is a string literal written into the getter. It is not derived from the property
        /// name at run time, for example by reflection or a caller-name attribute, so the two stay
        /// matched only by hand.
        /// </summary>
        public static string wplegal_about_notices_open_source { get { return GetString("wplegal_about_notices_open_source"); } }

        /// <summary>
        /// Reading this property has no side effect here beyond the call to the source. Reading it
        /// early, late or not at all changes nothing for the other properties.
        /// </summary>
        public static string wplegal_about_notices_suppliers { get { return GetString("wplegal_about_notices_suppliers"); } }

        /// <summary>
        /// The short and long privacy keys are independent. If wplegal_about_privacy has text and
        /// wplegal_about_privacy_info does not, the first returns translated text and the second
        /// returns its own key, and nothing here reports the mismatch.
        /// </summary>
        public static string wplegal_about_privacy { get { return GetString("wplegal_about_privacy"); } }

        public static string wplegal_about_privacy_info { get { return GetString("wplegal_about_privacy_info"); } }

        /// <summary>
        /// A supplement entry that exists only for some languages still resolves for the others to
        /// whatever the source gives back for them. If the source gives nothing, the key is shown;
        /// there is no second attempt here.
        /// </summary>
        public static string wplegal_about_privacy_supplement { get { return GetString("wplegal_about_privacy_supplement"); } }

        /// <summary>
        /// The text comes back exactly as the source returns it. No trimming, escaping or case
        /// change is applied between the delegate call and the return.
        /// </summary>
        public static string wplegal_about_terms { get { return GetString("wplegal_about_terms"); } }

        /// <summary>
        /// The property has only a getter, so code cannot assign it to override the text. Changing
        /// what appears means changing the entry stored under this key.
        /// </summary>
        public static string wplegal_about_terms_privacy { get { return GetString("wplegal_about_terms_privacy"); } }

        /// <summary>
        /// The same lookup path serves headings, buttons and long legal text alike. GetString has
        /// no length limit and does no truncation, so whether the text fits depends on the stored
        /// entry and the control that shows it.
        /// </summary>
        public static string wplegal_about_useful_information { get { return GetString("wplegal_about_useful_information"); } }

        /// <summary>
        /// The two keys that start with wplegal_blue_ share a prefix but are looked up separately.
        /// Reading one neither loads nor caches the other.
        /// </summary>
        public static string wplegal_blue_download { get { return GetString("wplegal_blue_download"); } }

        public static string wplegal_blue_new { get { return GetString("wplegal_blue_new"); } }

        /// <summary>
        /// The base notice key is resolved on its own. Its _controls_app and _controls_device
        /// variants below are separate lookups that are never merged into it.
        /// </summary>
        public static string wplegal_improvement_program_notice { get { return GetString("wplegal_improvement_program_notice"); } }

        /// <summary>
        /// GetString never strips a suffix and retries a shorter key. If only the base notice entry
        /// is translated, this property still returns
        /// wplegal_improvement_program_notice_controls_app rather than the base notice text.
        /// </summary>
        public static string wplegal_improvement_program_notice_controls_app { get { return GetString("wplegal_improvement_program_notice_controls_app"); } }

        public static string wplegal_improvement_program_notice_controls_device { get { return GetString("wplegal_improvement_program_notice_controls_device"); } }

        /// <summary>
        /// A legal-document title here is plain text. No document is opened or fetched by reading
        /// the property; only the lookup runs.
        /// </summary>
        public static string wplegal_nokia_privacy_policy { get { return GetString("wplegal_nokia_privacy_policy"); } }

        /// <summary>
        /// GetString has no try or catch around the delegate call. Any exception raised by the
        /// language source surfaces at the exact point where one of these properties is read.
        /// </summary>
        public static string wplegal_nokia_service_terms { get { return GetString("wplegal_nokia_service_terms"); } }

        /// <summary>
        /// The general notice text and its _mapsensor_drive, _safety and _safety_outdoors variants
        /// are four separate keys, and each one resolves or falls back to itself without regard to
        /// the others.
        /// </summary>
        public static string wplegal_notice_text { get { return GetString("wplegal_notice_text"); } }

        /// <summary>
        /// Like every key in this class, this one is a compile-time constant that is neither null
        /// nor empty. The string.Empty branch at the end of GetString is therefore reached only
        /// when outside code calls GetString directly with such a key.
        /// </summary>
        public static string wplegal_notice_text_mapsensor_drive { get { return GetString("wplegal_notice_text_mapsensor_drive"); } }

        public static string wplegal_notice_text_safety { get { return GetString("wplegal_notice_text_safety"); } }

        public static string wplegal_notice_text_safety_outdoors { get { return GetString("wplegal_notice_text_safety_outdoors"); } }

        public static string wplegal_privacy_supplement_information { get { return GetString("wplegal_privacy_supplement_information"); } }

        /// <summary>
        /// The value is read when the getter runs. Code that stores it, for example at start-up,
        /// keeps that copy even after the source starts returning different text for the same key.
        /// </summary>
        public static string wplegal_rebrand_appname { get { return GetString("wplegal_rebrand_appname"); } }

        public static string wplegal_rebrand_enjoy { get { return GetString("wplegal_rebrand_enjoy"); } }

        /// <summary>
        /// Short button labels such as this one go through the same path as the long legal texts.
        /// If the entry is missing, the full key wplegal_rebrand_next is shown instead, and it can
        /// be much longer than the intended label.
        /// </summary>
        public static string wplegal_rebrand_next { get { return GetString("wplegal_rebrand_next"); } }

        public static string wplegal_rebrand_summary { get { return GetString("wplegal_rebrand_summary"); } }

        public static string wplegal_rebrand_welcome { get { return GetString("wplegal_rebrand_welcome"); } }

        /// <summary>
        /// Showing the raw key is the only sign of a missing entry. GetString does not log, count
        /// or raise anything on a miss, so a missing acceptance text is noticed only by seeing the
        /// key on screen.
        /// </summary>
        public static string wplegal_terms_acceptance { get { return GetString("wplegal_terms_acceptance"); } }

        public static string wplegal_welcome_headline { get { return GetString("wplegal_welcome_headline"); } }

        /// <summary>
        /// Softkey and headline text in the welcome group resolve through the same GetString call,
        /// so their behaviour on a miss matches every other property here.
        /// </summary>
        public static string wplegal_welcome_softkey_start { get { return GetString("wplegal_welcome_softkey_start"); } }

        /// <summary>
        /// Keys in this block are upper case while the block above uses a lowercase prefix. The
        /// lookup compares the string exactly as written, so the case of each key has to match the
        /// stored text.
        /// </summary>
        public static string ABOUT_SUPPORT { get { return GetString("ABOUT_SUPPORT"); } }

        /// <summary>
        /// The upper-case keys reach the same GetString path as the lowercase block above. The case
        /// of a property name affects only which entry is matched; the returned text is not changed
        /// in case.
        /// </summary>
        public static string ABOUT_TITLE { get { return GetString("ABOUT_TITLE"); } }

        /// <summary>
        /// This is only the label text. The getter takes no version number, so any number shown
        /// next to it has to be joined or formatted in by the caller.
        /// </summary>
        public static string ABOUT_VERSION { get { return GetString("ABOUT_VERSION"); } }

        public static string ABOUT_WHATS_NEW { get { return GetString("ABOUT_WHATS_NEW"); } }

        /// <summary>
        /// Region-specific messages are ordinary keys. GetString does not check region or language
        /// before answering, so whether this text is shown at all is decided by the code that reads
        /// it.
        /// </summary>
        public static string ADDCONTENT_CHINA_MESSAGE { get { return GetString("ADDCONTENT_CHINA_MESSAGE"); } }

        public static string ADDCONTENT_EDIT_CANCEL { get { return GetString("ADDCONTENT_EDIT_CANCEL"); } }

        public static string ADDCONTENT_EDIT_SEND { get { return GetString("ADDCONTENT_EDIT_SEND"); } }

        /// <summary>
        /// The caption and the message are read through two separate properties. Because each call
        /// looks up on its own, a dialog can end up with a translated caption and a raw-key message
        /// when only one of the two entries exists.
        /// </summary>
        public static string ADDCONTENT_ERROR_CAPTION { get { return GetString("ADDCONTENT_ERROR_CAPTION"); } }

        public static string ADDCONTENT_ERROR_MESSAGE { get { return GetString("ADDCONTENT_ERROR_MESSAGE"); } }

        /// <summary>
        /// The incomplete-content text is looked up afresh each time it is read, just like the
        /// error pair above. No state is kept about whether it was shown before.
        /// </summary>
        public static string ADDCONTENT_INCOMPLETE { get { return GetString("ADDCONTENT_INCOMPLETE"); } }

        public static string ADDCONTENT_PHOTO_CHINA_MESSAGE { get { return GetString("ADDCONTENT_PHOTO_CHINA_MESSAGE"); } }

        public static string ADDCONTENT_REVIEW_CHINA_MESSAGE { get { return GetString("ADDCONTENT_REVIEW_CHINA_MESSAGE"); } }

        /// <summary>
        /// A progress text like this one can be read many times while work is under way. Each read
        /// repeats the lookup, so a caller that refreshes often may want to keep the value.
        /// </summary>
        public static string ADDCONTENT_SENDING { get { return GetString("ADDCONTENT_SENDING"); } }

        public static string ADDPHOTO_CUSTOM_ATTRIBUTION { get { return GetString("ADDPHOTO_CUSTOM_ATTRIBUTION"); } }

        /// <summary>
        /// The device name is not supplied here. The getter returns only the stored text for the
        /// key, and any value to be merged into it must be inserted by the caller.
        /// </summary>
        public static string ADDPHOTO_CUSTOM_ATTRIBUTION_DEVICENAME { get { return GetString("ADDPHOTO_CUSTOM_ATTRIBUTION_DEVICENAME"); } }

        public static string ADDPHOTO_HEADLINE { get { return GetString("ADDPHOTO_HEADLINE"); } }

        public static string ADDPHOTO_ROTATE { get { return GetString("ADDPHOTO_ROTATE"); } }

        /// <summary>
        /// The add-review headline is separate from RATEANDREVIEW_HEADLINE further down. The two
        /// keys can hold different text, and nothing here keeps them in step.
        /// </summary>
        public static string ADDREVIEW_HEADLINE { get { return GetString("ADDREVIEW_HEADLINE"); } }

        public static string ADDREVIEW_INPUTFIELD_DEFAULTTEXT { get { return GetString("ADDREVIEW_INPUTFIELD_DEFAULTTEXT"); } }

        public static string ADDREVIEW_INPUTFIELD_LABEL { get { return GetString("ADDREVIEW_INPUTFIELD_LABEL"); } }

        /// <summary>
        /// The editing label is a separate key, not a variant computed from
        /// ADDREVIEW_INPUTFIELD_LABEL. Switching between the two labels means reading a different
        /// property.
        /// </summary>
        public static string ADDREVIEW_INPUTFIELD_LABEL_EDITING { get { return GetString("ADDREVIEW_INPUTFIELD_LABEL_EDITING"); } }

        public static string ADDREVIEW_RATING_LABEL { get { return GetString("ADDREVIEW_RATING_LABEL"); } }

        public static string ALLOW_MAP_ACCESS { get { return GetString("ALLOW_MAP_ACCESS"); } }

        /// <summary>
        /// The four APP_BAR_ keys carry no ordering. The order in which their items appear is set
        /// wherever these properties are read, not by their order in this class.
        /// </summary>
        public static string APP_BAR_FAVORITES { get { return GetString("APP_BAR_FAVORITES"); } }

        public static string APP_BAR_MYPLACES { get { return GetString("APP_BAR_MYPLACES"); } }

        public static string APP_BAR_PLACES { get { return GetString("APP_BAR_PLACES"); } }

        public static string APP_BAR_SEARCH { get { return GetString("APP_BAR_SEARCH"); } }

        /// <summary>
        /// This property and APPLICATION_TITLE just below read different keys. They can hold the
        /// same or different text, and no code here ties one to the other.
        /// </summary>
        public static string APP_NAME { get { return GetString("APP_NAME"); } }

        public static string APPLICATION_TITLE { get { return GetString("APPLICATION_TITLE"); } }

        /// <summary>
        /// The three APPNAME_ keys return names just as the source stores them. Suffixes such as
        /// _NORMALCASE are only part of the key, and no casing rule is applied in code.
        /// </summary>
        public static string APPNAME_LEGACY_CYDENO { get { return GetString("APPNAME_LEGACY_CYDENO"); } }

        public static string APPNAME_NOKIADRIVE_NORMALCASE { get { return GetString("APPNAME_NOKIADRIVE_NORMALCASE"); } }

        public static string APPNAME_NOKIATRANSPORT_NORMALCASE { get { return GetString("APPNAME_NOKIATRANSPORT_NORMALCASE"); } }

        /// <summary>
        /// An error message such as this one is only text. The getter does not test whether the
        /// feature it mentions is supported; that check belongs to whoever decides to show the
        /// message.
        /// </summary>
        public static string APPTOAPP_ERROR_NOTSUPPORTED_MESSAGE { get { return GetString("APPTOAPP_ERROR_NOTSUPPORTED_MESSAGE"); } }

        public static string AR_ERROR_CAMERA_FAILED_MESSAGE { get { return GetString("AR_ERROR_CAMERA_FAILED_MESSAGE"); } }

        public static string AR_LOADING_HEADER { get { return GetString("AR_LOADING_HEADER"); } }

        /// <summary>
        /// Messages that ask the user to confirm an action return text only. No choice is recorded,
        /// and no navigation happens when the property is read.
        /// </summary>
        public static string AR_SEARCH_LEAVE_DIRECTIONS_MESSAGE { get { return GetString("AR_SEARCH_LEAVE_DIRECTIONS_MESSAGE"); } }

        public static string AR_SEARCH_LOADING_HEADER { get { return GetString("AR_SEARCH_LOADING_HEADER"); } }

        /// <summary>
        /// The WITH_CATEGORY and WITH_STRING variants are separate entries from the plain loading
        /// header. Choosing among the three, and inserting any category or search text, happens in
        /// the caller, since these getters take no arguments.
        /// </summary>
        public static string AR_SEARCH_LOADING_HEADER_WITH_CATEGORY { get { return GetString("AR_SEARCH_LOADING_HEADER_WITH_CATEGORY"); } }

        public static string AR_SEARCH_LOADING_HEADER_WITH_STRING { get { return GetString("AR_SEARCH_LOADING_HEADER_WITH_STRING"); } }

        public static string AR_TILT_MESSAGE { get { return GetString("AR_TILT_MESSAGE"); } }

        public static string AVAILABLE_SOON { get { return GetString("AVAILABLE_SOON"); } }

        /// <summary>
        /// Suffixes such as 204PX, 402PX and 432PX are part of the key string. Dropping or changing
        /// one changes which entry is looked up.
        /// </summary>
        public static string BUTTON_ACCEPT_204PX { get { return GetString("BUTTON_ACCEPT_204PX"); } }

        public static string BUTTON_CANCEL_204PX { get { return GetString("BUTTON_CANCEL_204PX"); } }

        /// <summary>
        /// The pixel suffix sets no width in code. The getter returns only text, so the number in
        /// the key has no effect on layout by itself.
        /// </summary>
        public static string BUTTON_CHECKFORUPDATES_432PX { get { return GetString("BUTTON_CHECKFORUPDATES_432PX"); } }

        public static string BUTTON_CLOSE_204PX { get { return GetString("BUTTON_CLOSE_204PX"); } }

        /// <summary>
        /// Accept and decline, like yes and no below, are independent lookups. When only one of a
        /// pair is translated, a dialog can show translated text beside a raw key such as
        /// BUTTON_DECLINE_204PX.
        /// </summary>
        public static string BUTTON_DECLINE_204PX { get { return GetString("BUTTON_DECLINE_204PX"); } }

        public static string BUTTON_DOWNLOAD_204PX { get { return GetString("BUTTON_DOWNLOAD_204PX"); } }

        public static string BUTTON_NO_204PX { get { return GetString("BUTTON_NO_204PX"); } }

        public static string BUTTON_OK_204PX { get { return GetString("BUTTON_OK_204PX"); } }

        public static string BUTTON_YES_204PX { get { return GetString("BUTTON_YES_204PX"); } }

        public static string CATEGORY_ALL { get { return GetString("CATEGORY_ALL"); } }

        /// <summary>
        /// The upper-case form is its own entry rather than CATEGORY_ALL passed through ToUpper. If
        /// the stored text is not in capitals, this property returns it in whatever case it was
        /// stored.
        /// </summary>
        public static string CATEGORY_ALL_UPPERCASE { get { return GetString("CATEGORY_ALL_UPPERCASE"); } }

        public static string CATEGORY_NEARBY { get { return GetString("CATEGORY_NEARBY"); } }

        /// <summary>
        /// A value copied from this property into saved data keeps the language it was read in.
        /// Later reads return the current language's text, so the saved copy and a new read can
        /// differ.
        /// </summary>
        public static string COLLECTIONS_DEFAULTNAME { get { return GetString("COLLECTIONS_DEFAULTNAME"); } }

        /// <summary>
        /// The empty-collection, empty-recent and empty-unsorted messages are three separate keys.
        /// Which one applies to a given list is not decided in this class.
        /// </summary>
        public static string COLLECTIONS_EMPTYCOLLECTION_MESSAGE { get { return GetString("COLLECTIONS_EMPTYCOLLECTION_MESSAGE"); } }

        public static string COLLECTIONS_EMPTYRECENT_MESSAGE { get { return GetString("COLLECTIONS_EMPTYRECENT_MESSAGE"); } }

        public static string COLLECTIONS_EMPTYUNSORTED_MESSAGE { get { return GetString("COLLECTIONS_EMPTYUNSORTED_MESSAGE"); } }

        public static string COLLECTIONS_INTRO_ADDCOLLECTION_MESSAGE { get { return GetString("COLLECTIONS_INTRO_ADDCOLLECTION_MESSAGE"); } }

        public static string COLLECTIONS_INTRO_CREATEBUTTON { get { return GetString("COLLECTIONS_INTRO_CREATEBUTTON"); } }

        public static string COLLECTIONS_INTRO_MESSAGE { get { return GetString("COLLECTIONS_INTRO_MESSAGE"); } }

        /// <summary>
        /// The migration variant of the intro message is a separate entry. Reading it does not read
        /// or replace COLLECTIONS_INTRO_MESSAGE.
        /// </summary>
        public static string COLLECTIONS_INTRO_MIGRATION_MESSAGE { get { return GetString("COLLECTIONS_INTRO_MIGRATION_MESSAGE"); } }

        public static string COLLECTIONS_RECENT_DESCRIPTION { get { return GetString("COLLECTIONS_RECENT_DESCRIPTION"); } }

        public static string COLLECTIONS_RECENT_TITLE { get { return GetString("COLLECTIONS_RECENT_TITLE"); } }

        public static string COLLECTIONS_TITLE_UPPERCASE { get { return GetString("COLLECTIONS_TITLE_UPPERCASE"); } }

        public static string COLLECTIONS_UNSORTED_DESCRIPTION { get { return GetString("COLLECTIONS_UNSORTED_DESCRIPTION"); } }

        public static string COLLECTIONS_UNSORTED_TITLE { get { return GetString("COLLECTIONS_UNSORTED_TITLE"); } }

        /// <summary>
        /// The text is returned unformatted, and any separator pattern it holds is applied by the
        /// caller. On a miss the caller gets COMMA_SEPARATED_VARIABLES itself; it holds no braces,
        /// so string.Format would return it unchanged and drop every argument.
        /// </summary>
        public static string COMMA_SEPARATED_VARIABLES { get { return GetString("COMMA_SEPARATED_VARIABLES"); } }

        /// <summary>
        /// Connection timeout, general error, no connection and no roaming each come as a CAPTION
        /// and MESSAGE pair of keys. This class does not decide which pair fits an error; it only
        /// returns text for whichever property is read.
        /// </summary>
        public static string COMMUNICATION_CONNECTION_TIMEOUT_CAPTION { get { return GetString("COMMUNICATION_CONNECTION_TIMEOUT_CAPTION"); } }

        public static string COMMUNICATION_CONNECTION_TIMEOUT_MESSAGE { get { return GetString("COMMUNICATION_CONNECTION_TIMEOUT_MESSAGE"); } }

        public static string COMMUNICATION_GENERAL_ERROR_CAPTION { get { return GetString("COMMUNICATION_GENERAL_ERROR_CAPTION"); } }

        public static string COMMUNICATION_GENERAL_ERROR_MESSAGE { get { return GetString("COMMUNICATION_GENERAL_ERROR_MESSAGE"); } }

        public static string COMMUNICATION_NO_CONNECTION_CAPTION { get { return GetString("COMMUNICATION_NO_CONNECTION_CAPTION"); } }

        public static string COMMUNICATION_NO_CONNECTION_MESSAGE { get { return GetString("COMMUNICATION_NO_CONNECTION_MESSAGE"); } }

        public static string COMMUNICATION_NO_ROAMING_CAPTION { get { return GetString("COMMUNICATION_NO_ROAMING_CAPTION"); } }

        public static string COMMUNICATION_NO_ROAMING_MESSAGE { get { return GetString("COMMUNICATION_NO_ROAMING_MESSAGE"); } }

        /// <summary>
        /// The calibration description and its upper-case title are distinct keys. The title is not
        /// derived from any other entry by changing its case.
        /// </summary>
        public static string COMPASS_CALIB_DESC { get { return GetString("COMPASS_CALIB_DESC"); } }

        public static string COMPASS_CALIB_TITLE_UPPERCASE { get { return GetString("COMPASS_CALIB_TITLE_UPPERCASE"); } }

        public static string COMPASS_INTERFERENCE_TOOLTIP_LINK { get { return GetString("COMPASS_INTERFERENCE_TOOLTIP_LINK"); } }

        public static string COMPASS_INTERFERENCE_TOOLTIP_MESSAGE { get { return GetString("COMPASS_INTERFERENCE_TOOLTIP_MESSAGE"); } }

        /// <summary>
        /// The dialog keys only supply text. Reading the title or message does not show a dialog or
        /// check whether the collection exists.
        /// </summary>
        public static string DIALOG_COLLECTIONEXISTS_MESSAGE { get { return GetString("DIALOG_COLLECTIONEXISTS_MESSAGE"); } }

        public static string DIALOG_COLLECTIONEXISTS_TITLE { get { return GetString("DIALOG_COLLECTIONEXISTS_TITLE"); } }

        /// <summary>
        /// The AREYOUSURE message and the plain DELETECOLLECTION message are separate entries.
        /// Neither is added to the other here, so showing both means reading both properties.
        /// </summary>
        public static string DIALOG_DELETECOLLECTION_AREYOUSURE_MESSAGE { get { return GetString("DIALOG_DELETECOLLECTION_AREYOUSURE_MESSAGE"); } }

        public static string DIALOG_DELETECOLLECTION_MESSAGE { get { return GetString("DIALOG_DELETECOLLECTION_MESSAGE"); } }

        public static string DIALOG_DELETECOLLECTION_TITLE { get { return GetString("DIALOG_DELETECOLLECTION_TITLE"); } }

        public static string DIALOG_OFFLINE_CORE_FEATURE_MESSAGE { get { return GetString("DIALOG_OFFLINE_CORE_FEATURE_MESSAGE"); } }

        public static string DIALOG_OFFLINE_DIRECTIONS_FAILED_MESSAGE { get { return GetString("DIALOG_OFFLINE_DIRECTIONS_FAILED_MESSAGE"); } }

        public static string DIALOG_OFFLINE_DIRECTIONS_FAILED_TITLE { get { return GetString("DIALOG_OFFLINE_DIRECTIONS_FAILED_TITLE"); } }

        /// <summary>
        /// This key has no _MESSAGE or _TITLE suffix, unlike its neighbours. The getter works the
        /// same way, and the key string must match the stored entry exactly as it is written here.
        /// </summary>
        public static string DIALOG_OFFLINE_ROAMING_FAILED { get { return GetString("DIALOG_OFFLINE_ROAMING_FAILED"); } }

        public static string DIALOG_OFFLINE_ROAMING_MESSAGE { get { return GetString("DIALOG_OFFLINE_ROAMING_MESSAGE"); } }

        public static string DIALOG_OFFLINE_ROAMING_TITLE { get { return GetString("DIALOG_OFFLINE_ROAMING_TITLE"); } }

        public static string DIALOG_REMOVEPLACE_MESSAGE { get { return GetString("DIALOG_REMOVEPLACE_MESSAGE"); } }

        public static string DIALOG_REMOVEPLACE_TITLE { get { return GetString("DIALOG_REMOVEPLACE_TITLE"); } }

        public static string DIALOG_SIGNOUT_CONFIRM_MESSAGE { get { return GetString("DIALOG_SIGNOUT_CONFIRM_MESSAGE"); } }

        public static string DIRECTIONS_ANOTHER_LOCATION { get { return GetString("DIRECTIONS_ANOTHER_LOCATION"); } }

        /// <summary>
        /// The GPS-disabled and GPS-failed texts are separate caption and message keys. None of
        /// these getters checks the device's positioning state; each only returns text.
        /// </summary>
        public static string DIRECTIONS_ERROR_GPS_DISABLED_CAPTION { get { return GetString("DIRECTIONS_ERROR_GPS_DISABLED_CAPTION"); } }

        public static string DIRECTIONS_ERROR_GPS_DISABLED_MESSAGE { get { return GetString("DIRECTIONS_ERROR_GPS_DISABLED_MESSAGE"); } }

        public static string DIRECTIONS_ERROR_GPS_FAILED_CAPTION { get { return GetString("DIRECTIONS_ERROR_GPS_FAILED_CAPTION"); } }

        public static string DIRECTIONS_ERROR_GPS_FAILED_MESSAGE { get { return GetString("DIRECTIONS_ERROR_GPS_FAILED_MESSAGE"); } }

        public static string DIRECTIONS_ERROR_NO_PEDESTRIAN_ROUTE_CAPTION { get { return GetString("DIRECTIONS_ERROR_NO_PEDESTRIAN_ROUTE_CAPTION"); } }

        public static string DIRECTIONS_ERROR_NO_PEDESTRIAN_ROUTE_MESSAGE { get { return GetString("DIRECTIONS_ERROR_NO_PEDESTRIAN_ROUTE_MESSAGE"); } }

        public static string DIRECTIONS_ERROR_NO_PT_IN_ROUTE_CAPTION { get { return GetString("DIRECTIONS_ERROR_NO_PT_IN_ROUTE_CAPTION"); } }

        public static string DIRECTIONS_ERROR_NO_PT_IN_ROUTE_MESSAGE { get { return GetString("DIRECTIONS_ERROR_NO_PT_IN_ROUTE_MESSAGE"); } }

        /// <summary>
        /// The general no-route pair is separate from the pedestrian and PT_IN_ROUTE pairs above. A
        /// miss on the specific pair does not fall back to this general one.
        /// </summary>
        public static string DIRECTIONS_ERROR_NO_ROUTE_CAPTION { get { return GetString("DIRECTIONS_ERROR_NO_ROUTE_CAPTION"); } }

        public static string DIRECTIONS_ERROR_NO_ROUTE_MESSAGE { get { return GetString("DIRECTIONS_ERROR_NO_ROUTE_MESSAGE"); } }

        public static string DIRECTIONS_HEADER_ERROR_TEXT { get { return GetString("DIRECTIONS_HEADER_ERROR_TEXT"); } }

        public static string DIRECTIONS_HEADER_GPS_LOADING_TEXT { get { return GetString("DIRECTIONS_HEADER_GPS_LOADING_TEXT"); } }

        public static string DIRECTIONS_HEADER_LOADING_TEXT { get { return GetString("DIRECTIONS_HEADER_LOADING_TEXT"); } }

        /// <summary>
        /// GetString takes no count. Choosing between this singular key and the TRANSFERS_TEMPLATE
        /// key below for a given number of transfers therefore has to happen before either property
        /// is read.
        /// </summary>
        public static string DIRECTIONS_HEADER_ROUTE_INFO_TRANSFER_TEMPLATE { get { return GetString("DIRECTIONS_HEADER_ROUTE_INFO_TRANSFER_TEMPLATE"); } }

        public static string DIRECTIONS_HEADER_ROUTE_INFO_TRANSFERS_TEMPLATE { get { return GetString("DIRECTIONS_HEADER_ROUTE_INFO_TRANSFERS_TEMPLATE"); } }

        public static string DIRECTIONS_HEADER_ROUTE_PICKER_TEXT { get { return GetString("DIRECTIONS_HEADER_ROUTE_PICKER_TEXT"); } }

        /// <summary>
        /// Template keys return only the pattern. On a miss the caller receives
        /// DIRECTIONS_LIST_STREET_TEMPLATE, which has no braces, so string.Format on it returns the
        /// key unchanged and no street name appears.
        /// </summary>
        public static string DIRECTIONS_LIST_STREET_TEMPLATE { get { return GetString("DIRECTIONS_LIST_STREET_TEMPLATE"); } }

        /// <summary>
        /// The maneuver keys are a large set of parallel entries read by name. There is no lookup
        /// by maneuver type or index here, so mapping a maneuver to one of these properties happens
        /// outside this class.
        /// </summary>
        public static string DIRECTIONS_MANEUVER_ARRIVAL_LEFT { get { return GetString("DIRECTIONS_MANEUVER_ARRIVAL_LEFT"); } }

        public static string DIRECTIONS_MANEUVER_ARRIVAL_RIGHT { get { return GetString("DIRECTIONS_MANEUVER_ARRIVAL_RIGHT"); } }

        public static string DIRECTIONS_MANEUVER_CONTINUE { get { return GetString("DIRECTIONS_MANEUVER_CONTINUE"); } }

        public static string DIRECTIONS_MANEUVER_DRIVE_TO_SIMPLIFIED { get { return GetString("DIRECTIONS_MANEUVER_DRIVE_TO_SIMPLIFIED"); } }

        public static string DIRECTIONS_MANEUVER_END { get { return GetString("DIRECTIONS_MANEUVER_END"); } }

        public static string DIRECTIONS_MANEUVER_ENTER_FERRY { get { return GetString("DIRECTIONS_MANEUVER_ENTER_FERRY"); } }

        public static string DIRECTIONS_MANEUVER_ENTER_HIGHWAY { get { return GetString("DIRECTIONS_MANEUVER_ENTER_HIGHWAY"); } }

        public static string DIRECTIONS_MANEUVER_HEAD_TO { get { return GetString("DIRECTIONS_MANEUVER_HEAD_TO"); } }

        /// <summary>
        /// The _SIMPLIFIED key is its own entry. When it is missing, reading it returns
        /// DIRECTIONS_MANEUVER_HEAD_TO_SIMPLIFIED even if DIRECTIONS_MANEUVER_HEAD_TO has text,
        /// because GetString retries nothing.
        /// </summary>
        public static string DIRECTIONS_MANEUVER_HEAD_TO_SIMPLIFIED { get { return GetString("DIRECTIONS_MANEUVER_HEAD_TO_SIMPLIFIED"); } }

        public static string DIRECTIONS_MANEUVER_LEAVE_HIGHWAY { get { return GetString("DIRECTIONS_MANEUVER_LEAVE_HIGHWAY"); } }

        public static string DIRECTIONS_MANEUVER_LEFT { get { return GetString("DIRECTIONS_MANEUVER_LEFT"); } }

        public static string DIRECTIONS_MANEUVER_NAME_CHANGE { get { return GetString("DIRECTIONS_MANEUVER_NAME_CHANGE"); } }

        /// <summary>
        /// There are eight ORIENTATION keys: the four main and four intermediate compass points.
        /// They are listed alphabetically here, and that order carries no meaning for lookup or for
        /// any mapping from an angle.
        /// </summary>
        public static string DIRECTIONS_MANEUVER_ORIENTATION_EAST { get { return GetString("DIRECTIONS_MANEUVER_ORIENTATION_EAST"); } }

        public static string DIRECTIONS_MANEUVER_ORIENTATION_NORTH { get { return GetString("DIRECTIONS_MANEUVER_ORIENTATION_NORTH"); } }

        public static string DIRECTIONS_MANEUVER_ORIENTATION_NORTH_EAST { get { return GetString("DIRECTIONS_MANEUVER_ORIENTATION_NORTH_EAST"); } }

        public static string DIRECTIONS_MANEUVER_ORIENTATION_NORTH_WEST { get { return GetString("DIRECTIONS_MANEUVER_ORIENTATION_NORTH_WEST"); } }

        public static string DIRECTIONS_MANEUVER_ORIENTATION_SOUTH { get { return GetString("DIRECTIONS_MANEUVER_ORIENTATION_SOUTH"); } }

        public static string DIRECTIONS_MANEUVER_ORIENTATION_SOUTH_EAST { get { return GetString("DIRECTIONS_MANEUVER_ORIENTATION_SOUTH_EAST"); } }

        public static string DIRECTIONS_MANEUVER_ORIENTATION_SOUTH_WEST { get { return GetString("DIRECTIONS_MANEUVER_ORIENTATION_SOUTH_WEST"); } }

        public static string DIRECTIONS_MANEUVER_ORIENTATION_WEST { get { return GetString("DIRECTIONS_MANEUVER_ORIENTATION_WEST"); } }

        /// <summary>
        /// The public-transport maneuver keys, those with PT_ in the name, also come in plain and
        /// _SIMPLIFIED pairs. Each pair member resolves on its own, with no shared fallback.
        /// </summary>
        public static string DIRECTIONS_MANEUVER_PT_CHANGE { get { return GetString("DIRECTIONS_MANEUVER_PT_CHANGE"); } }

        public static string DIRECTIONS_MANEUVER_PT_GET_OFF { get { return GetString("DIRECTIONS_MANEUVER_PT_GET_OFF"); } }

        public static string DIRECTIONS_MANEUVER_PT_GET_OFF_SIMPLIFIED { get { return GetString("DIRECTIONS_MANEUVER_PT_GET_OFF_SIMPLIFIED"); } }

        public static string DIRECTIONS_MANEUVER_PT_GET_ON { get { return GetString("DIRECTIONS_MANEUVER_PT_GET_ON"); } }

        public static string DIRECTIONS_MANEUVER_PT_GET_ON_HERE { get { return GetString("DIRECTIONS_MANEUVER_PT_GET_ON_HERE"); } }

        public static string DIRECTIONS_MANEUVER_PT_GET_ON_SIMPLIFIED { get { return GetString("DIRECTIONS_MANEUVER_PT_GET_ON_SIMPLIFIED"); } }

        public static string DIRECTIONS_MANEUVER_PT_TRAVEL { get { return GetString("DIRECTIONS_MANEUVER_PT_TRAVEL"); } }

        public static string DIRECTIONS_MANEUVER_PT_TRAVEL_SIMPLIFIED { get { return GetString("DIRECTIONS_MANEUVER_PT_TRAVEL_SIMPLIFIED"); } }

        /// <summary>
        /// START and START_SIMPLIFIED are read separately. If the source changes language between
        /// the two reads, the texts can come from different languages.
        /// </summary>
        public static string DIRECTIONS_MANEUVER_PT_TRAVEL_START { get { return GetString("DIRECTIONS_MANEUVER_PT_TRAVEL_START"); } }

        public static string DIRECTIONS_MANEUVER_PT_TRAVEL_START_SIMPLIFIED { get { return GetString("DIRECTIONS_MANEUVER_PT_TRAVEL_START_SIMPLIFIED"); } }

        public static string DIRECTIONS_MANEUVER_START { get { return GetString("DIRECTIONS_MANEUVER_START"); } }

        /// <summary>
        /// The keep-left, keep-middle and keep-right keys are three separate entries. No direction
        /// value is passed in to choose among them.
        /// </summary>
        public static string DIRECTIONS_MANEUVER_TURN_KEEP_LEFT { get { return GetString("DIRECTIONS_MANEUVER_TURN_KEEP_LEFT"); } }

        public static string DIRECTIONS_MANEUVER_TURN_KEEP_MIDDLE { get { return GetString("DIRECTIONS_MANEUVER_TURN_KEEP_MIDDLE"); } }

        public static string DIRECTIONS_MANEUVER_TURN_KEEP_RIGHT { get { return GetString("DIRECTIONS_MANEUVER_TURN_KEEP_RIGHT"); } }

        public static string DIRECTIONS_MANEUVER_TURN_LEFT { get { return GetString("DIRECTIONS_MANEUVER_TURN_LEFT"); } }

        public static string DIRECTIONS_MANEUVER_TURN_RIGHT { get { return GetString("DIRECTIONS_MANEUVER_TURN_RIGHT"); } }

        /// <summary>
        /// The roundabout exit keys are separate entries, and the numeric suffix is part of the
        /// key. Any caller that builds one of these keys from a number must stay within the
        /// suffixes listed here (1 to 12). Any other number finds no text, and the key itself is
        /// returned.
        /// </summary>
        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_1 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_1"); } }

        /// <summary>
        /// The exits are listed in text order: 1, then 10, 11 and 12, then 2 to 9. Their order in
        /// the class has no effect, because each property names its own key.
        /// </summary>
        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_10 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_10"); } }

        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_11 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_11"); } }

        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_12 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_12"); } }

        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_2 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_2"); } }

        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_3 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_3"); } }

        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_4 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_4"); } }

        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_5 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_5"); } }

        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_6 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_6"); } }

        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_7 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_7"); } }

        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_8 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_8"); } }

        public static string DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_9 { get { return GetString("DIRECTIONS_MANEUVER_TURN_ROUNDABOUT_EXIT_9"); } }

        /// <summary>
        /// The sharply and slightly variants of each turn are separate keys from the plain
        /// TURN_LEFT and TURN_RIGHT entries above. None of them falls back to the plain form.
        /// </summary>
        public static string DIRECTIONS_MANEUVER_TURN_SHARPLY_LEFT { get { return GetString("DIRECTIONS_MANEUVER_TURN_SHARPLY_LEFT"); } }

        public static string DIRECTIONS_MANEUVER_TURN_SHARPLY_RIGHT { get { return GetString("DIRECTIONS_MANEUVER_TURN_SHARPLY_RIGHT"); } }

        public static string DIRECTIONS_MANEUVER_TURN_SLIGHTLY_LEFT { get { return GetString("DIRECTIONS_MANEUVER_TURN_SLIGHTLY_LEFT"); } }

        public static string DIRECTIONS_MANEUVER_TURN_SLIGHTLY_RIGHT { get { return GetString("DIRECTIONS_MANEUVER_TURN_SLIGHTLY_RIGHT"); } }

        public static string DIRECTIONS_MANEUVER_UTURN { get { return GetString("DIRECTIONS_MANEUVER_UTURN"); } }

        public static string DIRECTIONS_MANEVUER_RIGHT { get { return GetString("DIRECTIONS_MANEVUER_RIGHT"); } }

        public static string DIRECTIONS_MYPOSITION { get { return GetString("DIRECTIONS_MYPOSITION"); } }

        public static string DIRECTIONS_OPENDRIVE_BTN { get { return GetString("DIRECTIONS_OPENDRIVE_BTN"); } }

        public static string DIRECTIONS_OPENPT_BTN { get { return GetString("DIRECTIONS_OPENPT_BTN"); } }

        /// <summary>
        /// The loading text for the directions pivot is an ordinary lookup. Showing or hiding it is
        /// controlled by whoever reads it, not by this getter.
        /// </summary>
        public static string DIRECTIONS_PIVOT_DIRECTIONS_ITEM_LOADING { get { return GetString("DIRECTIONS_PIVOT_DIRECTIONS_ITEM_LOADING"); } }

        public static string DIRECTIONS_PIVOT_DIRECTIONS_ITEM_TITLE { get { return GetString("DIRECTIONS_PIVOT_DIRECTIONS_ITEM_TITLE"); } }

        public static string DIRECTIONS_PIVOT_ROUTE_ITEM_DRIVE { get { return GetString("DIRECTIONS_PIVOT_ROUTE_ITEM_DRIVE"); } }

        /// <summary>
        /// The FROM and TO labels are separate entries. Swapping start and destination means
        /// reading the other property, not changing the text.
        /// </summary>
        public static string DIRECTIONS_PIVOT_ROUTE_ITEM_FROM { get { return GetString("DIRECTIONS_PIVOT_ROUTE_ITEM_FROM"); } }

        public static string DIRECTIONS_PIVOT_ROUTE_ITEM_START_NAVIGATION { get { return GetString("DIRECTIONS_PIVOT_ROUTE_ITEM_START_NAVIGATION"); } }

        public static string DIRECTIONS_PIVOT_ROUTE_ITEM_TITLE { get { return GetString("DIRECTIONS_PIVOT_ROUTE_ITEM_TITLE"); } }

        public static string DIRECTIONS_PIVOT_ROUTE_ITEM_TO { get { return GetString("DIRECTIONS_PIVOT_ROUTE_ITEM_TO"); } }

        /// <summary>
        /// The _LOWERCASE twins of SELECT_AS_FROM and SELECT_AS_TO are stored separately. No
        /// ToLower call is made, so each returns exactly what its own entry holds.
        /// </summary>
        public static string DIRECTIONS_SEARCH_SELECT_AS_FROM { get { return GetString("DIRECTIONS_SEARCH_SELECT_AS_FROM"); } }

        public static string DIRECTIONS_SEARCH_SELECT_AS_FROM_LOWERCASE { get { return GetString("DIRECTIONS_SEARCH_SELECT_AS_FROM_LOWERCASE"); } }

        public static string DIRECTIONS_SEARCH_SELECT_AS_TO { get { return GetString("DIRECTIONS_SEARCH_SELECT_AS_TO"); } }

        public static string DIRECTIONS_SEARCH_SELECT_AS_TO_LOWERCASE { get { return GetString("DIRECTIONS_SEARCH_SELECT_AS_TO_LOWERCASE"); } }

        public static string DIRECTIONS_SELECT_DESTINATION { get { return GetString("DIRECTIONS_SELECT_DESTINATION"); } }

        public static string DIRECTIONS_SELECT_START { get { return GetString("DIRECTIONS_SELECT_START"); } }

        public static string DIRECTIONS_STARTNAV_LABEL_TEMPLATE { get { return GetString("DIRECTIONS_STARTNAV_LABEL_TEMPLATE"); } }

        public static string DIRECTIONS_TRANSPORTATION_DRIVE { get { return GetString("DIRECTIONS_TRANSPORTATION_DRIVE"); } }

        public static string DIRECTIONS_TRANSPORTATION_WALK { get { return GetString("DIRECTIONS_TRANSPORTATION_WALK"); } }

        /// <summary>
        /// The DISTANCE_ templates return only the pattern. No number is converted or rounded here,
        /// so unit choice and rounding, for example between feet and yards, are done by the caller.
        /// </summary>
        public static string DISTANCE_FEET_TEMPLATE { get { return GetString("DISTANCE_FEET_TEMPLATE"); } }

        public static string DISTANCE_KILOMETER_TEMPLATE { get { return GetString("DISTANCE_KILOMETER_TEMPLATE"); } }

        public static string DISTANCE_METER_TEMPLATE { get { return GetString("DISTANCE_METER_TEMPLATE"); } }

        public static string DISTANCE_MILE_TEMPLATE { get { return GetString("DISTANCE_MILE_TEMPLATE"); } }

        public static string DISTANCE_MINUTE_TEMPLATE { get { return GetString("DISTANCE_MINUTE_TEMPLATE"); } }

        /// <summary>
        /// The short unit keys FT, KM, M, MI and YD are separate from the templates. Text built
        /// from a unit key and a number still reads each part through GetString, so each part can
        /// miss on its own.
        /// </summary>
        public static string DISTANCE_UNIT_FT { get { return GetString("DISTANCE_UNIT_FT"); } }

        public static string DISTANCE_UNIT_KM { get { return GetString("DISTANCE_UNIT_KM"); } }

        public static string DISTANCE_UNIT_M { get { return GetString("DISTANCE_UNIT_M"); } }

        public static string DISTANCE_UNIT_MI { get { return GetString("DISTANCE_UNIT_MI"); } }

        public static string DISTANCE_UNIT_YD { get { return GetString("DISTANCE_UNIT_YD"); } }

        public static string DISTANCE_YARD_TEMPLATE { get { return GetString("DISTANCE_YARD_TEMPLATE"); } }

        public static string EDITCOLLECTIONNAMEPAGE_TITLE { get { return GetString("EDITCOLLECTIONNAMEPAGE_TITLE"); } }

        public static string EDITCOLLECTIONSPAGE_TITLE { get { return GetString("EDITCOLLECTIONSPAGE_TITLE"); } }

        public static string EDITPLACENAMEPAGE_TITLE { get { return GetString("EDITPLACENAMEPAGE_TITLE"); } }

        public static string FAVORITES_EDIT_CANCEL { get { return GetString("FAVORITES_EDIT_CANCEL"); } }

        public static string FAVORITES_EDIT_READY { get { return GetString("FAVORITES_EDIT_READY"); } }

        public static string FAVORITES_EDIT_TITLE { get { return GetString("FAVORITES_EDIT_TITLE"); } }

        /// <summary>
        /// The LASTSYNC keys are the singular 1DAY, 1HOUR, 1MINUTE, 1MONTH and 1SECOND, the plural
        /// DAYS, HOURS, MINUTES, MONTHS and SECONDS, and MOMENTSAGO. Nothing here measures elapsed
        /// time or picks among them, since every getter takes no arguments.
        /// </summary>
        public static string FAVORITES_LASTSYNC_1DAY { get { return GetString("FAVORITES_LASTSYNC_1DAY"); } }

        public static string FAVORITES_LASTSYNC_1HOUR { get { return GetString("FAVORITES_LASTSYNC_1HOUR"); } }

        public static string FAVORITES_LASTSYNC_1MINUTE { get { return GetString("FAVORITES_LASTSYNC_1MINUTE"); } }

        public static string FAVORITES_LASTSYNC_1MONTH { get { return GetString("FAVORITES_LASTSYNC_1MONTH"); } }

        public static string FAVORITES_LASTSYNC_1SECOND { get { return GetString("FAVORITES_LASTSYNC_1SECOND"); } }

        public static string FAVORITES_LASTSYNC_DAYS { get { return GetString("FAVORITES_LASTSYNC_DAYS"); } }

        public static string FAVORITES_LASTSYNC_HOURS { get { return GetString("FAVORITES_LASTSYNC_HOURS"); } }

        public static string FAVORITES_LASTSYNC_MINUTES { get { return GetString("FAVORITES_LASTSYNC_MINUTES"); } }

        public static string FAVORITES_LASTSYNC_MOMENTSAGO { get { return GetString("FAVORITES_LASTSYNC_MOMENTSAGO"); } }

        public static string FAVORITES_LASTSYNC_MONTHS { get { return GetString("FAVORITES_LASTSYNC_MONTHS"); } }

        public static string FAVORITES_LASTSYNC_SECONDS { get { return GetString("FAVORITES_LASTSYNC_SECONDS"); } }

        /// <summary>
        /// The no-results text is fixed per key. It is not chosen by any result count here, so
        /// reading it when results exist still returns the same text.
        /// </summary>
        public static string FAVORITES_NORESULTS { get { return GetString("FAVORITES_NORESULTS"); } }

        public static string FAVORITES_SIGNING_IN { get { return GetString("FAVORITES_SIGNING_IN"); } }

        public static string FAVORITES_SIGNING_OUT { get { return GetString("FAVORITES_SIGNING_OUT"); } }

        public static string FAVORITES_SYNC_COMPLETE { get { return GetString("FAVORITES_SYNC_COMPLETE"); } }

        /// <summary>
        /// These two keys are spelled FAVOURITES while the surrounding ones use FAVORITES. Lookup
        /// is exact, so each property must keep the spelling that its stored entry uses.
        /// </summary>
        public static string FAVOURITES_SORT_LIST_TITLE { get { return GetString("FAVOURITES_SORT_LIST_TITLE"); } }

        public static string FAVOURITES_SYNCHRONIZING { get { return GetString("FAVOURITES_SYNCHRONIZING"); } }

        public static string FEEDBACK_TITLE { get { return GetString("FEEDBACK_TITLE"); } }

        public static string FILTER_SHOW_CATEGORIES { get { return GetString("FILTER_SHOW_CATEGORIES"); } }

        public static string FLOOR_NAME_TEMPLATE { get { return GetString("FLOOR_NAME_TEMPLATE"); } }

        /// <summary>
        /// The two distance-related guidance keys return text only. The distance value itself is
        /// worked out and inserted elsewhere.
        /// </summary>
        public static string GUIDANCE_MANEUVER_ACTION_DISTANCE { get { return GetString("GUIDANCE_MANEUVER_ACTION_DISTANCE"); } }

        public static string GUIDANCE_NEXTMANEUVER_DISTANCE { get { return GetString("GUIDANCE_NEXTMANEUVER_DISTANCE"); } }

        /// <summary>
        /// The accuracy text is returned without any number. Filling in a radius, if the entry
        /// expects one, is done by the caller.
        /// </summary>
        public static string INFOBUBBLE_ACCURACY_WITHIN { get { return GetString("INFOBUBBLE_ACCURACY_WITHIN"); } }

        public static string INFOBUBBLE_PICKER_SELECT { get { return GetString("INFOBUBBLE_PICKER_SELECT"); } }

        public static string INFOBUBBLE_SELECT { get { return GetString("INFOBUBBLE_SELECT"); } }

        public static string INFOBUBBLE_YOURPOSITION { get { return GetString("INFOBUBBLE_YOURPOSITION"); } }

        public static string LINK_READMORE { get { return GetString("LINK_READMORE"); } }

        public static string LIVESIGHT_BULLETTIME_MESSAGE { get { return GetString("LIVESIGHT_BULLETTIME_MESSAGE"); } }

        public static string LIVESIGHT_FREEZEVIEW_ERROR_CAPTION { get { return GetString("LIVESIGHT_FREEZEVIEW_ERROR_CAPTION"); } }

        public static string LIVESIGHT_FREEZEVIEW_FTU_MESSAGE_ONE { get { return GetString("LIVESIGHT_FREEZEVIEW_FTU_MESSAGE_ONE"); } }

        /// <summary>
        /// ONE and TWO are two separate texts, not one string split by code. Each is looked up on
        /// its own, and their order on screen is not set here.
        /// </summary>
        public static string LIVESIGHT_FREEZEVIEW_FTU_MESSAGE_TWO { get { return GetString("LIVESIGHT_FREEZEVIEW_FTU_MESSAGE_TWO"); } }

        public static string LIVESIGHT_GENERIC_HEADER_LOADING_TEXT { get { return GetString("LIVESIGHT_GENERIC_HEADER_LOADING_TEXT"); } }

        public static string LIVESIGHT_HEADER_NO_FAVOURITES { get { return GetString("LIVESIGHT_HEADER_NO_FAVOURITES"); } }

        public static string LIVESIGHT_HEADER_NO_RESULTS { get { return GetString("LIVESIGHT_HEADER_NO_RESULTS"); } }

        public static string LIVESIGHT_HEADER_RESUMING { get { return GetString("LIVESIGHT_HEADER_RESUMING"); } }

        public static string LIVESIGHT_LOADING_CAPTION { get { return GetString("LIVESIGHT_LOADING_CAPTION"); } }

        public static string LIVESIGHT_PLACES_HEADER_LOADING_TEXT { get { return GetString("LIVESIGHT_PLACES_HEADER_LOADING_TEXT"); } }

        public static string LIVESIGHT_PUSHPULL_MESSAGE { get { return GetString("LIVESIGHT_PUSHPULL_MESSAGE"); } }

        public static string LIVESIGHT_SEARCH_HEADER_LOADING_TEXT { get { return GetString("LIVESIGHT_SEARCH_HEADER_LOADING_TEXT"); } }

        public static string LIVESIGHT_SEARCH_NO_RESULTS_BUTTON { get { return GetString("LIVESIGHT_SEARCH_NO_RESULTS_BUTTON"); } }

        public static string LIVESIGHT_SEARCH_NO_RESULTS_MESSAGE { get { return GetString("LIVESIGHT_SEARCH_NO_RESULTS_MESSAGE"); } }

        public static string LIVESIGHT_SEARCHING_MYPOSITION { get { return GetString("LIVESIGHT_SEARCHING_MYPOSITION"); } }

        public static string LIVESIGHT_TITLE { get { return GetString("LIVESIGHT_TITLE"); } }

        /// <summary>
        /// This general loading caption is separate from the many feature-specific loading headers
        /// in this class. A miss on one of those does not fall back to this text.
        /// </summary>
        public static string LOADING_CAPTION { get { return GetString("LOADING_CAPTION"); } }

        public static string MANAGEMAPS_DOWNLOAD_BUTTON { get { return GetString("MANAGEMAPS_DOWNLOAD_BUTTON"); } }

        public static string MANAGEMAPS_DOWNLOAD_TEXT { get { return GetString("MANAGEMAPS_DOWNLOAD_TEXT"); } }

        public static string MANAGEMAPS_PIVOT_TITLE { get { return GetString("MANAGEMAPS_PIVOT_TITLE"); } }

        /// <summary>
        /// The download and update button and text keys are four separate entries. No map package
        /// state is read here to choose between them.
        /// </summary>
        public static string MANAGEMAPS_UPDATE_BUTTON { get { return GetString("MANAGEMAPS_UPDATE_BUTTON"); } }

        public static string MANAGEMAPS_UPDATE_TEXT { get { return GetString("MANAGEMAPS_UPDATE_TEXT"); } }

        /// <summary>
        /// Only the pattern comes back. No map data version is read in this class, so an empty or
        /// missing version is handled wherever the pattern is filled.
        /// </summary>
        public static string MAP_DATA_VERSION_TEMPLATE { get { return GetString("MAP_DATA_VERSION_TEMPLATE"); } }

        public static string MAP_OPTIONS_TITLE { get { return GetString("MAP_OPTIONS_TITLE"); } }

        public static string MAP_OPTIONS_TITLE_UPPERCASE { get { return GetString("MAP_OPTIONS_TITLE_UPPERCASE"); } }

        /// <summary>
        /// The four MAP_OPTIONS_TYPE_ keys only give labels. Reading one switches no map mode and
        /// has no effect beyond the lookup.
        /// </summary>
        public static string MAP_OPTIONS_TYPE_MAP { get { return GetString("MAP_OPTIONS_TYPE_MAP"); } }

        public static string MAP_OPTIONS_TYPE_SATELLITE { get { return GetString("MAP_OPTIONS_TYPE_SATELLITE"); } }

        public static string MAP_OPTIONS_TYPE_TRAFFIC { get { return GetString("MAP_OPTIONS_TYPE_TRAFFIC"); } }

        public static string MAP_OPTIONS_TYPE_TRANSIT { get { return GetString("MAP_OPTIONS_TYPE_TRANSIT"); } }

        public static string MAPOPTIONS_AR_DESCRIPTION { get { return GetString("MAPOPTIONS_AR_DESCRIPTION"); } }

        public static string MAPOPTIONS_AR_DESCRIPTION_NO_ROUTES { get { return GetString("MAPOPTIONS_AR_DESCRIPTION_NO_ROUTES"); } }

        public static string MAPOPTIONS_MAPVIEW_HEADING { get { return GetString("MAPOPTIONS_MAPVIEW_HEADING"); } }

        public static string MAPOPTIONS_TRY_AR_TEMPLATE { get { return GetString("MAPOPTIONS_TRY_AR_TEMPLATE"); } }

        /// <summary>
        /// The LOWERCASE, NORMAL and UPPERCASE triple keeps three separate entries. No ToLower or
        /// ToUpper is applied in code, so each form shows only what was stored for it, and a miss
        /// in one does not borrow from the others.
        /// </summary>
        public static string MAPS_LOWERCASE { get { return GetString("MAPS_LOWERCASE"); } }

        public static string MAPS_NORMAL { get { return GetString("MAPS_NORMAL"); } }

        public static string MAPS_UPPERCASE { get { return GetString("MAPS_UPPERCASE"); } }

        /// <summary>
        /// MENU_BUTTON_COLLECTIONS and MENU_ITEM_COLLECTIONS are separate keys with separate
        /// entries, although the names differ only in BUTTON versus ITEM.
        /// </summary>
        public static string MENU_BUTTON_COLLECTIONS { get { return GetString("MENU_BUTTON_COLLECTIONS"); } }

        public static string MENU_ITEM_ABOUT { get { return GetString("MENU_ITEM_ABOUT"); } }

        public static string MENU_ITEM_ADD { get { return GetString("MENU_ITEM_ADD"); } }

        public static string MENU_ITEM_ADDFAV { get { return GetString("MENU_ITEM_ADDFAV"); } }

        public static string MENU_ITEM_ADDPHOTO { get { return GetString("MENU_ITEM_ADDPHOTO"); } }

        public static string MENU_ITEM_ADDREVIEW { get { return GetString("MENU_ITEM_ADDREVIEW"); } }

        public static string MENU_ITEM_COLLECTIONS { get { return GetString("MENU_ITEM_COLLECTIONS"); } }

        public static string MENU_ITEM_DELETE { get { return GetString("MENU_ITEM_DELETE"); } }

        public static string MENU_ITEM_DELETECOLLECTION { get { return GetString("MENU_ITEM_DELETECOLLECTION"); } }

        public static string MENU_ITEM_DIRECTIONS { get { return GetString("MENU_ITEM_DIRECTIONS"); } }

        public static string MENU_ITEM_DONE { get { return GetString("MENU_ITEM_DONE"); } }

        public static string MENU_ITEM_FEEDBACK { get { return GetString("MENU_ITEM_FEEDBACK"); } }

        public static string MENU_ITEM_FILTER { get { return GetString("MENU_ITEM_FILTER"); } }

        public static string MENU_ITEM_MANAGEMAPS { get { return GetString("MENU_ITEM_MANAGEMAPS"); } }

        /// <summary>
        /// A menu label here only names an action. Reading it performs nothing, so the action
        /// behind the menu item is wired up elsewhere.
        /// </summary>
        public static string MENU_ITEM_PIN_TO_START { get { return GetString("MENU_ITEM_PIN_TO_START"); } }

        public static string MENU_ITEM_REFRESH { get { return GetString("MENU_ITEM_REFRESH"); } }

        public static string MENU_ITEM_REMFAV { get { return GetString("MENU_ITEM_REMFAV"); } }

        public static string MENU_ITEM_RENAME { get { return GetString("MENU_ITEM_RENAME"); } }

        public static string MENU_ITEM_RENAMECOLLECTION { get { return GetString("MENU_ITEM_RENAMECOLLECTION"); } }

        public static string MENU_ITEM_SAVE { get { return GetString("MENU_ITEM_SAVE"); } }

        public static string MENU_ITEM_SEARCHTHEMAP { get { return GetString("MENU_ITEM_SEARCHTHEMAP"); } }

        public static string MENU_ITEM_SETTINGS { get { return GetString("MENU_ITEM_SETTINGS"); } }

        public static string MENU_ITEM_SHARE { get { return GetString("MENU_ITEM_SHARE"); } }

        public static string MENU_ITEM_SIGNIN { get { return GetString("MENU_ITEM_SIGNIN"); } }

        public static string MENU_ITEM_SIGNOUT { get { return GetString("MENU_ITEM_SIGNOUT"); } }

        public static string MENU_ITEM_SYNC { get { return GetString("MENU_ITEM_SYNC"); } }

        public static string NEARBY_DEFAULT_PANO_TITLE { get { return GetString("NEARBY_DEFAULT_PANO_TITLE"); } }

        /// <summary>
        /// The NEARBY_DISTANCE_STRING_ keys are four variants of one phrase, for a category within
        /// a radius, a place within a radius, around a place and worldwide. Which variant applies
        /// is chosen outside this class.
        /// </summary>
        public static string NEARBY_DISTANCE_STRING_CATEGORY_WITHIN_RADIUS { get { return GetString("NEARBY_DISTANCE_STRING_CATEGORY_WITHIN_RADIUS"); } }

        public static string NEARBY_DISTANCE_STRING_PLACE_AROUND { get { return GetString("NEARBY_DISTANCE_STRING_PLACE_AROUND"); } }

        public static string NEARBY_DISTANCE_STRING_PLACE_WITHIN_RADIUS { get { return GetString("NEARBY_DISTANCE_STRING_PLACE_WITHIN_RADIUS"); } }

        public static string NEARBY_DISTANCE_STRING_PLACE_WORLD { get { return GetString("NEARBY_DISTANCE_STRING_PLACE_WORLD"); } }

        public static string NEARBY_EXPLORE_PANO_TITLE { get { return GetString("NEARBY_EXPLORE_PANO_TITLE"); } }

        public static string NEARBY_FILTER_TITLE { get { return GetString("NEARBY_FILTER_TITLE"); } }

        public static string NEARBY_HEADER_NO_RESULTS { get { return GetString("NEARBY_HEADER_NO_RESULTS"); } }

        public static string NEARBY_HEADER_PLACE_AND_AROUND { get { return GetString("NEARBY_HEADER_PLACE_AND_AROUND"); } }

        public static string NEARBY_LOADING_HEADER { get { return GetString("NEARBY_LOADING_HEADER"); } }

        public static string NEARBY_LOADING_POPULAR_HEADER { get { return GetString("NEARBY_LOADING_POPULAR_HEADER"); } }

        public static string NEARBY_NORESULTSFORCATEGORY { get { return GetString("NEARBY_NORESULTSFORCATEGORY"); } }

        public static string NEARBY_PIN_ERROR_CAPTION { get { return GetString("NEARBY_PIN_ERROR_CAPTION"); } }

        public static string NEARBY_PIN_ERROR_MESSAGE { get { return GetString("NEARBY_PIN_ERROR_MESSAGE"); } }

        /// <summary>
        /// The upper-case popular-category key is stored separately from the popular pano title
        /// next to it. The two are not derived from each other.
        /// </summary>
        public static string NEARBY_POPULAR_CATEGORY_UPPERCASE { get { return GetString("NEARBY_POPULAR_CATEGORY_UPPERCASE"); } }

        public static string NEARBY_POPULAR_PANO_TITLE { get { return GetString("NEARBY_POPULAR_PANO_TITLE"); } }

        public static string NEARBY_SORTED_BY { get { return GetString("NEARBY_SORTED_BY"); } }

        public static string NO_RESULTS_FOUND_LOWERCASE { get { return GetString("NO_RESULTS_FOUND_LOWERCASE"); } }

        public static string NOKIA_LOWERCASE { get { return GetString("NOKIA_LOWERCASE"); } }

        /// <summary>
        /// This is another three-entry case triple. The properties are independent, so the three
        /// texts agree in spelling only if the stored entries do.
        /// </summary>
        public static string CYDENO_LOWERCASE { get { return GetString("CYDENO_LOWERCASE"); } }

        public static string CYDENO_NORMAL { get { return GetString("CYDENO_NORMAL"); } }

        public static string CYDENO_UPPERCASE { get { return GetString("CYDENO_UPPERCASE"); } }

        public static string NOKIA_NORMAL { get { return GetString("NOKIA_NORMAL"); } }

        public static string NOKIA_UPPERCASE { get { return GetString("NOKIA_UPPERCASE"); } }

        public static string OFFLINE_INSTALLING_PACKAGE_NOTICE { get { return GetString("OFFLINE_INSTALLING_PACKAGE_NOTICE"); } }

        /// <summary>
        /// The pivot item titles for directory and facilities are independent lookups. Whether a
        /// pivot item exists at all is not known here.
        /// </summary>
        public static string PIVOT_ITEM_TITLE_DIRECTORY { get { return GetString("PIVOT_ITEM_TITLE_DIRECTORY"); } }

        public static string PIVOT_ITEM_TITLE_FACILITIES { get { return GetString("PIVOT_ITEM_TITLE_FACILITIES"); } }

        public static string PLACE_OUTSIDE_MAP { get { return GetString("PLACE_OUTSIDE_MAP"); } }

        public static string PLACE_PIVOT_ABOUT_CATEGORY { get { return GetString("PLACE_PIVOT_ABOUT_CATEGORY"); } }

        public static string PLACE_PIVOT_ABOUT_COLLECTIONS { get { return GetString("PLACE_PIVOT_ABOUT_COLLECTIONS"); } }

        public static string PLACE_PIVOT_ABOUT_DIRECTIONS { get { return GetString("PLACE_PIVOT_ABOUT_DIRECTIONS"); } }

        public static string PLACE_PIVOT_ABOUT_DIRECTIONS_ADDRESS { get { return GetString("PLACE_PIVOT_ABOUT_DIRECTIONS_ADDRESS"); } }

        public static string PLACE_PIVOT_ABOUT_DIRECTIONS_FROM_HERE { get { return GetString("PLACE_PIVOT_ABOUT_DIRECTIONS_FROM_HERE"); } }

        public static string PLACE_PIVOT_ABOUT_DIRECTIONS_FROM_THIS_ADDRESS { get { return GetString("PLACE_PIVOT_ABOUT_DIRECTIONS_FROM_THIS_ADDRESS"); } }

        public static string PLACE_PIVOT_ABOUT_DIRECTIONS_FROM_THIS_ORIGIN_TEMPLATE { get { return GetString("PLACE_PIVOT_ABOUT_DIRECTIONS_FROM_THIS_ORIGIN_TEMPLATE"); } }

        public static string PLACE_PIVOT_ABOUT_DIRECTIONS_TO_HERE { get { return GetString("PLACE_PIVOT_ABOUT_DIRECTIONS_TO_HERE"); } }

        /// <summary>
        /// This key and the FROM_THIS_ORIGIN key are the only PLACE_PIVOT_ABOUT_DIRECTIONS entries
        /// ending in _TEMPLATE. The suffix is only part of the key, and GetString treats templates
        /// and plain labels exactly alike.
        /// </summary>
        public static string PLACE_PIVOT_ABOUT_DIRECTIONS_TO_TEMPLATE { get { return GetString("PLACE_PIVOT_ABOUT_DIRECTIONS_TO_TEMPLATE"); } }

        public static string PLACE_PIVOT_ABOUT_EMAIL { get { return GetString("PLACE_PIVOT_ABOUT_EMAIL"); } }

        public static string PLACE_PIVOT_ABOUT_FROMTHEOWNER { get { return GetString("PLACE_PIVOT_ABOUT_FROMTHEOWNER"); } }

        public static string PLACE_PIVOT_ABOUT_OPENINGHOURS { get { return GetString("PLACE_PIVOT_ABOUT_OPENINGHOURS"); } }

        public static string PLACE_PIVOT_ABOUT_PHONE { get { return GetString("PLACE_PIVOT_ABOUT_PHONE"); } }

        public static string PLACE_PIVOT_ABOUT_POINTTOPLACE { get { return GetString("PLACE_PIVOT_ABOUT_POINTTOPLACE"); } }

        public static string PLACE_PIVOT_ABOUT_POINTTOPLACE_DESCRIPTION { get { return GetString("PLACE_PIVOT_ABOUT_POINTTOPLACE_DESCRIPTION"); } }

        public static string PLACE_PIVOT_ABOUT_SEEMORE { get { return GetString("PLACE_PIVOT_ABOUT_SEEMORE"); } }

        public static string PLACE_PIVOT_ABOUT_TITLE { get { return GetString("PLACE_PIVOT_ABOUT_TITLE"); } }

        public static string PLACE_PIVOT_ABOUT_WEBSITE { get { return GetString("PLACE_PIVOT_ABOUT_WEBSITE"); } }

        public static string PLACE_PIVOT_GUIDES_TITLE { get { return GetString("PLACE_PIVOT_GUIDES_TITLE"); } }

        /// <summary>
        /// The four REQUEST_FAIL messages for guides, nearby, photos and reviews are separate.
        /// GetString does not know which request failed, so the caller picks the property that
        /// matches.
        /// </summary>
        public static string PLACE_PIVOT_MESSAGES_GUIDES_REQUEST_FAIL_MESSAGE { get { return GetString("PLACE_PIVOT_MESSAGES_GUIDES_REQUEST_FAIL_MESSAGE"); } }

        public static string PLACE_PIVOT_MESSAGES_NEARBY_REQUEST_FAIL_MESSAGE { get { return GetString("PLACE_PIVOT_MESSAGES_NEARBY_REQUEST_FAIL_MESSAGE"); } }

        public static string PLACE_PIVOT_MESSAGES_PHOTOS_REQUEST_FAIL_MESSAGE { get { return GetString("PLACE_PIVOT_MESSAGES_PHOTOS_REQUEST_FAIL_MESSAGE"); } }

        public static string PLACE_PIVOT_MESSAGES_REVIEWS_REQUEST_FAIL_MESSAGE { get { return GetString("PLACE_PIVOT_MESSAGES_REVIEWS_REQUEST_FAIL_MESSAGE"); } }

        public static string PLACE_PIVOT_NEARBY_TITLE { get { return GetString("PLACE_PIVOT_NEARBY_TITLE"); } }

        public static string PLACE_PIVOT_PHOTOS_ADDYOUROWN { get { return GetString("PLACE_PIVOT_PHOTOS_ADDYOUROWN"); } }

        public static string PLACE_PIVOT_PHOTOS_SUBHEADLINE { get { return GetString("PLACE_PIVOT_PHOTOS_SUBHEADLINE"); } }

        public static string PLACE_PIVOT_PHOTOS_TITLE { get { return GetString("PLACE_PIVOT_PHOTOS_TITLE"); } }

        public static string PLACE_PIVOT_REVIEWS_ADDYOUROWN { get { return GetString("PLACE_PIVOT_REVIEWS_ADDYOUROWN"); } }

        public static string PLACE_PIVOT_REVIEWS_DAYS_AGO_TEMPLATE { get { return GetString("PLACE_PIVOT_REVIEWS_DAYS_AGO_TEMPLATE"); } }

        /// <summary>
        /// HOURS_AGO has no _TEMPLATE suffix, unlike DAYS_AGO_TEMPLATE just above. Whether its text
        /// expects a number depends on the stored entry, since this getter passes nothing in.
        /// </summary>
        public static string PLACE_PIVOT_REVIEWS_HOURS_AGO { get { return GetString("PLACE_PIVOT_REVIEWS_HOURS_AGO"); } }

        public static string PLACE_PIVOT_REVIEWS_SHOWMORE { get { return GetString("PLACE_PIVOT_REVIEWS_SHOWMORE"); } }

        public static string PLACE_PIVOT_REVIEWS_SUBHEADLINE { get { return GetString("PLACE_PIVOT_REVIEWS_SUBHEADLINE"); } }

        public static string PLACE_PIVOT_REVIEWS_TITLE { get { return GetString("PLACE_PIVOT_REVIEWS_TITLE"); } }

        public static string PLACE_PIVOT_REVIEWS_WEBLINK { get { return GetString("PLACE_PIVOT_REVIEWS_WEBLINK"); } }

        public static string PLACE_PIVOT_WRONG_URL_FORMAT_CAPTION { get { return GetString("PLACE_PIVOT_WRONG_URL_FORMAT_CAPTION"); } }

        public static string PLACE_PIVOT_WRONG_URL_FORMAT_MESSAGE { get { return GetString("PLACE_PIVOT_WRONG_URL_FORMAT_MESSAGE"); } }

        public static string PLACE_SEARCH_NO_RESULTS_MESSAGE { get { return GetString("PLACE_SEARCH_NO_RESULTS_MESSAGE"); } }

        /// <summary>
        /// The offline variant is chosen by whoever reads it, because GetString does not check
        /// connectivity. A missing offline entry returns PLACE_SEARCH_NO_RESULTS_MESSAGE_OFFLINE
        /// rather than the online text.
        /// </summary>
        public static string PLACE_SEARCH_NO_RESULTS_MESSAGE_OFFLINE { get { return GetString("PLACE_SEARCH_NO_RESULTS_MESSAGE_OFFLINE"); } }

        public static string PLACE_SHARE_MESSAGE { get { return GetString("PLACE_SHARE_MESSAGE"); } }

        public static string PLACE_UNKNOWN_PLACE { get { return GetString("PLACE_UNKNOWN_PLACE"); } }

        /// <summary>
        /// The app-disabled and system-disabled positioning texts are separate caption and message
        /// pairs. Neither getter reads any positioning setting.
        /// </summary>
        public static string POSITIONING_APP_DISABLED_DIALOG_CAPTION { get { return GetString("POSITIONING_APP_DISABLED_DIALOG_CAPTION"); } }

        public static string POSITIONING_APP_DISABLED_DIALOG_MESSAGE { get { return GetString("POSITIONING_APP_DISABLED_DIALOG_MESSAGE"); } }

        public static string POSITIONING_GPS_FAILED_CAPTION { get { return GetString("POSITIONING_GPS_FAILED_CAPTION"); } }

        public static string POSITIONING_GPS_FAILED_MESSAGE { get { return GetString("POSITIONING_GPS_FAILED_MESSAGE"); } }

        public static string POSITIONING_SYSTEM_DISABLED_DIALOG_CAPTION { get { return GetString("POSITIONING_SYSTEM_DISABLED_DIALOG_CAPTION"); } }

        public static string POSITIONING_SYSTEM_DISABLED_DIALOG_MESSAGE { get { return GetString("POSITIONING_SYSTEM_DISABLED_DIALOG_MESSAGE"); } }

        public static string RATEANDREVIEW_HEADLINE { get { return GetString("RATEANDREVIEW_HEADLINE"); } }

        public static string ROUTE_SHARE_ALTERNATIVE_MESSAGE_PLANNEDROUTE { get { return GetString("ROUTE_SHARE_ALTERNATIVE_MESSAGE_PLANNEDROUTE"); } }

        /// <summary>
        /// The two ROUTE_SHARE keys that start ALTERN differ in spelling. Each literal must stay
        /// exactly as its stored entry is keyed, so changing the spelling in code alone would make
        /// the lookup miss.
        /// </summary>
        public static string ROUTE_SHARE_ALTERNITIVE_MESSAGE_TEMPLATE { get { return GetString("ROUTE_SHARE_ALTERNITIVE_MESSAGE_TEMPLATE"); } }

        public static string ROUTE_SHARE_MESSAGE_PLANNEDROUTE { get { return GetString("ROUTE_SHARE_MESSAGE_PLANNEDROUTE"); } }

        /// <summary>
        /// The subject line is a separate entry from the message bodies around it. Building a
        /// complete share message means reading both.
        /// </summary>
        public static string ROUTE_SHARE_MESSAGE_SUBJECT { get { return GetString("ROUTE_SHARE_MESSAGE_SUBJECT"); } }

        public static string ROUTE_SHARE_MESSAGE_TEMPLATE { get { return GetString("ROUTE_SHARE_MESSAGE_TEMPLATE"); } }

        public static string SEARCH_HEADER_LOADING_TEXT { get { return GetString("SEARCH_HEADER_LOADING_TEXT"); } }

        /// <summary>
        /// The confirm title and message are independent lookups. No answer is captured here;
        /// reading them only returns text.
        /// </summary>
        public static string SEARCH_NEARBY_CONFIRM_MESSAGE { get { return GetString("SEARCH_NEARBY_CONFIRM_MESSAGE"); } }

        public static string SEARCH_NEARBY_CONFIRM_TITLE { get { return GetString("SEARCH_NEARBY_CONFIRM_TITLE"); } }

        public static string SEARCH_NEARBY_PLACES { get { return GetString("SEARCH_NEARBY_PLACES"); } }

        public static string SEARCH_TITLE { get { return GetString("SEARCH_TITLE"); } }

        public static string SETTING_AUTOSYNC_FAV { get { return GetString("SETTING_AUTOSYNC_FAV"); } }

        public static string SETTING_SHOW_FAV_ON_MAP { get { return GetString("SETTING_SHOW_FAV_ON_MAP"); } }

        public static string SETTING_SHOW_VENUES_ON_MAP { get { return GetString("SETTING_SHOW_VENUES_ON_MAP"); } }

        public static string SETTING_SHOW_ZOOM_CONTROLS { get { return GetString("SETTING_SHOW_ZOOM_CONTROLS"); } }

        public static string SETTING_UNITS { get { return GetString("SETTING_UNITS"); } }

        /// <summary>
        /// The three unit labels IMPERIAL_UK, IMPERIAL_US and METRIC are only text. Which one is
        /// selected, and any unit conversion, is kept outside this class.
        /// </summary>
        public static string SETTING_UNITS_IMPERIAL_UK { get { return GetString("SETTING_UNITS_IMPERIAL_UK"); } }

        public static string SETTING_UNITS_IMPERIAL_US { get { return GetString("SETTING_UNITS_IMPERIAL_US"); } }

        public static string SETTING_UNITS_METRIC { get { return GetString("SETTING_UNITS_METRIC"); } }

        public static string SETTING_USE_MY_LOCATION { get { return GetString("SETTING_USE_MY_LOCATION"); } }

        /// <summary>
        /// The clear-history label does no clearing. Reading it runs the lookup and nothing else.
        /// </summary>
        public static string SETTINGS_CLEAR_HISTORY { get { return GetString("SETTINGS_CLEAR_HISTORY"); } }

        public static string SETTINGS_LEARN_MORE_URL_TEXT { get { return GetString("SETTINGS_LEARN_MORE_URL_TEXT"); } }

        public static string SETTINGS_MANAGEMAPS_BUTTON_402PX { get { return GetString("SETTINGS_MANAGEMAPS_BUTTON_402PX"); } }

        public static string SETTINGS_TITLE { get { return GetString("SETTINGS_TITLE"); } }

        public static string SHARE_TITLE { get { return GetString("SHARE_TITLE"); } }

        public static string SHARE_TYPE_EMAIL { get { return GetString("SHARE_TYPE_EMAIL"); } }

        public static string SHARE_TYPE_POST_SOCIALNETWORKS { get { return GetString("SHARE_TYPE_POST_SOCIALNETWORKS"); } }

        public static string SHARE_TYPE_SMS { get { return GetString("SHARE_TYPE_SMS"); } }

        /// <summary>
        /// Five SORT_TYPE keys cover category, city, date, distance and name. Their order here is
        /// alphabetical and does not set any sort order for lists.
        /// </summary>
        public static string SORT_TYPE_CATEGORY { get { return GetString("SORT_TYPE_CATEGORY"); } }

        public static string SORT_TYPE_CITY { get { return GetString("SORT_TYPE_CITY"); } }

        public static string SORT_TYPE_DATE { get { return GetString("SORT_TYPE_DATE"); } }

        public static string SORT_TYPE_DISTANCE { get { return GetString("SORT_TYPE_DISTANCE"); } }

        public static string SORT_TYPE_NAME { get { return GetString("SORT_TYPE_NAME"); } }

        /// <summary>
        /// Only the stored text comes back. Nothing in this class applies it to a time value.
        /// </summary>
        public static string TIME_COLON_FORMAT { get { return GetString("TIME_COLON_FORMAT"); } }

        /// <summary>
        /// Seven TIME_DAY_ keys, one per weekday, are listed alphabetically from FRI to WED. They
        /// are not indexed by day number here, so mapping a day to a property is up to the caller.
        /// </summary>
        public static string TIME_DAY_FRI { get { return GetString("TIME_DAY_FRI"); } }

        public static string TIME_DAY_MON { get { return GetString("TIME_DAY_MON"); } }

        public static string TIME_DAY_SAT { get { return GetString("TIME_DAY_SAT"); } }

        public static string TIME_DAY_SUN { get { return GetString("TIME_DAY_SUN"); } }

        public static string TIME_DAY_THU { get { return GetString("TIME_DAY_THU"); } }

        public static string TIME_DAY_TUE { get { return GetString("TIME_DAY_TUE"); } }

        public static string TIME_DAY_WED { get { return GetString("TIME_DAY_WED"); } }

        /// <summary>
        /// Each TIME_ template has an _UPPERCASE twin with its own entry, and the singular
        /// TIME_ONE_DAY and TIME_ONE_HOUR keys sit beside them. The choice for a value, such as 1
        /// day against 3 days, happens before any of these properties is read.
        /// </summary>
        public static string TIME_DAYS_TEMPLATE { get { return GetString("TIME_DAYS_TEMPLATE"); } }

        public static string TIME_DAYS_TEMPLATE_UPPERCASE { get { return GetString("TIME_DAYS_TEMPLATE_UPPERCASE"); } }

        public static string TIME_HOURS_TEMPLATE { get { return GetString("TIME_HOURS_TEMPLATE"); } }

        public static string TIME_HOURS_TEMPLATE_UPPERCASE { get { return GetString("TIME_HOURS_TEMPLATE_UPPERCASE"); } }

        public static string TIME_MINUTES_TEMPLATE { get { return GetString("TIME_MINUTES_TEMPLATE"); } }

        public static string TIME_MINUTES_TEMPLATE_UPPERCASE { get { return GetString("TIME_MINUTES_TEMPLATE_UPPERCASE"); } }

        public static string TIME_ONE_DAY { get { return GetString("TIME_ONE_DAY"); } }

        public static string TIME_ONE_DAY_UPPERCASE { get { return GetString("TIME_ONE_DAY_UPPERCASE"); } }

        public static string TIME_ONE_HOUR { get { return GetString("TIME_ONE_HOUR"); } }

        public static string TIME_ONE_HOUR_UPPERCASE { get { return GetString("TIME_ONE_HOUR_UPPERCASE"); } }

        /// <summary>
        /// The short TIME_UNIT_ keys are separate from the templates above. A miss on one returns
        /// its key, for example TIME_UNIT_MIN, in place of the unit text.
        /// </summary>
        public static string TIME_UNIT_DAY { get { return GetString("TIME_UNIT_DAY"); } }

        public static string TIME_UNIT_DAYS { get { return GetString("TIME_UNIT_DAYS"); } }

        public static string TIME_UNIT_H { get { return GetString("TIME_UNIT_H"); } }

        public static string TIME_UNIT_MIN { get { return GetString("TIME_UNIT_MIN"); } }

        /// <summary>
        /// Each toggle key returns one string for the whole key. No pair of labels is built here.
        /// </summary>
        public static string TOGGLE_SWITCH_ON_OFF { get { return GetString("TOGGLE_SWITCH_ON_OFF"); } }

        public static string TOGGLE_SWITCH_YES_NO { get { return GetString("TOGGLE_SWITCH_YES_NO"); } }

        public static string UPDATE_DIALOG_MESSAGE { get { return GetString("UPDATE_DIALOG_MESSAGE"); } }

        /// <summary>
        /// No size, dimension or file-type check runs in this class. These getters only return the
        /// text of the messages.
        /// </summary>
        public static string UPLOAD_PHOTO_DIMENSIONS_TOO_SMALL_MESSAGE { get { return GetString("UPLOAD_PHOTO_DIMENSIONS_TOO_SMALL_MESSAGE"); } }

        public static string UPLOAD_PHOTO_FILE_SIZE_TOO_BIG_CAPTION_MESSAGE { get { return GetString("UPLOAD_PHOTO_FILE_SIZE_TOO_BIG_CAPTION_MESSAGE"); } }

        public static string UPLOAD_PHOTO_WRONG_FILE_CAPTION { get { return GetString("UPLOAD_PHOTO_WRONG_FILE_CAPTION"); } }

        public static string UPLOAD_PHOTO_WRONG_FILE_TYPE_MESSAGE { get { return GetString("UPLOAD_PHOTO_WRONG_FILE_TYPE_MESSAGE"); } }

        public static string VENUE_FACILITIES_INSTRUCTIONS { get { return GetString("VENUE_FACILITIES_INSTRUCTIONS"); } }

        /// <summary>
        /// The floor, basement and lowercase floor keys are three entries. No floor number is
        /// formatted here, and the lowercase form is not derived from VENUE_FLOOR.
        /// </summary>
        public static string VENUE_FLOOR { get { return GetString("VENUE_FLOOR"); } }

        public static string VENUE_FLOOR_BASEMENT { get { return GetString("VENUE_FLOOR_BASEMENT"); } }

        public static string VENUE_FLOOR_LOWERCASE { get { return GetString("VENUE_FLOOR_LOWERCASE"); } }

        public static string VENUE_SEARCH_NEARBY { get { return GetString("VENUE_SEARCH_NEARBY"); } }

        public static string VENUE_SEARCH_NORESULTS { get { return GetString("VENUE_SEARCH_NORESULTS"); } }

        public static string VENUE_SEARCH_OUTSIDE_VENUE { get { return GetString("VENUE_SEARCH_OUTSIDE_VENUE"); } }

        public static string VENUE_VIEW_ON_MAP { get { return GetString("VENUE_VIEW_ON_MAP"); } }

        /// <summary>
        /// The reached-destination message has a plain form and an _ADDRESS form. The caller
        /// decides which one to read, and neither falls back to the other.
        /// </summary>
        public static string WALKNAV_DIALOG_REACHEDDESTINATION_MESSAGE { get { return GetString("WALKNAV_DIALOG_REACHEDDESTINATION_MESSAGE"); } }

        public static string WALKNAV_DIALOG_REACHEDDESTINATION_MESSAGE_ADDRESS { get { return GetString("WALKNAV_DIALOG_REACHEDDESTINATION_MESSAGE_ADDRESS"); } }

        public static string WALKNAV_DIALOG_REACHEDDESTINATION_TITLE { get { return GetString("WALKNAV_DIALOG_REACHEDDESTINATION_TITLE"); } }

        public static string WALKNAV_DIALOG_STOPNAV_TITLE { get { return GetString("WALKNAV_DIALOG_STOPNAV_TITLE"); } }

        public static string WALKNAV_FINISH_BUTTONTEXT_402PX { get { return GetString("WALKNAV_FINISH_BUTTONTEXT_402PX"); } }

        public static string WALKNAV_HEADER_MYLOCATION { get { return GetString("WALKNAV_HEADER_MYLOCATION"); } }

        public static string WALKNAV_HEADER_NEXTMANEUVER { get { return GetString("WALKNAV_HEADER_NEXTMANEUVER"); } }

        public static string WALKNAV_HEADER_NOTIFICATION_LOADINGGUIDANCE { get { return GetString("WALKNAV_HEADER_NOTIFICATION_LOADINGGUIDANCE"); } }

        public static string WALKNAV_HEADER_NOTIFICATION_NOGPS { get { return GetString("WALKNAV_HEADER_NOTIFICATION_NOGPS"); } }

        public static string WALKNAV_HEADER_NOTIFICATION_UPDATEROUTE { get { return GetString("WALKNAV_HEADER_NOTIFICATION_UPDATEROUTE"); } }

        public static string WALKNAV_HEADER_ROUTEOVERVIEW { get { return GetString("WALKNAV_HEADER_ROUTEOVERVIEW"); } }

        /// <summary>
        /// GetString never puts this text in place of a missing street name on its own. It only
        /// resolves the key it is given, so the caller must read this property when the street is
        /// unknown.
        /// </summary>
        public static string WALKNAV_HEADER_UNKNOWNSTREET { get { return GetString("WALKNAV_HEADER_UNKNOWNSTREET"); } }

        public static string WALKNAV_NEXTMANEUVER_OFFROUTE { get { return GetString("WALKNAV_NEXTMANEUVER_OFFROUTE"); } }

        /// <summary>
        /// The reroute-distance and reroute-soon texts are separate keys. No distance threshold
        /// between them is checked here.
        /// </summary>
        public static string WALKNAV_NEXTMANEUVER_REROUTEDISTANCE { get { return GetString("WALKNAV_NEXTMANEUVER_REROUTEDISTANCE"); } }

        public static string WALKNAV_NEXTMANEUVER_REROUTESOON { get { return GetString("WALKNAV_NEXTMANEUVER_REROUTESOON"); } }

        public static string WHATS_NEW_COLLECTIONS_DESCRIPTION { get { return GetString("WHATS_NEW_COLLECTIONS_DESCRIPTION"); } }

        public static string WHATS_NEW_COLLECTIONS_HEADING { get { return GetString("WHATS_NEW_COLLECTIONS_HEADING"); } }

        /// <summary>
        /// The what's-new title, heading and description keys resolve independently, so any one of
        /// them can show its raw key while the others show translated text.
        /// </summary>
        public static string WHATS_NEW_TITLE { get { return GetString("WHATS_NEW_TITLE"); } }

        public static string WPMAPS_APP_ABOUT_REPORTAPLACE { get { return GetString("WPMAPS_APP_ABOUT_REPORTAPLACE"); } }

        public static string WPMAPS_APP_ADDPHOTO_GALLERY_LOCKED_MESSAGE { get { return GetString("WPMAPS_APP_ADDPHOTO_GALLERY_LOCKED_MESSAGE"); } }

        public static string WPMAPS_APP_ADDPHOTO_GALLERY_LOCKED_TITLE { get { return GetString("WPMAPS_APP_ADDPHOTO_GALLERY_LOCKED_TITLE"); } }

        /// <summary>
        /// This cancel label is a different key from BUTTON_CANCEL_204PX above. The two can hold
        /// different text, and a miss on one never falls back to the other.
        /// </summary>
        public static string WPMAPS_APP_BUTTON_CANCEL_204PX { get { return GetString("WPMAPS_APP_BUTTON_CANCEL_204PX"); } }

        public static string WPMAPS_APP_REPORTAPLACE_INSTRUCTIONS { get { return GetString("WPMAPS_APP_REPORTAPLACE_INSTRUCTIONS"); } }

        /// <summary>
        /// This sync label and MENU_ITEM_SYNC are separate entries. Reading either leaves the other
        /// untouched, and neither starts a sync.
        /// </summary>
        public static string WPMAPS_APPBARMENU_SYNC { get { return GetString("WPMAPS_APPBARMENU_SYNC"); } }

        /// <summary>
        /// Signature of the language source: it takes a key and returns the text for the current
        /// language. It may return null or an empty string when it has no text for that key.
        /// </summary>
        private delegate string GetStringSignature(string key);
        /// <summary>
        /// Language source that GetString calls for every non-empty key. It has to be assigned
        /// before the first property is read, because GetString invokes it directly without
        /// checking it.
        /// </summary>
        private static GetStringSignature localizedString = AppResources.ResourceManager.GetString;

        private static bool fallbackToDefaultLanguage;
        /// <summary>
        /// Resolves a key to display text. An empty or null key returns an empty string, and the
        /// language source is not consulted. For a non-empty key, the source's text is returned
        /// when it has any. When the source has nothing, the key itself is returned. For example, a
        /// source with no entry for "SETTINGS_TITLE" makes this return "SETTINGS_TITLE". The result
        /// is therefore never null.
        /// </summary>
        public static string GetString(string key) {
            // This guard keeps null and empty keys away from the language source. Those keys skip
            // the fallback below, because falling back to an empty key would give the same empty
            // text anyway.
            if (!string.IsNullOrEmpty(key)) {
                // The source is asked on every call. Nothing is stored here, so the same key can
                // give different text after the language source changes.
                string localised = localizedString(key);

                // Null and empty results are treated the same: in both cases the key is shown
                // instead. A language entry that is deliberately empty therefore cannot blank out
                // a label; it displays the key.
                if (string.IsNullOrEmpty(localised))
                    return key;
                // A value made only of spaces passes the IsNullOrEmpty test above, so it is
                // returned here as it is. For example, an entry of three spaces gives an
                // apparently blank label rather than the key.
                return localised;
            }
            // The only path for a null or empty key. Callers get string.Empty rather than null, so
            // they can use the result without a null check.
            return string.Empty;
        }
    }
}
