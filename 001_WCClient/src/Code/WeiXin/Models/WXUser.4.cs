/*
 * Builds a short preview of this user's latest message and keeps a message queue whose add, count
 * and remove steps all lock lockObject, so threads sharing one user never interleave inside them.
 */
using System;
using System.Linq;

namespace WCClient.Code.WeiXin.Models
{
    public partial class WXUser
    {
        // Get last message
        public String GetLastMsg()
        {
            WXMsg msg = null;
            string lastMsg;

            msg = GetLastMsgFromAll();
            if (msg != null)
                lastMsg = msg.GetDisplayContent(60, this.UserName);
            else
            {
                // No message yields an empty preview rather than null.
                lastMsg = string.Empty;
            }

            return lastMsg;
        }

        // Enqueue message
        private void EnqueueUnique(WXMsg msg)
        {
            lock (lockObject)
            {
                // Check and enqueue share one lock, so no other thread can add the same message
                // between them.
                if (!messageQueue.Contains(msg))
                {
                    messageQueue.Enqueue(msg);
                }
            }
        }

        // Get count of items in queue
        private int GetQueueCount()
        {
            lock (lockObject)
            {
                return this.messageQueue.Count;
            }
        }

        // Dequeue next message
        private WXMsg DequeueMsg()
        {
            lock (lockObject)
            {
                // An empty queue returns null instead of letting Dequeue throw.
                if (this.messageQueue.Count <= 0)
                {
                    return null;
                }
                return this.messageQueue.Dequeue();
            }
        }
    }
}
