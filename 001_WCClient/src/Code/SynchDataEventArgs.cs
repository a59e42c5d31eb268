/*
 * Two plain classes that carry either a result object or an error message.
 */
namespace WCClient.Code
{
    public class SynchDataSuccessEventArgs
    {
        public object data;
    }

    public class SynchDataErrorEventArgs
    {
        public string Error;

        public SynchDataErrorEventArgs()
        {
            // The message starts empty rather than null until an error is set.
            Error = string.Empty;
        }

    }

}
