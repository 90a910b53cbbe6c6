/*
 * Holds a job submission result: a success flag, a numeric code and a message.
 */
using System;
using System.Xml.Serialization;

namespace SafePrinter.Client.Services
{
    public class SendJobResult
    {
        public Boolean Status { get; set; }
        public int Code { get; set; }
        public String Msg { get; set; }
    }
}
