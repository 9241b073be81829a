// Stand-in for the Capture service, the local service that owns the barcode scanners, which these
// machines lack. It listens on 127.0.0.1:18481, path /Capture/v1/api, for JSON-RPC 2.0 requests sent
// by HTTP POST or on a WebSocket, and simulates one scanner a run; each Scan(text) is one read of it.
// Every event of a client goes to that client's queue, which waitforcaptureevent over HTTP reads, and
// is also pushed on the client's WebSocket when it has one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using ElriZo.Capture;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaptureServiceStandIn
{
    public class CaptureServer
    {
        public const string Prefix = "http://127.0.0.1:18481/Capture/v1/api/";

        /// <summary>
        /// The id under which each client handle holds the stand-in's own version property.
        /// </summary>
        public const int VersionPropertyId = 1;

        // The stand-in's own event ids, apart from the library's none, close and error events.
        public const int DeviceArrivalEventId = 3;
        public const int DecodedDataEventId = 4;

        // Error codes: the JSON-RPC ones, and the stand-in's own in the server range.
        public const int ParseError = -32700;
        public const int MethodNotFound = -32601;
        public const int InvalidParams = -32602;
        public const int UnknownHandle = -32001;
        public const int UnknownDevice = -32002;
        public const int PropertyNotSet = -32003;

        /// <summary>
        /// The positive code of a wait that saw no event: a success that carries no event.
        /// </summary>
        public const int NoEvent = 1;

        private static readonly TimeSpan WaitTime = TimeSpan.FromSeconds(3);

        public readonly string DeviceGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public readonly string DeviceName = "Stand-in Scanner";
        public readonly int DeviceType = 0x00010001;

        private class Client
        {
            public readonly Queue<JObject> Events = new Queue<JObject>();
            public readonly SemaphoreSlim EventCount = new SemaphoreSlim(0);
            public ChannelWriter<JObject> Socket;
        }

        private readonly object gate = new object();
        private readonly Dictionary<long, Client> clients = new Dictionary<long, Client>();
        // device handle -> its client handle
        private readonly Dictionary<long, long> devices = new Dictionary<long, long>();
        private readonly Dictionary<long, Dictionary<int, JObject>> properties = new Dictionary<long, Dictionary<int, JObject>>();
        private readonly Queue<string> pendingScans = new Queue<string>();
        private long nextHandle = 1;
        private HttpListener listener;

        private class RpcException : Exception
        {
            public readonly int Code;

            public RpcException(int code, string message) : base(message)
            {
                Code = code;
            }
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            Task.Run(AcceptAsync);
        }

        public void Stop()
        {
            listener.Close();
            lock (gate)
            {
                foreach (Client client in clients.Values)
                {
                    client.Socket?.TryComplete();
                }
            }
        }

        /// <summary>
        /// One read of the scanner, sent to each opened device; with none open it waits for one.
        /// </summary>
        public void Scan(string text)
        {
            lock (gate)
            {
                if (devices.Count == 0)
                {
                    pendingScans.Enqueue(text);
                }
                foreach (KeyValuePair<long, long> device in devices)
                {
                    PostScan(device.Key, device.Value, text);
                }
            }
        }

        private void PostScan(long deviceHandle, long clientHandle, string text)
        {
            var decodedData = new JObject
            {
                ["id"] = ICaptureSymbology.Id.kCode128,
                ["name"] = "Code 128",
                ["data"] = new JArray(Encoding.UTF8.GetBytes(text).Select(b => (int)b))
            };
            Post(clients[clientHandle], deviceHandle, DecodedDataEventId, DeviceConstants.CAPTURE_EVENT_TYPE_DECODED_DATA, decodedData);
        }

        private void Post(Client client, long handle, int id, int type, JToken value)
        {
            var captureEvent = new JObject
            {
                ["handle"] = handle,
                ["event"] = new JObject { ["id"] = id, ["type"] = type, ["value"] = value }
            };
            client.Events.Enqueue(captureEvent);
            client.EventCount.Release();
            client.Socket?.TryWrite(Pushed(captureEvent));
        }

        /// <summary>
        /// The message that carries an event on a WebSocket: a result with no request id.
        /// </summary>
        private static JObject Pushed(JObject captureEvent)
        {
            return new JObject { ["jsonrpc"] = "2.0", ["result"] = captureEvent };
        }

        private static JObject ErrorReply(JToken id, int code, string message)
        {
            return new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["error"] = new JObject { ["code"] = code, ["message"] = message } };
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // stopped
                    return;
                }
                _ = Task.Run(() => ServeAsync(context));
            }
        }

        private async Task ServeAsync(HttpListenerContext context)
        {
            try
            {
                if (context.Request.IsWebSocketRequest)
                {
                    await ServeWebSocketAsync((await context.AcceptWebSocketAsync(null)).WebSocket);
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = await reader.ReadToEndAsync();
                }
                byte[] reply = Encoding.UTF8.GetBytes((await AnswerAsync(body)).ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(reply, 0, reply.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the caller went away
                context.Response.Abort();
            }
        }

        private async Task<JObject> AnswerAsync(string body)
        {
            JToken id = null;
            try
            {
                JObject request;
                try
                {
                    request = JObject.Parse(body);
                }
                catch (JsonReaderException)
                {
                    throw new RpcException(ParseError, "Parse error");
                }
                id = request["id"];
                JToken result = await CallAsync((string)request["method"], request["params"]);
                return new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = result };
            }
            catch (Exception ex)
            {
                int code = ex is RpcException rpc ? rpc.Code : InvalidParams;
                return ErrorReply(id, code, ex.Message);
            }
        }

        private async Task<JToken> CallAsync(string method, JToken args)
        {
            switch (method)
            {
                case "openclient":
                    return OpenClient(args);
                case "opendevice":
                    return OpenDevice(args);
                case "close":
                    return Close((long)args["handle"]);
                case "setproperty":
                    return SetProperty((long)args["handle"], (JObject)args["property"]);
                case "getproperty":
                    return GetProperty((long)args["handle"], (int)args["property"]["id"]);
                case "waitforcaptureevent":
                    return await WaitAsync((long)args["handle"]);
                default:
                    throw new RpcException(MethodNotFound, "Method not found");
            }
        }

        /// <summary>
        /// Takes an app info by its form only: a JSON object that holds an AppId.
        /// </summary>
        private JToken OpenClient(JToken appInfo)
        {
            if (!(appInfo is JObject app) || app.Property("AppId", StringComparison.OrdinalIgnoreCase) == null)
            {
                throw new RpcException(InvalidParams, "The app info has no AppId");
            }
            lock (gate)
            {
                long handle = nextHandle++;
                var client = new Client();
                clients[handle] = client;
                properties[handle] = new Dictionary<int, JObject> { [VersionPropertyId] = VersionProperty() };
                Post(client, handle, DeviceArrivalEventId, DeviceConstants.CAPTURE_EVENT_TYPE_DEVICE_INFO,
                    new JObject { ["guid"] = DeviceGuid, ["name"] = DeviceName, ["type"] = DeviceType });
                return new JObject { ["handle"] = handle };
            }
        }

        private static JObject VersionProperty()
        {
            return new JObject
            {
                ["id"] = VersionPropertyId,
                ["type"] = SktConstants.SKTCLASS_PROPERTY_TYPE_VERSION_V2,
                ["value"] = new JObject
                {
                    ["major"] = 1, ["middle"] = 2, ["minor"] = 3, ["build"] = 4,
                    ["year"] = 2026, ["month"] = 12, ["day"] = 14, ["hour"] = 9, ["minute"] = 30
                }
            };
        }

        private JToken OpenDevice(JToken args)
        {
            lock (gate)
            {
                long clientHandle = (long)args["handle"];
                if (!clients.ContainsKey(clientHandle))
                {
                    throw new RpcException(UnknownHandle, "Unknown client handle");
                }
                if (!string.Equals((string)args["guid"], DeviceGuid, StringComparison.OrdinalIgnoreCase))
                {
                    throw new RpcException(UnknownDevice, "No device has this guid");
                }
                long handle = nextHandle++;
                devices[handle] = clientHandle;
                properties[handle] = new Dictionary<int, JObject>();
                while (pendingScans.Count > 0)
                {
                    PostScan(handle, clientHandle, pendingScans.Dequeue());
                }
                return new JObject { ["handle"] = handle };
            }
        }

        /// <summary>
        /// A device handle closes that device; a client handle closes its devices and its
        /// WebSocket.
        /// </summary>
        private JToken Close(long handle)
        {
            lock (gate)
            {
                if (clients.TryGetValue(handle, out Client client))
                {
                    clients.Remove(handle);
                    foreach (long device in devices.Where(d => d.Value == handle).Select(d => d.Key).ToList())
                    {
                        devices.Remove(device);
                        properties.Remove(device);
                    }
                    client.Socket?.TryComplete();
                }
                else if (!devices.Remove(handle))
                {
                    throw new RpcException(UnknownHandle, "Unknown handle");
                }
                properties.Remove(handle);
                return new JObject();
            }
        }

        private Dictionary<int, JObject> PropertiesOf(long handle)
        {
            if (!properties.TryGetValue(handle, out Dictionary<int, JObject> stored))
            {
                throw new RpcException(UnknownHandle, "Unknown handle");
            }
            return stored;
        }

        private JToken SetProperty(long handle, JObject property)
        {
            lock (gate)
            {
                PropertiesOf(handle)[(int)property["id"]] = property;
                return new JObject { ["property"] = property };
            }
        }

        private JToken GetProperty(long handle, int id)
        {
            lock (gate)
            {
                if (!PropertiesOf(handle).TryGetValue(id, out JObject property))
                {
                    throw new RpcException(PropertyNotSet, "This property was never set");
                }
                return new JObject { ["property"] = property };
            }
        }

        private async Task<JToken> WaitAsync(long handle)
        {
            Client client;
            lock (gate)
            {
                if (!clients.TryGetValue(handle, out client))
                {
                    throw new RpcException(UnknownHandle, "Unknown client handle");
                }
            }
            if (!await client.EventCount.WaitAsync(WaitTime))
            {
                throw new RpcException(NoEvent, "No event came in time");
            }
            lock (gate)
            {
                return client.Events.Dequeue();
            }
        }

        /// <summary>
        /// The first request binds the socket to its client and is answered with an empty result;
        /// from then on each event of that client is pushed on it, until the client closes.
        /// </summary>
        private async Task ServeWebSocketAsync(WebSocket socket)
        {
            var outbox = Channel.CreateUnbounded<JObject>();
            Task sending = SendAllAsync(socket, outbox.Reader);
            var buffer = new byte[4096];
            bool bound = false;
            try
            {
                while (true)
                {
                    var message = new MemoryStream();
                    WebSocketReceiveResult received;
                    do
                    {
                        received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        message.Write(buffer, 0, received.Count);
                    } while (!received.EndOfMessage);
                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    if (!bound)
                    {
                        bound = Bind(Encoding.UTF8.GetString(message.ToArray()), outbox.Writer);
                    }
                }
            }
            catch (Exception)
            {
                // the socket was closed under the receive
            }
            outbox.Writer.TryComplete();
            await sending;
        }

        private bool Bind(string text, ChannelWriter<JObject> outbox)
        {
            JObject request = (JObject)JToken.Parse(text);
            lock (gate)
            {
                if ((string)request["method"] == "waitforcaptureevent" && clients.TryGetValue((long)request["params"]["handle"], out Client client))
                {
                    client.Socket = outbox;
                    outbox.TryWrite(new JObject { ["jsonrpc"] = "2.0", ["id"] = request["id"], ["result"] = new JObject() });
                    foreach (JObject captureEvent in client.Events)
                    {
                        outbox.TryWrite(Pushed(captureEvent));
                    }
                    return true;
                }
            }
            outbox.TryWrite(ErrorReply(request["id"], UnknownHandle, "Unknown client handle"));
            outbox.TryComplete();
            return false;
        }

        /// <summary>
        /// Sends each message in turn, then a Close frame once the outbox is completed.
        /// </summary>
        private static async Task SendAllAsync(WebSocket socket, ChannelReader<JObject> outbox)
        {
            try
            {
                await foreach (JObject message in outbox.ReadAllAsync())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
                    await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "closed", CancellationToken.None);
            }
            catch (Exception)
            {
                // the client went away
            }
            // The library does not answer the Close frame, so the receive is ended here.
            socket.Abort();
        }
    }
}
