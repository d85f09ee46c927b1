/*
 * Small enums for the screen size class, the logo source, and reasons for sending the Android log.
 */
using Aldator.Connect.JobLibrary;


using Android.App;
using Android.Content;
using Android.OS;

namespace Aldator.ConnectMobile4.Support
{
    public enum ScreenType { Phone, Tablet, LargeTablet };
    public enum LogoType { Resource, File };
    public enum AndroidLogReason { UserChoseToSendLog, Crash, DidNotLogOutProperly};
}
