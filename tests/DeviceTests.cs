using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SilverlightHost;
using Xunit;

public class DeviceTests : IDisposable
{
    readonly Device device;
    readonly Plugin page;

    public DeviceTests()
    {
        // Port 0 makes the system pick a free port, which is read and released so the device can
        // listen on it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        device = new Device(port);
        page = PageTests.Start("http://127.0.0.1:" + port + "/");
    }

    public void Dispose() => device.Stop();

    [Fact]
    public void StartAppliesTheDevicesState()
    {
        device.Items[2] = (4, "cert");
        PageScript.Load(page);
        Assert.Equal("Installed (Cyan)", page.State("isClientCertiInstalledText"));
        Assert.Equal("Not Available (Red)", page.State("isCAInstalledText"));
    }

    [Fact]
    public void InstallSendsEachItemsTextAndLength()
    {
        PageScript.Load(page);
        for (int n = 1; n <= 3; n++)
        {
            string item = PageTests.Items[n - 1];
            // The text holds '+', '/', a space and newlines, all of which URL encoding changes, so
            // the device must decode back exactly this text and its unencoded length.
            string text = "-----BEGIN " + item + "-----\nMIIBszCC+/ab c=\n-----END-----\n";
            string path = Path.Combine(Path.GetTempPath(), item + ".pem");
            File.WriteAllText(path, text);
            page.ChooseFile = filter => path;
            page.Click(item + "BrowseBtn");
            page.Click(item + "InstallBtn");
            page.Pump(5000, () => page.State("is" + item + "InstalledText") == "Installed (Cyan)");
            Assert.Equal((text.Length, text), device.Items[n]);
            Assert.Equal("Installed (Cyan)", page.State("is" + item + "InstalledText"));
        }
    }

    [Fact]
    public void DeleteRemovesTheItemAndShowsNotAvailable()
    {
        device.Items[3] = (3, "key");
        PageScript.Load(page);
        page.Click("ClientKeyDeleteBtn");
        page.Pump(5000, () => page.State("isClientKeyInstalledText") == "Not Available (Red)");
        Assert.False(device.Items.ContainsKey(3));
        Assert.Equal("Not Available (Red)", page.State("isClientKeyInstalledText"));
    }
}
