using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;

// The named-user session messages (002 UserSessionManager.CreateUserSessionMessage builds and sends
// them itself, as custom commands); their replies need only be known here.
namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.LoginOut
{
    public abstract class UserSession : ServerCommunicationRequest
    {
        protected UserSession(string aCommand1) : base("USERSESSION", aCommand1, "", "") { }
    }

    public class Login : UserSession { public Login() : base("LOGIN") { } }

    public class Logout : UserSession { public Logout() : base("LOGOUT") { } }
}
