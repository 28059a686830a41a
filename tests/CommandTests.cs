/*
 * Drives each command that cmdCheck accepts, and the DOS-prompt mode, through the live form. Each
 * test works in the per-test folder from FormTest. Run passes a line to cmdCheck. Spoken captures
 * what the command announces. Answer queues the reply to a confirmation dialog, and that reply
 * must be queued before the Run that opens the dialog, because the dialog blocks inside cmdCheck
 * until it is answered.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

// The commands of cmdCheck, and DOS-prompt mode.
public class CommandTests : FormTest
{
    [Fact]
    public void LsFiltersAndDirGivesSizes()
    {
        // "hello" is five bytes, so the dir listing later shows a.txt with size 5.
        Write("a.txt", "hello");
        Write("b.log", "x");
        Folder("sub");
        // The pattern limits the listing to a.txt; b.log and the folder sub are left out.
        Run("ls *.txt");
        Assert.Equal(new[] { "a.txt" }, Listed);
        Run("dir");
        // dir marks a folder with " <dir", with a space, and a file with " < " and its size.
        Assert.Contains("sub <dir", Listed);
        Assert.StartsWith("a.txt < 5 ", Listed.Single(n => n.StartsWith("a.txt")));
    }

    [Fact]
    public void CdChangesFolderOrSaysItIsMissing()
    {
        Folder("sub");
        Write("sub/in.txt", "x");
        // A change of folder moves both the process's current directory and the filer's listing.
        Run("cd sub");
        Assert.Equal(Path.Combine(dir, "sub"), Cwd);
        Assert.Equal(new[] { "in.txt" }, Listed);
        Run("cd ..");
        Assert.Equal(dir, Cwd);
        // A folder that does not exist is reported, and the current directory stays as it was.
        Assert.Contains("ディレクトリが見つかりません", Spoken(() => Run("cd nosuch")));
        Assert.Equal(dir, Cwd);
    }

    [Fact]
    public void TypedFolderPathBecomesCurrent()
    {
        string sub = Folder("sub");
        // A line that is only a folder path makes that folder current, with no command word.
        Run(sub);
        Assert.Equal(sub, Cwd);
        Assert.Contains("コマンドが違うかドライブまたはディレクトリが存在しません", Spoken(() => Run(sub + "/nosuch")));
        Assert.Equal(sub, Cwd);
    }

    [Fact]
    public void MdMakesFolder()
    {
        Start();
        Run("md new");
        Assert.True(Directory.Exists(Path.Combine(dir, "new")));
        // md with no name speaks a prompt for the folder name instead of creating anything.
        Assert.Contains("フォルダ名を指定してください", Spoken(() => Run("md")));
    }

    [Fact]
    public void RenRenamesButNotOntoAnotherFile()
    {
        Write("a.txt", "A");
        Write("c.txt", "C");
        Run("ren a.txt b.txt");
        Assert.Equal("A", Read("b.txt"));
        Assert.False(Exists("a.txt"));
        // Renaming onto an existing file is refused by name, so c.txt keeps "C", as checked below.
        Assert.Contains("c.txtファイルがすでに存在します", Spoken(() => Run("ren b.txt c.txt")));
        // A single argument is refused with a missing-parameter message.
        Assert.Contains("パラメータが足りません", Spoken(() => Run("ren b.txt")));
        Assert.Equal("C", Read("c.txt"));
    }

    [Fact]
    public void CpCopiesIntoFolder()
    {
        Write("a.txt", "A");
        Folder("sub");
        // With a folder as the target, the copy keeps the source's file name.
        Run("cp a.txt sub");
        Assert.Equal("A", Read("sub/a.txt"));
        Assert.Contains("パラメータが足りません", Spoken(() => Run("cp a.txt")));
        // The message names the missing target exactly as it was typed, with a trailing slash.
        Assert.Contains("nosuch/ディレクトリが存在しません", Spoken(() => Run("cp a.txt nosuch")));
        Assert.Contains("b.txtファイルが見つかりません", Spoken(() => Run("cp b.txt sub")));
    }

    [Fact]
    public void CpAsksBeforeOverwriting()
    {
        Write("a.txt", "new");
        Folder("sub");
        Write("sub/a.txt", "old");
        // Queued before Run, because the overwrite prompt is modal and blocks the command until
        // the timer answers it.
        Answer(DialogResult.No);
        Assert.Contains("中止します", Spoken(() => Run("copy a.txt sub")));
        Assert.Equal("old", Read("sub/a.txt"));
        Answer(DialogResult.Yes);
        Run("copy a.txt sub");
        Assert.Equal("new", Read("sub/a.txt"));
    }

    [Fact]
    public void WildcardCopyKeepsExistingFilesWhenToldNo()
    {
        Write("a.txt", "new");
        Write("b.txt", "B");
        Write("c.log", "C");
        Folder("sub");
        Write("sub/a.txt", "old");
        // The single No applies to the one clash, sub/a.txt; b.txt has no clash and is copied, so
        // the count spoken is 1.
        Answer(DialogResult.No);
        Assert.Contains("1個のファイルヲコピーしました", Spoken(() => Run("cp *.txt sub")));
        Assert.Equal("old", Read("sub/a.txt"));
        Assert.Equal("B", Read("sub/b.txt"));
        Assert.False(Exists("sub/c.log"));
        Folder("other");
        // The source pattern can carry a folder prefix; sub now holds a.txt and b.txt, and both
        // are copied into other.
        Run("cp sub/*.txt other");
        Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(Path.Combine(dir, "other")).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Contains("ディレクトリが存在しません", Spoken(() => Run("cp nosuch/*.txt other")));
    }

    [Fact]
    public void CpaCopiesAllFiles()
    {
        Write("a.txt", "A");
        Write("c.log", "C");
        Folder("sub");
        // cpa copies every file of the current folder into the target; the folder sub itself is
        // not copied into itself.
        Run("cpa sub");
        Assert.True(Exists("sub/a.txt") && Exists("sub/c.log"));
        // copya is another name for cpa, and with no target it asks for the destination path.
        Assert.Contains("送り先pathを指定してください", Spoken(() => Run("copya")));
    }

    [Fact]
    public void DelRemovesFileFolderOrPatternOnlyWhenConfirmed()
    {
        Write("a.txt", "A");
        Write("b.log", "B");
        Write("c.log", "C");
        Folder("sub");
        Write("sub/in.txt", "x");
        // Each Answer answers only one dialog and then stops its timer, so every confirmed del
        // below needs its own Answer.
        Answer(DialogResult.No);
        Assert.Contains("中止", Spoken(() => Run("del a.txt")));
        Assert.True(Exists("a.txt"));
        Answer(DialogResult.Yes);
        Run("del a.txt");
        Assert.False(Exists("a.txt"));
        Answer(DialogResult.Yes);
        // A folder is removed together with the in.txt inside it.
        Run("del sub");
        Assert.False(Directory.Exists(Path.Combine(dir, "sub")));
        Answer(DialogResult.Yes);
        // One confirmation covers the whole pattern, and b.log and c.log are both counted.
        Assert.Contains("2個のファイルヲ削除しました", Spoken(() => Run("del *.log")));
        // a.txt, sub and both .log files are gone by now, which leaves the folder empty.
        Assert.Empty(Directory.GetFileSystemEntries(dir));
        Assert.Contains("ディレクトリが存在しません", Spoken(() => Run("del nosuch/*.log")));
        Assert.Contains("パラメータが足りません", Spoken(() => Run("del")));
    }

    [Fact]
    public void TypeShowsShiftJisText()
    {
        // Written in code page 932 (Shift JIS), so the test passes only if type decodes that page
        // rather than UTF-8.
        File.WriteAllText(Path.Combine(dir, "a.txt"), "日本語\r\n", Encoding.GetEncoding(932));
        Write("empty.txt", "");
        Run("type a.txt");
        Assert.Equal("日本語\r\n", Pager.Text);
        // Cleared so that the tp check below cannot pass on the text left over from type.
        Pager.Text = "";
        Run("tp a.txt");
        Assert.Equal("日本語\r\n", Pager.Text);
        Assert.Contains("からっぽのファイルです", Spoken(() => Run("type empty.txt")));
        // A missing file is reported, and the pager keeps its earlier text, as checked next.
        Assert.Contains("b.txtファイルが見つかりません", Spoken(() => Run("type b.txt")));
        Assert.Equal("日本語\r\n", Pager.Text);
    }

    [Fact]
    public void DbFindsLinesStartingWithKeyAndDbsLinesHoldingIt()
    {
        File.WriteAllText(Path.Combine(dir, "database.txt"), "apple red\r\nbanana yellow\r\n赤い apple\r\n", Encoding.GetEncoding(932));
        // Config.database is reset to null by the FormTest constructor, so the shipped ini is read
        // here before db can find its file.
        Start();
        ReadShippedIni();
        // db matches only lines that start with the key, so "赤い apple" is skipped; dbs matches the
        // key anywhere in the line.
        Run("db apple");
        Assert.Equal("apple red\r\n", Pager.Text);
        Run("dbs apple");
        Assert.Equal("apple red\r\n赤い apple\r\n", Pager.Text);
        Assert.Contains("検索キーワードを指定してください", Spoken(() => Run("db")));
        File.Delete(Path.Combine(dir, "database.txt"));
        // The missing-file message names database.txt, the file looked up in the current folder.
        Assert.Contains("database.txtファイルが見つかりません", Spoken(() => Run("dbs apple")));
    }

    [Fact]
    public void SearchListsFilesHoldingWord()
    {
        Write("a.txt", "one\nthe word\n");
        Write("b.txt", "nothing\n");
        Write("c.log", "word\n");
        // With a pattern, only a.txt qualifies; without one, every file in the folder is searched,
        // so c.log is found as well.
        Run("search word *.txt");
        Assert.Equal(new[] { "a.txt" }, Listed);
        Run("search word");
        Assert.Equal(new[] { "a.txt", "c.log" }, Listed.OrderBy(n => n));
        Assert.Contains("検索文字を指定してください", Spoken(() => Run("search")));
        Assert.Contains("zzzを含むファイルが見つかりませんでした", Spoken(() => Run("search zzz")));
        // A pattern that matches no file gets a different message from a search that finds the
        // word in no file.
        Assert.Contains("ファイルが見つかりません", Spoken(() => Run("search word *.none")));
        Assert.Contains("ディレクトリが存在しません", Spoken(() => Run("search word nosuch/*.txt")));
    }

    [Fact]
    public void LicensedCommandsDoNotRunForTrialUser()
    {
        Write("a.txt", "b\na\n");
        // For a trial user, these lines get the same not-found answer as a program that is
        // missing.
        Assert.Contains("sr実行ファイルが見つかりません", Spoken(() => Run("sr a")));
        Assert.Contains("実行ファイルが見つかりません", Spoken(() => Run("http://127.0.0.1:9/")));
        Assert.Contains("sort実行ファイルが見つかりません", Spoken(() => Run("sort a.txt")));
        // With two arguments, sort neither writes the output file nor shows anything in the pager.
        Run("sort a.txt sorted.txt");
        Assert.False(Exists("sorted.txt"));
        Assert.Equal("", Pager.Text);
    }

    [Fact]
    public void PasswordRefusesWrongCodes()
    {
        Start();
        // Each of these codes is refused with the code echoed back, and neither userLevel nor the
        // stored passWord value changes.
        Assert.Contains("comados0000パスワードが違います", Spoken(() => Run("password comados0000")));
        Assert.Contains("comados1パスワードが違います", Spoken(() => Run("password comados1")));
        Assert.Contains("abcdefgh1030パスワードが違います", Spoken(() => Run("password abcdefgh1030")));
        Assert.False((bool)Field("userLevel"));
        Assert.Null(reg.getValue("passWord"));
    }

    [Fact]
    public void EdRunsEditorFoundOnPath()
    {
        Start();
        // The editor is named by Config.editor, set by the FormTest constructor; it is started
        // with the file, and the file exists afterwards.
        Assert.Contains("エディター", Spoken(() => Run("ed notes.txt")));
        Assert.True(Exists("notes.txt"));
        Config.editor = "noeditor.exe";
        Assert.Contains("noeditor.exe実行ファイルが見つかりません", Spoken(() => Run("ed notes.txt")));
    }

    [Fact]
    public void MkRunsMakefileLine()
    {
        Start();
        Run("mk");
        // A missing makefile.txt is reported in the pager, not spoken.
        Assert.Equal("makefile.txtが見つかりません", Pager.Text);
        Write("a.txt", "made");
        Write("makefile.txt", "notepad.exe a.txt");
        Run("make");
        // The makefile's line is run, and its standard output, here the contents of a.txt, becomes
        // the pager text.
        Assert.Equal("made", Pager.Text);
        Write("makefile.txt", "notepad.exe\r\n");
        // A line ending in CRLF still runs; with no file argument, the output is empty.
        Run("mk");
        Assert.Equal("", Pager.Text);
        // More output than a pipe holds is read while the program runs.
        string big = new string('x', 200000);
        Write("big.txt", big);
        Write("makefile.txt", "notepad.exe big.txt");
        string made = null;
        // makeFile is called on its own thread so that a blocked pipe fails the 60-second Join
        // instead of hanging the test run; IsBackground keeps a stuck thread from holding the
        // process open.
        var make = new System.Threading.Thread(() => made = new Cmd().makeFile()) { IsBackground = true };
        make.Start();
        Assert.True(make.Join(60000));
        Assert.Equal(big, made);
    }

    [Fact]
    public void ArchiveCommandsListAndExtract()
    {
        CopyArchives();
        Run("lha l l.lzh");
        // The lha listing gives each member as its name and size.
        Assert.Equal("l1.txt 6\r\n", Pager.Text);
        Assert.Contains("書庫の操作に失敗しました", Spoken(() => Run("lha l missing.lzh")));
        Run("cab -x c.cab");
        Assert.Equal("cabbed\n", Read("c1.txt"));
        // The test expects z1.txt to be absent after this run and to appear only once
        // Config.editor is changed from the constructor's value.
        Run("unzip z.zip");
        Assert.False(Exists("z1.txt"));
        Config.editor = "noeditor.exe";
        Run("unzip z.zip");
        Assert.Equal("zipped\n", Read("z1.txt"));
    }

    [Fact]
    public void HelpAndDriveFillPagerAndFiler()
    {
        Run("help");
        Assert.StartsWith("Command list\r\n", Pager.Text);
        Run("drv");
        // The drive listing includes the root "/".
        Assert.Contains("/", Listed);
    }

    [Fact]
    public void UserCommandsFromShippedIniListPages()
    {
        Write("index.htm", "");
        Write("box.eml", "");
        Start();
        ReadShippedIni();
        // hp and mail are user commands defined in the shipped ini; each lists only its own kind
        // of file.
        Assert.Contains("ユーザーコマンド", Spoken(() => Run("hp")));
        Assert.Equal(new[] { "index.htm" }, Listed);
        Run("mail");
        Assert.Equal(new[] { "box.eml" }, Listed);
    }

    [Fact]
    public void OtherNameRunsProgramFromFolderPathOrDrivePath()
    {
        string tools = Folder("tools");
        // The ".exe" files are shell scripts made executable with chmod, so the runner can start
        // them directly.
        Write("hello.exe", "#!/bin/sh\necho hello $1\n");
        Write("tools/far.exe", "#!/bin/sh\necho far\n");
        foreach (string p in new[] { "hello.exe", "tools/far.exe" })
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, p)).WaitForExit();
        // The ini's drivePath entry adds the tools folder to where programs are looked up.
        Write("comados.ini", "set_drivePath=" + tools);
        Start();
        ReadIni(dir + "/");
        // Words after the program name are passed on as arguments, and the program's output fills
        // the pager.
        Run("hello you");
        Assert.Equal("hello you\n", Pager.Text);
        // far.exe is not in the current folder; it is found through drivePath, and the ".exe" is
        // added to the typed name.
        Run("far");
        Assert.Equal("far\n", Pager.Text);
        Assert.Contains("nosuch実行ファイルが見つかりません", Spoken(() => Run("nosuch")));
    }

    [Fact]
    public void DosPromptModeRunsShellAndRefusesSomeLines()
    {
        Write("a.txt", "");
        Start();
        // Insert switches the line into DOS-prompt mode; the OK answers the trial-user reminder
        // that Enter raises.
        Key("tb1", Keys.Insert);
        Line.Text = "echo hi";
        Answer(DialogResult.OK);
        Key("tb1", Keys.Enter);
        // The shell's output is shown followed by one more newline.
        Assert.Equal("hi\n\n", Pager.Text);
        Call("dosCmd", "ls");
        Assert.Equal("a.txt\n\n", Pager.Text);
        // dosCmd returns false and speaks a refusal for these lines instead of handing them to the
        // shell.
        foreach (string line in new[] { "cd ..", "copy a b", "ftp host" })
            Assert.Contains("このコマンドは使えません", Spoken(() => Assert.False((bool)Call("dosCmd", line))));
    }
}
