// Stand-in for Windows accounts (System.Security.Principal) off Windows: the administrator is a
// process running as root.
namespace System.Security.Principal
{
    public enum WindowsBuiltInRole
    {
        Administrator = 544,
    }

    public class WindowsIdentity
    {
        internal bool IsRoot { get; } = Environment.IsPrivilegedProcess;

        public static WindowsIdentity GetCurrent()
        {
            return new WindowsIdentity();
        }
    }

    public class WindowsPrincipal
    {
        private readonly WindowsIdentity _identity;

        public WindowsPrincipal(WindowsIdentity ntIdentity)
        {
            // A null identity is kept here without a check, unlike .NET, which throws
            // ArgumentNullException.
            _identity = ntIdentity;
        }

        public bool IsInRole(WindowsBuiltInRole role)
        {
            return role == WindowsBuiltInRole.Administrator && _identity.IsRoot;
        }
    }
}
