/*
 * Asks the cache manager in the separate Android app assembly to reload its whole cache, reaching
 * it by reflection. It finds the assembly by name, then the type by simple name, then invokes its
 * public static ReloadEntireCache with the current context. A static flag makes a call that
 * arrives while a reload is running return at once.
 */
using System;
using System.Reflection;

namespace Aldator.Common.DataStorage
{
    public static class ResetCacheManager
    {
        private static bool m_resetInProgress;

        public static void ReloadCache()
        {

            //do not go through operation twice, else system get confused between calling thread and main thread
            if (m_resetInProgress)
                return;

            try
            {
                // Set before the reflective call and cleared in finally, so an exception from the
                // invoked method still releases the guard and then propagates to the caller.
                m_resetInProgress = true;
                Assembly cmforAndroid = GetCMForAndroidAssembly();

                if (cmforAndroid != null)
                {
                    Type dcmType = GetDataCacheManagerType(cmforAndroid);

                    if (dcmType != null)
                    {
                        //reflection is needed to avoid cyclic assembly dependency
                        MethodInfo reset_method = dcmType.GetMethod("ReloadEntireCache");

                        if (reset_method != null)
                        {
                            // A null target means a static method, and the single argument must
                            // match the method's one parameter.
                            reset_method.Invoke(null, new object[] { AppStorage.GetAppStorageInstance().ContextManager.CurrentContext });
                        }

                    }
                }

            }
            finally
            {
                m_resetInProgress = false;
            }
        }

        public static Assembly GetCMForAndroidAssembly()
        {
            return ReflectionRoutines.GetAssembly("ConnectMobileForAndroid");
        }

        public static Type GetDataCacheManagerType(Assembly cmForAndroid)
        {
            return ReflectionRoutines.GetType("DataCacheManager", cmForAndroid);
        }
    }
}
