/*
 * Wraps the PBX in a simple start/stop controller. Start builds a new PBX on the given address, or
 * on the detected local IP when none is given, with the port range 20000 to 20500, subscribes to
 * its Calling event and starts it. Each dialed number the PBX reports is raised again through
 * CallMade.
 */
using Ozeki.Network;
using Ozeki.VoIP;
using System;

namespace ConciergePbx
{
    public class ConciergePbx
    {
        internal PBX conciergePBX;

        private bool _isRunning = false;
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }

            private set
            {
                _isRunning = value;
            }
        }

        public void Start(string localAddr = "", int port = 5360,  TransportType  transportType = TransportType.UDP)
        {
            // Calling Start while running first stops and detaches the old PBX, so only one
            // instance listens at a time.
            if(_isRunning)
            {
                Stop();
            }

            
            if(String.IsNullOrWhiteSpace(localAddr))
            {
                conciergePBX = new PBX(NetworkAddressHelper.GetLocalIP().ToString(), port, transportType, 20000, 20500);
            }
            else
            {
                conciergePBX = new PBX(localAddr, port, transportType, 20000, 20500);
            }
            conciergePBX.Calling += ConciergePBX_Calling;

            conciergePBX.Start();

            _isRunning = true;
        }

        private void ConciergePBX_Calling(object sender, string e)
        {
            OnCallMade(e);
        }

        public void Stop()
        {
            if(_isRunning)
            {
                // Detaching before Stop means a stopped instance can no longer raise CallMade
                // through this object.
                conciergePBX.Calling -= ConciergePBX_Calling;
                conciergePBX.Stop();
                _isRunning = false;
            }
        }

        /// <summary>
        /// The string argument is the dialed number from the incoming call request.
        /// </summary>
        public event EventHandler<string> CallMade;
        protected virtual void OnCallMade(string e)
        {
            CallMade?.Invoke(this, e);
        }
    }
}
