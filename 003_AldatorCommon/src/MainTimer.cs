/*
 * Declares DMainTimerHandler, a delegate taking a sender and MainTimerArgs.
 */
using Aldator.Common;

namespace Aldator.Common
{
    public delegate void DMainTimerHandler(object sender, MainTimerArgs e);
}
