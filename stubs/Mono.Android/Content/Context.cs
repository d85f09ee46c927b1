// Stand-in for Android: Android.Content.Context.
namespace Android.Content
{
    public abstract class Context
    {
    }
}
