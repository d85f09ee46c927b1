namespace Aldator.Connect.Common.ServerCommunication
{
    /// <summary>
    /// Names of the server's modules, written lower case as the reply command lists are compared
    /// without case.
    /// </summary>
    public static class API
    {
        public enum Modules
        {
            admin
        }
    }
}
