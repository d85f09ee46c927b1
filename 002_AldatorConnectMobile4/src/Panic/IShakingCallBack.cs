/*
 * Callback that hands the shaking readings back as a list of doubles.
 */
using System.Collections.Generic;

namespace Aldator.ConnectMobile4.Panic
{
    public interface IShakingCallBack
    {
        void ShakingReturned(List<double> readings);
    }
}
