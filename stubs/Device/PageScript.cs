// Stand-in for the device page's script, as the browser runs it: on load, and in its function
// OnSuccessInstall, it reads the device's status and tells the control through SetInstalled.
using System;
using System.Net.Http;
using SilverlightHost;

public static class PageScript
{
    public static void Load(Plugin page)
    {
        page.Define("OnSuccessInstall", args => { ApplyStatus(page); return null; });
        ApplyStatus(page);
    }

    static void ApplyStatus(Plugin page)
    {
        using (var http = new HttpClient())
            foreach (string line in http.GetStringAsync(new Uri(page.DocumentUri, "/cgi-bin/stw.cgi")).Result.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] item = line.Split('=');
                page.CallScriptable("IEEE8021xUploaderControl", "SetInstalled", item[0], item[1] == "1");
            }
    }
}
