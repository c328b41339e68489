using System.Security.Authentication;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LANDETRO.Directory.Base;
using LANDETRO.Directory.Data;

namespace LANDETRO.Directory.API
{
    /// <summary>
    /// Security interface, used by the STS.  Exposes methods to allow applications to challenge for user credentials and receive either a boolean or an identity.
    /// </summary>
    [ServiceContract]
    public interface ISecurity
    {

        /// <summary>
        /// Validates the credentials.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        [FaultContract(typeof(LANDETRODirectoryException))]
        [OperationContract(Name = "ValidateCredentials")]
        bool ValidateCredentials(string username, string password);

        /// <summary>
        /// Authenticates the specified username.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        [OperationContract(Name = "Authenticate")]
        [FaultContract(typeof(LANDETRODirectoryException))]
        TALNOVOPrincipal Authenticate(string username, string password);
    }
}
