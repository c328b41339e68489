using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// Serializable, but it also derives from MarshalByRefObject. Across application domains it is
    /// passed by reference, not copied.
    /// </summary>
    [Serializable]
    public class TALNOVOPrincipal : MarshalByRefObject,IPrincipal
    {

        private TALNOVOIdentity landetroIdentity;

        public IIdentity Identity
        {
            get { return landetroIdentity; }
        }

        public bool IsInRole(string role)
        {
            // Exact, case-sensitive match against the list passed at construction, so a null list
            // makes this call throw.
            return roles.Contains(role);
        }

        private List<string> roles = new List<string>();

        private TALNOVOPrincipal()
        {

        }

        public TALNOVOPrincipal(TALNOVOIdentity identity, List<string> roles)
        {
            this.landetroIdentity = identity;
            // Keeps the caller's list rather than a copy, so later changes to that list change the
            // role answers.
            this.roles = roles;
        }
    }


}
