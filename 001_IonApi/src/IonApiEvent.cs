/*
 * Holds one event: its timestamp, source and type, with its inner XML kept as a string.
 */
using System;

namespace IonApi
{
    public class IonApiEvent
    {
        public DateTime Timestamp { get; set; }
        public string Source { get; set; }
        public string Type { get; set; }
        public string InnerXml { get; set; }

    }
}
