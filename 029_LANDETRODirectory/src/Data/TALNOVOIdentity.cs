using System;
using System.Security.Authentication;
using System.Security.Principal;
using LANDETRO.Directory.API;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// Identity carried through authentication and checked again later. It is serializable so it
    /// can cross the service boundary with its principal.
    /// </summary>
    [Serializable]
    public class TALNOVOIdentity : IIdentity
    {
        private DateTime createdDate;

        private string password;

        private bool isAuthenticated;

        private string name;

        private string displayName;

        private string primaryEmail;

        private string guid;

        private TALNOVOError error;

        /// <summary>
        /// Leaves every field at its default, so CreatedDate is DateTime.MinValue and IsExpired is
        /// true from the start.
        /// </summary>
        protected TALNOVOIdentity()
        {
        }

        public TALNOVOError Error
        {
            get { return error; }
        }

        public DateTime CreatedDate
        {
            get
            {
                return createdDate;
            }
        }

        /// <summary>
        /// Copies only the name. CreatedDate stays DateTime.MinValue, so this identity always
        /// reports expired and never authenticated.
        /// </summary>
        public TALNOVOIdentity(IIdentity identity)
        {
            name = identity.Name;
        }

        /// <summary>
        /// Records a failed lookup. CreatedDate is never set, so IsExpired is already true and
        /// IsAuthenticated is false.
        /// </summary>
        public TALNOVOIdentity(string name,TALNOVOError error)
        {
            this.name = name;
            this.error = error;
            this.isAuthenticated = false;
        }

        public TALNOVOIdentity(string name, string displayName, string guid, string primaryEmail)
        {

            // Local clock time, compared against DateTime.Now in IsExpired. Both sides have to use
            // the same clock kind or the four-hour window shifts.
            createdDate = DateTime.Now;
            this.name = name;
            this.displayName = displayName;
            this.guid = guid;
            this.primaryEmail = primaryEmail;

        }

        public TALNOVOIdentity(string name, string password, string displayName, string guid, string primaryEmail, ISecurity security)
            : this(name,displayName,guid,primaryEmail)
        {

            // Authentication is decided once, here, by a call to the security service.
            // IsAuthenticated is never recomputed after that, and a fault from that call escapes
            // the constructor.
            if (security.ValidateCredentials(name, password))
            {
                this.isAuthenticated = true;
            }
            else
            {
                isAuthenticated = false;
            }
            
        }

        /// <summary>
        /// Stores only a name and a password for a later check. IsAuthenticated stays false, but
        /// CreatedDate is set, so the expiry clock starts now.
        /// </summary>
        public TALNOVOIdentity(string name, string password)
            : this(name, string.Empty, string.Empty, string.Empty)
        {
            this.password = password;

        }



        /// <summary>
        /// Gets the authentication type.
        /// </summary>
        /// <value>
        /// The authentication type.
        /// </value>
        public string AuthenticationType
        {
            get { return "TALNOVO\\Forms"; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is authenticated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is authenticated; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsAuthenticated
        {
            get { return this.isAuthenticated; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is expired.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is expired; otherwise, <c>false</c>.
        /// </value>
        public bool IsExpired
        {
            get
            {
               // Valid for strictly less than four hours. For example, an identity created at
               // 09:00 is expired from 13:00 onward, including 13:00 exactly.
               if(createdDate.AddHours(4.0) > DateTime.Now)
               {
                   return false;
               }
                return true;
            }
        }

        public string DisplayName
        {
            get { return displayName; }
        }

        public string Guid
        {
            get { return guid; }
        }

        public string PrimaryEmail
        {
            get { return primaryEmail; }
        }

        /// <summary>
        /// Holds the raw password only when the (name, password) constructor was used; otherwise it
        /// is null.
        /// </summary>
        public string Password
        {
            get { return password; }
        }
    }

}
