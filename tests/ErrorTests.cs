/*
 * Checks that failures end up as the page's error scripts, each starting with Report, and that the
 * app still takes clicks afterwards.
 */
using SilverlightHost;
using Xunit;

public class ErrorTests
{
    const string Report = "throw new Error(\"Unhandled Error in Silverlight Application ";

    bool succeeded;

    string DeleteWithNoDevice(string uri)
    {
        Plugin page = PageTests.Start(uri);
        // succeeded records whether OnSuccessInstall was called; a refused request must not call
        // it.
        page.Define("OnSuccessInstall", args => succeeded = true);
        // Marking CA installed enables its Delete button, so the click below is accepted.
        page.CallScriptable("IEEE8021xUploaderControl", "SetInstalled", "CA", true);
        Assert.True(page.Click("CADeleteBtn"));
        page.Pump(10000, () => page.Errors.Count > 0);
        // The app keeps running.
        Assert.True(page.Click("ClientKeyInstallBtn"));
        Assert.Equal(new[] { "File read error!" }, page.Messages);
        return Assert.Single(page.Errors);
    }

    [Fact]
    public void RequestErrorReachesThePage()
    {
        Assert.StartsWith(Report + "Connection refused (127.0.0.1:1)", DeleteWithNoDevice("http://127.0.0.1:1/"));
        Assert.False(succeeded);
    }

    [Fact]
    public void HttpsPageSendsToTheDefaultHttpsPort()
    {
        // The page is on port 1, yet the refused connection names 443, so the request goes to the
        // https default port, not the page's port.
        Assert.StartsWith(Report + "Connection refused (127.0.0.1:443)", DeleteWithNoDevice("https://127.0.0.1:1/"));
    }

    [Fact]
    public void UiThreadErrorReachesThePage()
    {
        Plugin page = PageTests.Start("http://127.0.0.1:1/");
        page.ChooseFile = filter => "/nonexistent/ca.crt";
        page.Click("CABrowseBtn");
        page.Pump(1000, () => page.Errors.Count > 0);
        Assert.StartsWith(Report, Assert.Single(page.Errors));
        Assert.Contains("ca.crt", page.Errors[0]);
    }
}
