// Stand-in for Android: Android.OS.IParcelable, a value an Intent can carry as an extra.
namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }
}
