// Stand-in for Android: Java.Lang.IIterable, a Java collection, and System.Linq's ToEnumerable over
// it (as Xamarin declares it).
using System.Collections;

namespace Java.Lang
{
    public interface IIterable : Android.Runtime.IJavaObject
    {
    }

    internal sealed class JavaList : Object, IIterable
    {
        internal readonly IEnumerable Items;

        internal JavaList(IEnumerable items)
        {
            Items = items;
        }
    }
}

namespace System.Linq
{
    public static class Extensions
    {
        public static IEnumerable ToEnumerable(this Java.Lang.IIterable source)
        {
            return ((Java.Lang.JavaList)source).Items;
        }
    }
}
