// Stand-in for the browser add-in: hands a page address to the running program over TCP remoting.
// Usage: mono SendURL.exe <page address>
using System;
using GVDownloader.Common;

namespace GVDownloader.Stubs {
    public class SendURL {
        public static void Main(String[] args) {
            Invoker Program = (Invoker)Activator.GetObject(typeof(Invoker), "tcp://localhost:3000/SendURL");
            Program.Send(args[0]);
        }
    }
}
