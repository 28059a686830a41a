/*
 * Gives every test a fresh temporary folder, a saved and restored registry state, and a form built
 * on first use as a trial user. The constructor records lastPath and passWord, points lastPath at
 * the folder and clears the password, and Dispose puts them back. The reflection helpers reach the
 * form's private fields and key handlers. Spoken swaps standard output for a file at the
 * file-descriptor level while an action runs. Answer lets a timer close the next modal dialog,
 * which works because WinForms timers keep ticking in a modal dialog's message loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs in a new folder of its own, which the registry's lastPath makes the folder the
// program starts in; the form is created as Main creates it, as a trial user, and shown.
public class FormTest : IDisposable
{
    /// <summary>
    /// A GUID in the name keeps each test's folder apart from earlier runs.
    /// </summary>
    protected readonly string dir = Path.Combine(Path.GetTempPath(), "comados-" + Guid.NewGuid().ToString("N"));
    protected readonly Reg reg = new Reg { sources = @"Software\welretor\comados\" };
    /// <summary>
    /// These hold the process directory and registry values from before the test, so Dispose can
    /// put them back.
    /// </summary>
    readonly string oldCwd = Directory.GetCurrentDirectory(), oldLast, oldPass;
    Comados.Comados form;
    readonly System.Collections.Generic.List<Timer> timers = new System.Collections.Generic.List<Timer>();
    /// <summary>
    /// Counts the dialogs that Answer has closed, so a test can check that no dialog appeared.
    /// </summary>
    protected int answered;

    public FormTest()
    {
        Directory.CreateDirectory(dir);
        reg.checkReg();
        oldLast = reg.getValue("lastPath");
        oldPass = reg.getValue("passWord");
        // Removing the stored password makes the form start as a trial user.
        if (oldPass != null) reg.deleteValue("passWord");
        reg.setValue("lastPath", dir);
        // Config's fields are static, so they are reset here to stop one test's settings from
        // leaking into the next.
        Config.editor = "notepad.exe";
        Config.database = null;
        Config.filerLink = true;
    }

    public void Dispose()
    {
        // Timers go first, so that an unanswered Answer cannot fire into a later test's dialog.
        foreach (Timer t in timers) t.Dispose();
        if (form != null) form.Dispose();
        if (oldLast != null) reg.setValue("lastPath", oldLast); else reg.deleteValue("lastPath");
        if (oldPass != null) reg.setValue("passWord", oldPass);
        // Commands change the current directory, so it is moved back before the folder it may
        // point into is deleted.
        Directory.SetCurrentDirectory(oldCwd);
        Directory.Delete(dir, true);
    }

    protected Comados.Comados Form
    {
        get
        {
            // The form is created and shown on first access; anything it reads at start-up must be
            // set before then.
            if (form == null) { form = new Comados.Comados(); form.Show(); }
            return form;
        }
    }

    protected void Start() { GC.KeepAlive(Form); }

    protected object Field(string name)
    {
        // GetField returns null for a name that does not exist, so a mistyped name ends in a
        // NullReferenceException.
        return typeof(Comados.Comados).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Form);
    }
    protected ListBox Filer { get { return (ListBox)Field("lb1"); } }
    protected string[] Listed { get { return Filer.Items.Cast<string>().ToArray(); } }
    protected ListBox Tree { get { return (ListBox)Field("lb2"); } }
    protected TextBox Line { get { return (TextBox)Field("tb1"); } }
    protected TextBox Pager { get { return (TextBox)Field("tb2"); } }
    protected string Cwd { get { return Directory.GetCurrentDirectory(); } }

    protected object Call(string method, params object[] args)
    {
        try {
            return typeof(Comados.Comados).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(Form, args);
        } catch (TargetInvocationException e) {
            // The handler's own exception is rethrown, so assertions see it rather than the
            // reflection wrapper.
            throw e.InnerException;
        }
    }
    protected void Run(string line) { Call("cmdCheck", line); }
    /// <summary>
    /// The handler is called with a null sender, named by the control plus "_KeyDown".
    /// </summary>
    protected void Key(string control, Keys keys) { Call(control + "_KeyDown", null, new KeyEventArgs(keys)); }
    protected void Select(string name) { Filer.SelectedItem = name; }

    protected string Write(string name, string text)
    {
        File.WriteAllText(Path.Combine(dir, name), text);
        return Path.Combine(dir, name);
    }
    protected string Read(string name) { return File.ReadAllText(Path.Combine(dir, name)); }
    protected bool Exists(string name) { return File.Exists(Path.Combine(dir, name)); }
    protected string Folder(string name) { return Directory.CreateDirectory(Path.Combine(dir, name)).FullName; }
    /// <summary>
    /// getIni takes the folder with a trailing slash and returns false when no comados.ini is
    /// there.
    /// </summary>
    protected static bool ReadIni(string folder) { return new Config().getIni(folder); }
    // The program's folder holds comados.ini, as the build puts it beside comados.exe.
    protected static readonly string programDir = Path.GetDirectoryName(new Uri(typeof(Cmd).Assembly.CodeBase).LocalPath) + "/";
    // The small archives shipped in tests/data, copied into the test's folder.
    protected static readonly string[] archives = { "l.lzh", "z.zip", "c.cab" };
    protected void CopyArchives()
    {
        foreach (string name in archives)
            File.Copy(Path.Combine(programDir, "data", name), Path.Combine(dir, name));
    }
    protected static void ReadShippedIni() { Assert.True(ReadIni(programDir)); }

    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int fd2);
    [DllImport("libc")] static extern int creat(string path, int mode);
    [DllImport("libc")] static extern int close(int fd);

    // What the program speaks while the action runs, as a Reader running all along would: the
    // speech stand-ins write it to standard output, which is caught in a file meanwhile.
    protected static string Spoken(Action action, string reader = "95Reader")
    {
        string file = Path.GetTempFileName();
        // Voice picks its reader when getVoiceType runs, so that call is repeated after each
        // change of READER.
        Environment.SetEnvironmentVariable("READER", reader);
        new Voice().getVoiceType();
        // Descriptor 1 is duplicated so it can be restored, then pointed at the new file; the
        // file's own descriptor is closed so only descriptor 1 refers to it.
        int saved = dup(1), fd = creat(file, 420);
        dup2(fd, 1);
        close(fd);
        try {
            action();
        } finally {
            dup2(saved, 1);
            close(saved);
            // Clearing READER and asking again leaves later code with no reader selected.
            Environment.SetEnvironmentVariable("READER", null);
            new Voice().getVoiceType();
        }
        string text = File.ReadAllText(file);
        File.Delete(file);
        return text;
    }

    // Answers the next modal dialog (a MessageBox or the input dialog) once it is open.
    protected void Answer(Action<Form> answer)
    {
        // A WinForms timer ticks on the UI thread, including inside a modal dialog's loop; every
        // 50 ms it looks for a visible modal form.
        Timer timer = new Timer { Interval = 50 };
        timers.Add(timer);
        timer.Tick += delegate {
            foreach (Form f in Application.OpenForms) {
                if (f.Modal && f.Visible) {
                    // The timer stops at the first dialog it finds, so each Answer answers exactly
                    // one dialog.
                    timer.Stop();
                    answered++;
                    answer(f);
                    return;
                }
            }
        };
        timer.Start();
    }
    protected void Answer(DialogResult result) { Answer(f => f.DialogResult = result); }
}
