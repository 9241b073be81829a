/*
 * A single CaptureDevice is created up front and shared by the event handler and the closing
 * steps, and the handler binds it to the client with SetCaptureService before each open. The
 * handler is attached before OpenAsync, so it is already in place for the first event. Main blocks
 * on each task's Result, so every open and close code is printed only after that call finishes.
 */
using System;
using System.Text;
using ElriZo.Capture;

namespace Example
{
    /// <summary>
    /// Opens a client, prints each event, opens each arriving device, and on Enter closes the
    /// device and the client.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            var capture = new Capture();
            var device = new CaptureDevice();

            capture.CaptureEvent += async (sender, e) =>
            {
                ICaptureEvent captureEvent = e.captureEvent;
                // Events with any other DataType match neither branch and are ignored.
                if (captureEvent.DataType == ICaptureEvent.CaptureDataType.DeviceInfo)
                {
                    Console.WriteLine("Device arrival: " + captureEvent.DeviceInfo.Name + " " + captureEvent.DeviceInfo.Guid);
                    device.SetCaptureService(capture);
                    Console.WriteLine("Open device: " + await device.OpenAsync(captureEvent.DeviceInfo.Guid));
                }
                else if (captureEvent.DataType == ICaptureEvent.CaptureDataType.DecodedData)
                {
                    ICaptureDecodedData data = captureEvent.DataDecodedData;
                    // The decoded bytes are read as UTF-8 text, so bytes that are not valid UTF-8
                    // print as replacement characters.
                    Console.WriteLine(data.DataSourceName + ": " + Encoding.UTF8.GetString(data.Data));
                }
            };

            Console.WriteLine("Open: " + capture.OpenAsync("{\"AppId\":\"example.ElriZo.Capture\"}").Result);
            Console.WriteLine("Press Enter to close");
            Console.ReadLine();
            // The device is closed before the client it was opened through.
            Console.WriteLine("Close device: " + device.CloseAsync().Result);
            Console.WriteLine("Close: " + capture.CloseAsync().Result);
        }
    }
}
