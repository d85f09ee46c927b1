// Stand-in server side of the password store: the hashes the server keeps (and puts in the
// users table of system.db) are made with the app's own hash function, so the app's login
// check (ConnectUser.VerifyPassword) compares like with like.
namespace Aldator.ServerStandIn
{
    public static class PasswordHash
    {
        public static string Make(string aPassword)
        {
            return Aldator.Connect.Common.BaseFormats.GenerateHash(aPassword);
        }
    }
}
