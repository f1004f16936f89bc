/*
 * Holds a client's first and last name, login (exposed as Email) and service. Null name and
 * service values become empty strings, so FullName can test lengths without null checks. Only the
 * login is required.
 */
namespace IxleRio.Publishing.Mobile
{
    public class ClientInfo
    {
        #region Constructors

        /// <summary>
        /// A null or empty loginName throws ApplicationException before any property is set. The
        /// other three arguments accept null and are stored as empty strings.
        /// </summary>
        public ClientInfo(string firstName, string lastName, string loginName, string service)
        {
            if (firstName == null)
            {
                firstName = string.Empty;
            }
            if (lastName == null)
            {
                lastName = string.Empty;
            }
            if (string.IsNullOrEmpty(loginName))
            {
                throw new System.ApplicationException("Client login is not specified.");
            }
            if (service == null)
            {
                service = string.Empty;
            }

            FirstName = firstName;
            LastName = lastName;
            Email = loginName;
            Service = service;
        }

        #endregion

        #region Data Members

        public string FirstName {get; protected set;}

        public string LastName {get; protected set;}

        public string Email { get; protected set; }

        public string Service {get; protected set;}

        #endregion

        #region Formatted Output

        /// <summary>
        /// Adds a single space only when both parts are non-empty. For example, "" and "Smith" give
        /// "Smith", "Ann" and "Smith" give "Ann Smith", and two empty parts give "".
        /// </summary>
        public string FullName
        {
            get
            {
                if (FirstName.Length == 0)
                {
                    return LastName;
                }
                if (LastName.Length == 0)
                {
                    return FirstName;
                }
                return FirstName + " " + LastName;
            }
        }

        #endregion
    }
}
