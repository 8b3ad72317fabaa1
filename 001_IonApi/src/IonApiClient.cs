/*
 * Drives a device's HTTP service interface, where every command becomes a URL of the form
 * /services/MODULE?action|sel=COMMAND&args&unused=ticks. Requests go out through one of four
 * paths: the blocking SendIonApiCommand, SendIonApiCommandAsync, the multipart event-stream
 * reader, or the file upload path. All four build their requests with CreateIonApiRequest, which
 * adds credentials and, once a Digest challenge has been cached for the device's authority, a
 * precomputed Authorization header. A 401 that carries a usable Digest challenge is cached and
 * triggers at most one retry per call. Configuration attributes read by ParamList live in a locked
 * dictionary keyed by dotted names and are edited through the indexer; SetParams writes back only
 * those marked Changed that came from the server. Async results arrive on the completion thread
 * and go to per-command handlers, which raise the matching public events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Linq;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;

namespace IonApi
{
  /// <summary>
  /// A single instance holds the connection settings, the attribute cache and the Digest challenge
  /// cache, so every command sent through it shares credentials and cached challenges.
  /// </summary>
  public class IonApiClient : IIonApiConfiguration, INotifyPropertyChanged, INotifyCollectionChanged
  {
    #region Event handling

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Called from the indexer setter while m_LockObject is held, so PropertyChanged handlers run
    /// inside that lock and on the thread that assigned the value.
    /// </summary>
    void OnPropertyChanged(string info)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged;
    void OnCollectionChanged(NotifyCollectionChangedAction action)
    {
      if (CollectionChanged != null)
        CollectionChanged(this, new NotifyCollectionChangedEventArgs(action));
    }

    /// <summary>
    /// OnRequestSent fires from WriteIonApiRequestPayload once a body has been written;
    /// OnResponseReceived fires after a response body is read, and twice for text/xml replies (once
    /// inside the XML branch and once with the summary text).
    /// </summary>
    public event RequestSentHandler OnRequestSent;
    public event ResponseReceivedHandler OnResponseReceived;

    #endregion

    #region Constructor and fields
    private const IonApiProtocol DEFAULT_PROTOCOL = IonApiProtocol.HTTP;
    private const ushort DEFAULT_DEVICEPORT = 80;
    private const string DEFAULT_USERNAME = "admin";
    private const string DEFAULT_PASSWORD = "admin";
    private const string DEFAULT_PASSKEY = null;
    /// <summary>
    /// Milliseconds. The parameterless constructor copies this into Timeout, and
    /// CreateIonApiRequest falls back to Timeout whenever a call passes 0.
    /// </summary>
    private const Int32 DEFAULT_TIMEOUT = 12000; //ms
    /// <summary>
    /// Boundary token used in two places: the multipart/form-data Content-Type header and every
    /// part delimiter written into an upload body. The two uses must stay identical or the device
    /// cannot split the body.
    /// </summary>
    private const string FILEBOUNDARY = "fileboundary";
    /// <summary>
    /// Sentinel per-call timeout: CreateIonApiRequest replaces 0 with this.Timeout, so passing 0
    /// (the default of most public methods) means use the client-wide setting.
    /// </summary>
    private const Int32 IONAPI_USEDEFAULTTIMEOUT = 0;

    /// <summary>
    /// Created lazily by Events and dropped by CancelEvents. While it is set, later Events calls
    /// reuse the same reader together with its existing OnEventPart subscription.
    /// </summary>
    private IonApiHelperMultipart m_EventMultipartReader;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly System.Net.IPAddress DEFAULT_DEVICEADDRESS = System.Net.IPAddress.Parse("127.0.0.1");

    /// <summary>
    /// Guards m_IonAttributes. Every read and write of that dictionary takes this lock, including
    /// the whole of SerializeParamList.
    /// </summary>
    private readonly object m_LockObject = new object();
    /// <summary>
    /// Attribute cache keyed by dotted name, such as component.attribute or
    /// component.subcomponent.attribute. It is filled by ParseParamListResult and
    /// RegisterAttribute.
    /// </summary>
    private readonly Dictionary<String, IonApiAttribute> m_IonAttributes = new Dictionary<String, IonApiAttribute>();
    /// <summary>
    /// Guards m_DigestChallenges and the NonceCount increment inside each cached challenge.
    /// </summary>
    private readonly object m_DigestLockObject = new object();
    /// <summary>
    /// Holds the last Digest challenge seen for each device authority (see GetDigestCacheKey).
    /// Later requests reuse it so they carry an Authorization header from the start.
    /// </summary>
    private readonly Dictionary<string, IonApiDigestChallenge> m_DigestChallenges = new Dictionary<string, IonApiDigestChallenge>();

    /// <summary>
    /// Constructor for the IonApiClient class, setting default values for all attributes.
    /// </summary>
    public IonApiClient()
    {
      this.Protocol = DEFAULT_PROTOCOL;
      this.DeviceAddress = DEFAULT_DEVICEADDRESS;
      this.DevicePort = DEFAULT_DEVICEPORT;
      this.Username = DEFAULT_USERNAME;
      this.Password = DEFAULT_PASSWORD;
      // With no passphrase, GetAuthenticationPassword sends the password alone.
      this.Passphrase = DEFAULT_PASSKEY;
      this.Timeout = DEFAULT_TIMEOUT;
    }

    /// <summary>
    /// Stores the values exactly as given, without checks; IsClientReady is the place that tests
    /// whether they are usable.
    /// </summary>
    public IonApiClient(IonApiProtocol protocol, System.Net.IPAddress deviceAddress, ushort devicePort, string username, string password, string passphrase, int timeout)
    {
      this.Protocol = protocol;
      this.DeviceAddress = deviceAddress;
      this.DevicePort = devicePort;
      this.Username = username;
      this.Password = password;
      this.Passphrase = passphrase;
      this.Timeout = timeout;
    }
    #region IIonApiConfiguration Members
    public IonApiProtocol Protocol { get; set; }
    public System.Net.IPAddress DeviceAddress { get; set; }
    public ushort DevicePort { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string Passphrase { get; set; }
    public int Timeout { get; set; }

    /// <summary>
    /// Ready only when all of these hold: the address is neither IPAddress.Any nor IPAddress.None,
    /// the port is nonzero, and both user name and password contain non-blank text. The passphrase
    /// is optional and is not checked.
    /// </summary>
    public bool IsClientReady
    {
      get
      {
        // if the variables that we need are not set at all, the client is not ready
        if (System.Net.IPAddress.Any.Equals(this.DeviceAddress) || System.Net.IPAddress.None.Equals(this.DeviceAddress)
            || this.DevicePort == 0 || string.IsNullOrWhiteSpace(this.Username) || string.IsNullOrWhiteSpace(this.Password))
        {
          return false;
        }
        else
        {
          return true;
        }
      }
    }
    #endregion

    /// <summary>
    /// Reading an unknown name returns null, and writing an unknown name is silently ignored, so an
    /// attribute must first come from ParamList or RegisterAttribute. A write marks the attribute
    /// Changed, which is what makes SerializeParamList send it, and raises PropertyChanged with the
    /// full dotted name.
    /// </summary>
    public string this[string name]
    {
      get
      {
        lock (this.m_LockObject)
        {
          if (this.m_IonAttributes.ContainsKey(name))
            return this.m_IonAttributes[name].Value;
          else
            return null;
        }
      }
      set
      {
        lock (this.m_LockObject)
        {
          if (this.m_IonAttributes.ContainsKey(name))
          {
            this.m_IonAttributes[name].Value = value;
            this.m_IonAttributes[name].Changed = true;
            this.OnPropertyChanged(name);
          }
        }
      }
    }
    /// <summary>
    /// Collects each distinct ComponentName in the cache, then keeps those the predicate accepts.
    /// For example, components net, net.wifi and video with the predicate n =&gt; !n.Contains('.')
    /// give net and video. The predicate runs inside the lock, so it must not touch this client's
    /// attributes.
    /// </summary>
    public List<string> GetComponentNames(Func<string, bool> componentNamePredicate)
    {
      lock (this.m_LockObject)
      {
        return m_IonAttributes.Select((kvp) => kvp.Value.ComponentName).Distinct().Where((componentName) => componentNamePredicate(componentName)).ToList();
      }
    }
    /// <summary>
    /// Returns null when the name is unknown or the attribute has no possible-values list.
    /// </summary>
    public List<string> AttributePossibleValues(string name)
    {
      lock (this.m_LockObject)
      {
        if (this.m_IonAttributes.ContainsKey(name) && this.m_IonAttributes[name].PossibleVals != null)
        {
          string sep = ",";
          // Every character of the separator acts as a split character: separator "; " splits "a;
          // b" into a, an empty string and b. Without a separator, a comma is used.
          if (!string.IsNullOrEmpty(this.m_IonAttributes[name].PossibleValSeparator))
            sep = this.m_IonAttributes[name].PossibleValSeparator;
          return new List<string>(this.m_IonAttributes[name].PossibleVals.Split(sep.ToCharArray()));
        }
        return null;
      }
    }
    /// <summary>
    /// Adds an entry or replaces one with the same name. Because FromServer stays false,
    /// SerializeParamList never sends this attribute even after the indexer changes it, so it stays
    /// local only.
    /// </summary>
    public void RegisterAttribute(string name, string componentName, string value)
    {
      IonApiAttribute attribute = new IonApiAttribute()
      {
        Name = name,
        ComponentName = componentName,
        Value = value,
        PossibleVals = null,
        PossibleValSeparator = null,
        MeasuringUnit = null,
        Changed = false,
        FromServer = false
      };

      lock (this.m_LockObject)
        m_IonAttributes[attribute.Name] = attribute;
    }
    #endregion

    #region Helper methods

    /// <summary>
    /// Overload for commands that take no extra query arguments.
    /// </summary>
    private Uri BuildIonApiRequestUri(string ionServiceModule, IonApiRequestType requestType, string command)
    {
      return this.BuildIonApiRequestUri(ionServiceModule, requestType, command, null);
    }

    /// <summary>
    /// Builds the request Uri for executing ion commands with the format of "/services/MODULE?action=command&unused=ticks".
    /// </summary>
    /// <param name="ionServiceModule">Name of the IONAPI module to execute the command</param>
    /// <param name="requestType"></param>
    /// <param name="command">The IONAPI command to be executed</param>
    /// <param name="args"></param>
    /// <returns></returns>
    private Uri BuildIonApiRequestUri(string ionServiceModule, IonApiRequestType requestType, string command, string args)
    {
      // Arguments are appended directly after the command value, so they need a leading ampersand;
      // one is added when missing, e.g. ispublic=True becomes &ispublic=True. Blank arguments add
      // nothing.
      if (string.IsNullOrWhiteSpace(args))
        args = string.Empty;
      else
      {
        if (!args.StartsWith("&")) args = "&" + args;
      }

      // Any protocol other than HTTPS maps to http.
      var protocolStringValue = (this.Protocol == IonApiProtocol.HTTPS) ? "https" : "http";
      var requestTypeString = (requestType == IonApiRequestType.Action) ? "action" : "sel";
      return new Uri(string.Format("{0}://{1}:{2}/services/{3}?{4}={5}{6}&unused={7}",
                                   protocolStringValue, this.DeviceAddress.ToString(), this.DevicePort, ionServiceModule, requestTypeString, command, args, DateTime.Now.Ticks.ToString()));
    }

    /// <summary>
    /// Blocking send used by most public commands. Transport and HTTP failures come back as a
    /// status rather than an exception; only a null URI, or missing credentials for an
    /// authenticated call, throws. resultArgs stays null when no response was read.
    /// </summary>
    private IonApiCallStatus SendIonApiCommand(IonApiHttpMethod method, Uri uri, string contentType, object payload, bool authRequired, int timeout, out IonApiResultArgs resultArgs)
    {
      IonApiCallStatus result = IonApiCallStatus.Invalid;

      string httpMethod = method == IonApiHttpMethod.Get ? "GET" : "POST";
      if (uri == null || string.IsNullOrEmpty(uri.ToString()))
        throw new ArgumentException("Uri cannot be empty or null.");
      if (authRequired)
      {
        if (string.IsNullOrEmpty(this.Username) || string.IsNullOrEmpty(this.Password))
          throw new ArgumentException("Authenticated request requires credentials to be set.");
      }

      // ServicePointManager is static, so this setting applies process-wide to service points
      // created afterwards, not only to this client.
      System.Net.ServicePointManager.UseNagleAlgorithm = false;
      resultArgs = null;
      // At most two passes. The second runs only when the first got a 401 whose Digest challenge
      // was cached; on that pass CreateIonApiRequest attaches the computed Authorization header.
      for ( int attempt = 0; attempt < 2; attempt++ )
      {
      // A fresh request is built on each pass, because an HttpWebRequest cannot be sent a second
      // time.
      var httpRequest = CreateIonApiRequest(uri, httpMethod, contentType, authRequired, timeout);

      try
      {
        // The body is written before GetResponse is called; a null payload writes nothing.
        WriteIonApiRequestPayload(httpRequest, uri, contentType, payload);

        using ( var httpResponse = (HttpWebResponse)httpRequest.GetResponse() )
        {
          resultArgs = new IonApiResultArgs();
          // A non-200 status that GetResponse returns without throwing, such as 204, is reported
          // as Error. HTTP error codes arrive through the WebException handler below instead.
          if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
          {
            result = IonApiCallStatus.Completed;
          }
          else
            result = IonApiCallStatus.Error;

          using (Stream responseStream = httpResponse.GetResponseStream())
          {
            resultArgs.ContentType = httpResponse.ContentType;
            // The text/xml test is a substring match, so a charset parameter is allowed. This path
            // does not inspect the ionrsp stat attribute, so Completed reflects only the HTTP
            // status.
            if (resultArgs.ContentType.Contains("text/xml"))
            {
              using (StreamReader reader = new StreamReader(responseStream))
              {
                resultArgs.XmlPayload = reader.ReadToEnd();

                this.OnResponseReceived?.Invoke(uri.ToString(), httpResponse.ToString());
              }
            }
            else
            {
              using (BinaryReader reader = new BinaryReader(responseStream))
              {
                // ContentLength is -1 when the server sends no length, e.g. with chunked transfer;
                // the stream is then read to its end. Otherwise exactly ContentLength bytes are
                // read.
                byte[] resultPayloadBytes = httpResponse.ContentLength >= 0 ? reader.ReadBytes((int)httpResponse.ContentLength) : ReadToEnd(responseStream);
                resultArgs.DataPayload = resultPayloadBytes;
              }
            }

            if (httpResponse.Headers.AllKeys.Contains("Content-Disposition"))
            {
              var disp = httpResponse.Headers["Content-Disposition"];
              // The filename is whatever follows the literal prefix attachment; filename=,
              // including any quotes. A header in any other form is kept whole.
              resultArgs.Filename = disp.Replace("attachment; filename=", "");
            }

            // Builds the human-readable summary passed to OnResponseReceived, covering status,
            // encoding, type, size and, when present, the filename.
            var responseMessage = string.Format("Status Code: {0} \n\r", httpResponse.StatusCode);
            responseMessage += "Content Encoding: " + httpResponse.ContentEncoding + " \n\r";
            responseMessage += "Content Type: " + httpResponse.ContentType + "\n\r";
            responseMessage += string.Format("Size: {0} \n\r", httpResponse.ContentLength);
            if (!string.IsNullOrEmpty(resultArgs.Filename))
              responseMessage += "Filename: " + resultArgs.Filename + "\n\r";
            
            this.OnResponseReceived?.Invoke(httpResponse.ResponseUri.ToString(), responseMessage);
          }
        }
        // Reached after the response has been disposed, with Completed or Error decided by the
        // status code above.
        return result;        
      }
      catch (System.TimeoutException)
      {
        return IonApiCallStatus.Timeout;
      }
      catch (EndpointNotFoundException)
      {
        return IonApiCallStatus.NotReachable;
      }
      catch (WebException webEx)
      {
        // On the first pass, a 401 with a parsable Digest challenge disposes the response and
        // loops for a retry. On the second pass, or when no usable challenge is present, the
        // caller gets Unauthorized.
        HttpWebResponse httpResponse = webEx.Response as HttpWebResponse;
        if ( httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Unauthorized)
        {
          if ( authRequired && attempt == 0 && TryCacheDigestChallenge(uri, httpResponse) )
          {
            httpResponse.Dispose();
            continue;
          }

          httpResponse.Dispose();
          return IonApiCallStatus.Unauthorized;
        }

        httpResponse?.Dispose();
        // Failures without an HTTP 401 are mapped by transport status: ConnectFailure and
        // ConnectionClosed both mean NotReachable. HTTP error codes such as 404 or 500 carry
        // ProtocolError and therefore fall to Unknown.
        switch (webEx.Status)
        {
          case WebExceptionStatus.ConnectFailure:
            return IonApiCallStatus.NotReachable;
          case WebExceptionStatus.RequestCanceled:
            return IonApiCallStatus.Cancelled;
          case WebExceptionStatus.Timeout:
            return IonApiCallStatus.Timeout;
          case WebExceptionStatus.ConnectionClosed:
            return IonApiCallStatus.NotReachable;
          default:
            return IonApiCallStatus.Unknown;
        }
      }
      catch (Exception)
      {
        // Any other exception becomes Unknown, including a failure while reading or decoding the
        // response stream.
        return IonApiCallStatus.Unknown;
      }
      }

      return result;
    }

    /// <summary>
    /// Sends the request to specific endpoint then invokes the callback method based on the _result status.
    /// </summary>
    /// <param name="method">Defines the the http method of the command. Values: Get, Post.</param>
    /// <param name="uri">Defines the IONAPI command to send to server. command.uri always should contain only GET type commands.</param>
    /// <param name="contentType">Defines the HTTP Content-Type.</param>
    /// <param name="payload">Defines the POST type payload string to sent with POST command , Can be null.</param>
    /// <param name="authRequired">Defines whetier this command requires authentication with registered credentials.</param>
    /// <param name="timeout">Defines the timeout to break the operation.</param>
    /// <param name="callback">The response that returned with the command process will be passed to the callback method.</param>
    private void SendIonApiCommandAsync(IonApiHttpMethod method, Uri uri, string contentType, object payload, 
                                        bool authRequired, int timeout, IonApiResultDelegate callback)
    {
      if (uri == null || string.IsNullOrEmpty(uri.ToString()))
        throw new ArgumentException("Uri cannot be empty or null.");
      if (authRequired)
      {
        if (string.IsNullOrEmpty(this.Username) || string.IsNullOrEmpty(this.Password))
          throw new ArgumentException("Authenticated request requires credentials to be set.");
      }

      // Static, process-wide setting, as in the blocking path.
      System.Net.ServicePointManager.UseNagleAlgorithm = false;

      // Pack context for the async call
      IonApiCallbackContext context = new IonApiCallbackContext()
      {
        Response = null,
        Callback = callback,
        Method = method == IonApiHttpMethod.Get ? "GET" : "POST",
        Uri = uri,
        ContentType = contentType,
        Payload = payload,
        AuthRequired = authRequired,
        Timeout = timeout,
        DigestRetried = false
      };
      // Request creation and body writing run synchronously on the caller's thread, so their
      // exceptions reach the caller; only the wait for the response is asynchronous. The context
      // keeps everything needed to rebuild the request for a Digest retry.
      context.Request = CreateIonApiRequest(uri, context.Method, contentType, authRequired, timeout);
      WriteIonApiRequestPayload(context.Request, uri, contentType, payload);
      // fire async request
      context.Request.BeginGetResponse(new AsyncCallback(OnSendIonApiCommandCompleted), context);
    }

    /// <summary>
    /// Acts as the End method for BeginGetResponse() async calling of SendIonAPICommandAsync.
    /// </summary>
    /// <param name="asyncResult">The IAsyncResult that was returned from BeginGetResponse().</param>
    private void OnSendIonApiCommandCompleted(IAsyncResult asyncResult)
    {
      // Runs on a completion thread from the pool. The command's callback, and through it any
      // public AsyncComplete event, is raised from this thread.
      IonApiCallbackContext context = asyncResult.AsyncState as IonApiCallbackContext;
      IonApiCallStatus status;
      IonApiResultArgs resultArgs = null;

      try
      {
        context.Response = (HttpWebResponse)context.Request.EndGetResponse(asyncResult);
        // A non-200 status that EndGetResponse returns without throwing becomes Error with null
        // resultArgs.
        if (context.Response.StatusCode == HttpStatusCode.OK)
        {
          status = IonApiCallStatus.Completed;
          resultArgs = new IonApiResultArgs();

          using (Stream responseStream = context.Response.GetResponseStream())
          {
            resultArgs.ContentType = context.Response.ContentType;
            if (resultArgs.ContentType.Contains("text/xml"))
            {
              using (StreamReader reader = new StreamReader(responseStream))
              {
                resultArgs.XmlPayload = reader.ReadToEnd();

                // ion api operations' response states are defined in ionrsp element's stat attribute
                var responseState = XDocument.Parse(resultArgs.XmlPayload).Element("ionrsp")?.Attribute("stat")?.Value;
                // A stat attribute that is present and not ok (compared case-insensitively) turns
                // Completed into Error. A missing ionrsp element or stat attribute leaves
                // Completed. Malformed XML throws, and the general catch below turns that into
                // Error.
                if (!string.IsNullOrEmpty(responseState) && string.Compare(responseState, "ok", true) != 0)
                  status = IonApiCallStatus.Error;

                this.OnResponseReceived?.Invoke(context.Response.ResponseUri.ToString(), context.ToString());
              }
            }
            else
            {
              using (BinaryReader reader = new BinaryReader(responseStream))
              {
                // Same length rule as the blocking path: -1 means the stream is read to its end.
                byte[] resultPayloadBytes = context.Response.ContentLength >= 0 ? reader.ReadBytes((int)context.Response.ContentLength) : ReadToEnd(responseStream);
                resultArgs.DataPayload = resultPayloadBytes;
              }
            }

            if (context.Response.Headers.AllKeys.Contains("Content-Disposition"))
            {
              var disp = context.Response.Headers["Content-Disposition"];
              // The filename is whatever follows the literal prefix, quotes included.
              resultArgs.Filename = disp.Replace("attachment; filename=", "");
            }

            var responseMessage = string.Format("Status Code: {0} \n\r", context.Response.StatusCode);
            responseMessage += "Content Encoding: " + context.Response.ContentEncoding + " \n\r";
            responseMessage += "Content Type: " + context.Response.ContentType + "\n\r";
            responseMessage += string.Format("Size: {0}\n\r", context.Response.ContentLength);
            if (!string.IsNullOrEmpty(resultArgs.Filename))
              responseMessage += "Filename: " + resultArgs.Filename + " \n\r";
            
            this.OnResponseReceived?.Invoke(context.Response.ResponseUri.ToString(), responseMessage);
          }
        }
        else
          status = IonApiCallStatus.Error;
      }
      catch (WebException webEx)
      {
        // The response inside a WebException may be null for transport failures; the null checks
        // below cover that case.
        context.Response = webEx.Response as HttpWebResponse;
        if ( context.Response != null && context.Response.StatusCode == HttpStatusCode.Unauthorized)
        {
          // Retries once per context, because DigestRetried stays true afterwards and a second 401
          // then reports Unauthorized. The retry reuses this method as its completion handler and
          // returns without invoking the callback, so the callback fires only when the retried
          // request finishes.
          if ( context.AuthRequired && !context.DigestRetried && TryCacheDigestChallenge(context.Uri, context.Response) )
          {
            context.DigestRetried = true;
            context.Response.Close();
            context.Request = CreateIonApiRequest(context.Uri, context.Method, context.ContentType, context.AuthRequired, context.Timeout);
            WriteIonApiRequestPayload(context.Request, context.Uri, context.ContentType, context.Payload);
            context.Request.BeginGetResponse(new AsyncCallback(OnSendIonApiCommandCompleted), context);
            return;
          }

          // The 401 response is closed by the common line below.
          status = IonApiCallStatus.Unauthorized;
        }
        else if (webEx.Status == WebExceptionStatus.RequestCanceled)
          status = IonApiCallStatus.Cancelled;
        else
          status = IonApiCallStatus.Error;
        context.Response?.Close();
      }
      catch
      {
        // Any other failure reports Error. If it happens after resultArgs was created, e.g. while
        // parsing the XML, the callback still receives that partly filled resultArgs.
        status = IonApiCallStatus.Error;
      }

      try
      {
        // An exception thrown by the callback is wrapped and rethrown on the completion thread.
        context?.Callback(status, resultArgs);
      }
      catch (Exception ex)
      {
        throw new Exception("An exception was thrown by a callback of a SendIonAPICommandAsync.", ex);
      }
    }

    /// <summary>
    /// Starts a GET whose reply is expected to be a multipart/x-mixed-replace stream. Parts are
    /// handled by the given IonApiHelperMultipart, while the result callback reports only how the
    /// stream started.
    /// </summary>
    private void SendIonApiCommandGetMultipart(Uri uri, string contentType, object payload, bool authRequired, int timeout,
                                               IonApiResultDelegate callback, IonApiHelperMultipart multipartReader,
                                               IonApiMultipartDelegate multipartCallback)
    {
      if (uri == null || string.IsNullOrEmpty(uri.ToString()))
        throw new ArgumentException("Uri cannot be empty or null.");
      if (authRequired)
      {
        if (string.IsNullOrEmpty(this.Username) || string.IsNullOrEmpty(this.Password))
          throw new ArgumentException("Authenticated request requires credentials to be set.");
      }

      System.Net.ServicePointManager.UseNagleAlgorithm = false;

      // Pack context for the async call
      IonApiMultipartCallbackContext context = new IonApiMultipartCallbackContext()
      {
        Response = null,
        Callback = callback,
        MultipartReader = multipartReader,
        MultipartCallback = multipartCallback,
        Method = "GET",
        Uri = uri,
        ContentType = contentType,
        Payload = payload,
        AuthRequired = authRequired,
        Timeout = timeout,
        DigestRetried = false
      };

      // As with the single-response path, creation and body writing run synchronously on the
      // caller's thread.
      context.Request = CreateIonApiRequest(uri, context.Method, contentType, authRequired, timeout);
      WriteIonApiRequestPayload(context.Request, uri, contentType, payload);
      // fire async request
      context.Request.BeginGetResponse(new AsyncCallback(OnSendIonApiCommandGetMultipartCompleted), context);
    }

    private void OnSendIonApiCommandGetMultipartCompleted(IAsyncResult asyncResult)
    {
      IonApiMultipartCallbackContext context = asyncResult.AsyncState as IonApiMultipartCallbackContext;
      IonApiCallStatus status;
      // Always non-null but never filled on this path, so callbacks receive an empty object.
      IonApiResultArgs resultArgs = new IonApiResultArgs();

      try
      {
        context.Response = (HttpWebResponse)context.Request.EndGetResponse(asyncResult);

        if (context.Response.StatusCode == HttpStatusCode.OK)
        {
          var resultContentType = context.Response.ContentType;
          // The substring check accepts a content type that carries parameters.
          if (resultContentType.IndexOf("multipart/x-mixed-replace") >= 0)
          {
            status = IonApiCallStatus.Completed;
            string boundary = string.Empty;
            // Example: multipart/x-mixed-replace; boundary=frame splits on semicolons and spaces
            // into multipart/x-mixed-replace and boundary=frame, giving the boundary frame.
            // Without a boundary token, an empty boundary is passed on.
            string[] contentTypeParts = resultContentType.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in contentTypeParts)
              if (part.StartsWith("boundary="))
              {
                boundary = part.Replace("boundary=", "");
                break;
              }

            // The reader receives the whole context, including the open response, and takes over
            // reading the parts. The result callback below runs only after ReadParts returns.
            context.MultipartReader.ReadParts(context, boundary, true);
          }
          else
          {
            // A 200 reply that is not multipart gets its stream closed and is reported as Error.
            status = IonApiCallStatus.Error;
            context.Response.GetResponseStream().Close();
            // The first chunk is invalid - response
          }
        }
        else
        {
          status = IonApiCallStatus.Error;
          // The first chunk is invalid - response
        }
      }
      catch (WebException webEx)
      {
        // Only WebException is caught on this path, so any other exception from EndGetResponse or
        // ReadParts leaves this method without the callback being invoked.
        context.Response = webEx.Response as HttpWebResponse;
        if (context.Response != null && context.Response.StatusCode == HttpStatusCode.Unauthorized)
        {
          // Same single Digest retry as the other async paths, re-entering this handler with the
          // same context.
          if (context.AuthRequired && !context.DigestRetried && TryCacheDigestChallenge(context.Uri, context.Response))
          {
            context.DigestRetried = true;
            context.Response.Close();
            context.Request = CreateIonApiRequest(context.Uri, context.Method, context.ContentType, context.AuthRequired, context.Timeout);
            WriteIonApiRequestPayload(context.Request, context.Uri, context.ContentType, context.Payload);
            context.Request.BeginGetResponse(new AsyncCallback(OnSendIonApiCommandGetMultipartCompleted), context);
            return;
          }

          status = IonApiCallStatus.Unauthorized;
        }
        else if (webEx.Status == WebExceptionStatus.RequestCanceled)
          status = IonApiCallStatus.Cancelled;
        else
          status = IonApiCallStatus.Error;
        context.Response?.Close();
      }

      try
      {
        // Callback exceptions are wrapped and rethrown on the completion thread.
        context?.Callback(status, resultArgs);
      }
      catch (Exception ex)
      {
        throw new Exception("An exception was thrown by a callback of a SendIonAPICommandMultipart.", ex);
      }
    }

    /// <summary>
    /// Starts a multipart/form-data POST of one or more files. The request stream is obtained
    /// asynchronously, and the files are streamed in the completion handler.
    /// </summary>
    private void SendIonApiCommandUploadFile(Uri uri, bool authRequired, int timeout, List<string> files, Dictionary<string, string> additionalHeaders, IonApiResultDelegate callback)
    {
      if (uri == null || string.IsNullOrEmpty(uri.ToString()))
        throw new ArgumentException("Uri cannot be empty or null.");
      if (authRequired)
      {
        if (string.IsNullOrEmpty(this.Username) || string.IsNullOrEmpty(this.Password))
          throw new ArgumentException("Authenticated request requires credentials to be set.");
      }

      System.Net.ServicePointManager.UseNagleAlgorithm = false;

      // Pack context for the async call
      IonApiCallbackUploadContext context = new IonApiCallbackUploadContext()
      {
        Response = null,
        Callback = callback,
        Method = "POST",
        Uri = uri,
        ContentType = $"multipart/form-data; boundary={FILEBOUNDARY}",
        AuthRequired = authRequired,
        Timeout = timeout,
        DigestRetried = false,
        Files = files,
        AdditionalHeaders = additionalHeaders
      };

      // The extra headers (e.g. x-oem-id from OemPackageAsync) are also kept in the context, so
      // the Digest retry can rebuild an identical request.
      context.Request = this.CreateIonApiRequest(uri, context.Method, context.ContentType, authRequired, timeout, additionalHeaders);

      // fire async request stream
      context.Request.BeginGetRequestStream(new AsyncCallback(OnSendIonApiCommandUploadFileCompleted), context);
    }

    /// <summary>
    /// Runs in two phases. First it writes the body into the request stream; then it blocks on
    /// GetResponse on this completion thread. A failure in the first phase aborts the request and
    /// reports Error with null resultArgs, without any retry.
    /// </summary>
    private void OnSendIonApiCommandUploadFileCompleted(IAsyncResult asyncResult)
    {
      IonApiCallbackUploadContext context = asyncResult.AsyncState as IonApiCallbackUploadContext;
      HttpWebRequest request = context.Request;
      Stream requestStream = null;

      try
      {
        requestStream = request.EndGetRequestStream(asyncResult);
        foreach (var file in context.Files)
        {
          var fileInfo = new FileInfo(file);

          // Each file is framed separately: an opening delimiter, part headers with form field
          // File1 and the file's own name, and a closing delimiter. For a.bin the header begins
          // --fileboundary, then CRLF, then Content-Disposition: form-data; name="File1";
          // filename="a.bin".
          string header = $"--{FILEBOUNDARY}\r\nContent-Disposition: form-data; name=\"File1\"; filename=\"{fileInfo.Name}\"\r\nContent-Type: application/octet-stream\r\n\r\n";

          byte[] headerBytes = System.Text.Encoding.UTF8.GetBytes(header);

          string footer = $"\r\n--{FILEBOUNDARY}--\r\n";

          byte[] footerBytes = System.Text.Encoding.UTF8.GetBytes(footer);

          using (var fileStream = fileInfo.OpenRead())
          {
            requestStream.Write(headerBytes, 0, headerBytes.Length);

            // Copies 4 KB at a time and flushes after each chunk, so memory use does not grow with
            // the file size.
            byte[] buffer = new byte[4096];
            int bytesRead = 0;

            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
            {
              requestStream.Write(buffer, 0, bytesRead);
              requestStream.Flush();
            }

            // The footer is written after the last byte of each file, so every part ends with the
            // closing delimiter.
            requestStream.Write(footerBytes, 0, footerBytes.Length);

            fileStream.Close();
          }
        }

        // Closing the stream completes the body, and GetResponse below can be called only after
        // that.
        requestStream.Close();
     
      }
      catch (Exception)
      {
        request.Abort();
        try
        {
          context?.Callback(IonApiCallStatus.Error, null);
        }
        catch (Exception ex)
        {
          throw new Exception("An exception was thrown by a callback of a SendIonApiCommandUploadFile.", ex);
        }

        return;
      }

      // Invalid is never reported from here on, because every branch below assigns a final status.
      IonApiCallStatus status = IonApiCallStatus.Invalid;
      IonApiResultArgs resultArgs = null;

      try
      {
        context.Response = (HttpWebResponse)context.Request.GetResponse();
        if (context.Response.StatusCode == HttpStatusCode.OK)
        {
          status = IonApiCallStatus.Completed;
          resultArgs = new IonApiResultArgs();

          using (Stream responseStream = context.Response.GetResponseStream())
          {
            resultArgs.ContentType = context.Response.ContentType;
            // Replies that are not XML are not read; they keep Completed with an empty resultArgs.
            if (resultArgs.ContentType.Contains("text/xml"))
            {
              using (StreamReader reader = new StreamReader(responseStream))
              {
                resultArgs.XmlPayload = reader.ReadToEnd();

            
                // ion api operations' response states are defined in ionrsp element's stat attribute
                var responseState = XDocument.Parse(resultArgs.XmlPayload).Element("ionrsp")?.Attribute("stat")?.Value;
                // Stricter than the general async path: a missing ionrsp element or stat attribute
                // also counts as Error, so only an explicit ok (in any letter case) yields
                // Completed.
                if (string.IsNullOrEmpty(responseState) || (!string.IsNullOrEmpty(responseState) && string.Compare(responseState, "ok", true) != 0))
                  status = IonApiCallStatus.Error;
              }
            }

          }
        }
        else
        {
          status = IonApiCallStatus.Error;
        }
      }
      catch (WebException webEx)
      {
        context.Response = webEx.Response as HttpWebResponse;
        if ( context.Response != null && context.Response.StatusCode == HttpStatusCode.Unauthorized )
        {
          // On retry the handler asks for a new request stream and rewrites every file from
          // context.Files, since the first body has already been consumed. DigestRetried limits
          // this to one retry.
          if ( context.AuthRequired && !context.DigestRetried && TryCacheDigestChallenge(context.Uri, context.Response) )
          {
            context.DigestRetried = true;
            context.Response.Close();
            context.Request = CreateIonApiRequest(context.Uri, context.Method, context.ContentType, context.AuthRequired, context.Timeout, context.AdditionalHeaders);
            context.Request.BeginGetRequestStream(new AsyncCallback(OnSendIonApiCommandUploadFileCompleted), context);
            return;
          }

          status = IonApiCallStatus.Unauthorized;
        }
        else if (webEx.Status == WebExceptionStatus.RequestCanceled)
          status = IonApiCallStatus.Cancelled;
        else
          status = IonApiCallStatus.Error;
        context.Response?.Close();
      }
      catch
      {
        // Any other failure while waiting for or reading the reply becomes Error.
        status = IonApiCallStatus.Error;
      }

      try
      {
        context?.Callback(status, resultArgs);
      }
      catch (Exception ex)
      {
        throw new Exception("An exception was thrown by a callback of a SendIonApiCommandUploadFile.", ex);
      }
    }

    /// <summary>
    /// Builds every request this client sends. A timeout of 0 takes this.Timeout. For authenticated
    /// calls, the credential lets the framework answer challenges itself, and a Digest challenge
    /// cached for the same authority adds a ready Authorization header so the first attempt can
    /// already pass.
    /// </summary>
    private HttpWebRequest CreateIonApiRequest(Uri uri, string method, string contentType, bool authRequired, int timeout, Dictionary<string, string> additionalHeaders = null)
    {
      var httpRequest = (HttpWebRequest)WebRequest.Create(uri);
      httpRequest.Method = method;
      // Disables HTTP caching, so every command reaches the device.
      httpRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
      httpRequest.Timeout = (timeout == IONAPI_USEDEFAULTTIMEOUT) ? this.Timeout : timeout;
      // The station's own certificate is accepted for this request only, not for the whole process.
      httpRequest.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => {return true; };

      // A null content type leaves the header unset, as for bodiless GETs.
      if ( contentType != null )
        httpRequest.ContentType = contentType;

      // Headers are set through the collection indexer, so a key that appears twice keeps its last
      // value. Restricted headers such as Content-Type cannot be set this way and throw.
      if ( additionalHeaders != null && additionalHeaders.Any() )
        foreach ( var header in additionalHeaders )
          httpRequest.Headers[header.Key] = header.Value;

      if (authRequired)
      {
        NetworkCredential credential = new NetworkCredential()
        {
          UserName = this.Username,
          Password = GetAuthenticationPassword()
        };

        // Explicit credentials replace the process identity, and GetAuthenticationPassword folds
        // in the passphrase.
        httpRequest.UseDefaultCredentials = false;
        httpRequest.Credentials = credential;
        TryApplyDigestAuthorizationHeader(httpRequest);
      }

      return httpRequest;
    }

    /// <summary>
    /// Copies a stream of unknown length fully into memory; used when ContentLength is -1.
    /// </summary>
    private static byte[] ReadToEnd(Stream stream)
    {
      using (var memory = new MemoryStream())
      {
        stream.CopyTo(memory);
        return memory.ToArray();
      }
    }

    /// <summary>
    /// Writes the request body synchronously. A null payload opens no request stream, so the
    /// request goes without a body, while an empty string still opens and closes the stream and
    /// sends zero bytes.
    /// </summary>
    private void WriteIonApiRequestPayload(HttpWebRequest request, Uri uri, string contentType, object payload)
    {
      if (payload == null)
        return;

      using (Stream requestStream = request.GetRequestStream())
      {
        if (requestStream != null)
        {
          // For text/xml, the payload is written as a string, so a payload that is not a string
          // writes nothing.
          if (!string.IsNullOrEmpty(contentType) && contentType.Contains("text/xml"))
          {
            using (StreamWriter writer = new StreamWriter(requestStream))
            {
              writer.Write(payload as string);

              this.OnRequestSent?.Invoke(uri.ToString(), request.ToString());
            }
          }
          else
          {
            // A byte array is sent unchanged; any other object is sent as the UTF-8 bytes of its
            // ToString text.
            byte[] data = payload as byte[] ?? System.Text.Encoding.UTF8.GetBytes(payload.ToString());
            requestStream.Write(data, 0, data.Length);

            this.OnRequestSent?.Invoke(uri.ToString(), $"Binairy of size: {data.Length}");
          }
        }
      }
    }

    /// <summary>
    /// When a passphrase is set, it is appended to the password with a colon: Password pw and
    /// Passphrase k give pw:k. A null or empty passphrase leaves just the password. The same value
    /// feeds both NetworkCredential and the Digest HA1.
    /// </summary>
    private string GetAuthenticationPassword()
    {
      return string.IsNullOrEmpty(this.Passphrase) ? this.Password : this.Password + ":" + this.Passphrase;
    }

    /// <summary>
    /// Looks up the challenge under the request's authority and returns false, adding nothing, when
    /// none is cached. The dictionary lock is released before the header is computed;
    /// BuildDigestAuthorizationHeader takes it again only to bump the nonce count.
    /// </summary>
    private bool TryApplyDigestAuthorizationHeader(HttpWebRequest request)
    {
      IonApiDigestChallenge challenge = null;
      string cacheKey = GetDigestCacheKey(request.RequestUri);

      lock ( this.m_DigestLockObject )
      {
        if ( !this.m_DigestChallenges.TryGetValue(cacheKey, out challenge) || challenge == null )
          return false;
      }

      var authorization = BuildDigestAuthorizationHeader(request, challenge);
      if ( string.IsNullOrEmpty(authorization) )
        return false;

      request.Headers[HttpRequestHeader.Authorization] = authorization;
      return true;
    }

    /// <summary>
    /// Takes the first WWW-Authenticate value that parses as a Digest challenge and stores it under
    /// the URI's authority, replacing any earlier one. Basic or other schemes are skipped. Returns
    /// false when no value parses, which makes the callers report Unauthorized.
    /// </summary>
    private bool TryCacheDigestChallenge(Uri uri, HttpWebResponse response)
    {
      if ( uri == null || response == null )
        return false;

      string[] headerValues = response.Headers.GetValues("WWW-Authenticate");
      if ( headerValues == null || headerValues.Length == 0 )
        return false;

      foreach ( string header in headerValues )
      {
        var challenge = ParseDigestChallenge(header);
        if ( challenge == null )
          continue;

        lock ( this.m_DigestLockObject )
        {
          this.m_DigestChallenges[GetDigestCacheKey(uri)] = challenge;
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Requires both realm and nonce, otherwise returns null. A missing algorithm defaults to MD5,
    /// and the qop list is narrowed to one token. NonceCount starts at 0 for every new challenge,
    /// so the first request signed with it sends nc=00000001.
    /// </summary>
    private IonApiDigestChallenge ParseDigestChallenge(string header)
    {
      if ( string.IsNullOrWhiteSpace(header) || !header.TrimStart().StartsWith("Digest", StringComparison.OrdinalIgnoreCase) )
        return null;

      var values = DecodeDigestHeader(header);
      // A key absent from the collection reads as null, which counts as blank here, so a challenge
      // without a nonce is rejected.
      if ( values == null || string.IsNullOrWhiteSpace(values["realm"]) || string.IsNullOrWhiteSpace(values["nonce"]) )
        return null;

      return new IonApiDigestChallenge()
      {
        Realm = values["realm"],
        Nonce = values["nonce"],
        Opaque = values["opaque"],
        Algorithm = string.IsNullOrWhiteSpace(values["algorithm"]) ? "MD5" : values["algorithm"],
        Qop = SelectDigestQop(values["qop"]),
        NonceCount = 0
      };
    }

    /// <summary>
    /// Prefers auth among the offered tokens. For example, "auth-int, auth" gives auth, "auth-int"
    /// alone gives auth-int, and an empty or missing value gives null, which means the form without
    /// qop, nc and cnonce.
    /// </summary>
    private static string SelectDigestQop(string qopValue)
    {
      if ( string.IsNullOrWhiteSpace(qopValue) )
        return null;

      var tokens = qopValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
        .Select((token) => token.Trim())
        .Where((token) => !string.IsNullOrWhiteSpace(token))
        .ToArray();

      var preferredToken = tokens.FirstOrDefault((token) => string.Compare(token, "auth", StringComparison.OrdinalIgnoreCase) == 0);
      if ( !string.IsNullOrWhiteSpace(preferredToken) )
        return preferredToken;

      return tokens.FirstOrDefault();
    }

    /// <summary>
    /// Computes the Digest response. HA1 is H(user:realm:password), re-hashed as
    /// H(HA1:nonce:cnonce) for -sess algorithms. HA2 is H(method:uri). The response is
    /// H(HA1:nonce:nc:cnonce:qop:HA2) when qop is set, or H(HA1:nonce:HA2) without it.
    /// </summary>
    private string BuildDigestAuthorizationHeader(HttpWebRequest request, IonApiDigestChallenge challenge)
    {
      if ( request == null || challenge == null )
        return null;

      string algorithm = string.IsNullOrWhiteSpace(challenge.Algorithm) ? "MD5" : challenge.Algorithm.Trim();
      // Example: SHA-256-sess gives sessionAlgorithm true and a hash algorithm of SHA-256.
      bool sessionAlgorithm = algorithm.EndsWith("-sess", StringComparison.OrdinalIgnoreCase);
      // Strips the five characters of -sess, so MD5-sess becomes MD5.
      string hashAlgorithm = sessionAlgorithm ? algorithm.Substring(0, algorithm.Length - 5) : algorithm;
      // The uri directive is the path plus query of the request, e.g.
      // /services/system.ion?sel=echo&text=hi&unused=TICKS. The same string is hashed into HA2 and
      // sent in the header.
      string digestUri = string.IsNullOrEmpty(request.RequestUri.PathAndQuery) ? "/" : request.RequestUri.PathAndQuery;

      string qop = challenge.Qop;
      string cnonce = null;
      string nc = null;
      // A client nonce is needed whenever qop is used or the session variant mixes it into HA1; a
      // new random one is made for each request.
      if ( qop != null || sessionAlgorithm )
        cnonce = Guid.NewGuid().ToString("N");

      if ( qop != null )
      {
        int nonceCount;
        lock ( this.m_DigestLockObject )
        {
          // Incremented under the lock because one cached challenge is shared by all concurrent
          // requests to the device, so each request gets a distinct count.
          nonceCount = ++challenge.NonceCount;
        }

        // Eight lowercase hex digits: count 1 gives 00000001 and count 26 gives 0000001a.
        nc = nonceCount.ToString("x8");
      }

      // Uses the same combined password as the NetworkCredential, so a passphrase takes part in
      // the hash.
      string ha1 = ComputeDigestHash($"{this.Username}:{challenge.Realm}:{GetAuthenticationPassword()}", hashAlgorithm);
      if ( sessionAlgorithm )
        ha1 = ComputeDigestHash($"{ha1}:{challenge.Nonce}:{cnonce}", hashAlgorithm);

      string ha2 = ComputeDigestHash($"{request.Method}:{digestUri}", hashAlgorithm);
      string response = qop != null
        ? ComputeDigestHash($"{ha1}:{challenge.Nonce}:{nc}:{cnonce}:{qop}:{ha2}", hashAlgorithm)
        : ComputeDigestHash($"{ha1}:{challenge.Nonce}:{ha2}", hashAlgorithm);

      var header = new System.Text.StringBuilder();
      header.AppendFormat("Digest username=\"{0}\"", this.Username);
      header.AppendFormat(", realm=\"{0}\"", challenge.Realm);
      header.AppendFormat(", nonce=\"{0}\"", challenge.Nonce);
      header.AppendFormat(", uri=\"{0}\"", digestUri);
      header.AppendFormat(", response=\"{0}\"", response);

      // The algorithm is echoed exactly as the server sent it, and left out when the challenge
      // named none.
      if ( !string.IsNullOrWhiteSpace(challenge.Algorithm) )
        header.AppendFormat(", algorithm={0}", challenge.Algorithm);
      if ( !string.IsNullOrWhiteSpace(challenge.Opaque) )
        header.AppendFormat(", opaque=\"{0}\"", challenge.Opaque);

      if ( qop != null )
      {
        header.AppendFormat(", qop={0}", qop);
        header.AppendFormat(", nc={0}", nc);
        header.AppendFormat(", cnonce=\"{0}\"", cnonce);
      }

      return header.ToString();
    }

    /// <summary>
    /// Splits a challenge such as Digest realm="r", nonce="n", qop=auth into lowercase keys and
    /// unquoted values. The state variable runs 0 (waiting for a key), 1 (reading the key), 2
    /// (skipping to the value) and 3 (reading the value until an unquoted comma, whitespace or the
    /// end). A key character other than a letter, digit, quote or hyphen makes the whole header
    /// invalid and returns null.
    /// </summary>
    private static NameValueCollection DecodeDigestHeader(string buffer)
    {
      if ( string.IsNullOrWhiteSpace(buffer) )
        return null;

      // Removes the scheme word and its space, so parsing starts at the first key.
      if ( buffer.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase) )
        buffer = buffer.Substring(7).Trim();

      var values = new NameValueCollection();
      int part = 0;
      bool inQuote = false;
      string key = string.Empty;
      int start = 0;

      for ( int i = 0; i < buffer.Length; ++i )
      {
        char c = buffer[i];

        // Quotes toggle inQuote before the state switch, so commas and spaces inside a quoted
        // value do not end it.
        if ( c == '\"' )
          inQuote = !inQuote;

        switch ( part )
        {
          case 0:
            if ( !char.IsWhiteSpace(c) )
            {
              if ( !char.IsLetterOrDigit(c) && c != '\"' && c != '-' )
                return null;

              start = i;
              part++;
            }
            break;
          case 1:
            if ( char.IsWhiteSpace(c) || c == '=' )
            {
              if ( start == -1 )
                return null;

              // The key ends at the first whitespace or equals sign; start is reset to -1 so an
              // empty value can be detected.
              key = buffer.Substring(start, i - start);
              start = -1;
              part++;
            }
            else if ( !char.IsLetterOrDigit(c) && c != '\"' && c != '-' )
              return null;
            break;
          case 2:
            // The first character that is neither whitespace nor an equals sign begins the value;
            // it may be an opening quote.
            if ( !char.IsWhiteSpace(c) && c != '=' )
            {
              start = i;
              part++;
            }
            break;
        }

        // Trace for realm="r",: the opening quote becomes start and sets inQuote, the closing
        // quote clears it, and the comma ends the value. start then moves past the opening quote
        // and value_end moves back onto the closing quote, which as an exclusive end drops it,
        // giving r.
        if ( part == 3 && !inQuote )
        {
          if ( c == ',' || char.IsWhiteSpace(c) || i == buffer.Length - 1 )
          {
            if ( start == -1 )
              return null;

            int value_end = i;

            if ( buffer[start] == '\"' )
            {
              ++start;
              --value_end;
            }
            // At the last character the end index would cut off that character, so it is widened
            // by one. An unquoted final value auth keeps its last letter, and a quoted final "n"
            // loses only its closing quote.
            if ( ( i == buffer.Length - 1 ) || ( i == buffer.Length - 2 ) && ( buffer[buffer.Length - 1] == '\"' ) )
              ++value_end;

            // Keys are lowercased, so realm and REALM read the same. A repeated key adds a second
            // value, and the indexer then returns both joined by a comma.
            values.Add(key.ToLowerInvariant(), buffer.Substring(start, value_end - start));
            key = string.Empty;
            start = -1;
            part = 0;
          }
        }
      }

      // An empty result is returned as null, which ParseDigestChallenge treats as no challenge.
      return values.Count == 0 ? null : values;
    }

    /// <summary>
    /// Hashes the UTF-8 bytes and returns lowercase hex, e.g. 32 characters for MD5 and 64 for
    /// SHA-256.
    /// </summary>
    private static string ComputeDigestHash(string value, string algorithm)
    {
      using ( var hashAlgorithm = CreateDigestHashAlgorithm(algorithm) )
      {
        byte[] hash = hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value));

        // For SHA-512-256, the 64-byte SHA-512 output is cut to its first 32 bytes, giving 64 hex
        // characters.
        if ( string.Compare(NormalizeDigestAlgorithm(algorithm), "SHA-512-256", StringComparison.OrdinalIgnoreCase) == 0 )
        {
          byte[] truncated = new byte[32];
          Array.Copy(hash, truncated, truncated.Length);
          hash = truncated;
        }

        var digest = new System.Text.StringBuilder();
        foreach ( byte value_byte in hash )
          digest.Append(value_byte.ToString("x2"));

        return digest.ToString();
      }
    }

    /// <summary>
    /// Unrecognised names fall back to MD5, so a header is still produced, hashed with MD5.
    /// </summary>
    private static HashAlgorithm CreateDigestHashAlgorithm(string algorithm)
    {
      string normalizedAlgorithm = NormalizeDigestAlgorithm(algorithm);

      switch ( normalizedAlgorithm )
      {
        case "MD5":
          return System.Security.Cryptography.MD5.Create();
        case "SHA-256":
          return System.Security.Cryptography.SHA256.Create();
        case "SHA-512":
          return System.Security.Cryptography.SHA512.Create();
        case "SHA-512-256":
          return System.Security.Cryptography.SHA512.Create();
        default:
          return System.Security.Cryptography.MD5.Create();
      }
    }

    /// <summary>
    /// Maps spelling variants to one name and removes -sess. For example, SHA256-sess becomes
    /// SHA-256, sha-512/256 becomes SHA-512-256, and anything else is returned upper-cased, such as
    /// MD5.
    /// </summary>
    private static string NormalizeDigestAlgorithm(string algorithm)
    {
      if ( string.IsNullOrWhiteSpace(algorithm) )
        return "MD5";

      string normalizedAlgorithm = algorithm.Replace("-sess", string.Empty).Trim().ToUpperInvariant();

      switch ( normalizedAlgorithm )
      {
        case "SHA256":
          return "SHA-256";
        case "SHA512":
          return "SHA-512";
        case "SHA512-256":
        case "SHA-512/256":
        case "SHA512/256":
          return "SHA-512-256";
        default:
          return normalizedAlgorithm;
      }
    }

    /// <summary>
    /// Keeps the scheme, host and port part of the URI, so all commands to one device share a
    /// challenge whatever their path. Switching Protocol gives a separate entry.
    /// </summary>
    private static string GetDigestCacheKey(Uri uri)
    {
      return uri.GetLeftPart(UriPartial.Authority);
    }

    /// <summary>
    /// Escapes the five XML special characters. The ampersand goes first, so the ampersands of
    /// entities added afterwards are not escaped again. Null or empty input is returned unchanged.
    /// </summary>
    private static string ToXml(string s)
    {
      string xml = s;
      if (!string.IsNullOrEmpty(xml))
      {
        xml = xml.Replace("&", "&amp;");
        xml = xml.Replace("<", "&lt;");
        xml = xml.Replace(">", "&gt;");
        xml = xml.Replace("\"", "&quot;");
        xml = xml.Replace("'", "&apos;");
      }
      return xml;
    }

    /// <summary>
    /// Reverses ToXml, decoding &amp;amp; last, so the text &amp;amp;lt; becomes &amp;lt; and not
    /// &lt;.
    /// </summary>
    private static string FromXml(string s)
    {
      string text = s;
      if (!string.IsNullOrEmpty(text))
      {
        text = text.Replace("&apos;", "'");
        text = text.Replace("&quot;", "\"");
        text = text.Replace("&gt;", ">");
        text = text.Replace("&lt;", "<");
        text = text.Replace("&amp;", "&");
      }
      return text;
    }

    /// <summary>
    /// One cached Digest challenge. NonceCount changes under m_DigestLockObject each time a request
    /// with qop is signed.
    /// </summary>
    private sealed class IonApiDigestChallenge
    {
      public string Realm { get; set; }
      public string Nonce { get; set; }
      public string Opaque { get; set; }
      public string Algorithm { get; set; }
      public string Qop { get; set; }
      public int NonceCount { get; set; }
    }
    #endregion

    #region "ionapi functions"

    /// <summary>
    /// Fetches the attribute definitions and values that match paramFilter. On Completed, it
    /// replaces matching cache entries with new objects built from the reply, discarding earlier
    /// local edits to those names. Malformed XML throws to the caller.
    /// </summary>
    public IonApiCallStatus ParamList(string paramFilter, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      IonApiResultArgs args = null;

      var uri = BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Select, "paramlist", "&params=" + paramFilter);

      // Need Authentication
      IonApiCallStatus result = SendIonApiCommand(IonApiHttpMethod.Get, uri, null, null, true, timeout, out args);
      if (result == IonApiCallStatus.Completed)
        ParseParamListResult(args.XmlPayload);

      return result;
    }
    public event ParamListResultDelegate ParamListAsyncComplete;
    /// <summary>
    /// Sends the same request as ParamList; the cache is updated in ParamListResult before
    /// ParamListAsyncComplete fires.
    /// </summary>
    public void ParamListAsync(string paramFilter, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var uri = BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Select, "paramlist", "&params=" + paramFilter);

      SendIonApiCommandAsync(IonApiHttpMethod.Get, uri, null, null, true, timeout, ParamListResult);
    }
    /// <summary>
    /// A parse error here propagates to OnSendIonApiCommandCompleted, which wraps and rethrows it,
    /// so the event is not raised in that case.
    /// </summary>
    private void ParamListResult(IonApiCallStatus callStatus, IonApiResultArgs args)
    {
      if (callStatus == IonApiCallStatus.Completed && args != null)
        ParseParamListResult(args.XmlPayload);

      if (ParamListAsyncComplete != null)
        try
        {
          ParamListAsyncComplete(callStatus);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing ParamList results.", ex);
        }
    }
    /// <summary>
    /// Handles two nesting depths. An attribute whose grandparent is a top-level component is named
    /// comp.attr. One under a nested component is named parent.child.attr, with ComponentName
    /// parent.child. Values pass through FromXml; possible values, separator and unit are copied
    /// and are null when absent.
    /// </summary>
    private void ParseParamListResult(string payload)
    {
      var xdoc = XDocument.Parse(payload);
      var componentParams = from attribute in xdoc.Descendants("attribute")
                            where (attribute.Parent.Parent.Name == "component" & attribute.Parent.Parent.Parent.Name != "component")
                            select new IonApiAttribute
                            {
                              ComponentName = attribute.Parent.Parent.Attribute("name").Value,
                              Name = attribute.Parent.Parent.Attribute("name").Value + "." + attribute.Attribute("name").Value,
                              Value = IonApiClient.FromXml(attribute.Value),
                              PossibleVals = (string)attribute.Attribute("possiblevalues"),
                              PossibleValSeparator = (string)attribute.Attribute("possiblevalueseparator"),
                              MeasuringUnit = (string)attribute.Attribute("measuringunit"),
                              FromServer = true
                            };

      foreach (IonApiAttribute param in componentParams)
      {
        // Each entry overwrites any cached entry of the same name, including one added by
        // RegisterAttribute.
        if (param != null && param.Name != null)
          lock (this.m_LockObject)
            m_IonAttributes[param.Name] = param;
      }

      // The same query for attributes whose component sits inside another component; their names
      // carry both component names.
      var subcomponentParams = from attribute in xdoc.Descendants("attribute")
                               where (attribute.Parent.Parent.Name == "component" & attribute.Parent.Parent.Parent.Name == "component")
                               select new IonApiAttribute
                               {
                                 ComponentName = attribute.Parent.Parent.Parent.Attribute("name").Value + "." + attribute.Parent.Parent.Attribute("name").Value,
                                 Name = attribute.Parent.Parent.Parent.Attribute("name").Value + "." + attribute.Parent.Parent.Attribute("name").Value + "." + attribute.Attribute("name").Value,
                                 Value = IonApiClient.FromXml(attribute.Value),
                                 PossibleVals = (string)attribute.Attribute("possiblevalues"),
                                 PossibleValSeparator = (string)attribute.Attribute("possiblevalueseparator"),
                                 MeasuringUnit = (string)attribute.Attribute("measuringunit"),
                                 FromServer = true
                               };
      foreach (IonApiAttribute param in subcomponentParams)
      {
        if (param != null && param.Name != null)
          lock (this.m_LockObject)
            m_IonAttributes[param.Name] = param;
      }
    }
    /// <summary>
    /// Posts the changed server attributes selected by paramFilter as a text/xml setparams
    /// document. The Changed flags stay set afterwards, so the same attributes are sent again by
    /// the next SetParams unless ParamList replaces those entries.
    /// </summary>
    public IonApiCallStatus SetParams(string paramFilter, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      string payload = SerializeParamList(paramFilter);
      string contentType = "text/xml";

      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "setparams");

      // Need Authentication
      return SendIonApiCommand(IonApiHttpMethod.Post, uri, contentType, payload, true, timeout, out args);
    }
    public event SetParamsResultDelegate SetParamsAsyncComplete;
    public void SetParamsAsync(string paramFilter, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      string payload = SerializeParamList(paramFilter);
      string contentType = "text/xml";

      var uri = BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "setparams");

      SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, contentType, payload, true, timeout, SetParamsResult);
    }
    private void SetParamsResult(IonApiCallStatus callStatus, IonApiResultArgs args)
    {
      if (SetParamsAsyncComplete != null)
        try
        {
          SetParamsAsyncComplete(callStatus);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing SetParams results.", ex);
        }
    }
    /// <summary>
    /// Example: paramFilter "net.*,video" gives the filters net. and video. For each filter,
    /// changed server attributes whose name starts with it are grouped by ComponentName in sorted
    /// order. Attribute net.ip of component net is written as &lt;component
    /// name="net"&gt;&lt;attributes&gt;&lt;attribute
    /// name="ip"&gt;value&lt;/attribute&gt;&lt;/attributes&gt;&lt;/component&gt;. A component named
    /// net.wifi opens two nested component elements.
    /// </summary>
    private string SerializeParamList(string paramFilter)
    {
      StringBuilder payloadDocument = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<configuration.ion><setparams>");
      lock (this.m_LockObject)
      {
        // Wildcards are simply removed, so matching works by name prefix only.
        paramFilter = paramFilter.Replace("*", "");
        string[] filters = paramFilter.Split(',');
        foreach (string filter in filters)
        {
          IEnumerable<IonApiAttribute> contextParams = null;
          // An empty filter, e.g. from a paramFilter of "*", selects every changed server
          // attribute.
          if (string.IsNullOrEmpty(filter))
            contextParams = from q in m_IonAttributes.Values.OrderBy((q) => q.ComponentName)
                            where (q.Changed && q.FromServer)
                            select q;
          else
            contextParams = from q in m_IonAttributes.Values.OrderBy((q) => q.ComponentName)
                            where (q.Changed && q.FromServer && q.Name.StartsWith(filter))
                            select q;

          if (contextParams.Count() > 0)
          {
            string currentComponent = string.Empty;
            string[] subcomponents = null;
            foreach (IonApiAttribute param in contextParams)
            {
              // Closes the previous component before opening the next one. The sort by
              // ComponentName keeps each component's attributes together.
              if (currentComponent != param.ComponentName)
              {
                if (!string.IsNullOrEmpty(currentComponent))
                {
                  if (subcomponents != null && subcomponents.Length > 1)
                    payloadDocument.Append("</attributes></component></component>");
                  else
                    payloadDocument.Append("</attributes></component>");
                }
                // A dotted component name opens an outer and an inner component element; only the
                // first two segments are used.
                subcomponents = param.ComponentName.Split('.');
                if (subcomponents != null && subcomponents.Length > 1)
                  payloadDocument.AppendFormat("<component name=\"{0}\"><component name=\"{1}\"><attributes>", subcomponents[0], subcomponents[1]);
                else
                  payloadDocument.AppendFormat("<component name=\"{0}\"><attributes>", subcomponents[0]);

                currentComponent = param.ComponentName;
              }
              // The attribute's own name is the full name minus the component prefix and dot, so
              // net.wifi.ssid in component net.wifi gives ssid. Values are XML-escaped.
              payloadDocument.AppendFormat("<attribute name=\"{0}\">{1}</attribute>", param.Name.Remove(0, param.ComponentName.Length + 1), ToXml(param.Value));
            }

            // Closes the last open component of this filter; nothing is written when no attribute
            // matched.
            if (subcomponents != null && subcomponents.Length > 1)
              payloadDocument.Append("</attributes></component></component>");
            else
              payloadDocument.Append("</attributes></component>");
          }
        }
      }
      // With no matches, the document is just an empty setparams element.
      payloadDocument.Append("</setparams></configuration.ion>");
      return payloadDocument.ToString();
    }

    /// <summary>
    /// Asks the device to persist its configuration, using a POST without a body.
    /// </summary>
    public IonApiCallStatus SaveParams(int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      IonApiResultArgs args = null;
      var uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "saveparams");

      // Need Authentication
      return SendIonApiCommand(IonApiHttpMethod.Post, uri, null, null, true, timeout, out args);
    }
    public event SaveParamsResultDelegate SaveParamsAsyncComplete;
    public void SaveParamsAsync(int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "saveparams");

      SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, null, null, true, timeout, SaveParamsResult);
    }
    private void SaveParamsResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
    {
      if (SaveParamsAsyncComplete != null)
        try
        {
          SaveParamsAsyncComplete(callStatus);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing SaveParams results.", ex);
        }
    }

    /// <summary>
    /// POST without a body. The local cache is not touched, so ParamList must run to see the
    /// reloaded values.
    /// </summary>
    public IonApiCallStatus ReloadParams(int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      IonApiResultArgs args = null;
      var uri = this.BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "reloadparams");

      // Need Authentication
      return SendIonApiCommand(IonApiHttpMethod.Post, uri, null, null, true, timeout, out args);
    }
    public event ReloadParamsResultDelegate ReloadParamsAsyncComplete;
    public void ReloadParamsAsync(int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var uri = BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "reloadparams");

      SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, null, null, true, timeout, ReloadParamsResult);
    }
    private void ReloadParamsResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
    {
      if (ReloadParamsAsyncComplete != null)
        try
        {
          ReloadParamsAsyncComplete(callStatus);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing ReloadParams results.", ex);
        }
    }

    public IonApiCallStatus ResetParams(bool applyToNetwork, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      // bool.ToString gives True or False, which is lowered to true or false for the query.
      string requestArgs = "&applytonetwork=" + applyToNetwork.ToString().ToLower();
      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "resetparams", requestArgs);

      // Need Authentication
      return SendIonApiCommand(IonApiHttpMethod.Post, uri, null, null, true, timeout, out args);
    }
    public event ResetParamsResultDelegate ResetParamsAsyncComplete;
    public void ResetParamsAsync(bool applyToNetwork, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      string requestArgs = "&applytonetwork=" + applyToNetwork.ToString().ToLower();
      var uri = BuildIonApiRequestUri("configuration.ion", IonApiRequestType.Action, "resetparams", requestArgs);

      SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, null, null, true, timeout, ResetParamsResult);
    }
    private void ResetParamsResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
    {
      if (ResetParamsAsyncComplete != null)
        try
        {
          ResetParamsAsyncComplete(callStatus);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing ResetParams results.", ex);
        }
    }

    #region "tsm functions"
    #region REST v3, v4
    /// <summary>
    /// Validates the security key and returns the results.
    /// </summary>
    /// <param name="securityKey"></param>
    /// <returns></returns>
    /// <remarks></remarks>
    public IonApiResult ValidateSecurityKey(string securityKey)
    {
      // Wraps the call in an IonApiResult. An empty key returns Invalid with an
      // ArgumentNullException without contacting the device, and any exception from building or
      // sending is stored in result.Exception instead of thrown. ResultArgs is set only on
      // Completed.
      IonApiResult result = new IonApiResult();
      try
      {
        if (string.IsNullOrEmpty(securityKey))
        {
          result.Status = IonApiCallStatus.Invalid;
          result.Exception = new ArgumentNullException();
        }
        else
        {
          // The key goes into the query as given.
          string requestArgs = "&securitykey=" + securityKey;
          result.Uri = BuildIonApiRequestUri("openplatform.ion", IonApiRequestType.Action, "validatesecuritykey", requestArgs);

          IonApiResultArgs args = null;
          result.Status = SendIonApiCommand(IonApiHttpMethod.Get, result.Uri, null, null, true, this.Timeout, out args);
          if (result.Status == IonApiCallStatus.Completed)
            result.ResultArgs = args;
        }
      }
      catch (Exception ex)
      {
        result.Exception = ex;
      }

      return result;
    }

    /// <summary>
    /// Adds the security key and returns the results.
    /// </summary>
    /// <param name="securityKey"></param>
    /// <returns></returns>
    /// <remarks></remarks>
    public IonApiResult AddSecurityKey(string securityKey)
    {
      IonApiResult result = new IonApiResult();
      try
      {
        if (string.IsNullOrEmpty(securityKey))
        {
          result.Status = IonApiCallStatus.Invalid;
          result.Exception = new ArgumentNullException();
        }
        else
        {
          string payload = "<openplatform.ion><securitykey>" + securityKey + "</securitykey></openplatform.ion>";

          result.Uri = BuildIonApiRequestUri("openplatform.ion", IonApiRequestType.Action, "addsecuritykey");

          IonApiResultArgs args = null;
          // Uses a fixed 15000 ms timeout instead of this.Timeout.
          result.Status = SendIonApiCommand(IonApiHttpMethod.Post, result.Uri, "text/xml", payload, true, 15000, out args);
          if (result.Status == IonApiCallStatus.Completed)
            result.ResultArgs = args;
        }
      }
      catch (Exception ex)
      {
        result.Exception = ex;
      }
      return result;
    }

    /// <summary>
    /// Removes the security key and returns the results.
    /// </summary>
    /// <param name="securityKey"></param>
    /// <param name="organizationId"></param>
    /// <returns></returns>
    /// <remarks></remarks>
    public IonApiResult RemoveSecurityKey(string securityKey, string organizationId)
    {
      IonApiResult result = new IonApiResult();
      try
      {

        // Either identifier alone is enough; the result is Invalid only when both are empty.
        if (string.IsNullOrEmpty(securityKey) && string.IsNullOrEmpty(organizationId))
        {
          result.Status = IonApiCallStatus.Invalid;
          result.Exception = new ArgumentNullException();
        }
        else
        {
          // XElement escapes the values, and empty identifiers are left out of the document.
          var elem = new XElement("openplatform.ion");
          if (!string.IsNullOrEmpty(securityKey))
            elem.Add(new XElement("securitykey", securityKey));
          if (!string.IsNullOrEmpty(organizationId))
            elem.Add(new XElement("organizationid", organizationId));
          var payload = elem.ToString();

          result.Uri = BuildIonApiRequestUri("openplatform.ion", IonApiRequestType.Action, "removesecuritykey");

          IonApiResultArgs args = null;
          result.Status = SendIonApiCommand(IonApiHttpMethod.Post, result.Uri, "text/xml", payload, true, 15000, out args);
          if (result.Status == IonApiCallStatus.Completed)
            result.ResultArgs = args;
        }
      }
      catch (Exception ex)
      {
        result.Exception = ex;
      }
      return result;
    }

    public IonApiResult OrganizationsInfo(string organizationId)
    {
      IonApiResult result = new IonApiResult();
      try
      {
        // Without an organization id, the query carries no filter argument.
        string requestArgs = string.IsNullOrEmpty(organizationId) ? string.Empty : "&organizationid=" + organizationId;

        result.Uri = BuildIonApiRequestUri("openplatform.ion", IonApiRequestType.Select, "organizationsinfo", requestArgs);

        IonApiResultArgs args = null;
        result.Status = SendIonApiCommand(IonApiHttpMethod.Get, result.Uri, null, null, true, this.Timeout, out args);
        if (result.Status == IonApiCallStatus.Completed)
          result.ResultArgs = args;
      }
      catch (Exception ex)
      {
        result.Exception = ex;
      }
      return result;
    }

    /// <summary>
    /// Sends the same organizationsinfo command, filtered by security key instead of organization
    /// id.
    /// </summary>
    public IonApiResult OrganizationsInfoFromSecurityKey(string securityKey)
    {
      IonApiResult result = new IonApiResult();
      try
      {
        string requestArgs = string.IsNullOrEmpty(securityKey) ? string.Empty : "&securitykey=" + securityKey;

        result.Uri = BuildIonApiRequestUri("openplatform.ion", IonApiRequestType.Select, "organizationsinfo", requestArgs);

        IonApiResultArgs args = null;
        result.Status = SendIonApiCommand(IonApiHttpMethod.Get, result.Uri, null, null, true, this.Timeout, out args);
        if (result.Status == IonApiCallStatus.Completed)
          result.ResultArgs = args;
      }
      catch (Exception ex)
      {
        result.Exception = ex;
      }
      return result;
    }

    public IonApiResult DevicesInfo(string organizationId, string deviceId, bool includeVideoSources = false)
    {
      IonApiResult result = new IonApiResult();
      try
      {
        if (string.IsNullOrEmpty(organizationId))
        {
          result.Status = IonApiCallStatus.Invalid;
          result.Exception = new ArgumentNullException();
        }
        else
        {
          // string.Format writes includeVideoSources as True or False; deviceid is appended only
          // when given.
          string requestArgs = string.Format("&organizationid={0}&includevideosources={1}", organizationId, includeVideoSources);
          if (!string.IsNullOrEmpty(deviceId))
            requestArgs += "&deviceid=" + deviceId;

          result.Uri = BuildIonApiRequestUri("openplatform.ion", IonApiRequestType.Select, "devicesinfo", requestArgs);

          IonApiResultArgs args = null;
          result.Status = SendIonApiCommand(IonApiHttpMethod.Get, result.Uri, null, null, true, this.Timeout, out args);
          if (result.Status == IonApiCallStatus.Completed)
            result.ResultArgs = args;
        }
      }
      catch (Exception ex)
      {
        result.Exception = ex;
      }
      return result;
    }

    public IonApiResult ActivateDevice(string organizationId, string deviceId)
    {
      IonApiResult result = new IonApiResult();
      try
      {
        if (string.IsNullOrEmpty(organizationId) || string.IsNullOrEmpty(deviceId))
        {
          result.Status = IonApiCallStatus.Invalid;
          result.Exception = new ArgumentNullException();
        }
        else
        {
          // An empty text/xml body still opens the request stream, so the POST is sent with
          // zero-length content; the arguments travel in the query.
          string payload = string.Empty;
          string requestArgs = "&organizationid=" + organizationId + "&deviceid=" + deviceId;

          result.Uri = BuildIonApiRequestUri("openplatform.ion", IonApiRequestType.Action, "activatedevice", requestArgs);

          IonApiResultArgs args = null;
          // Fixed 15000 ms timeout.
          result.Status = SendIonApiCommand(IonApiHttpMethod.Post, result.Uri, "text/xml", payload, true, 15000, out args);
          if (result.Status == IonApiCallStatus.Completed)
            result.ResultArgs = args;
        }
      }
      catch (Exception ex)
      {
        result.Exception = ex;
      }
      return result;
    }

    public IonApiResult DeactivateDevice(string organizationId, string deviceId)
    {
      IonApiResult result = new IonApiResult();
      try
      {
        if (string.IsNullOrEmpty(organizationId) || string.IsNullOrEmpty(deviceId))
        {
          result.Status = IonApiCallStatus.Invalid;
          result.Exception = new ArgumentNullException();
        }
        else
        {
          string payload = string.Empty;
          string requestArgs = "&organizationid=" + organizationId + "&deviceid=" + deviceId;

          result.Uri = BuildIonApiRequestUri("openplatform.ion", IonApiRequestType.Action, "deactivatedevice", requestArgs);

          IonApiResultArgs args = null;
          // Fixed 15000 ms timeout, as in ActivateDevice.
          result.Status = SendIonApiCommand(IonApiHttpMethod.Post, result.Uri, "text/xml", payload, true, 15000, out args);
          if (result.Status == IonApiCallStatus.Completed)
            result.ResultArgs = args;
        }
      }
      catch (Exception ex)
      {
        result.Exception = ex;
      }
      return result;
    }

    public IonApiResult DeviceActivationInfo(string organizationId, string deviceId)
    {
      IonApiResult result = new IonApiResult();
      try
      {
        if (string.IsNullOrEmpty(organizationId) || string.IsNullOrEmpty(deviceId))
        {
          result.Status = IonApiCallStatus.Invalid;
          result.Exception = new ArgumentNullException();
        }
        else
        {
          string payload = string.Empty;
          string requestArgs = "&organizationid=" + organizationId + "&deviceid=" + deviceId;

          result.Uri = BuildIonApiRequestUri("openplatform.ion", IonApiRequestType.Action, "deviceactivationinfo", requestArgs);

          IonApiResultArgs args = null;
          // Unlike activate and deactivate, this uses this.Timeout rather than a fixed 15000 ms.
          result.Status = SendIonApiCommand(IonApiHttpMethod.Post, result.Uri, "text/xml", payload, true, this.Timeout, out args);
          if (result.Status == IonApiCallStatus.Completed)
            result.ResultArgs = args;
        }
      }
      catch (Exception ex)
      {
        result.Exception = ex;
      }
      return result;
    }
    #endregion
    #endregion
    #endregion
    #region "mediaio functions"

    /// <summary>
    /// Returns the raw reply bytes through buffer.
    /// </summary>
    public IonApiCallStatus GetDisplayOutputSnapshot(string output, out byte[] buffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var requestArgs = $"&output={output}";
      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("media.ion", IonApiRequestType.Select, "getdisplayoutputsnapshot", requestArgs);

      // Need Authentication
      var result = SendIonApiCommand(IonApiHttpMethod.Get, uri, null, null, true, timeout, out args);
      // buffer is null when no response was read at all, e.g. on a timeout.
      buffer = (args != null) ? args.DataPayload : null;
      return result;
    }

    public delegate void GetDisplayOutputSnapshotResultDelegate(IonApiCallStatus callStatus, byte[] buffer);
    public event GetDisplayOutputSnapshotResultDelegate GetDisplayOutputSnapshotAsyncComplete;

    public void GetDisplayOutputSnapshotAsync(string output, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var requestArgs = $"&output={output}";
      var uri = BuildIonApiRequestUri("media.ion", IonApiRequestType.Select, "getdisplayoutputsnapshot", requestArgs);

      // The bytes reach GetDisplayOutputSnapshotAsyncComplete through
      // GetDisplayOutputSnapshotResult.
      SendIonApiCommandAsync(IonApiHttpMethod.Get, uri, null, null, true, timeout, GetDisplayOutputSnapshotResult);
    }

    private void GetDisplayOutputSnapshotResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
    {
      if (GetDisplayOutputSnapshotAsyncComplete != null)
        try
        {
          GetDisplayOutputSnapshotAsyncComplete(callStatus, (resultArgs != null) ? resultArgs.DataPayload : null);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing GetDisplayOutputSnapshot results.", ex);
        }
    }

    /// <summary>
    /// Posts the image bytes as image/jpeg; WriteIonApiRequestPayload sends them unchanged.
    /// </summary>
    public IonApiCallStatus SetDisplayOutputSnapshot(string output, byte[] imgBuffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var requestArgs = $"&output={output}";
      string contentType = "image/jpeg";

      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("media.ion", IonApiRequestType.Action, "setdisplayoutputsnapshot", requestArgs);

      // Need Authentication
      return SendIonApiCommand(IonApiHttpMethod.Post, uri, contentType, imgBuffer, true, timeout, out args);
    }

    public delegate void SetDisplayOutputSnapshotResultDelegate(IonApiCallStatus callStatus);
    public event SetDisplayOutputSnapshotResultDelegate SetDisplayOutputSnapshotAsyncComplete;

    public void SetDisplayOutputSnapshotAsync(string output, byte[] imgBuffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var requestArgs = $"&output={output}";
      string contentType = "image/jpeg";
      var uri = BuildIonApiRequestUri("media.ion", IonApiRequestType.Action, "setdisplayoutputsnapshot", requestArgs);

      // The status reaches SetDisplayOutputSnapshotAsyncComplete through
      // SetDisplayOutputSnapshotResult.
      SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, contentType, imgBuffer, true, timeout, SetDisplayOutputSnapshotResult);
    }

    private void SetDisplayOutputSnapshotResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
    {
      if (SetDisplayOutputSnapshotAsyncComplete != null)
        try
        {
          SetDisplayOutputSnapshotAsyncComplete(callStatus);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing SetDisplayOutputSnapshot results.", ex);
        }
    }

    /// <summary>
    /// Same pattern as GetDisplayOutputSnapshot, for the selected tile and with no extra arguments.
    /// </summary>
    public IonApiCallStatus GetSelectedTileSnapshot(out byte[] buffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var requestArgs = string.Empty;

      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("media.ion", IonApiRequestType.Select, "getselectedtilesnapshot", requestArgs);

      // Need Authentication
      var result = SendIonApiCommand(IonApiHttpMethod.Get, uri, null, null, true, timeout, out args);
      buffer = (args != null) ? args.DataPayload : null;
      return result;
    }

    public delegate void GetSelectedTileSnapshotResultDelegate(IonApiCallStatus callStatus, byte[] buffer);
    public event GetSelectedTileSnapshotResultDelegate GetSelectedTileSnapshotAsyncComplete;

    public void GetSelectedTileSnapshotAsync(int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var requestArgs = string.Empty;
      var uri = BuildIonApiRequestUri("media.ion", IonApiRequestType.Select, "getselectedtilesnapshot", requestArgs);

      SendIonApiCommandAsync(IonApiHttpMethod.Get, uri, null, null, true, timeout, GetSelectedTileSnapshotResult);
    }

    private void GetSelectedTileSnapshotResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
    {
      if (GetSelectedTileSnapshotAsyncComplete != null)
        try
        {
          GetSelectedTileSnapshotAsyncComplete(callStatus, (resultArgs != null) ? resultArgs.DataPayload : null);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing GetSelectedTileSnapshot results.", ex);
        }
    }

    /// <summary>
    /// Same pattern as SetDisplayOutputSnapshot, for the selected tile.
    /// </summary>
    public IonApiCallStatus SetSelectedTileSnapshot(byte[] imgBuffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var requestArgs = string.Empty;
      string contentType = "image/jpeg";

      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("media.ion", IonApiRequestType.Action, "setselectedtilesnapshot", requestArgs);

      // Need Authentication
      return SendIonApiCommand(IonApiHttpMethod.Post, uri, contentType, imgBuffer, true, timeout, out args);
    }

    public delegate void SetSelectedTileSnapshotResultDelegate(IonApiCallStatus callStatus);
    public event SetSelectedTileSnapshotResultDelegate SetSelectedTileSnapshotAsyncComplete;

    public void SetSelectedTileSnapshotAsync(byte[] imgBuffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var requestArgs = string.Empty;
      string contentType = "image/jpeg";
      var uri = BuildIonApiRequestUri("media.ion", IonApiRequestType.Action, "setselectedtilesnapshot", requestArgs);

      SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, contentType, imgBuffer, true, timeout, SetSelectedTileSnapshotResult);
    }

    private void SetSelectedTileSnapshotResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
    {
      if (SetSelectedTileSnapshotAsyncComplete != null)
        try
        {
          SetSelectedTileSnapshotAsyncComplete(callStatus);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing SetSelectedTileSnapshot results.", ex);
        }
    }
    #endregion
    #region "security functions"

    public IonApiCallStatus AddUser(string userName, string password, UserRole role, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("security.ion", IonApiRequestType.Action, "adduser");

      // XAttribute escapes the name and password, and the role is sent as the enum member name via
      // ToString.
      XDocument requestContent = new XDocument(
              new XElement("security.ion",
                  new XElement("users",
                      new XElement("user",
                          new XAttribute("name", userName),
                          new XAttribute("password", password),
                          new XAttribute("role", role.ToString())))
              )
          );

      return SendIonApiCommand(IonApiHttpMethod.Post, uri, "text/xml", requestContent.ToString(), true, timeout, out args);
    }

    /// <summary>
    /// Reads the first user element of the reply, and its name and role fill outUser, with null as
    /// the third argument. A reply without a user element, or without those attributes, throws to
    /// the caller. outUser is null unless the call is Completed.
    /// </summary>
    public IonApiCallStatus CurrentUser(out IonApiUser outUser, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("security.ion", IonApiRequestType.Action, "currentuser");

      // Need Authentication
      var result = SendIonApiCommand(IonApiHttpMethod.Post, uri, "text/xml", null, true, timeout, out args);
      if (result == IonApiCallStatus.Completed)
      {
        var payload = XDocument.Parse(args.XmlPayload);
        var userElement = payload.Descendants("user").First();

        outUser = new IonApiUser(
          userElement.Attribute("name").Value,
          userElement.Attribute("role").Value,
          null);

        return result;
      }

      outUser = null;
      return result;
    }
    /// <summary>
    /// Removes the given username from TSM1000 IONAPI.
    /// </summary>
    /// <param name="userToRemove">The IonApiUser which needed to be removed from device.</param>
    /// <param name="timeout">Used to set the timeout for operation in millisecond.</param>
    /// <returns></returns>
    /// <remarks></remarks>
    public IonApiCallStatus RemoveUser(string userToRemove, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("security.ion", IonApiRequestType.Action, "removeuser");

      XDocument requestContent = new XDocument(
                new XElement("security.ion",
                    new XElement("users",
                        new XElement("user",
                            new XAttribute("name", userToRemove))
                    )));
      // Only the user name is sent.
      return SendIonApiCommand(IonApiHttpMethod.Post, uri, "text/xml", requestContent.ToString(), true, timeout, out args);
    }

    /// <summary>
    /// Builds one IonApiUser per user element from its name, role and id attributes. resultOutput
    /// is null unless the call is Completed, and an empty list when the reply holds no user
    /// element.
    /// </summary>
    public IonApiCallStatus Users(out List<IonApiUser> resultOutput, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("security.ion", IonApiRequestType.Action, "users");

      // Need Authentication
      var result = SendIonApiCommand(IonApiHttpMethod.Post, uri, null, null, true, timeout, out args);
      if (result == IonApiCallStatus.Completed)
      {
        var payload = XDocument.Parse(args.XmlPayload);
        var users = payload.Descendants("user");

        List<IonApiUser> outUsers = new List<IonApiUser>();
        foreach (var user in users)
        {
          outUsers.Add(new IonApiUser(
              user.Attribute("name").Value,
              user.Attribute("role").Value,
              user.Attribute("id").Value)
          );
        }

        resultOutput = outUsers;
      }
      else
        resultOutput = null;

      return result;
    }
    #endregion
    #region "dnetwork functions"
    public delegate void CheckInContentResultDelegate(IonApiCallStatus callStatus);
    public event CheckInContentResultDelegate CheckInContentAsyncComplete;

    public void CheckInFileAsync(string filePath, bool isPublic)
    {
      // The argument has no leading ampersand, which BuildIonApiRequestUri adds; isPublic appears
      // as True or False.
      var uri = BuildIonApiRequestUri("dnetwork.ion", IonApiRequestType.Action, "checkin", $"ispublic={isPublic}");
      // Uploads one file with a 60000 ms timeout.
      SendIonApiCommandUploadFile(uri, true, 60000, new List<string> { filePath }, null, CheckInContentResult);
    }

    public void CheckInContentAsync(string name, byte[] content, bool isPublic)
    {
      var uri = BuildIonApiRequestUri("dnetwork.ion", IonApiRequestType.Action, "checkin", $"name={name}&ispublic={isPublic}");
      // Sends the bytes as text/plain with a 5000 ms timeout; name goes into the query as given.
      SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, "text/plain", content, true, 5000, CheckInContentResult);
    }

    public void CheckInContentAsync(string name, string content, string contentType, bool isPublic)
    {
      var uri = BuildIonApiRequestUri("dnetwork.ion", IonApiRequestType.Action, "checkin", $"name={name}&ispublic={isPublic}");
      // For text/xml the string is written directly; for any other type it is written as UTF-8
      // bytes.
      SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, contentType, content, true, 5000, CheckInContentResult);
    }

    /// <summary>
    /// Shared by all three check-in calls, each of which reports through
    /// CheckInContentAsyncComplete.
    /// </summary>
    private void CheckInContentResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
    {
      if (CheckInContentAsyncComplete != null)
        try
        {
          CheckInContentAsyncComplete(callStatus);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing OemPackageAsync results.", ex);
        }
    }

    #endregion
    #region "system functions"

    public IonApiCallStatus SysInfo(out string filename, out byte[] buffer, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      // Fixed source argument sent with every sysinfo request.
      var requestArgs = "&source=0:0";

      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("system.ion", IonApiRequestType.Select, "sysinfo", requestArgs);

      // Need Authentication
      var result = SendIonApiCommand(IonApiHttpMethod.Get, uri, null, null, true, timeout, out args);
      // The reply's file name comes from Content-Disposition, and its bytes from the body; both
      // are null when no response was read.
      filename = (args != null) ? args.Filename : null;
      buffer = (args != null) ? args.DataPayload : null;
      return result;
    }

    public delegate void SysInfoResultDelegate(IonApiCallStatus callStatus, string filename, byte[] buffer);
    public event SysInfoResultDelegate SysInfoAsyncComplete;

    public void SysInfoAsync(int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      var requestArgs = "&source=0:0";
      var uri = BuildIonApiRequestUri("system.ion", IonApiRequestType.Select, "sysinfo", requestArgs);

      SendIonApiCommandAsync(IonApiHttpMethod.Get, uri, null, null, true, timeout, SysInfoResult);
    }

    private void SysInfoResult(IonApiCallStatus callStatus, IonApiResultArgs args)
    {
      // filename starts as an empty string, not null, so handlers get empty text whenever the call
      // did not complete.
      string filename = string.Empty;
      byte[] buffer = null;
      if (callStatus == IonApiCallStatus.Completed && args != null)
      {
        filename = args.Filename;
        buffer = args.DataPayload;
      }

      if (SysInfoAsyncComplete != null)
        try
        {
          SysInfoAsyncComplete(callStatus, filename, buffer);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing SysInfo results.", ex);
        }
    }


    #region long polling subscribe approach
    /// <summary>
    /// This approach implemented with LP subscription. Every new event information comes from a multipart stream of XML parts
    /// that will be parsed to IonApiEvent instances .
    /// </summary>
    /// <param name="events"></param>
    /// <param name="heartbeat"></param>
    /// <param name="timeout"></param>
    /// <remarks></remarks>
    public void Events(List<string> events, int heartbeat, int timeout = IONAPI_USEDEFAULTTIMEOUT)
    {
      // Builds one subs_N=EVENT=on argument per event name, numbering from 1, plus heartbeat.
      // Events a and b with heartbeat 10 give &subs_1=a=on&subs_2=b=on&heartbeat=10.
      var requestArgs = new StringBuilder();

      int subsIndex = 1;
      foreach (string eventName in events)
      {
        requestArgs.Append(string.Format("&subs_{0}={1}=on", subsIndex, eventName));
        subsIndex++;
      }
      requestArgs.Append(string.Format("&heartbeat={0}", heartbeat));

      var uri = BuildIonApiRequestUri("system.ion", IonApiRequestType.Select, "events", requestArgs.ToString());
      // The reader is created once, with heartbeat * 1000 passed to it. Later calls reuse it, so a
      // new heartbeat value reaches the reader only after CancelEvents.
      if (m_EventMultipartReader == null)
      {
        m_EventMultipartReader = new IonApiHelperMultipart(heartbeat * 1000);
        // OnEventPart is both subscribed here and passed as the multipart callback; CancelEvents
        // removes only the subscription.
        m_EventMultipartReader.ReadPartResult += OnEventPart;
      }

      SendIonApiCommandGetMultipart(uri, null, null, true, timeout, EventsResult, m_EventMultipartReader, OnEventPart);
    }
    /// <summary>
    /// Unsubscribes, asks the reader to stop and drops it, so the next Events call starts with a
    /// new reader. Does nothing when no reader exists.
    /// </summary>
    public void CancelEvents()
    {
      if (m_EventMultipartReader != null)
      {
        m_EventMultipartReader.ReadPartResult -= OnEventPart;
        m_EventMultipartReader.CancelReadParts();
        m_EventMultipartReader = null;
      }
    }
    public delegate void EventsResultDelegate(IonApiCallStatus callStatus);
    public event EventsResultDelegate EventsComplete;
    /// <summary>
    /// Reports only how the stream started (Completed after ReadParts, Error, Unauthorized or
    /// Cancelled); individual events arrive through EventsReceived.
    /// </summary>
    private void EventsResult(IonApiCallStatus callStatus, IonApiResultArgs args)
    {
      if (EventsComplete != null)
        try
        {
          EventsComplete(callStatus);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing Events results.", ex);
        }
    }

    #endregion
    public delegate void EventReceivedDelegate(IonApiCallStatus callStatus, IonApiEvent ev);
    public event EventReceivedDelegate EventsReceived;
    /// <summary>
    /// Handles one part of the event stream. Only Multipart status with bytes is parsed; any other
    /// status is forwarded to EventsReceived with a null event.
    /// </summary>
    private void OnEventPart(IonApiCallStatus callStatus, byte[] bytePart)
    {
      if (callStatus == IonApiCallStatus.Multipart && bytePart != null)
      {
        var stringPart = Encoding.UTF8.GetString(bytePart, 0, bytePart.Length);
        int startIndex = stringPart.IndexOf("<?xml"); //always first
        int stopIndex = stringPart.IndexOf("</ionrsp>"); //always last
        // A part without both an XML declaration and a closing ionrsp tag is reported as Error
        // with a null event.
        if (startIndex != -1 && stopIndex != -1)
        {
          // Keeps the text from the XML declaration through the end of the closing tag; 9 is the
          // length of </ionrsp>. With the declaration at index 0 and the tag at index 100, the
          // substring is 109 characters long.
          var xmlPayload = stringPart.Substring(startIndex, (stopIndex - startIndex) + 9); //9 is lenght of ionrsp
          XDocument xdoc = XDocument.Parse(xmlPayload);

          // Builds one IonApiEvent per event element. The timestamp is parsed with the invariant
          // culture and throws when absent or malformed, and InnerXml concatenates the child
          // elements' XML.
          var events = from entry in xdoc.Descendants("event")
                       select new IonApiEvent()
                       {
                         Timestamp = DateTime.Parse(((string)entry.Attribute("timestamp")), System.Globalization.CultureInfo.InvariantCulture),
                         Source = (string)entry.Attribute("source"),
                         Type = (string)entry.Attribute("type"),
                         InnerXml = string.Concat(entry.Elements())
                       };


          // The query runs lazily here, so a parse error surfaces inside this loop, possibly after
          // earlier events were already delivered.
          foreach (var ev in events)
          {
            try
            {
              EventsReceived?.Invoke(IonApiCallStatus.Multipart, ev);
            }
            catch (Exception ex)
            {
              throw new IonApiException("Client delegate caused an exception while processing Events results.", ex);
            }
          }
        }
        else
        {
          try
          {
            EventsReceived?.Invoke(IonApiCallStatus.Error, null);
          }
          catch (Exception ex)
          {
            throw new IonApiException("Client delegate caused an exception while processing Events results.", ex);
          }
        }
      }
      else
      {
        try
        {
          EventsReceived?.Invoke(callStatus, null);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing Events results.", ex);
        }

      }
    }

    /// <summary>
    /// Blocking echo. output is the text of ionrsp/system.ion/echo/param, and null when the call
    /// did not complete or the payload is empty.
    /// </summary>
    public IonApiCallStatus Echo(string text, out string output)
    {
      string requestArgs = "&text=" + text;

      IonApiResultArgs args = null;
      var uri = BuildIonApiRequestUri("system.ion", IonApiRequestType.Select, "echo", requestArgs);

      var result = SendIonApiCommand(IonApiHttpMethod.Get, uri, null, null, true, IONAPI_USEDEFAULTTIMEOUT, out args);
      output = null;
      if (result == IonApiCallStatus.Completed && args != null && !string.IsNullOrEmpty(args.XmlPayload))
      {
        var xdoc = XDocument.Parse(args.XmlPayload);
        output = xdoc?.Element("ionrsp")?.Element("system.ion")?.Element("echo")?.Element("param").Value;
      }
      return result;
    }
    /// <summary>
    /// Sends the same echo request wrapped in IonApiResult. Any exception is captured in
    /// result.Exception instead of thrown.
    /// </summary>
    public IonApiResult Echo(string text)
    {
      IonApiResult result = new IonApiResult();

      try
      {
        IonApiResultArgs args = null;
        string requestArgs = "&text=" + text;

        result.Uri = BuildIonApiRequestUri("system.ion", IonApiRequestType.Select, "echo", requestArgs);
        result.Status = SendIonApiCommand(IonApiHttpMethod.Get, result.Uri, null, null, true, IONAPI_USEDEFAULTTIMEOUT, out args);
        if (result.Status == IonApiCallStatus.Completed)
        {
          result.ResultArgs = args;
          if (args != null && !string.IsNullOrEmpty(args.XmlPayload))
          {
            var output = result.ResultArgs.XmlDataPayload;
            // Stores the param text in the result under the key output.
            args.SetResponseDataElement("output", output.Element("param").Value);
          }
        }
      }
      catch (Exception ex)
      {
        result.Exception = ex;
      }
      return result;
    }

    /// <summary>
    /// Returns the raw healthstatus reply in ResultArgs on Completed, using the client-wide
    /// timeout.
    /// </summary>
    public IonApiResult HealthStatus()
    {
      IonApiResult result = new IonApiResult();

      try
      {
        IonApiResultArgs args = null;

        result.Uri = BuildIonApiRequestUri("system.ion", IonApiRequestType.Select, "healthstatus");
        result.Status = SendIonApiCommand(IonApiHttpMethod.Get, result.Uri, null, null, true, IONAPI_USEDEFAULTTIMEOUT, out args);
        if (result.Status == IonApiCallStatus.Completed)
          result.ResultArgs = args;
      }
      catch (Exception ex)
      {
        result.Exception = ex;
      }
      return result;
    }

    public delegate void OemPackageResultDelegate(IonApiCallStatus callStatus);
    public event OemPackageResultDelegate OemPackageAsyncComplete;

    /// <summary>
    /// When add is true, uploads the package file with a 60000 ms timeout and sends the hash, in
    /// decimal, in the x-oem-id header. Otherwise it sends a bodiless POST with command=remove and
    /// a 2000 ms timeout, and path is not used. Both report through OemPackageAsyncComplete.
    /// </summary>
    public void OemPackageAsync(string path, bool add, long hash)
    {
      Uri uri = null;
      if (add)
      {
        uri = BuildIonApiRequestUri("system.ion", IonApiRequestType.Action, "oempackage", "command=add");
        var headers = new Dictionary<string, string>();
        headers["x-oem-id"] = hash.ToString();
        this.SendIonApiCommandUploadFile(uri, true, 60000, new List<string> { path }, headers, OemPackageResult);
      }
      else
      {
        uri = BuildIonApiRequestUri("system.ion", IonApiRequestType.Action, "oempackage", "command=remove");
        SendIonApiCommandAsync(IonApiHttpMethod.Post, uri, "text/xml", null, true, 2000, OemPackageResult);
      }
    }

    private void OemPackageResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
    {
      if (OemPackageAsyncComplete != null)
        try
        {
          OemPackageAsyncComplete(callStatus);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing OemPackageAsync results.", ex);
        }
    }

    public delegate void UpdateFirmwareResultDelegate(IonApiCallStatus callStatus);
    public event UpdateFirmwareResultDelegate UpdateFirmwareAsyncComplete;

    /// <summary>
    /// Checks the file up front, so a missing file throws synchronously before any request is made.
    /// The upload uses a 120000 ms timeout and reports through UpdateFirmwareAsyncComplete.
    /// </summary>
    public void UpdateFirmwareAsync(string filePath)
    {
      if (!File.Exists(filePath))
        throw new FileNotFoundException();

      Uri uri = BuildIonApiRequestUri("system.ion", IonApiRequestType.Action, "updatefirmware");
      SendIonApiCommandUploadFile(uri, true, 120000, new List<string> { filePath }, null, UpdateFirmwareResult);
    }

    /// <summary>
    /// Forwards only the status. An exception from a handler is wrapped in IonApiException here,
    /// and wrapped again by OnSendIonApiCommandUploadFileCompleted.
    /// </summary>
    private void UpdateFirmwareResult(IonApiCallStatus callStatus, IonApiResultArgs resultArgs)
    {
      if (UpdateFirmwareAsyncComplete != null)
        try
        {
          UpdateFirmwareAsyncComplete(callStatus);
        }
        catch (Exception ex)
        {
          throw new IonApiException("Client delegate caused an exception while processing UpdateFirmwareAsync results.", ex);
        }
    }
    #endregion
  }
}
