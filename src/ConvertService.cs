/*
 * Moves capture properties, events, device info and data sources between the native capture
 * toolkit and the service layer. ToService methods build new service objects and convert nested
 * sub-objects through the private helpers. FromService methods go the other way: they create a
 * native property through SktClassFactory and write data source fields into the object it exposes.
 * No state is held, and every method is static.
 */
using ElriZo.Capture;
using System;

namespace ElriZo.Capture
{
    /// <summary>
    /// Maps between native toolkit objects and their service-side copies in both directions. The
    /// version, device info, decoded data, data source and event helpers return null for null input.
    /// </summary>
    class ConvertService
    {
        /// <summary>
        /// Expects a non-null property. Array and Context are assigned by reference, so the service
        /// copy shares them with the native property. DataSource and Version become new objects, or
        /// null when absent.
        /// </summary>
        internal static ICapturePropertyService PropertyToService(ICaptureProperty property)
        {
            return new CapturePropertyService
            {
                ID = property.ID,
                Type = property.Type,
                Byte = property.Byte,
                Ulong = property.Ulong,
                Array = property.Array,
                String = property.String,
                DataSource = ConvertService.CaptureDataSourceToService(property.DataSource),
                version = ConvertService.CaptureVersionToService(property.Version),
                Context = property.Context
            };
        }

        /// <summary>
        /// Passes each version field in the order SetVersion takes them: major, middle, minor,
        /// build, month, day, year, hour, minute. Reordering arguments of the same type would
        /// silently swap values.
        /// </summary>
        private static ICaptureVersionService CaptureVersionToService(ICaptureVersion version)
        {
            CaptureVersionService service = null;
            if (version != null)
            {
                service = new CaptureVersionService();
                service.SetVersion(
                    version.dwMajor,
                    version.dwMiddle,
                    version.dwMinor,
                    version.dwBuild,
                    version.wMonth,
                    version.wDay,
                    version.wYear,
                    version.wHour,
                    version.wMinute);
            }
            return service;
        }

        /// <summary>
        /// Converts both the device and the event. A null e.captureEvent gives a null event.
        /// </summary>
        internal static CaptureEventServiceArgs CaptureEventArgsToService(ICapture.CaptureEventArgs e)
        {
            return new CaptureEventServiceArgs
            {
                captureDevice = ConvertService.CaptureDeviceToService(e.captureDevice),
                captureEvent = ConvertService.CaptureEventToService(e.captureEvent)
            };
        }

        /// <summary>
        /// Builds a fresh native property from the factory and copies the scalar, string, array and
        /// context values. The version is not written. The data source is handled by overwriting
        /// fields on the property's own DataSource object rather than by replacing it.
        /// </summary>
        internal static ICaptureProperty PropertyFromService(ICapturePropertyService captureProperty)
        {
            ICaptureProperty property = SktClassFactory.createCaptureProperty();
            property.ID = captureProperty.ID;
            property.Type = captureProperty.Type;
            property.Byte = captureProperty.Byte;
            property.Ulong = captureProperty.Ulong;
            property.String = captureProperty.String;
            property.Array = captureProperty.Array;
            ConvertService.CaptureDataSourceFromService(property.DataSource, captureProperty.DataSource);
            property.Context = captureProperty.Context;
            return property;
        }

        internal static ICaptureDeviceInfoService DeviceInfoToService(ICaptureDeviceInfo deviceInfo)
        {
            CaptureDeviceInfoService service = null;
            if (deviceInfo != null)
            {
                service = new CaptureDeviceInfoService();
                service.Initialize(deviceInfo.Guid, deviceInfo.Name, deviceInfo.Type);
            }

            return service;
        }

        internal static ICaptureDeviceInfo DeviceInfoFromService(ICaptureDeviceInfoService deviceInfoService)
        {
            return new CaptureDeviceInfo(deviceInfoService.Guid, deviceInfoService.Name, deviceInfoService.Type);
        }

        /// <summary>
        /// Unlike the other ToService helpers, this wraps the device object in a
        /// CaptureDeviceService instead of copying its fields.
        /// </summary>
        internal static ICaptureDeviceService CaptureDeviceToService(ICaptureDevice captureDevice)
        {
            return new CaptureDeviceService(captureDevice);
        }

        /// <summary>
        /// Only the payload matching DataType is carried over. For example, a String event yields
        /// its string with a null array, decoded data and device info. A DataType outside the four
        /// checked ones yields an empty string and three nulls.
        /// </summary>
        internal static ICaptureEventService CaptureEventToService(ICaptureEvent captureEvent)
        {
            if (captureEvent == null)
            {
                return null;
            }
            String eventString = "";
            byte[] dataArray = null;
            ICaptureDecodedData decodedData = null;
            ICaptureDeviceInfo deviceInfo = null;
            if (captureEvent.DataType == ICaptureEvent.CaptureDataType.String)
            {
                eventString = captureEvent.DataString;
            }
            else if (captureEvent.DataType == ICaptureEvent.CaptureDataType.Array)
            {
                dataArray = captureEvent.DataArray;
            }
            else if (captureEvent.DataType == ICaptureEvent.CaptureDataType.DecodedData)
            {
                decodedData = captureEvent.DataDecodedData;
            }
            else if (captureEvent.DataType == ICaptureEvent.CaptureDataType.DeviceInfo)
            {
                deviceInfo = captureEvent.DeviceInfo;
            }

            // The unused payloads still pass through the helpers, which turn their null inputs
            // into null service objects.
            return new CaptureEventService(captureEvent.EventID,
                captureEvent.DataType,
                captureEvent.DataByte,
                captureEvent.DataLong,
                dataArray,
                eventString,
                CaptureDecodedDataToService(decodedData),
                DeviceInfoToService(deviceInfo));
        }

        private static ICaptureDecodedDataService CaptureDecodedDataToService(ICaptureDecodedData dataDecodedData)
        {
            CaptureDecodedDataService service = null;
            if (dataDecodedData != null)
            {
                service = new CaptureDecodedDataService(dataDecodedData.DataSourceID, dataDecodedData.DataSourceName, 
                            dataDecodedData.Data);
            }
            return service;
        }

        /// <summary>
        /// Name goes through the constructor because the service Name has no setter; the other four
        /// fields are set in the initializer.
        /// </summary>
        internal static ICaptureDataSourceService CaptureDataSourceToService(ICaptureDataSource dataSource)
        {
            CaptureDataSourceService service = null;
            if (dataSource != null)
            {
                service = new CaptureDataSourceService(dataSource.Name) {
                    ID = dataSource.ID,
                    Flags = dataSource.Flags,
                    Param = dataSource.Param,
                    Status = dataSource.Status
                };
            }

            return service;
        }

        /// <summary>
        /// Writes into an existing native data source instead of returning a new one. A null
        /// service source leaves it untouched; otherwise ID, Param, Flags and Status are copied,
        /// and Name keeps its value.
        /// </summary>
        internal static void CaptureDataSourceFromService(ICaptureDataSource dataSource, ICaptureDataSourceService dataSourceFromService)
        {
            if (dataSourceFromService != null)
            {
                dataSource.ID = dataSourceFromService.ID;
                dataSource.Param = dataSourceFromService.Param;
                dataSource.Flags = dataSourceFromService.Flags;
                dataSource.Status = dataSourceFromService.Status;
            }
        }
    }
}
