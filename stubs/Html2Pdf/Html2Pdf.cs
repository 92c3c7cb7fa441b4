// Replacement of Html2Pdf (outside code): renders the page at a URL to a PDF file by handing on to headless Chromium (Debian package chromium).
using System;
using System.Diagnostics;
using System.IO;

public static class Html2Pdf
{
    private const string Chromium = "/usr/bin/chromium";
    private const int TimeoutMs = 120000;

    /// <summary>Writes the page at url to file as PDF; dllDir (where the native converter lived) is not needed.</summary>
    public static void HtmlToPdf(string url, string file, string dllDir)
    {
        if (Path.DirectorySeparatorChar != '\\')
        {
            file = file.Replace('\\', '/');
        }
        file = Path.GetFullPath(file);
        Uri uri;
        string page = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.AbsoluteUri : url;
        string profile = Path.Combine(Path.GetTempPath(), "html2pdf-" + Guid.NewGuid().ToString("N"));
        var info = new ProcessStartInfo(Chromium,
            "--headless --no-sandbox --disable-gpu --disable-quic --no-first-run --disable-background-networking " +
            "--disable-component-update --disable-sync --no-pdf-header-footer --virtual-time-budget=5000 " +
            "--user-data-dir=\"" + profile + "\" --print-to-pdf=\"" + file + "\" \"" + page.Replace("\"", "%22") + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };
        try
        {
            File.Delete(file);
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(TimeoutMs))
                {
                    process.Kill();
                    throw new TimeoutException("chromium did not finish the PDF of " + page);
                }
                if (!File.Exists(file) || new FileInfo(file).Length == 0)
                {
                    throw new ApplicationException("chromium wrote no PDF of " + page + ": " + error.Result + output.Result);
                }
            }
        }
        finally
        {
            try
            {
                Directory.Delete(profile, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
