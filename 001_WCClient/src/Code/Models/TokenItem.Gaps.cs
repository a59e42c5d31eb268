using System;

namespace WCClient.Code.Models
{
    public partial class TokenItem
    {
        /// <summary>The name other callers (and the token reply) give the token.</summary>
        public String access_token { get { return token; } set { token = value; } }
    }
}
