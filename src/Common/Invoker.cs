using System;

namespace GVDownloader.Common {
    // Published over TCP remoting: the browser add-in calls Send with a page address.
    public class Invoker : MarshalByRefObject {
        public delegate void SendURL(String URL);
        public event SendURL ReceiveURL;

        public void Send(String URL) {
            if(ReceiveURL != null) {
                ReceiveURL(URL);
            }
        }

        // No lease: reachable for the program's whole life.
        public override Object InitializeLifetimeService() {
            return null;
        }
    }
}
