/*
 * Two fixed user-name strings: admin and system.
 */
namespace IonApi
{
    public class IonApiUsers
    {
        public const string ION_API_USER_ADMIN = "admin";
        public const string ION_API_USER_SYSTEM = "system";
    }
}
