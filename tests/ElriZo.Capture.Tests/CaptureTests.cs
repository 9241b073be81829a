/*
 * Exercises the Capture client library against a CaptureServer that ServiceFixture starts once for
 * the CaptureTests class and stops after its last test. Clients opened through OpenClientAsync
 * feed every CaptureEvent into a blocking queue, so a test pulls events in arrival order with a
 * ten-second limit instead of asserting inside callbacks. The tests cover opening and closing over
 * WebSocket and long polling, opens that fail, waiting for events, opening devices, and property
 * round trips of each type. They do this through both the Capture classes and the service-level
 * wrappers. ExtensionTests checks the Each extension on its own.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CaptureServiceStandIn;
using Xunit;

// The tests share the stand-in's port and SktDebug's static settings, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElriZo.Capture.Tests
{
    /// <summary>
    /// xUnit builds one instance before the first CaptureTests test and disposes it after the last,
    /// so every test talks to the same running server and sees its DeviceGuid, DeviceName and
    /// DeviceType.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public readonly CaptureServer Server = new CaptureServer();

        public ServiceFixture() => Server.Start();

        public void Dispose() => Server.Stop();
    }

    public class CaptureTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// The server accepts this AppInfo; an AppInfo holding only a DeveloperId is refused with
        /// InvalidParams.
        /// </summary>
        private const string AppInfo = "{\"AppId\":\"tests.ElriZo.Capture\"}";
        /// <summary>
        /// Upper bound for each wait on an event or a trace line; when nothing comes in time, the
        /// Assert fails the test instead of letting it hang.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);
        private readonly CaptureServer server;
        /// <summary>
        /// xUnit creates a new CaptureTests for each test, so this queue starts empty every time
        /// while the server stays the same.
        /// </summary>
        private readonly BlockingCollection<ICapture.CaptureEventArgs> events = new BlockingCollection<ICapture.CaptureEventArgs>();

        public CaptureTests(ServiceFixture fixture) => server = fixture.Server;

        /// <summary>
        /// Setting longPolling turns on DoNotUseWebSocket. The handler is attached before OpenAsync
        /// so that events raised once the client opens, such as the device arrival, land in the
        /// queue.
        /// </summary>
        private async Task<Capture> OpenClientAsync(bool longPolling = false)
        {
            var capture = new Capture { DoNotUseWebSocket = longPolling };
            capture.CaptureEvent += (sender, e) => events.Add(e);
            Assert.Equal(0, await capture.OpenAsync(AppInfo));
            return capture;
        }

        /// <summary>
        /// Takes the oldest queued event, blocking up to Patience; on a timeout the Assert fails
        /// the test, so callers never get a null.
        /// </summary>
        private ICapture.CaptureEventArgs NextEvent()
        {
            Assert.True(events.TryTake(out ICapture.CaptureEventArgs e, Patience));
            return e;
        }

        [Fact]
        public async Task OpensAndClosesAClient()
        {
            // No handler is attached, so the arrival event that follows the open is simply not
            // observed.
            var capture = new Capture();
            Assert.Equal(0, await capture.OpenAsync(AppInfo));
            // A client is no device, so it has no device info.
            Assert.Null(capture.DeviceInfo);
            Assert.Equal(0, await capture.CloseAsync());
        }

        [Fact]
        public async Task OpenFailsWithoutAServiceOrWithAnAppInfoItRefuses()
        {
            // Port 0 lets the OS pick a free port; stopping the listener right away leaves a port
            // with nothing listening on it.
            var nowhere = new TcpListener(IPAddress.Loopback, 0);
            nowhere.Start();
            int port = ((IPEndPoint)nowhere.LocalEndpoint).Port;
            nowhere.Stop();
            // The core's captureUrl is pointed at that dead port, so the first HTTP request fails
            // and the open returns SKTERR_FAILED_TO_CONNECT_SERVER.
            var capture = new Capture();
            ((CaptureCore)capture.captureCore).captureUrl = "http://127.0.0.1:" + port + "/Capture/v1/api";
            Assert.Equal(SktErrors.SKTERR_FAILED_TO_CONNECT_SERVER, await capture.OpenAsync(AppInfo));

            // The service answers, but its WebSocket can't be reached: the open fails.
            var noSocket = new Capture();
            ((CaptureCore)noSocket.captureCore).captureWebSocketUrl = "ws://127.0.0.1:" + port + "/Capture/v1/api";
            // Only the WebSocket URL is redirected here, so the HTTP part of the open reaches the
            // server and the open returns -53.
            Assert.Equal(-53, await noSocket.OpenAsync(AppInfo));

            // The server is reachable, and its InvalidParams code comes back as the open's own
            // result.
            Assert.Equal(CaptureServer.InvalidParams, await new Capture().OpenAsync("{\"DeveloperId\":\"tests\"}"));
        }

        /// <summary>
        /// The arrival of the scanner, then a scan by it once it is opened; the device and the
        /// client are closed at the end.
        /// </summary>
        private async Task ReceivesEventsOf(Capture capture)
        {
            // The first queued event is the arrival of the fixture's device; its guid, name and
            // type match what the server reports.
            ICaptureEvent arrival = NextEvent().captureEvent;
            Assert.Equal(ICaptureEvent.CaptureDataType.DeviceInfo, arrival.DataType);
            Assert.Equal(server.DeviceGuid, arrival.DeviceInfo.Guid);
            Assert.Equal(server.DeviceName, arrival.DeviceInfo.Name);
            Assert.Equal(server.DeviceType, arrival.DeviceInfo.Type);

            // The device has to be bound to the open client before OpenAsync; an unbound device's
            // open returns -19.
            var device = new CaptureDevice();
            device.SetCaptureService(capture);
            Assert.Equal(0, await device.OpenAsync(arrival.DeviceInfo.Guid));
            // The server sends decoded data for the opened device. The event's captureDevice must
            // be the very object in device.device, and the text arrives as its UTF-8 bytes under
            // Code 128.
            server.Scan("ABC-123");
            ICapture.CaptureEventArgs scan = NextEvent();
            Assert.Same(device.device, scan.captureDevice);
            Assert.Equal(ICaptureEvent.CaptureDataType.DecodedData, scan.captureEvent.DataType);
            Assert.Equal(ICaptureSymbology.Id.kCode128, scan.captureEvent.DataDecodedData.DataSourceID);
            Assert.Equal("Code 128", scan.captureEvent.DataDecodedData.DataSourceName);
            Assert.Equal(Encoding.UTF8.GetBytes("ABC-123"), scan.captureEvent.DataDecodedData.Data);

            Assert.Equal(0, await device.CloseAsync());
            Assert.Equal(0, await capture.CloseAsync());
        }

        [Fact]
        public async Task RaisesEventsFromTheWebSocket()
        {
            // DoNotUseWebSocket stays false, so events arrive over the WebSocket.
            await ReceivesEventsOf(await OpenClientAsync());
        }

        [Fact]
        public async Task RaisesEventsByLongPollingUntilClosed()
        {
            // The external callback collects the traces. The current channel is read first so the
            // finally can restore it, and the external bit is ORed in without dropping the bits
            // already set.
            var traces = new ConcurrentQueue<string>();
            int[] channel = new int[1];
            SktDebug.DBGSKT_GETCHANNEL(channel);
            SktDebug.DBGSKT_SETTRACEEXTERNAL(traces.Enqueue);
            SktDebug.DBGSKT_SETCHANNEL(channel[0] | SktDebug.DBGSKT_CHANNEL.DBG_DEBUG_EXTERNAL);
            try
            {
                await ReceivesEventsOf(await OpenClientAsync(longPolling: true));
                // Closing the client must end the long-polling task; the check spins until that
                // trace appears or Patience runs out.
                Assert.True(SpinWait.SpinUntil(() => traces.Any(t => t.Contains("Long Polling task is terminated")), Patience));
            }
            finally
            {
                // Restored in finally because SktDebug's settings are static: a failed assert must
                // not leave the external channel and callback in place for later tests.
                SktDebug.DBGSKT_SETCHANNEL(channel[0]);
                SktDebug.DBGSKT_SETTRACEEXTERNAL(null);
            }
        }

        [Fact]
        public async Task WaitGivesAnEventOrASuccessCodeWithoutOne()
        {
            Capture capture = await OpenClientAsync();
            // The first wait returns the pending arrival event with code 0. The second wait finds
            // nothing, and a positive code with a null event means "no event" rather than an
            // error.
            WaitResult arrival = await capture.WaitForCaptureEventAsync(1000);
            Assert.Equal(0, arrival.code);
            Assert.Equal(server.DeviceGuid, arrival.captureEvent.DeviceInfo.Guid);

            WaitResult none = await capture.WaitForCaptureEventAsync(1000);
            Assert.True(none.code > 0);
            Assert.Null(none.captureEvent);
            await capture.CloseAsync();
        }

        [Fact]
        public async Task OpensADeviceFromTheFactoryAndSetsItsProperty()
        {
            Capture capture = await OpenClientAsync();
            // The factory builds the device from the client's captureCore instead of calling
            // SetCaptureService; after OpenAsync, Guid holds the opened guid.
            ICaptureDevice device = SktClassFactory.createDeviceInstance(capture.captureCore);
            Assert.Equal(0, await device.OpenAsync(server.DeviceGuid));
            Assert.Equal(server.DeviceGuid, device.Guid);

            // Id 300 holds a string property that is set on the device and read back from it.
            ICaptureProperty property = NewProperty(300, SktConstants.SKTCLASS_PROPERTY_TYPE_STRING);
            property.String = "device";
            Assert.Equal("device", (await RoundTripAsync(device, property)).String);

            Assert.Equal(0, await device.CloseAsync());
            Assert.Equal(0, await capture.CloseAsync());
        }

        [Fact]
        public async Task DeviceOpenFailsWithoutADeviceOrForAnUnknownGuid()
        {
            Capture capture = await OpenClientAsync();
            var device = new CaptureDevice();
            // SetCaptureService has not been called yet, so the open returns -19.
            Assert.Equal(-19, await device.OpenAsync(server.DeviceGuid));

            device.SetCaptureService(capture);
            // The server does not know this guid, and its UnknownDevice code is passed through as
            // the open result.
            Assert.Equal(CaptureServer.UnknownDevice, await device.OpenAsync("{00000000-0000-0000-0000-000000000000}"));
            await capture.CloseAsync();
        }

        /// <summary>
        /// Only the id and type are filled in; Type is a byte, so the int constant is cast down to
        /// one.
        /// </summary>
        private static ICaptureProperty NewProperty(int id, int type)
        {
            ICaptureProperty property = SktClassFactory.createCaptureProperty();
            property.ID = id;
            property.Type = (byte)type;
            return property;
        }

        /// <summary>
        /// Sets the property, then gets it back by its id alone.
        /// </summary>
        private static async Task<ICaptureProperty> RoundTripAsync(ICaptureDevice owner, ICaptureProperty property)
        {
            Assert.Equal(0, (await owner.SetPropertyAsync(property)).Result);
            // The get request carries only the id, with type NONE. The returned type and value
            // therefore come entirely from what the set stored, and the type must equal the one
            // sent.
            PropertyResult got = await owner.GetPropertyAsync(NewProperty(property.ID, DeviceConstants.CAPTURE_PROPERTY_TYPE_NONE));
            Assert.Equal(0, got.Result);
            Assert.Equal(property.Type, got.Property.Type);
            return got.Property;
        }

        [Fact]
        public async Task SetsAndGetsPropertiesOfEachType()
        {
            // The client itself is passed as the owner, because Capture is accepted where
            // ICaptureDevice is expected. Ids 100 to 105 keep each type's value apart on the
            // server.
            Capture capture = await OpenClientAsync();

            ICaptureProperty byteProperty = NewProperty(100, SktConstants.SKTCLASS_PROPERTY_TYPE_BYTE);
            byteProperty.Byte = 7;
            Assert.Equal(7, (await RoundTripAsync(capture, byteProperty)).Byte);

            ICaptureProperty ulongProperty = NewProperty(101, SktConstants.SKTCLASS_PROPERTY_TYPE_ULONG);
            ulongProperty.Ulong = 123456;
            Assert.Equal(123456, (await RoundTripAsync(capture, ulongProperty)).Ulong);

            ICaptureProperty stringProperty = NewProperty(102, SktConstants.SKTCLASS_PROPERTY_TYPE_STRING);
            stringProperty.String = "hello";
            Assert.Equal("hello", (await RoundTripAsync(capture, stringProperty)).String);

            ICaptureProperty arrayProperty = NewProperty(103, SktConstants.SKTCLASS_PROPERTY_TYPE_BYTEARRAY);
            arrayProperty.Array = new byte[] { 1, 2, 250 };
            // The value 250 checks that a byte above 127 comes back the same.
            Assert.Equal(new byte[] { 1, 2, 250 }, (await RoundTripAsync(capture, arrayProperty)).Array);

            // Param goes out and comes back only while the flags hold CAPTURE_DATA_SOURCE_ON.
            ICaptureProperty onProperty = NewProperty(104, DeviceConstants.CAPTURE_PROPERTY_TYPE_DATA_SOURCE);
            onProperty.DataSource.ID = ICaptureSymbology.Id.kQRCode;
            onProperty.DataSource.Flags = ICaptureSymbology.FlagsMask.kStatus | DeviceConstants.CAPTURE_DATA_SOURCE_ON;
            onProperty.DataSource.Status = ICaptureSymbology.StatusValues.kEnable;
            onProperty.DataSource.Param = 5;
            ICaptureDataSource on = (await RoundTripAsync(capture, onProperty)).DataSource;
            Assert.Equal(ICaptureSymbology.Id.kQRCode, on.ID);
            Assert.Equal(ICaptureSymbology.StatusValues.kEnable, on.Status);
            Assert.Equal(5, on.Param);

            // The ID and Status are left unset here; because the ON flag is missing, the Param of
            // 5 goes out and reads back as 0.
            ICaptureProperty offProperty = NewProperty(105, DeviceConstants.CAPTURE_PROPERTY_TYPE_DATA_SOURCE);
            offProperty.DataSource.Flags = ICaptureSymbology.FlagsMask.kStatus;
            offProperty.DataSource.Param = 5;
            Assert.Equal(0, (await RoundTripAsync(capture, offProperty)).DataSource.Param);

            PropertyResult version = await capture.GetPropertyAsync(NewProperty(CaptureServer.VersionPropertyId, DeviceConstants.CAPTURE_PROPERTY_TYPE_NONE));
            Assert.Equal(0, version.Result);
            Assert.Equal(SktConstants.SKTCLASS_PROPERTY_TYPE_VERSION_V2, version.Property.Type);
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { version.Property.Version.dwMajor, version.Property.Version.dwMiddle, version.Property.Version.dwMinor, version.Property.Version.dwBuild });
            Assert.Equal(2026, version.Property.Version.wYear);
            ((CaptureProperty)version.Property)._Version._dwBuild = 5;
            Assert.Equal(5, (await RoundTripAsync(capture, version.Property)).Version.dwBuild);
            await capture.CloseAsync();
        }

        [Fact]
        public async Task RefusedPropertyRequestGivesBackTheSentProperty()
        {
            Capture capture = await OpenClientAsync();
            // Id 999 was never set, so the server answers PropertyNotSet and the result holds the
            // very object that was sent, not a copy or a null.
            ICaptureProperty sent = NewProperty(999, DeviceConstants.CAPTURE_PROPERTY_TYPE_NONE);
            PropertyResult result = await capture.GetPropertyAsync(sent);
            Assert.Equal(CaptureServer.PropertyNotSet, result.Result);
            Assert.Same(sent, result.Property);
            await capture.CloseAsync();
        }

        [Fact]
        public async Task ServiceObjectsCarryConvertedEventsAndProperties()
        {
            // At the service level, the arrival event reaches both the MainCaptureEvent handler
            // and WaitForCaptureEventAsync. A second wait then finds nothing and returns a
            // positive code with a null event.
            ICaptureService service = SktClassFactoryService.createCaptureInstance();
            var serviceEvents = new BlockingCollection<CaptureEventServiceArgs>();
            service.MainCaptureEvent += (sender, e) => serviceEvents.Add(e);
            Assert.Equal(0, await service.OpenAsync(AppInfo));
            Assert.Null(((CaptureService)service).DeviceInfo);
            Assert.True(serviceEvents.TryTake(out CaptureEventServiceArgs arrival, Patience));
            Assert.Equal(server.DeviceGuid, arrival.captureEvent.DeviceInfo.Guid);
            WaitResultService waited = await service.WaitForCaptureEventAsync(1000);
            Assert.Equal(0, waited.code);
            Assert.Equal(server.DeviceName, waited.captureEvent.DeviceInfo.Name);
            WaitResultService none = await service.WaitForCaptureEventAsync(500);
            Assert.True(none.code > 0);
            Assert.Null(none.captureEvent);

            ICaptureDeviceService device = SktClassFactoryService.createDeviceInstance(service);
            // Each createDeviceInstance call returns a new object.
            Assert.NotSame(device, SktClassFactoryService.createDeviceInstance(service));
            Assert.Equal(0, await device.OpenAsync(server.DeviceGuid));
            server.Scan("service scan");
            Assert.True(serviceEvents.TryTake(out CaptureEventServiceArgs scan, Patience));
            Assert.Equal("service scan", scan.captureEvent.DataDecodedData.DataToUTF8String);

            // The get request sets only the ID, yet it returns the string stored by the set.
            var property = new CapturePropertyService { ID = 200, Type = SktConstants.SKTCLASS_PROPERTY_TYPE_STRING, String = "service" };
            Assert.True((await device.SetPropertyAsync(property)).IsSuccessful());
            IPropertyResultService got = await device.GetPropertyAsync(new CapturePropertyService { ID = 200 });
            Assert.True(got.IsSuccessful());
            Assert.Equal("service", got.Property.String);

            Assert.Equal(0, await device.CloseAsync());
            Assert.Equal(0, await service.CloseAsync());
        }
    }

    public class ExtensionTests
    {
        [Fact]
        public void EachHandsEveryElementItsZeroBasedIndex()
        {
            var seen = new System.Collections.Generic.List<string>();
            // Each hands the elements over in order, each with its zero-based index, so "a", "b"
            // and "c" yield "a0", "b1" and "c2".
            new[] { "a", "b", "c" }.Each((element, index) => seen.Add(element + index));
            Assert.Equal(new[] { "a0", "b1", "c2" }, seen);
        }
    }
}
