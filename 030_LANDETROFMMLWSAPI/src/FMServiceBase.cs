using LANDETRO.Common.Logging;
using LANDETRO.FM.ML.WSAPI.FMDataContract;
using LANDETRO.FM.ML.WSAPI.Base;

namespace LANDETRO.FM.ML.WSAPI
{
    public abstract class FMServiceBase
    {
        protected static ILogger _log = LogManager.GetLogger("WSAPI_SERVICE");

        protected IUserAuthentication m_authenticator;

        protected bool validateFMUser(FMUser user, out CallerSource source)
        {
            // The default ensures the out value is assigned on every early return. After
            // AuthenticateUser it holds whatever the authenticator set.
            source = CallerSource.FMWSAPI;

            // A null user, email or password fails here without calling the authenticator.
            if (user == null)
            {
                _log.Warn("validateFMUser::User is null");
                return false;
            }
            if (string.IsNullOrEmpty(user.Email))
            {
                _log.Warn("validateFMUser::Email is Null or Empty");
                return false;
            }
            if (string.IsNullOrEmpty(user.Password))
            {
                _log.Warn("validateFMUser::Password is Null or Empty");
                return false;
            }

            bool ret = m_authenticator.AuthenticateUser(user.Email, user.Password, user.ApplicationID, out source);
            return ret;
        }

        // for backwards compatibility with existing apps that don't have an "applicationid"
        protected bool validateFMUser(FMUser user)
        {
            if (user == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(user.Email))
            {
                return false;
            }

            if (string.IsNullOrEmpty(user.Password))
            {
                return false;
            }

            // This uses the two-argument AuthenticateUser, so no application ID is checked and no
            // caller source is produced.
            bool ret = m_authenticator.AuthenticateUser(user.Email, user.Password);
            return ret;
        }


    }
}
