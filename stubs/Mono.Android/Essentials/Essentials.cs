// Stand-in for the Android side of Xamarin.Essentials (the NuGet package's reference assembly
// throws off-device): texts, calls and e-mails open the phone's other apps, as intents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Does nothing here; Xamarin.Essentials keeps the activity for its later calls.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, IEnumerable<string> recipients)
        {
            Body = body;
            Recipients = recipients == null ? new List<string>() : recipients.ToList();
        }

        public string Body { get; set; }

        public List<string> Recipients { get; set; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("smsto:" + string.Join(";", message.Recipients)));
            intent.PutExtra("sms_body", message.Body ?? "");
            Android.Host.Phone.Application.StartActivity(intent);
            return Task.FromResult(0);
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException("number");
            }
            Android.Host.Phone.Application.StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + number)));
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:" + string.Join(",", message.To ?? new List<string>())));
            intent.PutExtra("android.intent.extra.SUBJECT", message.Subject ?? "");
            intent.PutExtra("android.intent.extra.TEXT", message.Body ?? "");
            Android.Host.Phone.Application.StartActivity(intent);
            return Task.FromResult(0);
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }
}
