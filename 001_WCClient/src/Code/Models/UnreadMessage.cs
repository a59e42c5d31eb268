using System;

namespace WCClient.Code.Models
{
    public class UnreadMessage
    {
    }
}
