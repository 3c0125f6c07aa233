using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace iTuner
{
    using System;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    /// <summary>
    /// Event args for when the network status changes (from up to down or down to up).
    /// </summary>
    public class NetworkStatusChangedArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction and exposed read-only, so one handler cannot change what later
        /// handlers see.
        /// </summary>
        private bool isAvailable;

        public NetworkStatusChangedArgs(bool isAvailable)
        {
            this.isAvailable = isAvailable;
        }

        public bool IsAvailable
        {
            get
            {
                return this.isAvailable;
            }
        }
    }
}
