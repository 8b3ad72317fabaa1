/*
 * Wraps one response. Setting XmlPayload also parses it into an XDocument, from which
 * ResponseState and XmlDataPayload are read on demand. Alongside these it keeps a name-to-value
 * map of extra response fields, raw bytes, a file name and the content type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace IonApi
{
    public class IonApiResultArgs
    {
        private string m_XmlPayload;

        private readonly Dictionary<string, string> m_ResponseDataElement = new Dictionary<string, string>();
        
        private XDocument m_XDocument;

        public string ContentType { get; set; }

        /// <summary>
        /// An absent name gives null instead of throwing; a stored null also gives null, so the two
        /// cases look the same.
        /// </summary>
        public string GetResponseDataElement(string name)
        {
            if (m_ResponseDataElement.TryGetValue(name, out var value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Overwrites any earlier value stored under the same name.
        /// </summary>
        public void SetResponseDataElement(string name, string value)
        {
            m_ResponseDataElement[name] = value;
        }

        public IonApiResponseState ResponseState
        {
            get
            {
                // These defaults apply when there is no document or no ionrsp stat attribute, so
                // such a response reads as Fail with ErrorCode 0.
                var responseState = IonResponseState.Fail;
                var errorCode = 0;

                if (m_XDocument?.Element("ionrsp")?.Attribute("stat") != null)
                {
                    // Case-insensitive, so "ok" and "OK" both map to Ok. TryParse leaves Ok when it
                    // fails, so an unparsable or unknown stat is set back to Fail.
                    if (!Enum.TryParse(m_XDocument.Element("ionrsp")?.Attribute("stat").Value, true, out responseState)
                        || !Enum.IsDefined(typeof(IonResponseState), responseState))
                        responseState = IonResponseState.Fail;
                    // Only a failed response takes a code: for example, <ionrsp stat="fail"><err
                    // code="42"/></ionrsp> yields Fail and 42, while stat="ok" keeps 0. A
                    // non-numeric code makes Convert.ToInt32 throw.
                    if (responseState == IonResponseState.Fail)
                    {
                        if (m_XDocument.Element("ionrsp")?.Element("err")?.Attribute("code") != null)
                        {
                            errorCode = Convert.ToInt32(m_XDocument.Element("ionrsp")?.Element("err")?.Attribute("code").Value);
                        }
                    }
                }
                // A new object is built on every read, so changing one returned object has no
                // effect on this instance.
                var responseStateItem = new IonApiResponseState()
                {
                    ErrorCode = errorCode,
                    ResponseState = responseState
                };
                return responseStateItem;
            }
        }

        public string XmlPayload
        {
            get { return m_XmlPayload; }
            set
            {
                // The document is reset first so that a payload which fails to parse leaves no
                // stale document behind; invalid XML is kept as the string, but it reads as Fail
                // and gives a null XmlDataPayload.
                m_XDocument = null;
                m_XmlPayload = value;
                if (value != null)
                {
                    try
                    {
                        m_XDocument = XDocument.Parse(value);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// First child of the first child of ionrsp; null if either has none.
        /// </summary>
        public XElement XmlDataPayload => m_XDocument?.Element("ionrsp")?.Descendants()?.FirstOrDefault()?.Descendants()?.FirstOrDefault();

        public byte[] DataPayload { get; set; }

        public string Filename { get; set; }

    }

    /// <summary>
    /// Ok is 0, so the default value of this enum is Ok.
    /// </summary>
    public enum IonResponseState
    {
        Ok,
        Fail
    }

    public class IonApiResponseState
    {
        public IonResponseState ResponseState { get; set; }
        public int ErrorCode { get; set; }
    }

}
