/*
 * Carries a send operation's numeric code, message and error log text.
 */
namespace SafePrinter.Client.Services
{
    public class SendDataResult
    {
        public int Code { get; set; }
 
        public string Msg { get; set; }

        public string ErrorLog { get; set; }

    }
}
