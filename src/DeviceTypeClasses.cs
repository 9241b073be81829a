/// <summary>
/// Two integer constants: DeviceClass equals 0, DeviceManagerClass equals 1.
/// </summary>
public class DeviceTypeClasses {
	public const int DeviceClass = 0;
	public const int DeviceManagerClass = 1;
}
