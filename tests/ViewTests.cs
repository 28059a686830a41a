/*
 * Tests the keys of the filer lb1, the folder tree lb2 and the pager tb2, plus the Form_edt input
 * dialog. A filer key acts on the selected row, and each action relists the folder, so the tests
 * reselect the row before every key. Dialogs are answered ahead of time, either with a
 * DialogResult or by Type, which fills in Form_edt and presses Enter in it. The tree opens from
 * the command line with Shift+Down, and its lb2_in flag shows whether it is open.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The filer's, the tree's and the pager's keys, and the input dialog.
public class ViewTests : FormTest
{
    // Answers the input dialog as a user would: types the text and presses Enter.
    void Type(string text)
    {
        Answer(f => {
            // Every dialog answered through Type is expected to be a Form_edt; any other modal
            // form would make the cast throw inside the timer.
            var edt = (Form_edt)f;
            edt.tBox.Text = text;
            typeof(Form_edt).GetMethod("tBox_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(edt, new object[] { null, new KeyEventArgs(Keys.Enter) });
        });
    }

    [Fact]
    public void FilerEnterGoesIntoFolderAndBackspaceComesBack()
    {
        Folder("sub");
        Write("sub/in.txt", "");
        // The filer writes folders as "<dir" with no space, so that is the item to select.
        Select("sub<dir");
        Key("lb1", Keys.Enter);
        Assert.Equal(Path.Combine(dir, "sub"), Cwd);
        Assert.Equal(new[] { "in.txt" }, Listed);
        Key("lb1", Keys.Back);
        Assert.Equal(dir, Cwd);
        Run("drive");
        // The drive list's "/" entry is entered like any folder.
        Select("/");
        Key("lb1", Keys.Enter);
        Assert.Equal("/", Cwd);
    }

    [Fact]
    public void FilerEnterListsArchivesAndShiftEnterExtracts()
    {
        CopyArchives();
        Start();
        // Enter on an archive shows its member listing, and Shift+Enter extracts it into the
        // current folder.
        string[] lists = { "l1.txt 6\r\n", "z1.txt 7\r\n", "c1.txt 7\r\n" };
        for (int i = 0; i < 3; i++) {
            Select(archives[i]);
            Key("lb1", Keys.Enter);
            Assert.Equal(lists[i], Pager.Text);
            Key("lb1", Keys.Shift | Keys.Enter);
        }
        Assert.Equal(new[] { "lzhed\n", "zipped\n", "cabbed\n" }, new[] { Read("l1.txt"), Read("z1.txt"), Read("c1.txt") });
        Write("z1.txt", "mine");
        Select("z.zip");
        // With z1.txt already present, a second extraction leaves its text "mine" untouched.
        Key("lb1", Keys.Shift | Keys.Enter);
        Assert.Equal("mine", Read("z1.txt"));
        File.Delete(Path.Combine(dir, "l1.txt"));
        Select("l.lzh");
        // Shift+U also extracts the selected archive.
        Key("lb1", Keys.Shift | Keys.U);
        Assert.Equal("lzhed\n", Read("l1.txt"));
    }

    [Fact]
    public void FilerKeysWorkOnDirListing()
    {
        Write("a.txt", "text of a");
        Write("b.txt", "b");
        Folder("sub");
        Run("dir");
        // With no row selected, the keys that act on one do nothing.
        Assert.Equal(-1, Filer.SelectedIndex);
        foreach (Keys key in new[] { Keys.Enter, Keys.Delete, Keys.F2 }) Key("lb1", key);
        // The dir row carries a size after the name, so the keys below must act on the file a.txt,
        // not on the whole row text.
        string item = Listed.Single(n => n.StartsWith("a.txt"));
        Filer.SelectedItem = item;
        Key("lb1", Keys.Shift | Keys.T);
        Assert.Equal("text of a", Pager.Text);
        Filer.SelectedItem = item;
        Key("lb1", Keys.F2);
        // F2 puts the bare file name in the pager.
        Assert.Equal("a.txt", Pager.Text);
        Filer.SelectedItem = item;
        // The dialog's answer is queued before Shift+C, which asks for the destination folder.
        Type("sub");
        Key("lb1", Keys.Shift | Keys.C);
        Assert.Equal("text of a", Read("sub/a.txt"));
        Filer.SelectedItem = item;
        Assert.Contains("エディター", Spoken(() => Key("lb1", Keys.Shift | Keys.E)));
        Filer.SelectedItem = item;
        Type("c.txt");
        // Shift+W copies the file under the typed name, and the relisted folder ends with c.txt.
        Key("lb1", Keys.Shift | Keys.W);
        Assert.Equal("text of a", Read("c.txt"));
        Assert.Equal("c.txt", Listed.Last());
        // Escape moves focus from the filer back to the command line.
        Key("lb1", Keys.Escape);
        Assert.True(Line.Focused);
    }

    [Fact]
    public void FilerRenamesAndDeletesAfterConfirming()
    {
        Write("a.txt", "A");
        Write("b.txt", "B");
        Select("a.txt");
        Type("z.txt");
        // Shift+R renames the file to the name typed in the dialog, and the listing is refreshed.
        Key("lb1", Keys.Shift | Keys.R);
        Assert.Equal("A", Read("z.txt"));
        Assert.Contains("z.txt", Listed);
        Select("z.txt");
        Answer(DialogResult.No);
        Key("lb1", Keys.Delete);
        Assert.True(Exists("z.txt"));
        Answer(DialogResult.Yes);
        Key("lb1", Keys.Delete);
        Assert.False(Exists("z.txt"));
        Assert.Equal(new[] { "b.txt" }, Listed);
        Select("b.txt");
        Answer(DialogResult.Yes);
        Key("lb1", Keys.Delete);
        // Deleting the last file leaves the list empty, with no row selected, and the form still
        // open.
        Assert.Empty(Listed);
        Assert.Equal(-1, Filer.SelectedIndex);
        Assert.False(Form.IsDisposed);
    }

    [Fact]
    public void ShiftDownOpensTreeAndTreeKeysMove()
    {
        Folder("a/deep");
        Folder("b");
        Start();
        // The OK is queued before Shift+Down because a modal dialog is expected when the tree
        // opens.
        Answer(DialogResult.OK);
        Key("tb1", Keys.Shift | Keys.Down);
        Assert.True((bool)Field("lb2_in"));
        Assert.Equal(new[] { "a", "b" }, Tree.Items.Cast<string>().OrderBy(n => n));
        Assert.Equal(-1, Tree.SelectedIndex);
        // With no tree row selected, Enter and Right do not move.
        Key("lb2", Keys.Enter);
        Key("lb2", Keys.Right);
        Assert.Equal(dir, Cwd);
        Tree.SelectedItem = "a";
        Key("lb2", Keys.Right);
        Assert.Equal(Path.Combine(dir, "a"), Cwd);
        Assert.Equal(new[] { "deep" }, Tree.Items.Cast<string>());
        Tree.SelectedItem = "deep";
        // deep has no subfolders, so Right stays in a.
        Key("lb2", Keys.Right);
        Assert.Equal(Path.Combine(dir, "a"), Cwd);
        Assert.Contains("deep", Spoken(() => Key("lb2", Keys.Down)));
        // Left goes up one level, and Escape closes the tree without moving.
        Key("lb2", Keys.Left);
        Assert.Equal(dir, Cwd);
        Key("lb2", Keys.Escape);
        Assert.Equal(dir, Cwd);
        Assert.False((bool)Field("lb2_in"));
        // Home goes to the root "/", so the folder is reset and lb2Remake rebuilds the tree before
        // Enter is tested on b.
        Key("lb2", Keys.Home);
        Assert.Equal("/", Cwd);
        Directory.SetCurrentDirectory(dir);
        Call("lb2Remake");
        Tree.SelectedItem = "b";
        Key("lb2", Keys.Enter);
        Assert.Equal(Path.Combine(dir, "b"), Cwd);
    }

    [Fact]
    public void TreeOpensOneLevelUpWithoutSubfolders()
    {
        Folder("leaf");
        Run("cd leaf");
        Answer(DialogResult.OK);
        // From a folder with no subfolders, the tree reports that and opens one level up instead,
        // listing leaf.
        Assert.Contains("フォルダはありません", Spoken(() => Key("tb1", Keys.Shift | Keys.Down)));
        Assert.Equal(dir, Cwd);
        Assert.Equal(new[] { "leaf" }, Tree.Items.Cast<string>());
    }

    [Fact]
    public void PagerKeysSpeakLinesAndCharacters()
    {
        // The blank second line is spoken with a marker for an empty line rather than as silence.
        Write("a.txt", "one\r\n\r\nthree\r\nfour");
        Run("type a.txt");
        string said = Spoken(() => {
            Key("tb2", Keys.Down);
            Key("tb2", Keys.Down);
            Key("tb2", Keys.Down);
            Key("tb2", Keys.Up);
            Pager.SelectionStart = 1;
            Key("tb2", Keys.Left);
            Key("tb2", Keys.Right);
        });
        Assert.Equal("reader say: 空行\nreader say: three\nreader say: three\nreader say: 空行\nreader char: o\nreader char: e\n", said);
        // Escape moves focus from the pager to the filer.
        Key("tb2", Keys.Escape);
        Assert.True(Filer.Focused);
    }

    [Fact]
    public void InputDialogReturnsTextOnEnterAndNothingOnEscape()
    {
        var edt = new Form_edt();
        MethodInfo key = typeof(Form_edt).GetMethod("tBox_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
        MethodInfo press = typeof(Form_edt).GetMethod("tBox_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
        edt.tBox.Text = "abc";
        // Enter copies the text into tboxStr, and Escape sets it to an empty string.
        key.Invoke(edt, new object[] { null, new KeyEventArgs(Keys.Enter) });
        Assert.Equal("abc", edt.tboxStr);
        key.Invoke(edt, new object[] { null, new KeyEventArgs(Keys.Escape) });
        Assert.Equal("", edt.tboxStr);
        // A typed character is spoken as it is pressed, and Left at the start of the text speaks
        // the line-start marker.
        Assert.Equal("reader char: x\n", Spoken(() => press.Invoke(edt, new object[] { null, new KeyPressEventArgs('x') })));
        edt.tBox.SelectionStart = 0;
        Assert.Contains("行頭", Spoken(() => key.Invoke(edt, new object[] { null, new KeyEventArgs(Keys.Left) })));
    }
}
