/*
 * URL parts kept as string constants: the two scheme names, the service endpoints, each ending in
 * .ion, and two request words.
 */
namespace IonApi
{
    public class IonApiUriParts
    {
        /// <summary>
        /// These are the lowercase forms of the IonApiProtocol members HTTP and HTTPS.
        /// </summary>
        public const string ION_API_URL_PART_HTTP = "http";
        public const string ION_API_URL_PART_HTTPS = "https";

        // ion services
        public const string ION_API_URL_PART_SERVICES_APPLICATION = "application.ion";
        public const string ION_API_URL_PART_SERVICES_CONFIG = "configuration.ion";
        public const string ION_API_URL_PART_SERVICES_DEVICE = "device.ion";
        public const string ION_API_URL_PART_SERVICES_IO = "io.ion";
        public const string ION_API_URL_PART_SERVICES_MEDIA = "media.ion";
        public const string ION_API_URL_PART_SERVICES_SECURITY = "security.ion";
        public const string ION_API_URL_PART_SERVICES_SYSTEM = "system.ion";
        public const string ION_API_URL_PART_SERVICES_DISTRIBUTEDNETWORK = "dnetwork.ion";
        public const string ION_API_URL_PART_SERVICES_OPENPLATFORM = "openplatform.ion";

        // active commands
        public const string ION_API_URL_PART_SELECT = "sel";
        public const string ION_API_URL_PART_ACTION = "action";
    }
   
}
