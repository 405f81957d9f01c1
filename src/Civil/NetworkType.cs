/**
 * NetworkType: the kind of network the device reaches the asset server through.
**/
using UnityEngine;

namespace Civil
{
    /// <summary>
    /// Maps Unity's Application.internetReachability to NetType: local-area reachability counts as
    /// WIFI, carrier data as Mobile, and NotReachable or any other value as None.
    /// </summary>
    public enum NetType
    {
        None = 0,
        Mobile,
        WIFI,
    }

    public static class NetworkType
    {
        public static NetType CheckNetworkType()
        {
            switch (Application.internetReachability)
            {
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    return NetType.WIFI;
                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    return NetType.Mobile;
                default:
                    return NetType.None;
            }
        }
    }
}
