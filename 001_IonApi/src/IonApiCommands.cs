/*
 * Command names kept as public string constants and grouped under comments by area; each value is
 * a lowercase command word with no separators. Most group headings match a service constant in
 * IonApiUriParts, such as Application with application.ion and Media with media.ion.
 */
namespace IonApi
{
  /// <summary>
  /// Being const, each value is copied at compile time into any assembly that uses it, so changing
  /// a value also means rebuilding those callers.
  /// </summary>
  public class IonApiCommands
  {
        // ion requests Application
        public const string ION_API_CMD_ABORTDOWNLOADINSTALLER = "abortdownloadinstaller";
        /// <summary>
        /// In most of this class a name is ION_API_CMD_ followed by its value in upper case, so a
        /// constant can be found from the string it holds; the exceptions are noted where they
        /// occur.
        /// </summary>
        public const string ION_API_CMD_CLEANUPDRIVES = "cleanupdrives";
        public const string ION_API_CMD_CONFIGURATIONCONTROL = "configurationcontrol";
        public const string ION_API_CMD_CONFIGURATIONCONTROLRESOURCESTRINGS = "configurationcontrolresourcestrings";
        public const string ION_API_CMD_DOWNLOADINSTALLER = "downloadinstaller";
        public const string ION_API_CMD_DOWNLOADINSTALLERSTATUS = "downloadinstallerstatus";
        public const string ION_API_CMD_INSTALLAPPLICATION = "installapplication";
        public const string ION_API_CMD_INSTALLAPPLICATIONSTATUS = "installapplicationstatus";
        public const string ION_API_CMD_INTERNETREACHABLE = "internetreachable";
        public const string ION_API_CMD_LICENSEEXIST = "licenseexist";
        public const string ION_API_CMD_PACKAGES = "packages";
        public const string ION_API_CMD_SETUPOSLANGUAGE = "setuposlanguage";
        public const string ION_API_CMD_SETUPKEYBOARDLANGUAGE = "setupkeyboardlanguage";
        public const string ION_API_CMD_SETUPLANGUAGESTATUS = "setuplanguagestatus";
        public const string ION_API_CMD_STARTAPPLYINGWIZARDCONFIGURATION = "startapplyingwizardconfiguration";
        public const string ION_API_CMD_UPLOADLICENSE = "uploadlicense";

        // ion requests Configuration
        public const string ION_API_CMD_CONFIGURATION = "configuration";
        /// <summary>
        /// Five of these values share their stem with the result delegates in IonApiConfiguration,
        /// for example saveparams with SaveParamsResultDelegate and paramlist with
        /// ParamListResultDelegate.
        /// </summary>
        public const string ION_API_CMD_PARAMLIST = "paramlist";
        public const string ION_API_CMD_RELOADPARAMS = "reloadparams";
        public const string ION_API_CMD_RESETPARAMS = "resetparams";
        public const string ION_API_CMD_SETPARAMS = "setparams";
        public const string ION_API_CMD_SAVEPARAMS = "saveparams";
        public const string ION_API_CMD_SCHEMA = "schema";

        // ion requests Device
        public const string ION_API_CMD_ADDDEVICE = "adddevice";
        public const string ION_API_CMD_REMOVEDEVICE = "removedevice";
        public const string ION_API_CMD_TAMPERING = "tampering";
        public const string ION_API_CMD_PTZ = "ptz";
        public const string ION_API_CMD_PTZPRESET = "ptzpreset";
        /// <summary>
        /// ptzquery and queryptzposition are two different strings that differ only in word order,
        /// so take care not to swap them.
        /// </summary>
        public const string ION_API_CMD_PTZQUERY = "ptzquery";
        public const string ION_API_CMD_PTZTEST = "ptztest";
        public const string ION_API_CMD_PTZVERSION = "ptzversion";
        public const string ION_API_CMD_QUERYPTZPOSITION = "queryptzposition";

        // ion requests Media
        public const string ION_API_CMD_CLIPINFO = "clipinfo";
        public const string ION_API_CMD_DELETECLIPS = "deleteclips";
        /// <summary>
        /// The get and set snapshot pairs differ only in their first three letters, and lockclips
        /// and unlockclips differ only by the un prefix.
        /// </summary>
        public const string ION_API_CMD_GETDISPLAYOUTPUTSNAPSHOT = "getdisplayoutputsnapshot";
        public const string ION_API_CMD_GETSELECTEDTILESNAPSHOT = "getselectedtilesnapshot";
        public const string ION_API_CMD_JPEG = "jpeg";
        public const string ION_API_CMD_LOCKCLIPS = "lockclips";
        public const string ION_API_CMD_MEDIA = "media";
        public const string ION_API_CMD_MJPEG = "mjpeg";
        public const string ION_API_CMD_REQUESTIFRAME = "requestiframe";
        public const string ION_API_CMD_RESETSENSOR = "resetsensor";
        public const string ION_API_CMD_SETDISPLAYOUTPUTSNAPSHOT = "setdisplayoutputsnapshot";
        public const string ION_API_CMD_SETSELECTEDTILESNAPSHOT = "setselectedtilesnapshot";
        public const string ION_API_CMD_STARTONDEMANDRECORDING = "startondemandrecording";
        public const string ION_API_CMD_STOPONDEMANDRECORDING = "stopondemandrecording";
        public const string ION_API_CMD_TRIGGERJPEGUPLOAD = "triggerjpegupload";
        public const string ION_API_CMD_UNLOCKCLIPS = "unlockclips";

