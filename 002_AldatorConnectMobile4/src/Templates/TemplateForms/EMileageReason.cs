/*
 * Why mileage is recorded: starting travel or arriving.
 */
namespace Aldator.ConnectMobile4.Templates.TemplateForms
{
    public enum EMileageReason { StartTravel, Arrive };
}
