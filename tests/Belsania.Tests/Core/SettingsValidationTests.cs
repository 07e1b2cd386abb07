/*
 * Checks the Validate methods of the device, cloud, HR database, HR web and USB format settings.
 * Each returns a list of messages, empty when nothing is wrong. The file also checks the HR web
 * webhook address and the USB delimiter character.
 */
using Belsania.Core.Attendance;
using Belsania.Core.Devices;
using Belsania.Core.Hr;

namespace Belsania.Tests.Core;

public class SettingsValidationTests
{
    [Fact]
    public void A_device_needs_a_name_a_known_model_a_license_and_its_connection_details()
    {
        // With only a name and host set, the default model and port pass.
        Assert.Empty(new DeviceConfig { Name = "Gate", Host = "10.0.0.5" }.Validate());
        // The messages come in field order, and port 0 falls outside 1 to 65535.
        Assert.Equal(
            ["Name is required.", "Unknown model 'X9'.", "IP address or host name is required.", "Port must be between 1 and 65535."],
            new DeviceConfig { Model = "X9", Port = 0 }.Validate());
        // Models are matched regardless of case and trailing space, so "f25 " is F25, which needs
        // a license. A USB connection needs no host, and LicenseOverride supplies the license.
        Assert.Equal(["Model F25 needs a license number."], new DeviceConfig { Name = "A", Model = "f25 ", Connection = ConnectionType.Usb }.Validate());
        Assert.Empty(new DeviceConfig { Name = "A", Model = "F25", LicenseOverride = 9, Connection = ConnectionType.Usb }.Validate());
        // A serial connection checks the COM port and machine number instead of host and port.
        Assert.Equal(["COM port must be 1 or higher.", "Machine number cannot be negative."],
            new DeviceConfig { Name = "A", Connection = ConnectionType.Serial, ComPort = 0, MachineNumber = -1 }.Validate());
    }

    [Fact]
    public void The_cloud_needs_an_http_address_and_a_key()
    {
        // Spaces around the URL are accepted.
        Assert.Empty(new CloudSettings { BaseUrl = " http://127.0.0.1:5000 ", ApiKey = "k" }.Validate());
        // The ftp scheme and the blank key give one message each.
        Assert.Equal(2, new CloudSettings { BaseUrl = "ftp://host", ApiKey = " " }.Validate().Count);
    }

    [Fact]
    public void The_hr_database_needs_what_its_engine_uses()
    {
        // Default HR settings miss the server, the database and the user.
        Assert.Equal(3, new HrSettings().Validate().Count);
        Assert.Empty(new HrSettings { Server = "s", Database = "d", WindowsAuthentication = true }.Validate());
        // The Access engine ignores Server and asks only for the file.
        Assert.Equal(["Access database file is required."], new HrSettings { Engine = HrEngine.Access, Server = "s" }.Validate());
        Assert.Empty(new HrSettings { Engine = HrEngine.Access, AccessFile = "hr.mdb" }.Validate());
    }

    [Fact]
    public void Hr_web_needs_address_tenant_secret_start_and_a_source()
    {
        var web = new HrWebSettings { BaseUrl = "http://127.0.0.1:5001/", TenantCode = "acme co", Secret = "s", SendFrom = DateTime.Today };
        Assert.Empty(web.Validate());
        // The tenant code is escaped and appended after api/attendance/webhook/, with the base
        // URL's trailing slash kept single.
        Assert.Equal("http://127.0.0.1:5001/api/attendance/webhook/acme%20co", web.GetWebhookUri().AbsoluteUri);
        // Five problems: the bad address, the missing tenant, secret and start, and both punch
        // sources switched off.
        Assert.Equal(5, new HrWebSettings { BaseUrl = "x", SendDevicePunches = false, SendUsbPunches = false }.Validate().Count);
    }

    [Fact]
    public void A_usb_format_needs_a_name_real_columns_and_one_delimiter()
    {
        Assert.Empty(new UsbLogFormat { Name = "A", Delimiter = "<tab>" }.Validate());
        // Four problems, with ";;" refused because a delimiter must be one character.
        Assert.Equal(4, new UsbLogFormat { FirstDataLine = 0, EnrollIdColumn = 0, Delimiter = ";;" }.Validate().Count);
        Assert.Equal(';', new UsbLogFormat { Delimiter = ";" }.DelimiterChar);
        // Spaces and angle brackets around the character are dropped, so " <,>" gives a comma, and
        // "<tab>" is also accepted.
        Assert.Equal(',', new UsbLogFormat { Delimiter = " <,>" }.DelimiterChar);
    }
}