        // ion requests Security

        public const string ION_API_CMD_ADDUSER = "adduser";
        public const string ION_API_CMD_BYE = "bye";
        public const string ION_API_CMD_CHANGEPASSWORD = "changepassword";
        public const string ION_API_CMD_CHANGESYSTEMPASSPHRASE = "changesystempassphrase";
        public const string ION_API_CMD_CURRENTUSER = "currentuser";
        /// <summary>
        /// The value keeps the same single-s spelling, accesc, as its constant name, and
        /// updateaccescontrol does the same; any code that matches on these strings has to use
        /// exactly this text.
        /// </summary>
        public const string ION_API_CMD_GETACCESCONTROLHASH = "getaccescontrolhash";
        public const string ION_API_CMD_REMOVEUSER = "removeuser";
        public const string ION_API_CMD_RESETPASSWORD = "resetpassword";
        public const string ION_API_CMD_ROLES = "roles";
        public const string ION_API_CMD_UPDATEACCESCONTROL = "updateaccescontrol";
        public const string ION_API_CMD_USERS = "users";

        // ion requests System
        public const string ION_API_CMD_ADDNOTIFICATION = "addnotification";
        public const string ION_API_CMD_CHECKRECORDERSTORAGE = "checkrecorderstorage";
        public const string ION_API_CMD_CLEANRECORDERSTORAGE = "cleanrecorderstorage";
        public const string ION_API_CMD_DISCOVER = "discover";
        public const string ION_API_CMD_DISCOVERDEVICES = "discoverdevices";
        public const string ION_API_CMD_DISCOVERDEVICECAPABILITIES = "discoverdevicecapabilities";
        public const string ION_API_CMD_ECHO = "echo";
        public const string ION_API_CMD_EVENTS = "events";
        public const string ION_API_CMD_FEATUREOPTIONS = "featureoptions";
        public const string ION_API_CMD_GPS = "gps";
        /// <summary>
        /// Unlike its neighbours, this name splits HEALTH_STATUS with an underscore, while the
        /// value healthstatus has none.
        /// </summary>
        public const string ION_API_CMD_HEALTH_STATUS = "healthstatus";
        public const string ION_API_CMD_IDENTIFY = "identify";
        public const string ION_API_CMD_LICENSEOPTIONS = "licenseoptions";
        public const string ION_API_CMD_LICENSINGPACKAGE = "licensingpackage";
        public const string ION_API_CMD_OEMPACKAGE = "oempackage";
        public const string ION_API_CMD_QUERYEVENTS = "queryevents";
        public const string ION_API_CMD_QUERYMETADATA = "querymetadata";
        public const string ION_API_CMD_REBOOT = "reboot";
        public const string ION_API_CMD_REMOVENOTIFICATION = "removenotification";
        public const string ION_API_CMD_SYSINFO = "sysinfo";
        public const string ION_API_CMD_TESTMAILSERVER = "testmailserver";
        public const string ION_API_CMD_UPDATEFEATUREOPTIONS = "updatefeatureoptions";
        public const string ION_API_CMD_UPDATEFIRMWARE = "updatefirmware";


        // ion requests ContentManagement
        public const string ION_API_CMD_CHECKIN_CONTENT = "checkin";
        /// <summary>
        /// In this group the names carry a _CONTENT suffix that the values lack, so the values are
        /// the bare words checkin, checkout and remove; remove is a separate string from
        /// removedevice, removeuser and removenotification.
        /// </summary>
        public const string ION_API_CMD_CHECKOUT_CONTENT = "checkout";
        public const string ION_API_CMD_REMOVE_CONTENT = "remove";

        // ion requests OpenPlatform
        public const string ION_API_VALIDATE_SECURITY_KEY = "validatesecuritykey";
        /// <summary>
        /// This group drops CMD from the prefix and puts underscores between words, as
        /// ION_API_ADD_SECURITY_KEY does for addsecuritykey.
        /// </summary>
        public const string ION_API_ADD_SECURITY_KEY = "addsecuritykey";
        public const string ION_API_REMOVE_SECURITY_KEY = "removesecuritykey";
        public const string ION_API_ORGANIZATIONS_INFO = "organizationsinfo";
        public const string ION_API_DEVICES_INFO = "devicesinfo";
        public const string ION_API_ACTIVATE_DEVICE = "activatedevice";
        public const string ION_API_DEACTIVATE_DEVICE = "deactivatedevice";
        public const string ION_API_DEVICE_ACTIVATIONINFO = "deviceactivationinfo";

    }


}
