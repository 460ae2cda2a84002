/*
 * Checks the pure string builders behind the Windows helpers: the Run entry command line, the .reg
 * file text and its import command, the hosts copy command, and the encoded PowerShell arguments
 * for toasts. No process is started.
 */
using System.Text;
using NetDriveManager.Windows;

namespace NetDriveManager.Tests.Windows;

public class CommandsTests
{
    /// <summary>
    /// The exe path contains a space, so it is quoted, and an argument follows after one space; a
    /// null argument yields only the quoted path.
    /// </summary>
    [Theory]
    [InlineData("--mount", "\"C:\\Program Files\\NetDriveManager\\NetDriveManager.exe\" --mount")]
    [InlineData(null, "\"C:\\Program Files\\NetDriveManager\\NetDriveManager.exe\"")]
    public void RunEntry_QuotesExePath(string? argument, string expected)
        => Assert.Equal(expected, RunEntry.CommandLine(@"C:\Program Files\NetDriveManager\NetDriveManager.exe", argument));

    [Fact]
    public void RegFile_WritesDwordsAndDeletesAbsentValues()
    {
        // Each value is written as an 8-digit hex dword, so "30" becomes 0000001e. A null value is
        // written as "=-", which deletes that value on import. Lines end in CRLF, and a blank line
        // follows the header.
        var reg = WindowsPerformanceTuner.RegFile([("DirectoryCacheLifetime", "0"), ("FileInfoCacheLifetime", "30"), ("EnableMultiChannel", null)]);
        Assert.Equal("Windows Registry Editor Version 5.00\r\n\r\n"
                   + "[HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\LanmanWorkstation\\Parameters]\r\n"
                   + "\"DirectoryCacheLifetime\"=dword:00000000\r\n"
                   + "\"FileInfoCacheLifetime\"=dword:0000001e\r\n"
                   + "\"EnableMultiChannel\"=-\r\n", reg);
        Assert.Equal("reg import \"C:\\Users\\Jean Dupont\\AppData\\Local\\Temp\\x.reg\"",
                     WindowsPerformanceTuner.ImportCommand(@"C:\Users\Jean Dupont\AppData\Local\Temp\x.reg"));
    }

    [Fact]
    public void HostsCopy_QuotesBothPaths()
        => Assert.Equal("copy /y \"C:\\Users\\Jean Dupont\\tmp1.tmp\" \"C:\\Windows\\System32\\drivers\\etc\\hosts\"",
                        WindowsHostsManager.CopyCommand(@"C:\Users\Jean Dupont\tmp1.tmp", @"C:\Windows\System32\drivers\etc\hosts"));

    [Fact]
    public void Toast_EscapesTextForXmlAndPowerShellQuotes()
    {
        // The text includes XML-special characters as well as straight, typographic and double
        // quotes.
        var args = WindowsNotifier.Arguments("Lecteur <Z:>", "L'accès à « A & B » n’a pas \"marché\"");
        Assert.Equal(["-NoProfile", "-NonInteractive", "-EncodedCommand"], args[..3]);
        // The script travels base64-encoded as UTF-16LE text, which is the form -EncodedCommand
        // expects.
        var script = Encoding.Unicode.GetString(Convert.FromBase64String(args[3]));
        // <, > and & become entities, and both apostrophes and the double quote become numeric or
        // named entities, so none of them can close a PowerShell string or break the XML.
        Assert.Contains("<text>Lecteur &lt;Z:&gt;</text><text>L&#39;accès à « A &amp; B » n&#8217;a pas &quot;marché&quot;</text>", script);
    }
}
