/*
 * Checks the program's parts one at a time: speech through Voice, ini reading through Config,
 * registry values through Reg, and Cmd methods called directly. Calling Cmd directly skips the
 * licence check in cmdCheck. Each part is used without the form where it can be, so the tests set
 * up what the form would otherwise supply, such as the current directory. The HTTP test stands up
 * a local HttpListener on a free port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Speech, settings and registry values; and the licensed-only commands, called directly behind
// the licence check.
public class PartsTests : FormTest
{
    [Fact]
    public void VoiceSpeaksThroughWhicheverReaderIsRunning()
    {
        var voice = new Voice();
        // The same two calls are made under three READER values, and voiceType is read inside the
        // capture while READER is still set.
        Action speak = () => { voice.call("hi", true); voice.callCh('x'); };
        int type = 9;
        Assert.Equal("pctalker say: hi\npctalker char: x\n", Spoken(() => { speak(); type = Voice.voiceType; }, "pctalker"));
        Assert.Equal(1, type);
        Assert.Equal("reader say: hi\nreader char: x\n", Spoken(() => { speak(); type = Voice.voiceType; }, "XPReader"));
        Assert.Equal(0, type);
        // With no reader recognised, voiceType becomes -1 and nothing is spoken.
        Assert.Equal("", Spoken(() => { speak(); type = Voice.voiceType; }, "Notepad"));
        Assert.Equal(-1, type);
        // Where PC-Talker's library is missing, the program starts and speaks through the Reader.
        string libs = Folder("libs");
        foreach (string lib in new[] { "libsoundp.so", "libuser32.so" })
            File.Copy(Path.Combine(programDir, "../../../../stubs", lib), Path.Combine(libs, lib));
        // The real executable is started under mono with LD_LIBRARY_PATH pointing at a folder of
        // copied libraries, in place of PC-Talker's.
        var start = new ProcessStartInfo("mono", programDir + "comados.exe") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
        start.EnvironmentVariables["LD_LIBRARY_PATH"] = libs;
        start.EnvironmentVariables["READER"] = "95Reader";
        using (Process app = Process.Start(start)) {
            // Only the first line of output is needed; the program is then killed, since it would
            // keep running.
            string said = app.StandardOutput.ReadLine();
            if (!app.HasExited) app.Kill();
            Assert.StartsWith("reader say: ", said);
        }
    }

    [Fact]
    public void IniKeysAreReadByPrefix()
    {
        // Any line starting with set_command, including set_commandonly, is kept whole in usrCmd,
        // and unused slots are empty strings.
        Write("comados.ini", "set_editor=my.exe\r\nset_database=db.txt\r\nset_filerLink=no\r\nset_command=x,ls\r\nset_commandonly\r\nset_drivePath=/tmp\r\n");
        Assert.True(ReadIni(dir + "/"));
        Assert.Equal("my.exe", Config.editor);
        Assert.Equal("db.txt", Config.database);
        Assert.False(Config.filerLink);
        Assert.Equal(new[] { "x,ls", "set_commandonly", "" }, new[] { Config.usrCmd[0], Config.usrCmd[1], Config.usrCmd[2] });
        Assert.Equal(1, Config.usrPathNum);
        // Only one set_drivePath entry is given, so usrPathNum is 1, and a backslash is appended
        // to "/tmp".
        Assert.Equal("/tmp\\", Config.usrPath[0]);
    }

    [Fact]
    public void MissingIniStillSplitsPath()
    {
        // getIni returns false with no ini in the folder, yet it still splits PATH into envPath
        // and adds a backslash to each part.
        Assert.False(ReadIni(dir + "/"));
        string[] path = Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator);
        Assert.Equal(path.Length, Config.envPath.Length);
        Assert.Equal(path[0] + "\\", Config.envPath[0]);
    }

    [Fact]
    public void RegistryValuesRoundTripAndStoredWrongCodeStaysTrial()
    {
        // A stored but wrong code keeps userLevel false, and checkPassword refuses the bare prefix
        // and a prefixed variant.
        reg.setValue("passWord", "comados1111");
        Assert.Equal("comados1111", reg.getValue("passWord"));
        Assert.Null(reg.getValue("noSuchValue"));
        Assert.False((bool)Field("userLevel"));
        Assert.False(reg.checkPassword("comados"));
        Assert.False(reg.checkPassword("xcomados1030"));
        reg.deleteValue("passWord");
    }

    [Fact]
    public void SortViewAndSortFileSortLines()
    {
        Write("a.txt", "pear\r\napple\r\nfig\r\n");
        // Cmd has no form to set the folder, so the current directory is set here and the relative
        // names below resolve against it.
        Directory.SetCurrentDirectory(dir);
        var cmd = new Cmd();
        Assert.Equal("apple\r\nfig\r\npear\r\n", cmd.sortView("a.txt"));
        Assert.Contains("b.txtが見つかりません", Spoken(() => Assert.Null(cmd.sortView("b.txt"))));
        Assert.True(cmd.sortFile("a.txt", "out.txt"));
        Assert.Equal("apple\nfig\npear\n", Read("out.txt").Replace("\r", ""));
        // A target in a missing folder makes sortFile return false.
        Assert.False(cmd.sortFile("a.txt", "no/out.txt"));
        Write("out.txt", "keep");
        // An existing target brings up the overwrite prompt, and No makes sortFile return false
        // and leave "keep" in place.
        Answer(DialogResult.No);
        Assert.False(cmd.sortFile("a.txt", "out.txt"));
        Assert.Equal("keep", Read("out.txt"));
    }

    [Fact]
    public void HttpGivesHeadersThenShiftJisBody()
    {
        // Port 0 lets the system choose a free port, which is read back and released for
        // HttpListener to claim.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new HttpListener();
        server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.Start();
        var serve = new Thread(() => {
            HttpListenerContext c = server.GetContext();
            c.Response.AddHeader("X-Test", "yes");
            byte[] body = Encoding.GetEncoding(932).GetBytes("日本\nline2\n");
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        });
        serve.Start();
        // getHttp blocks until the single request has been served; the serving thread is joined
        // before the listener stops.
        string text = new Cmd().getHttp("http://127.0.0.1:" + port + "/");
        serve.Join();
        server.Stop();
        Assert.Contains("X-Test yes\r\n", text);
        // Headers come first as "name value" lines; the body is decoded from code page 932, and
        // its LF line ends come back as CRLF.
        Assert.EndsWith("\r\n日本\r\nline2\r\n", text);
    }
}
