/*
 * Carries out the commands of a voice-driven command shell on files, folders, archives and the
 * web, with one public method per command. Each method reports its outcome through the shared
 * Voice instance and often also through a message box. File commands check their inputs before
 * touching the disk: that the source exists, that the target folder exists (via folderCheck), and
 * whether the user agrees to overwrite. They return false or null when a check fails or the user
 * declines. Archive commands pass a command line straight to external archive DLLs and return the
 * text those DLLs write into a 10 KB buffer, while getHttp returns response headers followed by
 * the body.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Net;
using System.Runtime.InteropServices;

//
// comados command program
//
public class Cmd
{
    /// <summary>
    /// Shared speaker for the status and error messages of every method in this class.
    /// </summary>
    Voice voice = new Voice();
    /// <summary>
    /// Launches external programs for makeFile, whose result is the openExec string returned
    /// unchanged.
    /// </summary>
    Proc proc = new Proc();

    /// <summary>
    /// openLha calls this only as a probe, so a DLL that cannot be loaded surfaces as an exception
    /// at this call.
    /// </summary>
    [DllImport("UNLHA32.DLL")]
    public static extern short UnlhaGetVersion();

    [DllImport("UNLHA32.DLL")]
    public static extern bool UnlhaCheckArchive(string fname, int mode);

    [DllImport("UNLHA32.DLL")]
    public static extern int UnlhaGetFileCount(string fname);

    /// <summary>
    /// Takes a whole command line in fname and writes its text output into msg, up to size
    /// characters; openLha treats any nonzero return as failure.
    /// </summary>
    [DllImport("UNLHA32.DLL", CharSet = CharSet.Ansi)]
    public static extern int Unlha(int hWnd, string fname, StringBuilder msg, int size);

    /// <summary>
    /// Uses the same convention as Unlha: a command line in, and text output written to a
    /// caller-sized buffer.
    /// </summary>
    [DllImport("UNzip32.DLL")]
        public static extern int UnZip(int hwnd, string line, StringBuilder msg, int dwSize);

    /// <summary>
    /// Follows the same command-line-plus-output-buffer convention as Unlha and UnZip.
    /// </summary>
    [DllImport("cab32.dll")]
        public static extern int Cab(int hWnd, string line, StringBuilder szOutput, int dwSize);

    //
    // rename
    //
    public bool rename(string s1, string s2)
    {
        // Both checks run before the move so the user hears which side is wrong; a missing source
        // or an existing target returns false without touching the disk.
        if (!File.Exists(s1)) {
            voice.call(s1+"ファイルが見つかりません", true);
            return false;
        } else if (File.Exists(s2)) {
            voice.call(s2+"ファイルがすでに存在します", true);
            return false;
        }
        try {
            // The two-argument File.Move never overwrites, which the check above already rules
            // out; other IOExceptions, such as a locked file or a bad path, are reported below.
            File.Move(s1, s2);
        } catch (IOException e) {
            // The exception text is spoken only when Voice.voiceType is 0, but it is shown in a
            // message box in every case.
            if (Voice.voiceType == 0)
                voice.call(e.Message, false);
            MessageBox.Show(e.Message);
            return false;
        }
        voice.call("リネーム完了", true);
        return true;
    }

    //
    // database
    //
    public string database(string key, bool searchSwitch)
    {
        // Trimming keeps stray spaces from the command line out of the match, since they would
        // otherwise make prefix matches fail.
        key = key.Trim();
        if (!File.Exists(Config.database)) {
            voice.call(Config.database+"ファイルが見つかりません", true);
            return null;
        }
        // The database is decoded as code page 932 (Shift_JIS) one line at a time, and each hit is
        // kept with CRLF so the result can go straight to a pager.
        FileStream fst = new FileStream(Config.database, FileMode.Open);
        StreamReader srStream
            = new StreamReader(fst, Encoding.GetEncoding(932));
        StringBuilder sb = new StringBuilder();
        string line; int cnt = 0;
        while ((line = srStream.ReadLine()) != null) {
            // Lines no longer than the key are skipped, so a line equal to the key never matches;
            // for example, key "abc" matches "abcd" but not "abc".
            if (line.Length > key.Length) {
                // True means prefix match ("db" style lookup); false means the key may appear
                // anywhere in the line ("dbs").
                if (searchSwitch) {
                    if (line.StartsWith(key)) {
                        sb.Append(line+"\r\n");
                        cnt++;
                    }
                } else if (line.IndexOf(key) != -1) {
                    sb.Append(line+"\r\n"); cnt++;
                }
            }
        }
        srStream.Close();
        // The count is spoken even when it is 0, and the result is then an empty string rather
        // than null, which keeps "no hits" apart from "no database file".
        voice.call(cnt.ToString()+"個のデータがあります", true);
        return sb.ToString();
    }
    //
    //
    //
    public string makeFile()
    {
        // The file is looked up in the current directory, and the failure text is returned as the
        // result instead of being spoken.
        if (!File.Exists("makefile.txt"))
            return "makefile.txtが見つかりません";
        FileStream fst = File.Open("makefile.txt", FileMode.Open);
        StreamReader srStream = new StreamReader(fst);
        string list = srStream.ReadToEnd();
        fst.Close(); srStream.Close();
        // makefile.txt holds one line: the command, a single space, then its arguments. A line
        // with no space is the command alone, run without arguments.
        int index = list.IndexOf(' ');
        if (index == -1) return proc.openExec(list.Trim(), "");
        // Only the first space splits the line: "notepad a.txt" runs "notepad" with "a.txt", and
        // "cmd /c dir x" runs "cmd" with "/c dir x".
        string shellCommand = list.Substring(0, index);
        string param = list.Substring(index + 1);
        return proc.openExec(shellCommand, param);
    }

    //
    // dir/ls  : file lists
    //
    public string[] getLs(string param)
    {
        // A null pattern lists everything, and the same pattern filters both folders and files.
        if (param == null) param = "*.*";
        try {
            string[] dirs = Directory.GetDirectories(
                Directory.GetCurrentDirectory(), param);
            string[] files = Directory.GetFiles(
                Directory.GetCurrentDirectory(), param);
            // Folders fill the first slots with a "<dir" suffix, and files follow from index
            // dirs.Length.
            string[] retValue = new string[dirs.Length + files.Length];
            int pos = 0;
            for (; pos < dirs.Length; pos++)
            {
                if (!dirs[pos].Equals("..")) {
                    retValue[pos] = Path.GetFileName(dirs[pos])+"<dir";
                }
            }
            for (int i = 0; i < files.Length; i++)
            {
                retValue[pos++] = Path.GetFileName(files[i]);
            }
            // An empty listing speaks a notice and falls through to return null, so callers see
            // null both for an empty folder and for an error.
            if (retValue.Length == 0)
                voice.call("0files", true);
            else
                return retValue;
        }
        catch(Exception e)
        {
            // Errors such as an invalid pattern are written only to the console.
            Console.WriteLine(e.Message);
            return null;
        }
        return null;
    }
    public string[] getDir(string param)
    {
        if (param == null) param = "*.*";
        int index = 0;
        try {
            string[] dirs = Directory.GetDirectories(
                Directory.GetCurrentDirectory(), param);
            string[] files = Directory.GetFiles(
                Directory.GetCurrentDirectory(), param);
            string[] retValue = new string[dirs.Length + files.Length];
            int pos = 0;
            for (; pos < dirs.Length; pos++)
            {
                // The name is cut after the last separator, so C:\a\b gives "b".
                index = dirs[pos].LastIndexOf(Path.DirectorySeparatorChar);
                string name = dirs[pos].Substring(index+1);
                retValue[pos] = name+" <dir";
            }
            for (int i = 0; i < files.Length; i++)
            {
                index = files[i].LastIndexOf(Path.DirectorySeparatorChar);
                FileInfo fi = new FileInfo(files[i]);
                // A file that vanishes between listing and this check is skipped, and the array
                // is cut to the entries filled after the loop.
                if (fi.Exists) {
                    string name = files[i].Substring(index+1);
                    // Each file entry carries its size in bytes and last-write time, for example
                    // "x.txt < 120 " followed by the time.
                    retValue[pos++] = name+" < "+fi.Length+" "+fi.LastWriteTime;
                }
            }
            Array.Resize(ref retValue, pos);
            // The spoken count is the number of entries listed.
            voice.call(retValue.Length+" files", true);
            // An empty listing returns null after its count of 0 is spoken.
            if (retValue.Length > 0)
                return retValue;
        }
        catch(Exception e)
        {
            Console.WriteLine(e.Message);
            return null;
        }
        return null;
    }

    //
    // read fname
    //
    public string openText(string fname)
    {
        if (!File.Exists(fname)) {
            voice.call(fname+"ファイルが見つかりません", true);
            return null;
        }
        // The whole file is decoded as code page 932 in a single read.
        FileStream fst = new FileStream(fname, FileMode.Open);
        StreamReader srStream = new StreamReader(fst, Encoding.GetEncoding(932));
        string str = srStream.ReadToEnd();
        fst.Close(); srStream.Close();
        // An empty file is reported and turned into null, the same result as a missing file, so
        // callers need only one null check.
        if (str.Length < 1) {
            voice.call("からっぽのファイルです", true);
            str = null;
        }
        return str;
    }

    //
    // grep
    //
    public string[] wordSearch(string word, string fname)
    {
        // The folder that fname points into, resolved against the current directory, must exist
        // before GetFiles is called with fname as the pattern.
        if (!folderCheck(Path.GetDirectoryName(Path.Combine(Directory.GetCurrentDirectory(), fname))))
            return null;
        string[] list = Directory.GetFiles(
            Directory.GetCurrentDirectory(), fname);
        if (list.Length < 1) {
            voice.call("ファイルが見つかりません", true);
            return null;
        }
        word = word.Trim();
        string retValue = null;
        int index = 0;
        // Each file is scanned only until its first matching line, and its name is added once, so
        // index counts files rather than lines.
        for (int i = 0; i < list.Length; i++) {
            try {
                FileStream fst = new FileStream(list[i], FileMode.Open);
                StreamReader srStream = new StreamReader(fst, Encoding.GetEncoding(932));
                string line; 
                string name = Path.GetFileName(list[i]);
                while ((line = srStream.ReadLine()) != null) {
                    if (line.IndexOf(word) != -1) {
                        retValue += name+",";
                        index++;
                        break;
                    }
                }
                fst.Close(); srStream.Close();
            } catch (IOException e) {
                voice.call(e.Message, false);
            }
        }
        string[] retFiles = new string[index];
        if (index == 0) {
            voice.call(word+"を含むファイルが見つかりませんでした", true);
            return null;
        } else {
            // The collected names end with a comma that is cut before splitting, so "a.txt,b.txt,"
            // becomes {"a.txt","b.txt"}.
            string substr = retValue.Substring(0, retValue.Length-1);
            retFiles = substr.Split(',');
            voice.call(retFiles.Length+"files", true);
            return retFiles;
        }
    }

    //
    // copya fname(to rename)
    //
    public bool renameCopy(string s1, string s2)
    {
        // Unlike rename, an existing target is not an error here: the user is asked, and only Yes
        // lets the copy overwrite it.
        if (File.Exists(s2))
        {
          if (DialogResult.No ==
             MessageBox.Show("上書きしますか？", "同じ名前のファイル",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
          {
            voice.call("中止します", true);
            return false;
          }
        }
        try {
            // The source is not checked beforehand; a missing source raises FileNotFoundException,
            // an IOException, and is reported below.
            File.Copy(s1, s2, true);
        } catch (IOException e) {
            if (Voice.voiceType == 0)
                voice.call(e.Message, false);
            MessageBox.Show(e.Message);
            return false;
        }
        voice.call("リネームコピー完了", true);
        return true;
    }

    //
    // copy one fname to directory
    //
    public bool fileCopy(string s1, string s2)
    {
        // s2 names a target folder, and a separator is appended so that s2+fname forms the
        // destination; for example, "C:\bk" with "a.txt" gives "C:\bk\a.txt".
        if (!s2.EndsWith(Path.DirectorySeparatorChar.ToString())) s2 = s2 + Path.DirectorySeparatorChar;
        // copyCheck confirms the source file and the target folder before any overwrite prompt
        // appears.
        if (!copyCheck(s1, s2)) return false;
        string fname = null;
        // Only the file name of s1 is kept, so the copy lands directly inside s2.
        if (s1.IndexOf(Path.DirectorySeparatorChar) != -1) {
            fname = Path.GetFileName(s1);
        } else
            fname = s1;
        if (File.Exists(s2+fname)) {
          if (DialogResult.No ==
             MessageBox.Show("上書きしますか？", "同じ名前のファイル",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
          {
            voice.call("中止します", true);
            return false;
          }
        }
        try {
            File.Copy(s1, s2+fname, true);
        } catch (IOException e) {
            if (Voice.voiceType == 0)
                voice.call(e.Message, false);
            MessageBox.Show(e.Message);
            return false;
        }
        voice.call("１個のファイルをコピーしました", true);
        return true;
    }
    /// <summary>
    /// The file check runs first, so when both are wrong only the missing source is spoken.
    /// </summary>
    private bool copyCheck(string s1, string s2)
    {
        if (!File.Exists(s1)) {
            voice.call(s1+"ファイルが見つかりません", true);
            return false;
        }
        return folderCheck(s2);
    }
    // Says so when the folder does not exist.
    private bool folderCheck(string dir)
    {
        // wordSearch, wildCopy, wildDelete and copyCheck call this first so a bad folder gives a
        // spoken message instead of an exception.
        if (!Directory.Exists(dir)) {
            voice.call(dir+"ディレクトリが存在しません", true);
            return false;
        }
        return true;
    }

    //
    // wild card copy
    //
    public bool wildCopy(string s1, string s2)
    {
        if (!s2.EndsWith(Path.DirectorySeparatorChar.ToString())) s2 = s2 + Path.DirectorySeparatorChar;
        string dir = null;
        string pattern = null;
        bool dirSwitch = false;
        // A pattern with a separator is split into folder and file pattern, so "C:\src\*.txt"
        // gives folder C:\src and pattern *.txt; a bare pattern searches the current directory.
        if (s1.IndexOf(Path.DirectorySeparatorChar) != -1) dirSwitch = true;
        if (dirSwitch) {
            dir = Path.GetDirectoryName(s1);
            pattern = Path.GetFileName(s1);
        } else {
            dir = Directory.GetCurrentDirectory();
            pattern = s1;
        }
        if (!folderCheck(dir)) return false;
        string[] flist = Directory.GetFiles(dir, pattern);
        // check for files that would be overwritten
        bool sameName = false;
        for (int i = 0; i < flist.Length; i++) {
            string fname = Path.GetFileName(flist[i]);
            if (File.Exists(s2+fname)) { sameName = true; break; }
        }
        // When the answer is No, or there are no collisions, overwrite stays false, so colliding
        // files throw in File.Copy and are skipped while the rest are copied.
        bool overWriteSwitch = false;
        if (sameName)
        {
          if (DialogResult.Yes ==
             MessageBox.Show("上書きしますか？", "同じ名前のファイルの処理",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
            overWriteSwitch = true;
        }
        // copy execution
        int cnt = 0;
        for (int i = 0; i < flist.Length; i++) {
            string fname = Path.GetFileName(flist[i]);
            try {
                File.Copy(flist[i], s2+fname, overWriteSwitch);
                cnt++;
            } catch (IOException e) {
                // Per-file failures go only to the console, and cnt counts successful copies, so
                // the spoken number can be lower than flist.Length.
                Console.WriteLine(e.Message);
            }
        }
        voice.call(cnt.ToString()+"個のファイルヲコピーしました", true);
        // Returns true once the folder check passes, even when nothing was copied.
        return true;
    }

    //
    // del fname
    //
    public bool fileDelete(string fname)
    {
        // A path naming an existing folder switches to a recursive folder delete; anything else is
        // treated as a file.
        bool dirSetting = false; // dir setting on
        if (Directory.Exists(fname)) dirSetting = true;
        string title;
        if (dirSetting)
            title = "フォルダ削除";
        else
            title = "ファイル削除"; 
        // Confirmation comes before the existence check, so a missing file is reported only after
        // the user answers Yes.
        if (DialogResult.No ==
          MessageBox.Show("よろしいですか？", title,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning)) {
            voice.call("中止", true);
            return false;
        }
        if (dirSetting) { 
            // delDirectory reports its own errors, and unlike the file branch no completion
            // message is spoken.
            if (!delDirectory(fname)) return false;
        } else {
            if (!File.Exists(fname)) {
                voice.call(fname+"が見つかりません", true);
                return false;
            }
            try {
                File.Delete(fname);
            } catch (Exception e) {
                 if (Voice.voiceType == 0)
                      voice.call(e.Message, false);
                  MessageBox.Show(e.Message);
                  return false;
              }
              voice.call("１個のファイルを削除しました", true);
        }
        return true;
    }

    //
    // wild card del
    //
    public bool wildDelete(string s1)
    {
        // Splits the folder and the pattern the same way wildCopy does.
        string dir = null;
        string pattern = null;
        bool dirSwitch = false;
        if (s1.IndexOf(Path.DirectorySeparatorChar) != -1) dirSwitch = true;
        if (dirSwitch) {
            dir = Path.GetDirectoryName(s1);
            pattern = Path.GetFileName(s1);
        } else {
            dir = Directory.GetCurrentDirectory();
            pattern = s1;
        }
        if (!folderCheck(dir)) return false;
        string[] flist = Directory.GetFiles(dir, pattern);
        // The prompt appears even when the pattern matched nothing, and No returns false without
        // any spoken message.
        if (DialogResult.No ==
          MessageBox.Show("よろしいですか？", "ファイル削除",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning)) {
            return false;
        }
        // delete execution
        int cnt = 0;
        for (int i = 0; i < flist.Length; i++) {
            try {
                File.Delete(flist[i]);
                cnt++;
            } catch (Exception e) {
                 // The first failure stops the loop and returns false; files deleted before it
                 // stay deleted, and no count is spoken.
                 if (Voice.voiceType == 0)
                      voice.call(e.Message, false);
                  MessageBox.Show(e.Message);
                  return false;
              }
        }
        voice.call(cnt.ToString()+"個のファイルヲ削除しました", true);
        return true;
    }

    //
    // delete directory
    //
    public bool delDirectory(string dir)
    {
        try {
            DirectoryInfo dfolder = new DirectoryInfo(dir);
            // Delete(true) removes the folder with all its contents; only IOException is caught,
            // so other exceptions such as UnauthorizedAccessException propagate to the caller.
            dfolder.Delete(true);
        } catch (IOException e) {
            if (Voice.voiceType == 0)
                voice.call(e.Message, false);
            MessageBox.Show(e.Message);
            return false;
        }
        return true;
    }

    //
    // sort fname
    //
    public string sortView(string fname)
    {
        if (!File.Exists(fname)) {
            voice.call(fname+"が見つかりません", true);
            return null;
        }
        // Lines are collected in an ArrayList and sorted with the default comparer, which orders
        // strings by the current culture.
        ArrayList sl = new ArrayList();
        FileStream fst;
        StreamReader srStream;
        string line;
        try {
            fst = new FileStream(fname, FileMode.Open);
            srStream = new StreamReader(fst, Encoding.GetEncoding(932));
            while ((line = srStream.ReadLine()) != null) sl.Add(line);
            fst.Close(); srStream.Close();
        } catch (Exception e) {
            voice.call(e.Message, true);
        }
        sl.Sort();
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < sl.Count; i++) sb.Append(sl[i]+"\r\n");
        return sb.ToString();
    }

    //
    // fname sort fname
    //
    public bool sortFile(string f1, string f2)
    {
        if (!File.Exists(f1)) {
            voice.call(f1+"が見つかりません", true);
            return false;
        }
        // Declining the overwrite prompt returns false without a spoken message.
        if (File.Exists(f2)) {
          if (DialogResult.No ==
             MessageBox.Show("上書きします？", "同じ名前のファイル",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
            return false;
        }
        try {
            FileStream fst = new FileStream(f1, FileMode.Open);
            // f2 is created or truncated before any line is read; input is decoded as code page
            // 932, while the StreamWriter writes in its default UTF-8.
            FileStream fst2 = new FileStream(f2, FileMode.Create, FileAccess.Write);
            StreamReader srStream
                = new StreamReader(fst, Encoding.GetEncoding(932));
            StreamWriter swStream = new StreamWriter(fst2);
            string line;
            ArrayList sl = new ArrayList();
            while ((line = srStream.ReadLine()) != null) sl.Add(line);
            sl.Sort();
            foreach (string l in sl)
                swStream.WriteLine(l);
            fst.Close(); srStream.Close();
            swStream.Close(); fst2.Close();
        } catch (Exception e) {
            // An error is spoken and false is returned; completion is announced only on success.
            voice.call(e.Message, true);
            return false;
        }
        voice.call("ソート完了", true);
        return true;
    }

    //
    // lha check
    //
    public string openLha(string pr)
    {
        short version;
        try {
            // A missing DLL throws at this call and is reported, so Unlha below is never reached.
            version = UnlhaGetVersion();
            System.Console.WriteLine("バージョン：{0}", version);
        } catch {
            voice.call("Unlha32.dllがインストールされていません", false);
            return null;
        }
        // The buffer holds 10 * 1024 = 10240 characters, and the same number is passed to the DLL
        // as its output limit.
        StringBuilder sb = new StringBuilder(10 * 1024);
        int ret = Unlha(0, pr, sb, 10 * 1024);
        // Any nonzero return counts as failure and discards the output text.
        if (ret != 0) {
            voice.call("書庫の操作に失敗しました", true);
            return null;
        }
        return sb.ToString();
    }

    //
    // zip check
    //
    public string openZip(string pr)
    {
        StringBuilder sb = new StringBuilder(10 * 1024);
        // Whatever text the DLL wrote is returned regardless of its return code, possibly an empty
        // string.
        UnZip(0, pr, sb, 10 * 1024);
        return sb.ToString();
    }

    //
    // cab check
    //
    public string openCab(string pr)
    {
        StringBuilder sb = new StringBuilder(10 * 1024);
        // Follows the same pattern as openZip, but uses the cab DLL.
        Cab(0, pr, sb, 10 * 1024);
        return sb.ToString();
    }

    //
    // help mesage
    //
    public string help()
    {
        // The command words here are display text only, and this method dispatches nothing.
        string str
            = "Command list\r\n\r\n"+
"cd: change directory\r\n"+
"copy | cp: file copy\r\n"+
"copya | cpa: all copy\r\n"+
"db | dbs: database (pager)\r\n"+
"del: file or directory delete\r\n"+
"dir: file list (open filer)\r\n"+
"ed: editor\r\n"+
"hp: homepage list (open filer)\r\n"+
"help: command list (pager)\r\n"+
"lha: lzh tool\r\n"+
"ls: file list (open filer)\r\n"+
"mail: mail list (open filer)\r\n"+
"md: make directory\r\n"+
"ren: file rename\r\n"+
"sort: text sort\r\n"+
"search | sr: keyword search (open filer)\r\n"+
"tree: treeview (open tree window)\r\n"+
"type | tp: textfile open (open pager)\r\n"+
"unzip: open unzip\r\n";
        return str;
    }


    //
    // httpcopy
    //
    public string getHttp(string uri)
    {
        // WebRequest.Create chooses the handler from the URI scheme, and a failed GetResponse
        // throws WebException straight to the caller.
        WebRequest req = WebRequest.Create(uri);
        WebResponse res = req.GetResponse();
        StringBuilder sb = new StringBuilder();
        // Headers come first, one "name value" line each, and the body follows directly with no
        // blank line between them.
        foreach(string key in res.Headers.AllKeys)
          sb.Append(key + " " + res.Headers[key] + "\r\n");
        Stream stream1 = res.GetResponseStream();
        StreamReader sr
          = new StreamReader(stream1, Encoding.GetEncoding("Shift_JIS"));
                string line;
                while ((line = sr.ReadLine()) != null) sb.Append(line+"\r\n");
                sr.Close();
                stream1.Close();
        return sb.ToString();
    }
}
