// Stand-in for Android: Android.Resource (the framework's resource ids, with their Android values)
// and Android.Manifest.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002;
            public const int Empty = 0x01020004;
            public const int Home = 0x0102002c;
            public const int Icon = 0x01020006;
            public const int List = 0x0102000a;
            public const int Tabcontent = 0x01020011;
            public const int Tabhost = 0x01020012;
            public const int Tabs = 0x01020013;
            public const int Title = 0x01020016;
        }

        public sealed class Drawable
        {
            public const int IcDialogInfo = 0x0108009b;
            public const int IcPopupSync = 0x0108005f;
        }

        public sealed class Attribute
        {
            public const int ActionBarSize = 0x010102eb;
        }
    }

    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}
