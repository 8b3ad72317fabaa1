/*
 * Pairs a user name and an optional ID with a role. Roles take the values 1, 4, 8, 16 and 1000,
 * and the second constructor reads the role from text.
 */
namespace IonApi
{
    public enum UserRole
    {
        User = 1,
        Poweruser = 4,
        Superuser = 8,
        Administrator = 16,
        System = 1000
    }

    /// <summary>
    /// Summary description for IonApiUser.
    /// </summary>
    public class IonApiUser
    {     

        public string ID { get; private set; }
        public string Name { get; private set; }
        public UserRole Role { get; private set; }

        public IonApiUser(string name, UserRole role, string iD = null)
        {
            ID = iD;
            Name = name;
            Role = role;
        }

        /// <summary>
        /// Parsing ignores case, so "superuser" and "Superuser" both work, and numeric text such as
        /// "16" also parses, to Administrator. Any other text throws InvalidDataException, with the
        /// role in the message, before Role is set.
        /// </summary>
        public IonApiUser(string name, string role, string iD = null)
        {
            ID = iD;
            Name = name;
            if (System.Enum.TryParse(role, true, out UserRole roleValue))
            {
                Role = roleValue;
            }
            else
            {
                throw new System.IO.InvalidDataException("Invalid user role: " + role);
            }
        }
    }
}
