/*
 * Hook that runs after panel setup has finished.
 */
namespace Aldator.ConnectMobile4.Support
{
    public interface IRunAfterPanelsSetUp
    {
        void AfterPanelsSetUp();
    }
}
