using System;
using System.Windows.Forms;

namespace GVDownloader.UI.Messaging {
    public enum MessageType { INFO, ERROR }

    // The status log: rows Action | Sender | Message, newest in view.
    public class MessageServer {
        private ListView List;

        public MessageServer(ListView List) {
            this.List = List;
        }

        public void AddMessage(MessageType Type, String Message) {
            AddMessage(Type, "", Message);
        }

        // A row from another thread is added on the list's own thread.
        public void AddMessage(MessageType Type, String Sender, String Message) {
            if(this.List.InvokeRequired) {
                this.List.Invoke(new AddRow(AddMessage), new Object[] { Type, Sender, Message });
                return;
            }
            ListViewItem Item = new ListViewItem(Type.ToString());
            Item.SubItems.Add(Sender);
            Item.SubItems.Add(Message);
            this.List.Items.Add(Item);
            Item.EnsureVisible();
        }

        private delegate void AddRow(MessageType Type, String Sender, String Message);
    }
}
