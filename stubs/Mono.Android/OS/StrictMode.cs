// Stand-in for Android: Android.OS.StrictMode; the phone keeps the VM policy the app sets.
namespace Android.OS
{
    /// <summary>
    /// The policy is only stored; nothing is checked and no violation is reported.
    /// </summary>
    public sealed class StrictMode : Java.Lang.Object
    {
        private static VmPolicy s_policy;

        public static void SetVmPolicy(VmPolicy policy)
        {
            s_policy = policy;
        }

        public sealed class VmPolicy : Java.Lang.Object
        {
            private VmPolicy()
            {
            }

            public sealed class Builder : Java.Lang.Object
            {
                public Builder()
                {
                }

                public VmPolicy Build()
                {
                    return new VmPolicy();
                }
            }
        }
    }
}
