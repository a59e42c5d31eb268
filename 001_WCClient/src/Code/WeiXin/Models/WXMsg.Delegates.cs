/*
 * Delegate signatures for callbacks on a self update, a received message, a sent message, and a
 * send result with an integer status.
 */
using System;

namespace WCClient.Code.WeiXin.Models
{ 
    public delegate void SelfUpdateEventHandler(Object obj);
    public delegate void MsgRecvedEventHandler(WXMsg msg);
    public delegate void MsgSentEventHandler(WXMsg msg);
    public delegate void MsgSentResultEventHandler(WXMsg msg,int status);
}
