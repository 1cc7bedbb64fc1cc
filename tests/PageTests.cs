/*
 * Drives the app with nothing listening behind the page (port 1), checking the first rows,
 * SetInstalled called the way the page script calls it, the Browse dialog, and Install with no
 * file. DeviceTests and ErrorTests use Start and Items too.
 */
using System;
using System.IO;
using IEEE8021xUploader;
using SilverlightHost;
using Xunit;

// The stand-in's page is one per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PageTests
{
    /// <summary>
    /// Row prefixes in screen order; each row's elements are named from them, such as CABrowseBtn
    /// and isCAInstalledText. DeviceTests pairs index n-1 with the device's item n.
    /// </summary>
    internal static readonly string[] Items = { "CA", "ClientCerti", "ClientKey" };

    internal static Plugin Start(string uri)
    {
        var page = new Plugin(new Uri(uri));
        page.Start(() => new App());
        return page;
    }

    [Fact]
    public void StartShowsThreeRowsNotAvailable()
    {
        Plugin page = Start("http://127.0.0.1:1/");
        Assert.Equal("CA Certificate", page.State("txtblock_cacert"));
        Assert.Equal("Client Certificate", page.State("txtblock_clientcert"));
        Assert.Equal("Client Key", page.State("txtblock_keyfile"));
        foreach (string item in Items)
        {
            Assert.Equal("Not Available (Red)", page.State("is" + item + "InstalledText"));
            Assert.Equal("enabled", page.State(item + "BrowseBtn"));
            Assert.Equal("enabled", page.State(item + "InstallBtn"));
            Assert.Equal("disabled", page.State(item + "DeleteBtn"));
        }
    }

    [Fact]
    public void SetInstalledFromThePageSwitchesOnlyThatRow()
    {
        Plugin page = Start("http://127.0.0.1:1/");
        page.CallScriptable("IEEE8021xUploaderControl", "SetInstalled", "ClientKey", true);
        Assert.Equal("Installed (Cyan)", page.State("isClientKeyInstalledText"));
        Assert.Equal("disabled", page.State("ClientKeyBrowseBtn"));
        Assert.Equal("disabled", page.State("ClientKeyInstallBtn"));
        Assert.Equal("enabled", page.State("ClientKeyDeleteBtn"));
        Assert.Equal("Not Available (Red)", page.State("isCAInstalledText"));

        page.CallScriptable("IEEE8021xUploaderControl", "SetInstalled", "ClientKey", false);
        Assert.Equal("Not Available (Red)", page.State("isClientKeyInstalledText"));
        Assert.Equal("enabled", page.State("ClientKeyInstallBtn"));
        Assert.Equal("disabled", page.State("ClientKeyDeleteBtn"));

        // A name that matches no row changes none of them.
        page.CallScriptable("IEEE8021xUploaderControl", "SetInstalled", "Other", true);
        foreach (string item in Items)
            Assert.Equal("Not Available (Red)", page.State("is" + item + "InstalledText"));
    }

    [Fact]
    public void BrowseShowsTheChosenFileAndCancelKeepsTheBox()
    {
        Plugin page = Start("http://127.0.0.1:1/");
        string path = Path.Combine(Path.GetTempPath(), "client.pem");
        File.WriteAllText(path, "key");
        string filter = null;
        page.ChooseFile = f => { filter = f; return path; };
        Assert.True(page.Click("ClientKeyBrowseBtn"));
        Assert.Equal("client.pem", page.State("keyfilename"));
        // The dialog's filter ends with *.pem for the client key row.
        Assert.EndsWith("|*.pem", filter);

        // Null answers Cancel; the CA file box keeps its initial text, which was never set, so
        // State reports null.
        page.ChooseFile = f => null;
        Assert.True(page.Click("CABrowseBtn"));
        Assert.Null(page.State("cacertfilename"));
    }

    [Fact]
    public void InstallWithNoFileChosenSaysFileReadError()
    {
        Plugin page = Start("http://127.0.0.1:1/");
        // No Browse came first, so there is no file to read.
        Assert.True(page.Click("ClientCertiInstallBtn"));
        Assert.Equal(new[] { "File read error!" }, page.Messages);
    }
}
