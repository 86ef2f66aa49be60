/*
 * Declares the operations that apply access-control settings to the data directory, the
 * authentication directory and the authentication state file.
 */
using System.Security.AccessControl;
using System.Security.Principal;

namespace AutoBidService
{
    internal interface IDataDirectoryPermissionAclApplier
    {
        void ApplyDataDirectory(string path);
        void ApplyAuthenticationDirectory(string path);
        void ApplyAuthenticationStateFile(string path);
    }
}
