/*
 * Plain data holder: four settable string properties, no logic, validation or defaults beyond
 * null.
 */
namespace WCClient.Code.Models
{
    public class SensWordsTipItem
    {
        public string visitorid { get; set; }
        public string visitorname { get; set; }
        public string sensword { get; set; }
        public string msgid { get; set; }
    }
}
