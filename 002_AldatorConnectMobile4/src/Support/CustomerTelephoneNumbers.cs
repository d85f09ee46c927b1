namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// The customer's phone numbers offered in a job's menu.
    /// </summary>
    public class CustomerTelephoneNumbers
    {
        public string Home { get; set; }
        public string Mobile { get; set; }
        public string Work { get; set; }

        public bool IsThereAValidNumber()
        {
            return !string.IsNullOrEmpty(Home) || !string.IsNullOrEmpty(Mobile) || !string.IsNullOrEmpty(Work);
        }
    }
}
