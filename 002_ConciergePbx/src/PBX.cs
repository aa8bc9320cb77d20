/*
 * Subclasses the Ozeki PBXBase into a console-logging SIP PBX. OnStart binds the listen address,
 * port and transport given to the constructor before base start-up runs. Authentication checks
 * each extension against an in-memory container that holds exactly one user. Register and
 * unregister requests are only logged and passed to the base class. Each call request first raises
 * Calling with the dialed number and is then handed to the base class.
 */
using Ozeki.Network;
using Ozeki.VoIP;
using System;
using System.Linq;

namespace ConciergePbx
{
    internal class PBX : PBXBase
    {
        private TransportType TransportType { get; set; }
        private int Port { get; set; }

        private string localAddress;

        private UserInfoContainer userInfoContainer;

        public PBX(string localAddress, int port, TransportType type, int minPortRange, int maxPortRange) : 
            base(minPortRange, maxPortRange, null)
        {
            Console.WriteLine("PBX initialising...");
            this.localAddress = localAddress;

            this.TransportType = type;
            this.Port = port;

            Console.WriteLine("Local address: " + localAddress);

            userInfoContainer = new UserInfoContainer();
            // Only the extension named Concierge is configured, so any other extension fails
            // authentication.
            userInfoContainer.AddUserInfo(new UserInfo("Concierge", "YOUR_PASSWORD_HERE"));
        }

        protected override void OnStart()
        {
            Console.WriteLine("PBX starting...");
            // The listen port must be set here, before base.OnStart, so the base starts with this
            // address and transport.
            SetListenPort(localAddress, Port, TransportType);
            Console.WriteLine(String.Format("Listened port: {0}({1})", Port, TransportType));
            Console.WriteLine("PBX started.");
            base.OnStart();
        }

        protected override AuthenticationResult OnAuthenticationRequest(ISIPExtension extension, RequestAuthenticationInfo authInfo)
        {
            Console.WriteLine("Authentication request received from: " + extension.ExtensionID);
            // When the extension is unknown, this freshly created result is returned unchanged.
            AuthenticationResult result = new AuthenticationResult();

            UserInfo userInfo = null;
            // Lookup is by ExtensionID with the dictionary's default comparer, so "concierge"
            // would not match "Concierge".
            if (userInfoContainer.TryGetUserInfo(extension.ExtensionID, out userInfo))
            {
                // CheckPassword checks the stored credentials against the authentication data the
                // client sent.
                result = extension.CheckPassword(userInfo.Extension, userInfo.Password, authInfo);
            }
            else
            {
                Console.WriteLine("Cannot find extension. UserName: " + extension.ExtensionID);
            }

            if (result.AuthenticationAccepted)
            {
                Console.WriteLine("Authentication accepted. UserName: " + extension.ExtensionID);
            }
            else
            {
                Console.WriteLine("Authentication failed. UserName: " + extension.ExtensionID);
            }

            return result;
        }

        protected override RegisterResult OnRegisterReceived(ISIPExtension extension, SIPAddress @from, int expires)
        {
            Console.WriteLine("Register received from: " + extension.ExtensionID);

            return base.OnRegisterReceived(extension, from, expires);
        }

        protected override void OnUnregisterReceived(ISIPExtension extension)
        {
            Console.WriteLine("Unregister received from: " + extension.ExtensionID);

            base.OnUnregisterReceived(extension);
        }

        protected override void OnCallRequestReceived(ISessionCall call)
        {
            // The event handlers run synchronously before the call reaches base handling, so a
            // handler that throws stops the call from being passed on.
            OnCalling(call.DialInfo.Dialed);

            Console.WriteLine("Call request received. Caller: " + call.DialInfo.CallerID + " callee: " + call.DialInfo.Dialed);

            base.OnCallRequestReceived(call);
        }

        public event EventHandler<string> Calling;
        protected virtual void OnCalling(string e)
        {
            Calling?.Invoke(this, e);
        }
    }
}
