/*
 * Tests the form's start-up and the key handling of the command line tb1, all through FormTest's
 * lazily created form. Start-up picks the folder from the registry's lastPath and lists it in the
 * filer. Escape writes the current folder back to lastPath and closes the form. Enter, the arrows,
 * Ctrl+arrows and Insert are sent straight to tb1_KeyDown, with speech captured by Spoken and
 * dialogs answered by Answer.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The start, Escape and the command line's keys.
public class StartAndLineTests : FormTest
{
    [Fact]
    public void StartRestoresLastFolderAndListsIt()
    {
        Write("a.txt", "x");
        Folder("sub");
        Start();
        Assert.Equal(dir, Cwd);
        // The start-up listing puts folders first and writes "<dir" with no space, unlike the dir
        // command's " <dir".
        Assert.Equal(new[] { "sub<dir", "a.txt" }, Filer.Items.Cast<string>());
        Assert.False((bool)Field("userLevel"));
        Assert.Equal(-1, Voice.voiceType);
    }

    [Fact]
    public void StartFallsBackToProgramFolderWhenLastFolderIsGone()
    {
        // Set before the form exists, because the form reads lastPath only when it is created.
        reg.setValue("lastPath", Path.Combine(dir, "gone"));
        Start();
        Assert.Equal(Path.GetFullPath(Application.StartupPath), Path.GetFullPath(Cwd));
    }

    [Fact]
    public void StartWithoutFilerLinkListsNothing()
    {
        Write("a.txt", "x");
        // Setting the flag before the Filer getter creates the form is what makes the start-up
        // listing stay empty.
        Config.filerLink = false;
        Assert.Empty(Filer.Items);
    }

    [Fact]
    public void EscapeSavesFolderAndEnds()
    {
        Folder("sub");
        Run("cd sub");
        Key("tb1", Keys.Escape);
        // The saved folder is the current one at the moment of Escape, here sub after the cd.
        Assert.Equal(Path.Combine(dir, "sub"), reg.getValue("lastPath"));
        Assert.True(Form.IsDisposed);
    }

    [Fact]
    public void EnterRemindsTrialUserThenRunsAndClears()
    {
        Write("a.txt", "hello");
        Line.Text = "type a.txt";
        // The reminder is a modal dialog, so its OK is queued before Enter, and the line still
        // runs once the dialog closes.
        string said = Spoken(() => { Answer(DialogResult.OK); Key("tb1", Keys.Enter); });
        Assert.Contains("お試しユーザーです。　パスワードの登録は", said);
        Assert.Equal("hello", Pager.Text);
        Assert.Equal("", Line.Text);
    }

    [Fact]
    public void EnterOnEmptyLineOrPasswordGivesNoReminder()
    {
        Start();
        Answer(DialogResult.OK);
        // An empty line speaks the prompt, the current folder followed by ">".
        Assert.Contains(dir + ">", Spoken(() => Key("tb1", Keys.Enter)));
        Line.Text = "password comados0000";
        Key("tb1", Keys.Enter);
        // DoEvents lets a queued timer tick, so any dialog raised by the password line would have
        // been answered and counted.
        Application.DoEvents();
        Assert.Equal(0, answered);
    }

    [Fact]
    public void LineKeysSpeakLinePromptAndCharacters()
    {
        Line.Text = "abc";
        Line.SelectionStart = 1;
        string said = Spoken(() => {
            Key("tb1", Keys.Up);
            Key("tb1", Keys.Left);
            Key("tb1", Keys.Right);
        });
        // Up speaks the whole line, and the other two keys speak the line-start marker and the
        // characters they pass.
        Assert.Equal("reader say: abc\nreader say: 行頭\nreader char: a\nreader char: c\n", said);
        Line.SelectionStart = 2;
        Assert.Contains("行末", Spoken(() => Key("tb1", Keys.Right)));
        // Down speaks the prompt and clears the line.
        Assert.Contains(dir + ">", Spoken(() => Key("tb1", Keys.Down)));
        Assert.Equal("", Line.Text);
    }

    [Fact]
    public void CtrlUpAndDownCycleDrivePaths()
    {
        string a = Folder("a"), b = Folder("b");
        Write("comados.ini", "set_drivePath=" + a + "\r\nset_drivePath=" + b + "\\\r\n");
        Start();
        ReadIni(dir + "/");
        // Ctrl+Down steps through the drivePath entries with an empty line between the ends; a
        // trailing backslash is added to a, and b's own trailing backslash is not doubled.
        Key("tb1", Keys.Control | Keys.Down);
        Assert.Equal(b + "\\", Line.Text);
        Key("tb1", Keys.Control | Keys.Down);
        Assert.Equal("", Line.Text);
        Key("tb1", Keys.Control | Keys.Down);
        Assert.Equal(a + "\\", Line.Text);
        Run(Line.Text);
        // Running the offered path moves into a, and the path is compared without its trailing
        // backslash.
        Assert.Equal(a, Cwd);
        Key("tb1", Keys.Control | Keys.Up);
        Assert.Equal("", Line.Text);
        Key("tb1", Keys.Control | Keys.Up);
        Assert.Equal(b + "\\", Line.Text);
    }

    [Fact]
    public void InsertTogglesDosPromptMode()
    {
        Start();
        Assert.Contains("dosプロンプトモード", Spoken(() => Key("tb1", Keys.Insert)));
        // cmdSwitch is false in DOS-prompt mode and true in Comados mode.
        Assert.False((bool)Field("cmdSwitch"));
        Assert.Contains("Comadosモード", Spoken(() => Key("tb1", Keys.Insert)));
        Assert.True((bool)Field("cmdSwitch"));
    }
}
