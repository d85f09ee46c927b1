/*
 * Names the two travel events: starting a journey and arriving.
 */
namespace Aldator.ConnectMobile4.Daily_Records.TravelHome
{
    public enum TravelEventThreadType {StartedTravelling, Arrived};
}
