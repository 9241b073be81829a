/*
 * Connects to a local JSON-RPC 2.0 capture service over HTTP and receives its events either
 * through a WebSocket or through a long-polling loop. One instance, built with the parameterless
 * constructor, is the main client; further instances built from it are devices that copy its
 * client handle and register in its dictionary, so that events tagged with their device handle are
 * routed to them. Every request is built as JSON text and sent through RequestAsync, which maps
 * HTTP failures, server errors and optional property payloads into a RequestResult. Event JSON
 * from either transport goes through RetrieveCaptureEvent before it reaches OnCaptureEvent. The
 * main client must be opened first, because device opens, property calls, waits and closes all
 * embed a handle set by OpenAsync.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ElriZo.Capture
{
    /// <summary>
    /// Serves as both the main client and a device. Whether deviceHandle and mainClientCore are set
    /// decides which role an instance plays.
    /// </summary>
    public class CaptureCore : ICapture, IDisposable
    {
        /// <summary>
        /// Zero means no client is open. OpenAsync uses a nonzero value to switch from an
        /// openclient request to an opendevice request. Device instances copy it once, at
        /// construction.
        /// </summary>
        protected long					clientHandle;
        /// <summary>
        /// Exists only while a long-polling loop runs. StartLongPolling creates it, the loop
        /// disposes it and sets it back to null, and CloseAsync and Dispose cancel it when it is
        /// present.
        /// </summary>
        protected CancellationTokenSource cancellationTokenForLongPolling;
        /// <summary>
        /// Milliseconds passed as the timeout argument to each wait in the polling loop.
        /// </summary>
        private const int LONG_POLLING_TIMEOUT = 10000; // timeout of 10 seconds
        private const int DISABLE_KEEP_ALIVE = 0; // no keep alive
        /// <summary>
        /// Nonzero only on a device instance after a successful opendevice. Close and property
        /// calls then use it instead of clientHandle.
        /// </summary>
        protected long deviceHandle;
        protected CaptureDeviceInfo deviceInfo;
        /// <summary>
        /// Null on the main client. Device instances call back through it to register and
        /// unregister themselves.
        /// </summary>
        private readonly CaptureCore mainClientCore;
        /// <summary>
        /// Maps device handles to device instances and is filled only on the main client. All
        /// access goes through lock(this).
        /// </summary>
        private readonly Dictionary<long, CaptureCore> deviceInterfacesList = new Dictionary<long, CaptureCore>();
        /// <summary>
        /// Written as the JSON-RPC id of each request. RequestAsync increments it after every
        /// attempt that gets an HTTP response, and CreateWebSocket increments it once for its
        /// initial wait message.
        /// </summary>
        protected int jsonId = 1;
        /// <summary>
        /// Stays empty until OpenAsync succeeds on a device. It then holds the guid string that was
        /// passed in.
        /// </summary>
        protected string deviceGuid = "";

        /// <summary>
        /// Uses the same host, port and path as captureWebSocketUrl, only over plain HTTP. Every
        /// request and every long-polling wait is posted here.
        /// </summary>
        public string captureUrl = "http://127.0.0.1:18481/Capture/v1/api";
        public string captureWebSocketUrl = "ws://127.0.0.1:18481/Capture/v1/api";

        protected ClientWebSocket clientWebSocket;
        protected Task<bool> consumerWebSocket = null;
        private Task<bool> consumerLongPolling = null;

        private bool dontUseWebSocket;

        /// <summary>
        /// ClientWebSocket works here. Read when a client opens, it gates the start of both the
        /// WebSocket and the long polling.
        /// </summary>
        private bool SupportsWebSocket => true;

        /// <summary>
        /// Builds a main client with the WebSocket allowed by default.
        /// </summary>
        public CaptureCore()
        {
            dontUseWebSocket = false;
        }

        /// <summary>
        /// Builds a device bound to an existing main client. The cast throws if the argument is
        /// another ICapture implementation. The handle is copied now, so if the main client is not
        /// open yet the copy is 0 and a later OpenAsync sends openclient instead of opendevice.
        /// </summary>
        public CaptureCore(ICapture clientCore)
        {
            mainClientCore = (CaptureCore)clientCore;
            this.clientHandle = mainClientCore.clientHandle;
        }

        #region public overriden methods
        /// <summary>
        /// Read only when OpenAsync first stores a client handle. Changing it afterwards does not
        /// switch a transport that is already running.
        /// </summary>
        public override bool DoNotUseWebSocket
        {
            get
            {
                return dontUseWebSocket;
            }
            set
            {
                dontUseWebSocket = value;
            }
        }
        /// <summary>
        /// Standard dispose pattern. The finalizer is suppressed because Dispose(true) has already
        /// released the polling token.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        public override string Guid
        {
            get
            {
                return deviceGuid;
            }
        }
	    
        /// <summary>
        /// The setter casts, so assigning any other ICaptureDeviceInfo implementation throws.
        /// </summary>
        public override ICaptureDeviceInfo DeviceInfo
        {
            get
            {
                return deviceInfo;
            }
            set
            {
                deviceInfo = (CaptureDeviceInfo)value;
            }
        }
        /// <inheritdoc cref="ICapture.OpenAsync(string, CancellationToken)"/>
        public override Task<long> OpenAsync(string strAppInfoOrDevice, CancellationToken cancellationToken)
        {
            // By default this is an openclient request, with the argument spliced in raw as
            // params, so the argument must already be JSON object text.
            string jsonRPC = "{\"jsonrpc\":\"2.0\",\"method\":\"openclient\",\"params\":" + strAppInfoOrDevice + ",\"id\":" + jsonId.ToString() + "}";
            // Once a client handle exists and the argument does not contain "AppId" (in any case),
            // the argument is treated as a device guid and quoted. For example, with clientHandle
            // 42 and "abc", params becomes {"handle":42,"guid":"abc"}.
            if (clientHandle != 0 && strAppInfoOrDevice.IndexOf("AppId", StringComparison.OrdinalIgnoreCase) == -1)
            {
                jsonRPC = "{\"jsonrpc\":\"2.0\",\"method\":\"opendevice\",\"params\":" + "{" + "\"handle\":" + clientHandle.ToString() + ",\"guid\":\"" + strAppInfoOrDevice + "\"}" + ",\"id\":" + jsonId.ToString() + "}";
            }

            // The continuation may overwrite the returned code in place. That lets transport setup
            // failures replace a success from the server.
            return RequestAsync(false, jsonRPC, cancellationToken).ContinueWith(
                res => 
                {
                    // Only a success code with a "result" member goes further. Otherwise the
                    // server's code and message pass through unchanged.
                    if (SktErrors.SKTSUCCESS(res.Result.Result) && res.Result.JsonResult["result"] != null)
                    {

                        // A result that lacks a handle is turned into the failure code set just
                        // below.
                        JToken result = res.Result.JsonResult["result"]["handle"];
                        if (result == null)
                        {
                            res.Result.Result = -11;
                        }
                        else if (clientHandle == 0)
                        {
                            // Cleared before the transport starts, so the next StartLongPolling
                            // makes a fresh token source.
                            cancellationTokenForLongPolling = null;

                            // A zero clientHandle here means this was an openclient request, so
                            // the returned handle belongs to the client.
                            this.clientHandle = (long)result;
                            // The shared helper gets the client handle narrowed to an int.
                            AndroidExtension.ClientHandle = (int)result;

                            if (SupportsWebSocket)
                            {
                                if (!DoNotUseWebSocket)
                                {
                                    // Wait blocks this continuation until the socket connects and
                                    // the first wait message is sent. The task from OpenAsync
                                    // therefore completes only after event delivery is set up.
                                    CreateWebSocket(clientHandle).ContinueWith(resSocket =>
                                    {
                                        if (!SktErrors.SKTSUCCESS(resSocket.Result))
                                        {
                                            // When WebSockets are not supported, the code falls
                                            // back to long polling and reports success, so callers
                                            // see an open client either way.
                                            if (resSocket.Result == SktErrors.SKTERR_WEB_SOCKET_NOT_SUPPORTED)
                                            {
                                                // cross platform environment; start long polling
                                                StartLongPolling();
                                                res.Result.Result = SktErrors.SKTSUCCESS_CODE;
                                            }
                                            else
                                            {
                                                // Any other socket failure is returned to the
                                                // caller. The client is then closed, which sends
                                                // close on clientHandle and resets it to 0.
                                                res.Result.Result = resSocket.Result;

                                                // make sure this client is closed
                                                CloseAsync(cancellationToken).Wait();
                                            }
                                        }
                                        return resSocket.Result;
                                    }).Wait();
                                }
                                else
                                {
                                    StartLongPolling();
                                }
                            }
                        }
                        else
                        {
                            // Device open: the handle is registered with the main client.
                            // Dictionary.Add throws if that handle is already registered, and that
                            // faults the returned task.
                            this.deviceHandle = (long)result;
                            this.deviceGuid = strAppInfoOrDevice;
                            // add this device to the list of device interfaces so the 
                            // Capture Event and notifications are send to the device encapsulated in
                            // its own device interface
                            mainClientCore.AddDeviceInterface(this.deviceHandle, this);
                        }
                    }
                    // Returns the server code, the missing-handle code, or a code from socket
                    // setup.
                    return res.Result.Result;
                }
                );
        }

        /// <summary>
        /// Starts a background loop that posts one waitforcaptureevent per iteration and dispatches
        /// each event it gets. It stops after delivering a close event, or when cancellation is
        /// seen after a wait returns.
        /// </summary>
        protected void StartLongPolling()
        {
            SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "Starting Long Polling task...");
            cancellationTokenForLongPolling = new CancellationTokenSource();

            consumerLongPolling = Task.Run(async () =>
            {
                bool bTerminated = false;
                // loop first in case more than once message came at once
                while (!bTerminated)
                {
                    // Cancelling the token makes RequestAsync either throw before sending or catch
                    // the cancelled post. Either way this await returns a non-success WaitResult
                    // instead of throwing.
                    var result = await WaitForCaptureEventAsync(LONG_POLLING_TIMEOUT, cancellationTokenForLongPolling.Token);

                    // Only an exact success code is dispatched. Any other code is dropped and the
                    // loop polls again.
                    if (SktErrors.SKTSUCCESS(result.code) && result.code == SktErrors.SKTSUCCESS_CODE)
                    {
                        // terminate if a close event
                        if(result.captureEvent.EventID == DeviceConstants.CAPTURE_EVENT_CLOSE)
                        {
                            // The close event is still passed to OnCaptureEvent below before the
                            // loop exits.
                            bTerminated = true;
                        }
                        OnCaptureEvent(this, result.captureDevice, result.captureEvent);
                    }

                    // The OR keeps a termination caused by a close event even when no cancellation
                    // was requested.
                    bTerminated |= cancellationTokenForLongPolling.IsCancellationRequested;
                }
                // Disposes the source and clears the shared field, so a later CloseAsync or
                // Dispose skips cancelling it.
                cancellationTokenForLongPolling.Dispose();
                cancellationTokenForLongPolling = null;

                SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "Long Polling task is terminated...");

                return bTerminated;
            });
        }

        /// <inheritdoc cref="ICapture.CloseAsync(CancellationToken)"/>
        public override Task<long> CloseAsync(CancellationToken cancellationToken)
        {
            // A device closes its own device handle, while the main client closes its client
            // handle.
            long handle = this.deviceHandle == 0 ? this.clientHandle : this.deviceHandle;

            string jsonRPC = "{\"jsonrpc\":\"2.0\",\"method\":\"close\",\"params\":{" + "\"handle\":" + handle.ToString() + "},\"id\":" + jsonId.ToString() + "}";

            // Local cleanup runs whatever code the server returned, so local state is reset even
            // when the close request failed.
            return RequestAsync(false, jsonRPC, cancellationToken).ContinueWith(result =>
            {
                if (deviceHandle != 0)
                {
                    // Once the device is unregistered, events carrying its handle resolve to the
                    // main client in RetrieveCaptureEvent.
                    mainClientCore.RemoveDeviceInterface(deviceHandle);
                    deviceHandle = 0;
                }
                else
                {
                    if (cancellationTokenForLongPolling != null)
                    {
                        // Cancelling ends the polling loop after its current wait returns, either
                        // at once because the cancelled post comes back or when the wait
                        // completes.
                        cancellationTokenForLongPolling.Cancel();
                    }

                    // Resetting to 0 makes the next OpenAsync send openclient again.
                    this.clientHandle = 0;
                }
                return result.Result.Result;
            });
        }

        /// <inheritdoc cref="ICapture.SetPropertyAsync(ICaptureProperty)"/>
        public override Task<PropertyResult> SetPropertyAsync(ICaptureProperty captureProperty, CancellationToken cancellationToken)
        {
            // The cast throws for other ICaptureProperty implementations. The object is kept so it
            // can be returned on failure.
            var property = (CaptureProperty)captureProperty;
            long handle = this.deviceHandle == 0 ? this.clientHandle : this.deviceHandle;
            // The request is assembled in three pieces: this prefix, the serialized property, and
            // a suffix that closes params and adds the id.
            string jsonRPC = "{\"jsonrpc\":\"2.0\",\"method\":\"setproperty\",\"params\":{" + "\"handle\":"
                + handle.ToString()
                + ",\"property\":";

            string propertyJson = this.SerializeProperty(property);

            string jsonend = "},\"id\":" + jsonId.ToString() + "}";
            string serializeJson = jsonRPC + propertyJson + jsonend;
            // Passing true makes RequestAsync decode the returned property into the result.
            return RequestAsync(true, serializeJson, cancellationToken).ContinueWith(res =>
            {
                var prop = res.Result.GetPropertyResult();
                if (!SktErrors.SKTSUCCESS(prop.Result))
                {
                    // in case of error the property property member has the property that failed
                    // because partial data may have found incorrect. We send back the property sent
                    // instead of property contained in the result from the server.
                    prop.Property = property;
                }
                return prop;
            });
        }

        /// <inheritdoc cref="ICapture.GetPropertyAsync(ICaptureProperty)"/>
        public override Task<PropertyResult> GetPropertyAsync(ICaptureProperty captureProperty, CancellationToken cancellationToken)
        {
            // Builds the same request shape as SetPropertyAsync, differing only in the method
            // name. The property still carries its id, its type and, for types that have one, its
            // value.
            var property = (CaptureProperty)captureProperty;
            long handle = this.deviceHandle == 0 ? this.clientHandle : this.deviceHandle;
            string jsonRPC = "{\"jsonrpc\":\"2.0\",\"method\":\"getproperty\",\"params\":{" + "\"handle\":"
                + handle.ToString()
                + ",\"property\":";

            string propertyJson = this.SerializeProperty(property);

            string jsonend = "},\"id\":" + jsonId.ToString() + "}";
            string serializeJson = jsonRPC + propertyJson + jsonend;

            return RequestAsync(true, serializeJson, cancellationToken).ContinueWith(res =>
            {
                var prop = res.Result.GetPropertyResult();
                if (!SktErrors.SKTSUCCESS(prop.Result))
                {
                    // in case of error the property property member has the property that failed
                    // because partial data may have found incorrect. We send back the property sent
                    // instead of property contained in the result from the server.
                    prop.Property = property;
                }

                return prop;
            });

        }

        /// <inheritdoc cref="ICapture.WaitForCaptureEventAsync(int, CancellationToken)"/>
        public override Task<WaitResult> WaitForCaptureEventAsync(int ulTimeout, CancellationToken cancellationToken)
        {
            // Always uses the client handle, even on a device instance, because events for every
            // device arrive through the client.
            string jsonrpc = "{\"jsonrpc\":\"2.0\",\"method\":\"waitforcaptureevent\",\"params\":{" + "\"handle\":" + clientHandle.ToString() + "},\"id\":" + jsonId.ToString() + "}";

            return RequestAsync(false, jsonrpc, cancellationToken).ContinueWith(res =>
            {
                // A task cancelled before sending, or one that faulted, is mapped to a fixed
                // wait-failure code instead of rethrowing. That keeps the polling loop running
                // until it checks for cancellation.
                if (res.IsFaulted || res.IsCanceled)
                {
                    return new WaitResult { code = SktErrors.SKTERR_LONGPOLLING_WAIT_FAILED, message = "Long Polling wait failed" };
                }

                WaitResult wr = new WaitResult { code = res.Result.Result, message = res.Result.Message };
                // Only an exact success code is decoded. Other codes are returned with the
                // server's message.
                if (SktErrors.SKTSUCCESS(res.Result.Result) && res.Result.Result == SktErrors.SKTSUCCESS_CODE)
                {
                    try
                    {
                        // When a required numeric field is missing, the Newtonsoft JToken cast
                        // throws ArgumentNullException, and the catch below maps that to the
                        // invalid-JSON code.
                        var result = RetrieveCaptureEvent(res.Result.JsonResult);
                        wr.captureDevice = result.Item1;
                        wr.captureEvent = result.Item2;
                    }
                    catch (ArgumentNullException)
                    {
                        wr.code = SktErrors.SKTERR_INVALID_JSON_RESULT;
                    }
                }

                return wr;
            });

        }
        #endregion

        #region protected virtual methods
        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed. 
        protected virtual void Dispose(bool disposing)
        {
            // Cancels and disposes the polling token source, which stops the polling loop after
            // its current wait returns.
            if (disposing)
            {
                if (cancellationTokenForLongPolling != null)
                {
                    cancellationTokenForLongPolling.Cancel();
                    cancellationTokenForLongPolling.Dispose();
                }
            }
        }

        #endregion protected methods
        #region protected methods

        /// <summary>
        /// perform the HTPP request
        /// </summary>
        /// <param name="property">indicates if we are expecting a property or not</param>
        /// <param name="jsonRpc">JSONRPC request</param>
        /// <param name="cancellationToken">CancellationToken used for the asynchronous operation</param>
        protected async Task<RequestResult> RequestAsync(bool property, string jsonRpc, CancellationToken cancellationToken)
        {
            // Posts one JSON-RPC request and returns the outcome as a RequestResult. A non-2xx
            // status leaves the failed-to-connect default in place. A specific connection-drop
            // message is retried up to 10 times, 0.5 s apart, which gives at most 11 attempts and
            // about 5 s of delay.
            bool retryPostAsync = true;
            int numberOfPostAsyncRetry = 0;
            RequestResult requestResult = new RequestResult();
            // A new HttpClient is created for each call and disposed when the call ends.
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                requestResult.Result = SktErrors.SKTERR_FAILED_TO_CONNECT_SERVER;
                requestResult.Message = "Could not send the request to the server";

                // Cancellation before sending throws out of this method, so the task is cancelled
                // rather than returning a code. WaitForCaptureEventAsync checks for exactly that
                // case.
                cancellationToken.ThrowIfCancellationRequested();

                while (retryPostAsync)
                {
                    retryPostAsync = false;
                    try
                    {
                        SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "About to send the request:");
                        SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, jsonRpc);
                        SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "to:");
                        SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, captureUrl);

                        // Cancellation during the post surfaces as an exception and is caught
                        // below. It is reported as failed-to-connect rather than propagated.
                        var response = await client.PostAsync(captureUrl, new StringContent(jsonRpc, Encoding.UTF8, "application/json"), cancellationToken);

                        if (response.IsSuccessStatusCode)
                        {
                            string jsonString = await response.Content.ReadAsStringAsync();

                            SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "Received the response:");
                            SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, jsonString);

                            try
                            {
                                // CheckForError builds a fresh RequestResult, which replaces the
                                // failed-to-connect default set above.
                                requestResult = CheckForError(Newtonsoft.Json.Linq.JObject.Parse(jsonString));
                            }
                            catch (Newtonsoft.Json.JsonReaderException ex)
                            {
                                requestResult.Result = SktErrors.SKTERR_INVALID_JSON_RESULT;
                                requestResult.Message = ex.Message;
                                SktDebug.DBGSKT_MSG(DebugTraceLevel.Error, "Unable to read the result: " + ex.Message);
                            }

                            // Property decoding happens only on success. An error response keeps
                            // the server's code and message.
                            if (SktErrors.SKTSUCCESS(requestResult.Result) & property)
                            {
                                requestResult = CheckForCompleteProperty(requestResult);
                            }
                        }
                        else
                        {
                            SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "Received an error:");
                            SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, String.Format("Status Code: {0}", response.StatusCode));
                        }
                        // Runs after every attempt that got any HTTP response. Attempts that threw
                        // skip it, so a retry reuses the same id.
                        jsonId++;
                    }
                    catch (HttpRequestException ex)
                    {
                        SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "HttpRequestException exception while sending a HttpClient request:");
                        SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "Message: " + ex.Message);
                        requestResult.Result = SktErrors.SKTERR_FAILED_TO_CONNECT_SERVER;
                        requestResult.Message = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "Exception while sending a HttpClient request:");
                        SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "Message: " + ex.Message);
                        requestResult.Result = SktErrors.SKTERR_FAILED_TO_CONNECT_SERVER;
                        requestResult.Message = ex.Message;
                        // the connection may drop on some platforms; retry a few times
                        if (ex.Message.Contains("unexpected end of stream on com.android.okhttp.Address@"))
                        {
                            // After 10 retries, the 11th matching failure leaves the loop with the
                            // failure code already set.
                            if (numberOfPostAsyncRetry == 10)
                            {
                                break;
                            }
                            retryPostAsync = true;
                            numberOfPostAsyncRetry++;
                            await Task.Delay(TimeSpan.FromSeconds(0.5));
                        }
                    }
                }
            }
            return requestResult;
        }


        /// <summary>
        /// Opens the WebSocket and sends a single waitforcaptureevent over it to subscribe to
        /// events, then starts a background receive loop. It returns success, the not-supported
        /// code when the socket cannot be created, or the code below when connecting or sending
        /// fails.
        /// </summary>
        protected async Task<long> CreateWebSocket(long clientHandle)
        {
            long createSocketResult = SktErrors.SKTSUCCESS_CODE;

            try
            {
                clientWebSocket = new ClientWebSocket();
                // An interval of zero seconds disables keep-alive pings on this socket.
                clientWebSocket.Options.KeepAliveInterval = TimeSpan.FromSeconds(DISABLE_KEEP_ALIVE);

                string waitCapture = "{\"jsonrpc\":\"2.0\",\"method\":\"waitforcaptureevent\",\"params\":{" + "\"handle\":" + clientHandle.ToString() + "},\"id\":" + jsonId.ToString() + "}";

                ArraySegment<byte> waitForCaptureArray = new ArraySegment<byte>(Encoding.UTF8.GetBytes(waitCapture));

                // The id is used up here because this message never goes through RequestAsync.
                jsonId++;

                try
                {
                    // Neither call can be cancelled, since the caller's token is not passed in.
                    await clientWebSocket.ConnectAsync(new System.Uri(captureWebSocketUrl), System.Threading.CancellationToken.None);

                    await clientWebSocket.SendAsync(waitForCaptureArray, WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
                }
                catch (Exception)
                {
                    // Covers any failure while connecting or sending. No receive loop is started
                    // in that case.
                    createSocketResult = -53;
                }
            }
            catch (NotSupportedException)
            {
                createSocketResult = SktErrors.SKTERR_WEB_SOCKET_NOT_SUPPORTED;
            }

            if (SktErrors.SKTSUCCESS(createSocketResult))
            {
                // Reads frames into a 512-byte buffer and collects them in a MemoryStream until
                // EndOfMessage. For example, a 1300-byte text message could arrive as receives of
                // 512, 512 and 276 bytes.
                consumerWebSocket = Task.Run(async () =>
                {
                    bool bTerminated = false;
                    byte[] buffer = new byte[512];
                    ArraySegment<byte> segment = new ArraySegment<byte>(buffer);
                    while (!bTerminated)
                    {
                        WebSocketReceiveResult receiveResult = null;
                        using (var ms = new System.IO.MemoryStream())
                        {
                            try
                            {
                                ms.Seek(0, System.IO.SeekOrigin.Begin);
                                receiveResult = await clientWebSocket.ReceiveAsync(segment, System.Threading.CancellationToken.None);
                                ms.Write(segment.Array, segment.Offset, receiveResult.Count);
                            }
                            catch (WebSocketException)
                            {
                                // A socket failure is reported to listeners as a close event
                                // carrying the server-not-running code. The loop then ends.
                                var captureEvent = new CaptureEvent { eventID = DeviceConstants.CAPTURE_EVENT_CLOSE, dataType = DeviceConstants.CAPTURE_EVENT_TYPE_LONG, dataLong = SktErrors.SKTERR_SERVER_NOT_RUNNING };
                                OnCaptureEvent(this, this, captureEvent);
                                bTerminated = true;
                                continue;
                            }

                            // A close frame from the server ends the loop without raising any
                            // event.
                            if (receiveResult.MessageType == WebSocketMessageType.Close)
                            {
                                bTerminated = true;
                                continue;
                            }

                            // Only text frames are decoded. Binary frames are read once and then
                            // discarded.
                            if (receiveResult.MessageType == WebSocketMessageType.Text)
                            {
                                while (!receiveResult.EndOfMessage)
                                {
                                    receiveResult = await clientWebSocket.ReceiveAsync(segment, System.Threading.CancellationToken.None);
                                    ms.Write(segment.Array, segment.Offset, receiveResult.Count);
                                }
                                // Rewinds the stream so the reader starts at the first byte that
                                // was written.
                                ms.Seek(0, System.IO.SeekOrigin.Begin);
                                string jsonString;
                                using (var reader = new System.IO.StreamReader(ms, Encoding.UTF8))
                                {
                                    jsonString = reader.ReadToEnd();
                                }

                                SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "Receive from the websocket:");
                                SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, jsonString);
                                ProcessWebsocketMessage(jsonString);
                            }
                        }
                    }
                    return bTerminated;
                });
            }

            return createSocketResult;
        }

        /// <summary>
        /// Decodes one WebSocket text message and raises at most one event. Replies that decode to
        /// CAPTURE_EVENT_NONE, such as an empty result acknowledging a request, leave captureEvent
        /// null and raise nothing.
        /// </summary>
        protected virtual void ProcessWebsocketMessage(string jsonResult)
        {
            ICaptureEvent captureEvent = null;
            ICaptureDevice captureDevice = this;
            try
            {
                Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(jsonResult);

                var result = RetrieveCaptureEvent(json);
                if (result.Item2.EventID != DeviceConstants.CAPTURE_EVENT_NONE)
                {
                    captureDevice = result.Item1;
                    captureEvent = result.Item2;
                }
            }
            catch (ArgumentNullException)
            {
                // Missing fields that are required for the event type are reported as an error
                // event with the invalid-JSON code.
                captureEvent = new CaptureEvent { eventID = DeviceConstants.CAPTURE_EVENT_ERROR, dataType = DeviceConstants.CAPTURE_EVENT_TYPE_LONG, dataLong = SktErrors.SKTERR_INVALID_JSON_RESULT };
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                System.Console.WriteLine("JSON Parse exception: " + ex.Message);
                captureEvent = new CaptureEvent { eventID = DeviceConstants.CAPTURE_EVENT_ERROR, dataType = DeviceConstants.CAPTURE_EVENT_TYPE_LONG, dataLong = SktErrors.SKTERR_INVALID_JSON_RESULT };
            }

            // only call an event if we were able to decode one
            // we could have found a message we don't know about - discard it
            if (captureEvent != null)
            {
                OnCaptureEvent(this, captureDevice, captureEvent);
            }
        }
        #endregion protected class methods

        // perform basic check as if the JsonResult has the key result or error
        // it will be processed accordingly otherwith an error will be set;
        protected RequestResult CheckForError(Newtonsoft.Json.Linq.JObject jsonResponse)
        {
            // Keeps the whole parsed response, so later steps can read the "result" member. Result
            // and Message change only when an "error" member is present.
            var requestResult = new RequestResult
            {
                JsonResult = jsonResponse
            };

            if (jsonResponse["error"] != null)
            {
                // An error with no code is still treated as a failure, using the invalid-JSON
                // code.
                if (jsonResponse["error"]["code"] == null)
                {
                    requestResult.Result = SktErrors.SKTERR_INVALID_JSON_RESULT;
                }
                else
                {
                    requestResult.Result = (long)jsonResponse["error"]["code"];
                }

                if (jsonResponse["error"]["message"] != null)
                {
                    requestResult.Message = (String)jsonResponse["error"]["message"];
                }
            }

            return requestResult;
        }

        /// <summary>
        /// Fills captureProperty from result.property. A result without a property is marked
        /// invalid, and a response without a result, such as an error, is returned unchanged.
        /// </summary>
        protected RequestResult CheckForCompleteProperty(RequestResult requestResult)
        {
            Newtonsoft.Json.Linq.JObject jsonResult = requestResult.JsonResult;
            if (jsonResult["result"] != null)
            {
                if (jsonResult["result"]["property"] != null)
                {
                    // A fresh property object is passed by ref, and RetrieveCaptureProperty fills
                    // its fields in place.
                    requestResult.captureProperty = SktClassFactory.createCaptureProperty();
                    requestResult.Result = RetrieveCaptureProperty(ref requestResult.captureProperty, jsonResult);
                }
                else
                {
                    requestResult.Result = SktErrors.SKTERR_INVALID_JSON_RESULT;
                }
            }
            return requestResult;
        }

        /// <summary>
        /// Builds an anonymous object whose shape depends on the property type, then serializes it
        /// as indented JSON, always with id and type. For example, a string-type property becomes
        /// {"id":…, "type":…, "value":"text"}.
        /// </summary>
        protected string SerializeProperty(ICaptureProperty captureProperty)
        {
            long PropertyValue = captureProperty.ID;
            int PropertyType = captureProperty.Type;
            // Every branch below reassigns this, so the empty initial object is never serialized.
            dynamic Value = new { };

            switch (PropertyType)
            {
                case DeviceConstants.CAPTURE_PROPERTY_TYPE_NONE:
                    Value = new { id = PropertyValue, type = PropertyType };
                    break;
                case SktConstants.SKTCLASS_PROPERTY_TYPE_BYTE:
                    Value = new { id = PropertyValue, type = PropertyType, value = captureProperty.Byte };
                    break;
                case SktConstants.SKTCLASS_PROPERTY_TYPE_ULONG:
                    Value = new { id = PropertyValue, type = PropertyType, value = captureProperty.Ulong }; 
                    break;
                case SktConstants.SKTCLASS_PROPERTY_TYPE_STRING:
                    Value = new { id = PropertyValue, type = PropertyType, value = captureProperty.String }; 
                    break;
                case SktConstants.SKTCLASS_PROPERTY_TYPE_BYTEARRAY:
                    // The bytes are widened to ints because Newtonsoft writes a byte[] as a base64
                    // string, whereas an int[] becomes a JSON array of numbers.
                    int[] ab = captureProperty.Array.Select(x => (int)x).ToArray();
                    Value = new { id = PropertyValue, type = PropertyType, value = ab };
                    break;
                case DeviceConstants.CAPTURE_PROPERTY_TYPE_DATA_SOURCE:
                    dynamic dataSrcObj;
                    // When the ON flag bit is set, param is sent as well, and
                    // RetrieveCaptureProperty applies the same rule when reading it back.
                    if ((captureProperty.DataSource.Flags & DeviceConstants.CAPTURE_DATA_SOURCE_ON) == DeviceConstants.CAPTURE_DATA_SOURCE_ON)
                    {
                        // this is a virtual soft scanner open data source; the param field must be sent too.
                        dataSrcObj = new { id = captureProperty.DataSource.ID, name = captureProperty.DataSource.Name, flags = captureProperty.DataSource.Flags, status = captureProperty.DataSource.Status, param = captureProperty.DataSource.Param }; 
                    }
                    else
                    {
                        dataSrcObj = new { id = captureProperty.DataSource.ID, name = captureProperty.DataSource.Name, flags = captureProperty.DataSource.Flags, status = captureProperty.DataSource.Status }; 
                    }
                    Value = new { id = PropertyValue, type = PropertyType, value = dataSrcObj };
                    break;
                case SktConstants.SKTCLASS_PROPERTY_TYPE_VERSION_V2:
                    Value = new { id = PropertyValue, type = PropertyType, value = new { major = captureProperty.Version.dwMajor, middle = captureProperty.Version.dwMiddle, minor = captureProperty.Version.dwMinor, build = captureProperty.Version.dwBuild, year = captureProperty.Version.wYear, month = captureProperty.Version.wMonth, day = captureProperty.Version.wDay, hour = captureProperty.Version.wHour, minute = captureProperty.Version.wMinute } }; 
                    break;
                // Unlisted types send only id and type, with no value member.
                default:
                    Value = new { id = PropertyValue, type = PropertyType }; 
                    break;
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(Value, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Turns a JSON-RPC reply into a device and event pair. An empty result with an id becomes
        /// CAPTURE_EVENT_NONE, a result with an event is decoded, and an error with a code becomes
        /// an error event. Any other shape keeps the default error event with the
        /// server-not-running code.
        /// </summary>
        protected Tuple<ICaptureDevice, ICaptureEvent> RetrieveCaptureEvent(Newtonsoft.Json.Linq.JObject jsonObject)
        {
            ICaptureDevice captureDevice = this;
            CaptureEvent captureEvent = new CaptureEvent { eventID = DeviceConstants.CAPTURE_EVENT_ERROR, dataType = DeviceConstants.CAPTURE_EVENT_TYPE_LONG, dataLong = SktErrors.SKTERR_SERVER_NOT_RUNNING };

            // HasValues is false for an empty object or a scalar. That is how a bare
            // acknowledgement is told apart from an event.
            if (jsonObject["result"] != null && !jsonObject["result"].HasValues && jsonObject["id"] != null)
            {
                captureEvent.eventID = DeviceConstants.CAPTURE_EVENT_NONE;
                captureEvent.dataType = DeviceConstants.CAPTURE_EVENT_TYPE_NONE;
            }
            else if (jsonObject["result"] != null && jsonObject["result"].HasValues && jsonObject["result"]["event"] != null)
            {
                // The event id, type and handle are required. When any of them is missing, the
                // cast throws ArgumentNullException, which is left to the caller.
                captureEvent = new CaptureEvent { eventID = (int)jsonObject["result"]["event"]["id"], dataType = (int)jsonObject["result"]["event"]["type"] };
                long handle = (long)jsonObject["result"]["handle"];

                // An event whose handle differs from the client's is routed to the registered
                // device. An unknown handle leaves this instance as the sender.
                if (handle != clientHandle)
                {
                    // should find the capture device
                    CaptureCore capDevice;
                    if (SktErrors.SKTSUCCESS(RetrieveCaptureDevice(handle, out capDevice)))
                    {
                        captureDevice = capDevice;
                    }
                }

                switch (captureEvent.dataType)
                {
                    case DeviceConstants.CAPTURE_EVENT_TYPE_BYTE:
                        captureEvent.dataByte = (byte)jsonObject["result"]["event"]["value"];
                        break;
                    case DeviceConstants.CAPTURE_EVENT_TYPE_LONG:
                        // Long events are read through an int cast, so the value must fit in 32
                        // bits.
                        captureEvent.dataLong = (int)jsonObject["result"]["event"]["value"];
                        break;
                    case DeviceConstants.CAPTURE_EVENT_TYPE_STRING:
                        // A string event with no value keeps dataString unset instead of throwing.
                        if (jsonObject["result"]["event"]["value"] != null)
                        {
                            captureEvent.dataString = (string)jsonObject["result"]["event"]["value"];
                        }
                        break;
                    case DeviceConstants.CAPTURE_EVENT_TYPE_ARRAY:
                        Newtonsoft.Json.Linq.JArray array = (Newtonsoft.Json.Linq.JArray)jsonObject["result"]["event"]["value"];
                        captureEvent.dataArray = array.Select(x => (byte)x).ToArray();
                        break;
                    case DeviceConstants.CAPTURE_EVENT_TYPE_DECODED_DATA:
                        {
                            Newtonsoft.Json.Linq.JArray dataArray = (Newtonsoft.Json.Linq.JArray)jsonObject["result"]["event"]["value"]["data"];
                            // tagIdData is optional and stays null when absent. By contrast, data
                            // is required, and a missing data array throws on Select.
                            Newtonsoft.Json.Linq.JArray tagIdDataArray = jsonObject["result"]?["event"]?["value"]?["tagIdData"] as Newtonsoft.Json.Linq.JArray;
                            CaptureDecodedData decodedData = new CaptureDecodedData
                            {
                                dataSourceID = (int)jsonObject["result"]["event"]["value"]["id"],
                                dataSourceName = (string)jsonObject["result"]["event"]["value"]["name"],
                                data = dataArray.Select(x => (byte)x).ToArray(),
                                tagIdData = tagIdDataArray?.Select(x => (byte)x).ToArray()
                            };
                            captureEvent.dataDecodedData = decodedData;
                        }
                        break;
                    case DeviceConstants.CAPTURE_EVENT_TYPE_DEVICE_INFO:
                        // Builds the device info from the guid, name and type in the event value.
                        CaptureDeviceInfo deviceInfo = new CaptureDeviceInfo((string)jsonObject["result"]["event"]["value"]["guid"],
                            (string)jsonObject["result"]["event"]["value"]["name"],
                            (int)jsonObject["result"]["event"]["value"]["type"]);
                        captureEvent.deviceInfo = deviceInfo;
                        break;
                    case DeviceConstants.CAPTURE_EVENT_TYPE_NONE:
                        // nothing to do here - might contain a result (see below)
                        break;
                    default:
                        // that should not happen - this would mean the server returns a type we can not process
                        break;
                }

                // all event types can sometime return an integer result (see notifications)
                // check the eveent result and return the value to the caller
                Newtonsoft.Json.Linq.JToken eventResult = jsonObject.SelectToken("result.event.result");
                // A result directly on the event takes precedence over one nested in its value.
                // For example, event.result 0 wins over value.result -1.
                Newtonsoft.Json.Linq.JToken eventValueResult = jsonObject.SelectToken("result.event.value.result");
                if (eventResult == null)
                {
                    // look for an event value result
                    eventResult = eventValueResult;
                }

                // If neither result is present, the event result defaults to the success code.
                captureEvent.result = eventResult != null ? (int)eventResult : SktErrors.SKTSUCCESS_CODE;
            }
            else if (jsonObject["error"] != null && jsonObject["error"].HasValues && jsonObject["error"]["code"] != null)
            {
                // The server error code becomes the dataLong of an error event.
                captureEvent = new CaptureEvent { eventID = DeviceConstants.CAPTURE_EVENT_ERROR, dataType = DeviceConstants.CAPTURE_EVENT_TYPE_LONG, dataLong = (int)jsonObject["error"]["code"] };
            }

            return new Tuple<ICaptureDevice, ICaptureEvent>(captureDevice, captureEvent);

        }

        /// <summary>
        /// Retrieve a capture property from the result of a JSON request result.
        /// </summary>
        /// <param name="captureProperty">A reference to the capture property to retrieve from the request result</param>
        /// <param name="jsonObject">JSON object returned from a request result.</param>
        protected long RetrieveCaptureProperty(ref ICaptureProperty captureProperty, Newtonsoft.Json.Linq.JObject jsonObject)
        {
            // Writes straight into the backing fields of the CaptureProperty. A missing id, type
            // or required value makes the cast throw ArgumentNullException, which becomes the
            // invalid-JSON code.
            long Result = SktErrors.SKTSUCCESS_CODE;
            CaptureProperty property = (CaptureProperty)captureProperty;

            try
            {
                property._ID = (int)jsonObject["result"]["property"]["id"];
                // The type is read as a byte, so it must be in the range 0 to 255.
                property._Type = (byte)jsonObject["result"]["property"]["type"];

                switch (property._Type)
                {
                    case DeviceConstants.CAPTURE_PROPERTY_TYPE_BYTE:
                        property._Byte = (byte)jsonObject["result"]["property"]["value"];
                        break;
                    case DeviceConstants.CAPTURE_PROPERTY_TYPE_ULONG:
                        property._Ulong = (int)jsonObject["result"]["property"]["value"];
                        break;
                    case DeviceConstants.CAPTURE_PROPERTY_TYPE_STRING:
                        property._String = (string)jsonObject["result"]["property"]["value"];
                        break;
                    case DeviceConstants.CAPTURE_PROPERTY_TYPE_BYTEARRAY:
                        Newtonsoft.Json.Linq.JArray bytearray=(Newtonsoft.Json.Linq.JArray)jsonObject["result"]["property"]["value"];
                        // An empty array leaves _Array as it was.
                        if(bytearray.Count>0)
                        {
                            // Parses the array through its indented text. Trimming the brackets
                            // and splitting on commas leaves pieces padded with whitespace, which
                            // byte.Parse accepts. For example, "[1, 2, 255]" becomes 1, 2 and 255.
                            property._Array=bytearray.ToString().Trim(new char[]{'[',']'}).Split(',').Select(x=>byte.Parse(x)).ToArray();
                        }
                        break;
                    case DeviceConstants.CAPTURE_PROPERTY_TYPE_DATA_SOURCE:
                        property._DataSource._ID = (int)jsonObject["result"]["property"]["value"]["id"];
                        property._DataSource._Flags = (int)jsonObject["result"]["property"]["value"]["flags"];
                        property._DataSource._Name = (string)jsonObject["result"]["property"]["value"]["name"];
                        property._DataSource._Status = (int)jsonObject["result"]["property"]["value"]["status"];
                        // Param is read only when the ON flag is set, matching SerializeProperty.
                        if ((property._DataSource._Flags & DeviceConstants.CAPTURE_DATA_SOURCE_ON) == DeviceConstants.CAPTURE_DATA_SOURCE_ON)
                        {
                            property._DataSource._Param = (int)jsonObject["result"]["property"]["value"]["param"];
                        }
                        break;
                    case SktConstants.SKTCLASS_PROPERTY_TYPE_VERSION_V2:
                        property._Version._dwMajor = (int)jsonObject["result"]["property"]["value"]["major"];
                        property._Version._dwMiddle = (int)jsonObject["result"]["property"]["value"]["middle"];
                        property._Version._dwMinor = (int)jsonObject["result"]["property"]["value"]["minor"];
                        property._Version._dwBuild = (int)jsonObject["result"]["property"]["value"]["build"];
                        // The date and time parts are read as shorts, while the version numbers
                        // above are read as ints.
                        property._Version._wYear = (short)jsonObject["result"]["property"]["value"]["year"];
                        property._Version._wMonth = (short)jsonObject["result"]["property"]["value"]["month"];
                        property._Version._wDay = (short)jsonObject["result"]["property"]["value"]["day"];
                        property._Version._wHour = (short)jsonObject["result"]["property"]["value"]["hour"];
                        property._Version._wMinute = (short)jsonObject["result"]["property"]["value"]["minute"];
                        break;
                    case DeviceConstants.CAPTURE_PROPERTY_TYPE_NONE:
                        break;
                    default:
                        // nothing to do here
                        break;
                }

            }
            catch (ArgumentNullException)
            {
                Result = SktErrors.SKTERR_INVALID_JSON_RESULT;
            }

            return Result;
        }
 
        /// <summary>
        /// Called on the main client from a device's OpenAsync continuation. The lock is shared
        /// with removal and lookup, which run on the event-receiving threads. Adding a handle that
        /// already exists throws.
        /// </summary>
        protected void AddDeviceInterface(long deviceHandle, CaptureCore captureDevice)
        {
            lock (this)
            {
                this.deviceInterfacesList.Add(deviceHandle, captureDevice);
            }
        }
        /// <summary>
        /// Removing a handle that is not registered has no effect.
        /// </summary>
        protected void RemoveDeviceInterface(long deviceHandle)
        {
            lock (this)
            {
                this.deviceInterfacesList.Remove(deviceHandle);
            }
        }
        /// <summary>
        /// Reports a missing handle as an error code instead of throwing. On failure the out
        /// parameter is null and RetrieveCaptureEvent keeps this instance as the sender.
        /// </summary>
        private long RetrieveCaptureDevice(long handle, out CaptureCore captureDevice)
        {
            long result = SktErrors.SKTSUCCESS_CODE;

            captureDevice = null;
            lock (this)
            {
                if (this.deviceInterfacesList.ContainsKey(handle))
                {
                    captureDevice = this.deviceInterfacesList[handle];
                }
                else
                {
                    result = SktErrors.SKTERR_INVALID_OPERATION_FOR_THIS_OBJECT;
                }
            }

            return result;
        }
    }
}
