/*
 * Tests three importers of older settings files. FpConfigImporter reads device sections,
 * BelsaniaIniImporter reads database and cloud sections, and LogConfigImporter reads USB log
 * formats. The file-based importers get a temp ini written by File, while BelsaniaIniImporter
 * takes the lines directly. Each test checks the values taken over and the defaults or nulls left
 * when keys are missing or invalid.
 */
using Belsania.Core.Devices;
using Belsania.Core.Hr;
using Belsania.Data.Import;

namespace Belsania.Tests.Data;

public class ImporterTests
{
    /// <summary>
    /// This helper is named File, so System.IO.File must be spelled out in full inside it.
    /// </summary>
    private static string File(string text)
    {
        var path = Path.Combine(TempFolder.Create(), "old.ini");
        System.IO.File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void Fp_config_gives_network_serial_and_usb_devices_with_defaults_kept()
    {
        // GATE has an IP and becomes a Network device, Yard has a ComPort and becomes Serial, and
        // Desk has no keys and becomes Usb. The line starting with ";" is ignored.
        var devices = FpConfigImporter.Import(File("""
            ; devices of the old app
            [GATE]
            Model=F21
            IP=10.0.0.5
            Port=4370
            MachineNo=2
            InOut=IN
            [Yard]
            name=Yard door
            ComPort=3
            BaudRate=oops
            [Desk]
            """));

        // The section name is used unless a name key is given, and the lowercase "name=" still
        // sets "Yard door". Missing keys keep the defaults: model F24, port 5005, machine 1 and
        // label AUTO.
        Assert.Equal(
            [("GATE", "F21", ConnectionType.Network, "10.0.0.5", 4370, 2, "IN"), ("Yard door", "F24", ConnectionType.Serial, "", 5005, 1, "AUTO"), ("Desk", "F24", ConnectionType.Usb, "", 5005, 1, "AUTO")],
            devices.Select(d => (d.Name, d.Model, d.Connection, d.Host, d.Port, d.MachineNumber, d.InOutLabel)));
        // The unparsable BaudRate falls back to 38400 instead of failing the import.
        Assert.Equal((3, 38400), (devices[1].ComPort, devices[1].BaudRate));
        // A missing file raises an IOException-derived error rather than giving an empty list.
        Assert.ThrowsAny<IOException>(() => FpConfigImporter.Import("/no/such/FPConfig.ini"));
    }

    [Fact]
    public void The_database_section_gives_sql_or_windows_sign_in_or_an_access_file()
    {
        // Section headers match in either case. WindowsAuth 0 or 1 sets WindowsAuthentication, and
        // the "!" marks results that must not be null.
        var sql = BelsaniaIniImporter.Parse(["[database-default]", "Server=HR\\SQLEXPRESS", "Database=HRDB", "User=sa", "Password=pw", "WindowsAuth=0"])!;
        var windows = BelsaniaIniImporter.Parse(["[DATABASE-DEFAULT]", "Server=HR", "WindowsAuth=1"])!;
        // An AccessFile key alone switches the engine to Access.
        var access = BelsaniaIniImporter.Parse(["[DATABASE-DEFAULT]", "AccessFile=C:\\HR\\hr.mdb"])!;

        Assert.Equal((HrEngine.SqlServer, "HR\\SQLEXPRESS", "HRDB", "sa", "pw", false), (sql.Engine, sql.Server, sql.Database, sql.User, sql.Password, sql.WindowsAuthentication));
        Assert.True(windows.WindowsAuthentication);
        Assert.Equal((HrEngine.Access, "C:\\HR\\hr.mdb"), (access.Engine, access.AccessFile));
        // Lines with no database section give null rather than default settings.
        Assert.Null(BelsaniaIniImporter.Parse(["[CLOUD-API]", "URL=http://x"]));
    }

    [Fact]
    public void The_cloud_section_switches_the_cloud_on()
    {
        // A CLOUD-API section turns Enabled on along with its URL and key.
        var cloud = BelsaniaIniImporter.ParseCloud(["[CLOUD-API]", "URL=http://127.0.0.1:5081", "APIKey=k1"])!;

        Assert.Equal((true, "http://127.0.0.1:5081", "k1"), (cloud.Enabled, cloud.BaseUrl, cloud.ApiKey));
        Assert.Null(BelsaniaIniImporter.ParseCloud(["[DATABASE-DEFAULT]"]));
    }

    [Fact]
    public void Log_config_keeps_good_formats_and_skips_the_others_with_a_reason()
    {
        // GOOD sets every key, WORDS has a column that is not a number, and ZERO has a column
        // below 1.
        var result = LogConfigImporter.Import(File("""
            [GOOD]
            Delimiter=,
            FirstLine=1
            DateTimeCol=3
            EnrollIdCol=1
            VerifyModeCol=2
            DeviceNoCol=4
            PadChar=0
            Length=8
            DateFormat=dd/MM/yyyy HH:mm
            [WORDS]
            DateTimeCol=six
            [ZERO]
            EnrollIdCol=0
            """));

        var good = Assert.Single(result.Formats);
        Assert.Equal(("GOOD", ',', 1, 3, 1, 2, 4, 8, "dd/MM/yyyy HH:mm"),
            (good.Name, good.DelimiterChar, good.FirstDataLine, good.DateTimeColumn, good.EnrollIdColumn, good.VerifyModeColumn, good.DeviceNoColumn, good.EnrollIdLength, good.DateFormat));
        // Each skipped section is reported as "name: reason", and the good format is still kept.
        Assert.Equal(["WORDS: DateTimeCol is not a number.", "ZERO: Column numbers start at 1."], result.Skipped);
    }
}
