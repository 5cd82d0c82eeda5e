// Stand-in for the sign-in server: the real one is an outside service that cannot be had here.
// It refuses every login, so what stands behind it stays closed.
using System;

namespace DSPcore.lib
{
    /// <summary>
    /// Sign-in service of the program's users.
    /// </summary>
    public static class ConnServer
    {
        /// <summary>
        /// The user's rights when the login is accepted, 0 when it is refused.
        /// </summary>
        public static byte CheckUserlogin(string username, string password)
        {
            return 0;
        }
    }
}
