using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// Thin wrappers over Xamarin.Essentials; every failure is swallowed, so callers get no sign
    /// that nothing opened.
    /// </summary>
    public class Essentials
    {

        public async Task SendSms(string recipient)
        {
            try
            {
                var recipients = new[] { recipient };
                // The SMS body is empty; only the recipient is prefilled.
                var message = new SmsMessage("", recipients);
                await Xamarin.Essentials.Sms.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Sms is not supported on this device.
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }

        /// <summary>
        /// Marked async but awaits nothing, so it runs synchronously and returns a completed task.
        /// </summary>
        public async Task PlacePhoneCall(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }


        public async Task SendEmail(string subject, string body, string recipient)
        {
            try
            {
                // Only one recipient, and it is added even when null or empty.
                var recipients = new List<string>() { recipient };
                var message = new EmailMessage()
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device.
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }
    }
}
