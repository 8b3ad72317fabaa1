/*
 * Carries one asynchronous web request's state between calls: the request and response, result
 * callback, method, URI, content type, payload, auth flag, timeout and a digest-retry flag. One
 * subclass adds a multipart reader and part callback, and another adds a file list and extra
 * headers for uploads.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace IonApi
{
    internal class IonApiCallbackContext
    {
        public HttpWebRequest Request { get; set; }
        public HttpWebResponse Response { get; set; }

        public IonApiResultDelegate Callback { get; set; }
        public string Method { get; set; }

        public Uri Uri { get; set; }
        public string ContentType { get; set; }
        public Object Payload { get; set; }

        public bool AuthRequired { get; set; }

        public int Timeout { get; set; }

        public bool DigestRetried { get; set; }
    }

    internal class IonApiMultipartCallbackContext : IonApiCallbackContext
    {
        public IonApiHelperMultipart MultipartReader { get; set; }

        public IonApiMultipartDelegate MultipartCallback { get; set; }
    }

    internal class IonApiCallbackUploadContext : IonApiCallbackContext
    {
        public List<String> Files { get; set; }
        public Dictionary<string, string> AdditionalHeaders { get; set; }
    }
}
