/*
 * Runs a speech-driven file manager and command line in one Windows Forms window. Text entered in
 * tb1 goes to cmdCheck, which parses built-in commands and user aliases. After Insert toggles
 * cmdSwitch, the text goes to a shell through dosCmd instead. Results are shown in the file list
 * lb1 or the pager tb2 through openLb1 and openTb2. Key handlers on tb1, lb1, tb2 and the folder
 * list lb2 move focus between the boxes and read characters, lines and entries aloud through the
 * Voice object. The process-wide current directory is the shared state behind every listing and
 * relative path, and the constructor loads registry, voice and ini settings before it builds the
 * window and restores the last directory.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace Comados
{
        /// <summary>
        /// Holds one instance of each helper object and keeps the session state in public fields
        /// that the key handlers below read and change.
        /// </summary>
        public class Comados : System.Windows.Forms.Form
        {
                /// <summary>
                /// Command line. Enter runs its text, and the arrow keys speak the prompt, stored
                /// paths or single characters.
                /// </summary>
                private System.Windows.Forms.TextBox tb1 = new System.Windows.Forms.TextBox();
                /// <summary>
                /// Pager. Command output is loaded here by openTb2 and read aloud line by line with
                /// Up and Down.
                /// </summary>
                private System.Windows.Forms.TextBox tb2 = new System.Windows.Forms.TextBox();
                /// <summary>
                /// File list filled by openLb1, lb1Remake or the search command. Its entries are
                /// turned back into names by getFname.
                /// </summary>
                private System.Windows.Forms.ListBox lb1 = new System.Windows.Forms.ListBox();
                /// <summary>
                /// Folder list for the tree view. It is kept out of the tab order, and lb2_enter
                /// sends focus back to tb1 unless lb2_in has been set.
                /// </summary>
                private System.Windows.Forms.ListBox lb2 = new System.Windows.Forms.ListBox();
                /// <summary>
                /// Shows the fixed caption until showDirectory replaces it with the current
                /// directory and a '&gt;' prompt.
                /// </summary>
                private System.Windows.Forms.Label label0 = new System.Windows.Forms.Label();
                private System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
                private System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
                private System.Windows.Forms.MainMenu menu = new System.Windows.Forms.MainMenu();

                /// <summary>
                /// Stays null here, so Dispose has no container to release.
                /// </summary>
                private System.ComponentModel.Container components = null;
                //各クラス参加
                private Cmd cmd = new Cmd();
                private Proc proc = new Proc();
                private Voice voice = new Voice();
                private Config config = new Config();
                private Reg reg = new Reg();
                /// <summary>
                /// One dialog object is reused for every copy and rename prompt. Callers fill tBox
                /// before ShowDialog and read tboxStr after it closes.
                /// </summary>
                private Form_edt fedt =new Form_edt();
                //変数定義
                public int boxNum;
                /// <summary>
                /// Index of the pager line that Up and Down last spoke. It moves independently of
                /// the caret and is reset to 0 by openTb2.
                /// </summary>
                public int lineCnt = 0;
                /// <summary>
                /// Highest value lineCnt may reach, set by openTb2 to two less than the pager's
                /// line count, with 0 as the lowest value.
                /// </summary>
                public int lineMax;
                /// <summary>
                /// Position in Config.usrPath used by changePath. It wraps within
                /// 0..Config.usrPathNum.
                /// </summary>
                public int pathNum = 0;
                /// <summary>
                /// Selected row of lb1 when a key went down. Several keys restore this selection
                /// after their action.
                /// </summary>
                public int listLine;
                /// <summary>
                /// True sends entered lines to cmdCheck, and false sends them to the shell through
                /// dosCmd. Insert toggles it.
                /// </summary>
                public bool cmdSwitch = true;
                /// <summary>
                /// False marks a trial user. In that state sr, sort and http lines are not
                /// accepted, and the trial message is shown.
                /// </summary>
                public bool userLevel = false; //ユーザーレベル
                /// <summary>
                /// File pattern that lb1Remake lists. ls and dir store their argument here, and
                /// changing directory resets it to "*.*".
                /// </summary>
                public string dirBack = "*.*";
                /// <summary>
                /// Directory that was current when the tree view opened, so Escape in lb2 can
                /// return to it.
                /// </summary>
                public string treeBack;
                /// <summary>
                /// Gate for lb2_enter. Only Shift+Down in tb1 or the tree command set it, so
                /// tabbing or clicking into lb2 just returns focus to tb1.
                /// </summary>
                public bool lb2_in = false;


                /// <summary>
                /// Setup order matters. Registry, voice type and ini values are loaded before the
                /// controls are built, and the saved directory and password are applied after that.
                /// </summary>
                public  Comados()
                {
                        //レジストリ参照
                        reg.sources = @"Software\welretor\comados\";
                        // sources must be set first because checkReg and the getValue calls below
                        // work under that key.
                        reg.checkReg();
                        //レジストリからVC、ドライブを取得
                        voice.getVoiceType();
                       
                        //ｉｎｉ
                        config.getIni( Application.StartupPath +"\\");
                       
                        //ウインドウ作成
                        InitializeComponent();
                       
                        //最終ディレクトリ
                        string lastPath = reg.getValue("lastPath");
                        // With no saved value, the process keeps the directory it was started in.
                        if(lastPath != null) {
                                // DirectoryNotFoundException derives from IOException, so a saved
                                // folder that no longer exists is caught here. The error is spoken
                                // and the start-up folder is used instead.
                                try {
                                        Directory.SetCurrentDirectory(lastPath);
                                }catch( System.IO.IOException e) {
                                        voice.call(e.Message, false);
                                        Directory.SetCurrentDirectory(Application.StartupPath);
                                }
                        }

                        //ユーザーレベル
                        string userLevelpass = reg.getValue("passWord");
                        // Without a stored password the user stays at trial level. Otherwise the
                        // stored value has to pass checkPassword.
                        if(userLevelpass ==  null) {
                                userLevel = false;
                        }else {
                                userLevel = reg.checkPassword(userLevelpass);
                        }

                        //filerリンクの場合 起動時にファイル一覧
                        if ( Config.filerLink == true) {
                                // In filer-link mode the file list is filled before the window
                                // first appears, using the initial "*.*" pattern.
                                lb1Remake();
                        }
                //focus
                tb1.Focus();
                }

                //	クリーンアップに使用されているリソースを解除します。
                protected override void Dispose( bool disposing )
                {
                        // Managed components are released only on an explicit dispose. The base
                        // class releases the window in both cases.
                        if( disposing )
                        {
                                if (components != null)
                                {
                                        components.Dispose();
                                }
                        }
                        base.Dispose( disposing );
                }
                //------------------------------------------------------------------
                private void InitializeComponent()
                {
                        this.Text = "Comados";
                        this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
                        this.ClientSize = new System.Drawing.Size(650, 480);
                        this.MinimumSize =  new System.Drawing.Size( 392, 117+SystemInformation.CaptionHeight);

                        //ｔｅｘｔ１
                        this.tb1.Enter += new System.EventHandler(tb1_enter);
                        this.tb1.KeyDown += new KeyEventHandler(tb1_KeyDown);
                        this.tb1.KeyPress += new KeyPressEventHandler(tb1_KeyPress);
                        this.tb1.KeyUp += new KeyEventHandler(tb1_KeyUp);
                        tb1.TabIndex = 0;
                        //ｌｉｓｔｂｏｘ
                        lb1.MultiColumn =true;
                        this.lb1.Enter += new System.EventHandler(lb1_enter);
                        this.lb1.KeyDown += new KeyEventHandler(lb1_KeyDown);
                        this.lb1.KeyPress += new KeyPressEventHandler(lb1_KeyPress);
                        this.lb1.KeyUp += new KeyEventHandler(lb1_KeyUp);
                        this.lb1.SelectedIndexChanged += new System.EventHandler(lb1_selectedIndexChanged);
                    lb1.TabIndex = 1;


                        //ｔｅｘｔ２
                        this.tb2.Enter += new System.EventHandler(tb2_enter);
                        this.tb2.KeyDown += new KeyEventHandler(tb2_KeyDown);
                        this.tb2.KeyPress += new KeyPressEventHandler(tb2_KeyPress);
                        this.tb2.KeyUp += new KeyEventHandler(tb2_KeyUp);
                        this.tb2.TextChanged += new System.EventHandler(tb2_textChanged);
                        tb2.TabIndex = 2;
                        //ｔｅｘｔ２
                        this.tb2.Multiline = true;
                        this.tb2.ScrollBars = ScrollBars.Vertical;
                        this.tb2.AcceptsReturn = true;
                        this.tb2.AcceptsTab = false;
                        this.tb2.WordWrap = true;
                        //lb２
                        this.lb2.MultiColumn =true;
                        lb2.TabStop = false;
                        this.lb2.Enter += new System.EventHandler(lb2_enter);
                        this.lb2.KeyDown += new KeyEventHandler(lb2_KeyDown);
                        this.lb2.KeyPress += new KeyPressEventHandler(lb2_KeyPress);
                        this.lb2.KeyUp += new KeyEventHandler(lb2_KeyUp);
                        this.lb2.SelectedIndexChanged += new System.EventHandler(lb2_selectedIndexChanged);
                        //label0
                        this.label0.Text = "Command";
                        this.label0.Location = new System.Drawing.Point(15, 20);
                        this.label0.Size = new System.Drawing.Size(150, 30);
                        //label1
                        this.label1.Text = "Filer";
                        this.label1.Location = new System.Drawing.Point(15, 60);
                        this.label1.Size = new System.Drawing.Size(150, 30);
                        //lb2
                        this.lb2.Text = "";
                        this.lb2.Location = new System.Drawing.Point(165, 60);
                        this.lb2.Size = new System.Drawing.Size(150, 30);
                        //label2
                        this.label2.Text = "Ｆｉｌｅｒ";
                        this.label2.Location = new System.Drawing.Point(15, 100);
                        this.label2.Size = new System.Drawing.Size(100, 30);

                        //window
                        this.tb1.Name="" ;
                        this.tb1.Location = new System.Drawing.Point(165, 20);
                        this.tb1.Size = new System.Drawing.Size(150, 30);

                        this.lb1.Text = "" ;
                        this.lb1.Location = new System.Drawing.Point(15, 130);
                        this.lb1.Size = new System.Drawing.Size(300, 330);

                        this.tb2.Name="" ;
                        this.tb2.Location = new System.Drawing.Point(320, 20);
                        this.tb2.Size = new System.Drawing.Size(315, 440);

                        //盤
                        this.Controls.Add(this.label0);
                        this.Controls.Add(this.tb1);
                        this.Controls.Add(this.label2);
                        this.Controls.Add(this.lb2);
                        this.Controls.Add(this.label1);
                        this.Controls.Add(this.lb1);
                        this.Controls.Add(this.tb2);
                        //メニュー
                        MenuItem itemF = new MenuItem();
                        MenuItem itemE = new MenuItem();
                        MenuItem itemH = new MenuItem();
                }

                /// <summary>
                /// Windows Forms needs a single-threaded apartment on the UI thread.
                /// </summary>
                [STAThread]
                static void Main()
                {
                        // The named mutex lets one instance run per session. A second launch fails
                        // WaitOne and only shows the warning.
                        Mutex mt = new Mutex(false,"comados");
                        // A timeout of 0 tests the mutex without waiting for it.
                        if ( mt.WaitOne(0,false)) {
                                Application.Run(new Comados());
                                // The mutex is released only by the instance that acquired it,
                                // after its window has closed.
                                mt.ReleaseMutex();
                        }else
                                MessageBox.Show("アプリケーションはすでに起動しています", ""
                                ,MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // The handle is closed on both paths.
                        mt.Close();
                }
/*--- class Comados ---*/
                //カレントディレクトリを返す
                private void showDirectory()
                {
                        // The prompt is the current directory followed by '>', shown in label0 and
                        // spoken. For C:\work the result is "C:\work>".
                        string dir = Directory.GetCurrentDirectory() + ">";
                        label0.Text = dir;
                        voice.call(dir, false);
                }
                private void tb1_enter(object sender, System.EventArgs e) {
                        // Trial users hear a reminder each time the command line gets focus,
                        // before the prompt is spoken.
                        if(userLevel == false) voice.call("お試しユーザーです", true);
                        showDirectory();
                }
                //コマンドラインで<CR>が打たれた場合
                private void tb1_KeyDown(object sender, KeyEventArgs e ) {
                        // Caret position read before the text box handles the key. Left and Right
                        // below work on this local copy only and do not move the caret themselves.
                        int start = tb1.SelectionStart;

                        switch ( e.KeyCode ) {
                        case Keys.Enter:
                                // An empty line only repeats the prompt and runs nothing.
                                if(tb1.Text.Length< 1) {
                                        voice.call((Directory.GetCurrentDirectory() + ">"), false );
                                }else {
                                        // Trial users see the message for any line except a
                                        // password entry, and the command still runs afterwards.
                                        if ( (userLevel == false) && (tb1.Text.StartsWith("password") == false ) ) {
                                                userMessage();
                                        }
                                        // cmdSwitch picks the interpreter. The text is passed
                                        // exactly as typed, and cmdCheck lowercases and trims it
                                        // itself.
                                        if ( cmdSwitch == false ) {
                                                //仮想ＤＯＳ
                                                dosCmd ( tb1.Text );
                                        }else {
                                                //コマンドチェック
                                                cmdCheck ( tb1.Text );
                                        }
                                }
                                // The line is cleared after every Enter, whether the command
                                // worked or not.
                                tb1.Text = "";
                                break;
                        case Keys.Escape:
                                // The current directory is saved to the registry so the
                                // constructor can restore it at the next start.
                                reg.setValue("lastPath", Directory.GetCurrentDirectory());
                                voice.call("終了", true);
                                // Disposing the main form closes it, which ends Application.Run in
                                // Main.
                                this.Dispose(true);
                                break;
                        case Keys.Insert:
                                // Each Insert switches cmdSwitch and announces the mode now
                                // active.
                                if ( cmdSwitch == true) {
                                        cmdSwitch = false;
                                        voice.call("dosプロンプトモード", true);
                                }else {
                                        cmdSwitch = true;
                                        voice.call("Comadosモード", true);
                                }
                                break;
                        case Keys.Up:
                                // Ctrl+Up steps backward through the stored paths and replaces the
                                // line with the chosen one.
                                if ( e.Control == true ) {
                                        tb1.Text = changePath(false);
                                }else {
                                        if (tb1.Text == "") voice.call((Directory.GetCurrentDirectory() + ">"), false);
                                        // When voiceType is 0 the current line is read back. An
                                        // empty line is also spoken, after the prompt above.
                                        if ( Voice.voiceType == 0 ) voice.call(tb1.Text, true);
                                }
                                break;
                        case Keys.Down:
                                // Shift+Down opens the tree view, Ctrl+Down steps forward through
                                // the stored paths, and a plain Down speaks the prompt and clears
                                // the line.
                                if ( e.Shift == true  ) {
                                        lb2_in = true;
                                        lb2.Focus();
                                }else if ( e.Control == true  ) {
                                        tb1.Text = changePath(true);
                                }else {
                                        voice.call((Directory.GetCurrentDirectory() + ">"),false);
                                        tb1.Text = "";
                                }
                                break;
                        case Keys.Left:
                                // Left speaks the character just before the caret. In "abcd" with
                                // the caret at 3, start becomes 2 and 'c' is spoken. At position 0
                                // start stays 0, so the start-of-line word comes before the first
                                // character.
                                if ( Voice.voiceType == 0 ) {
                                        if (tb1.Text.Length > 0) {
                                                if( start > 0) start--;
                                                if( start ==0) voice.call("行頭",false);
                                                voice.callCh ( tb1.Text[start]);
                                        }
                                }
                                break;
                        case Keys.Right:
                                // Right speaks the character after the one the caret is about to
                                // pass. In "abcd" with the caret at 1, start becomes 2 and 'c' is
                                // spoken. With the caret at 3, start reaches 4, the length, and
                                // the end-of-line word is spoken instead.
                                if ( Voice.voiceType == 0 ) {
                                        if (tb1.Text.Length > 0) {
                                                if (start < tb1.Text.Length)  start++;
                                                if (start == tb1.Text.Length) {
                                                        voice.call( "行末", false);
                                                        start--;
                                                }else {
                                                       voice.callCh ( tb1.Text[start]);
                                                }
                                        }
                                }
                                break;


                        }
                }
                private void tb1_KeyPress(object sender, KeyPressEventArgs e) {
                        // Each typed character is echoed through the voice when voiceType is 0.
                        if( Voice.voiceType == 0) voice.callCh(e.KeyChar);
                }
                private void tb1_KeyUp(object sender, KeyEventArgs e) {
                }
/*---
dirパスを入替える
引数：ture（ダウン）まtたはfalse（アップ）
戻り値：パス値
---*/
                private string changePath(bool x) {
                        // Down (true) moves forward and Up (false) moves back. The index wraps
                        // within 0..Config.usrPathNum, both ends included. With usrPathNum 2,
                        // going forward from 2 gives 0, and going back from 0 gives 2.
                        if ( x == true ) {
                                pathNum++;
                                if ( pathNum > Config.usrPathNum )pathNum = 0;
                        }else {
                                pathNum--;
                                if ( pathNum < 0 )pathNum = Config.usrPathNum;
                        }
                        // Config.usrPath needs at least usrPathNum + 1 entries. Because the index
                        // moves before it is read, the first Ctrl+Down from the start gives entry
                        // 1.
                        return( Config.usrPath[pathNum] ) ;
                }
/*---
コマンド部
引数：コマンド行
    注意：実行ファイル名に拡張子をつけること！
---*/
                private bool dosCmd ( string s) {
                        int i;
                        string text;

                        // Prefixes turned away in shell mode. The check is case-sensitive and uses
                        // StartsWith, so any line beginning with these letters is refused, even
                        // when a longer word follows.
                        string[] warn_cmds = {"copy","ftp","cd"};

                        for ( i=0; i<warn_cmds.Length; i++) {
                                if ( s.StartsWith( warn_cmds[i] ) ) {
                                        voice.call( "このコマンドは使えません" , true);
                                        return (false);
                                }
                        }


                        // dospro gets the whole line as typed.
                        text = proc.dospro( s );
                        // Output is shown in the pager only when the shell returned text. An empty
                        // or failed result leaves the pager as it was.
                        if( text != null && text.Length > 0 ) openTb2 ( text ) ;


                        return true ;
                }






/*---
コマンド部
引数：コマンド行
    注意：実行ファイル名に拡張子をつけること！
---*/
        private void cmdCheck ( string s)
        {
                string f0 = null;
                string f1 = null;
                string[] w1 = null;
                int i = 0;

                // Lowercasing happens before any parsing, so every name and path handed on below
                // is in lower case.
                s = s.ToLower();
                s = s.Trim();

                // w1 holds the raw words, split on single spaces. f1 is the rest of the line
                // rebuilt and trimmed. For "cp a b", f0 is "cp", w1 is {"cp","a","b"}
                // and f1 is "a b". Two spaces in a row give an empty word and change w1.Length,
                // so the argument-count checks below depend on single spacing.
                if(s.IndexOf(' ') != -1) {
                        w1 = s.Split( new char[]{' '}  );
                        f0 = w1[0] ;
                        for ( i=1; i< w1.Length; i++ ) f1 = f1 + w1[i] + " ";
                        f1 = f1.Trim();
                }else {
                        f0 = s;
                        f1 = null;
                        w1 = new string[] { s };
                }
                //ｍａｉｌ
                if ( s.IndexOf('@') >1 ) {
                                Process.Start("mailto:" + s);
                        //htmlファイルを見る
                }else if( s.StartsWith("http") && userLevel ) {
                                openTb2 (cmd.getHttp ( s ));
                        //ファイラー
                }else if ( f0.Equals("ls") ) {
                                 // The pattern is kept so later refreshes by lb1Remake list the
                                 // same selection.
                                 dirBack = f1;
                                openLb1( cmd.getLs( f1 ));
                }else if ( f0.Equals("dir")  ) {
                                dirBack = f1;
                                 openLb1( cmd.getDir( f1 ));
                }else if ( f0.Equals("ren") ) {
                                // Renaming needs exactly two arguments, old name then new name.
                                if( w1.Length == 3 ) cmd.rename ( w1[1], w1[2]);
                                else voice.call( "パラメータが足りません" , false);
                        //検索
                }else if ( f0.Equals("dbs") ) {
                                // dbs and db take a single keyword and differ only in the flag
                                // passed to cmd.database.
                                if( w1.Length == 2 ) openTb2 ( cmd.database ( f1, false ) ) ;
                                else voice.call( "検索キーワードを指定してください" , false);
                }else if ( f0.Equals("db") ) {
                                if( w1.Length == 2 ) openTb2 ( cmd.database ( f1, true ) ) ;
                                else voice.call( "検索キーワードを指定してください" , false);
                        }else if ( f0.Equals("search") || (f0.Equals("sr") && userLevel == true) ) {
                                if(f1 == null) {
                                    voice.call("検索文字を指定してください", true);
                                }else {
                                        string opt;
                                        if( w1.Length < 3 ) opt = "*.*";
                                        else opt = w1[2];
                                        string[] files = cmd.wordSearch( w1[1], opt);
                                        // A null result leaves the list as it was. Hits replace
                                        // its contents without updating dirBack.
                                        if( files!=null ) {
                                                lb1.Items.Clear();
                                                for ( int g = 0; g < files.Length; g++) lb1.Items.Add( files[g] ) ;
                                                lb1.Focus();
                                        }
                                }
                        //チェンジディレクトリ
                }else if ( f0.Equals("cd") ) {
                                // The listing is refreshed only in filer-link mode, but the prompt
                                // is spoken on every path.
                                if( Directory.Exists( f1)  ) {
                                        dirBack = "*.*";
                                        Directory.SetCurrentDirectory( f1 );
                                        if ( Config.filerLink == true) lb1Remake();
                                }
                                else   voice.call("ディレクトリが見つかりません", false);
                                voice.call((Directory.GetCurrentDirectory() + ">"), false);
                        //メークディレクトリ
                }else if ( f0.Equals("md") ) {
                                // The success message is spoken only when the folder was made;
                                // the error is spoken instead.
                                if ( w1.Length == 2 )  {
                                        try {
                                                Directory.CreateDirectory ( f1 );
                                                voice.call(f1 + "フォルダを作成しました", true);
                                        }catch ( Exception e) {
                                                voice.call(e.Message, true);
                                        }
                                }else {
                                        voice.call("フォルダ名を指定してください", true);
                                }
                       //テキストファイル
                }else if ( f0.Equals("tp") || f0.Equals("type") ) {
                                if ( w1.Length == 2 ) openTb2 ( cmd.openText ( f1 ));
                                else voice.call("ファイル名を指定してください" , false);
                       //エディター
                }else if ( f0.Equals("ed") ) {
                                 voice.call("エディター", true);
                                 proc.openExec (Config.editor, f1);
                        //十徳
                }else if ( f0.Equals("mk") || f0.Equals("make") ) {
                                openTb2 ( cmd.makeFile ( ) );
                }else if ( f0.Equals("cp") || f0.Equals("copy") ) {
                                // Any '*' or '?' on the line sends the copy to the wildcard
                                // version.
                                if(w1.Length == 3) {
                                        if( s.IndexOf('*') != -1 || s.IndexOf('?') != -1) cmd.wildCopy( w1[1], w1[2] ) ;
                                        else cmd.fileCopy ( w1[1], w1[2] );
                                }else {
                                        voice.call("パラメータが足りません", false);
                                }
                }else if ( f0.Equals("cpa") || f0.Equals("copya") ) {
                                // Copies every file of the current directory to the one argument.
                                if( w1.Length == 2 ) cmd.wildCopy( "*.*", w1[1] );
                                else voice.call("送り先pathを指定してください", true);
                }else if ( f0.Equals("del")  ) {
                                if( w1.Length == 2 ) {
                                        if( s.IndexOf('*') != -1 || s.IndexOf('?') != -1 ) cmd.wildDelete( w1[1] ) ;
                                        else cmd.fileDelete( w1[1] );
                                }   else voice.call( "パラメータが足りません" , false);
                }else if ( f0.StartsWith("password") ) {
                                userLevel = reg.setPassword ( f1);
                        //圧縮
                }else if ( f0.Equals("lha") ) {
                                   openTb2 ( cmd.openLha ( f1 ) ) ;
                }else if ( f0.Equals("unzip") ) {
                                // The external program in Config.editor is tried on the argument
                                // first. Only when openExec returns null is the archive listed
                                // through cmd.openZip.
                                if( proc.openExec ( Config.editor , f1 ) == null ) openTb2 ( cmd.openZip ( f1 ) );
                }else if ( f0.Equals("cab") ) {
                                 openTb2 ( cmd.openCab ( f1 ) );
                        //views
                }else if ( f0.Equals("tree") ) {
                                // lb2_in must be set before the focus change, or lb2_enter would
                                // send focus straight back to tb1.
                                lb2_in = true;
                                voice.call("ツリービュー", true);
                                lb2.Focus();

                }else if ( f0.Equals("help") ) {
                                openTb2 ( cmd.help ( ) );
                }else if ( f0.Equals("drive") || f0.Equals("drv") ) {
                                openLb1( Directory.GetLogicalDrives());
                }else if ( f0.Equals("sort") && userLevel == true ) {
                                if( f1 == null ) {
                                        voice.call("ファイル名を指定してください", true);
                                }else if( w1.Length == 3 ) {
                                        cmd.sortFile ( w1[1], w1[2] );
                                }else if ( w1.Length == 2  ) {
                                        openTb2( cmd.sortView(  w1[1] ) );
                                }
                        //ドライブ又はディレクトリの存在をチエンジ
                }else if ( Path.IsPathRooted( s ) ) {
                                if ( Directory.Exists( s ) ) {
                                        Directory.SetCurrentDirectory( s );
                                        dirBack = "*.*";
                                        voice.call((Directory.GetCurrentDirectory() + ">"), false);
                                        if ( Config.filerLink == true) lb1Remake();
                                }else {
                                        string text = proc.openExec( f0 , f1);
                                        if(text == null)
                                                voice.call("コマンドが違うかドライブまたはディレクトリが存在しません", true);
                                        else openTb2( text ) ;
                                }
                        //ユーザーコマンド
                }else {
                        // Remaining words are looked up as user aliases first. Failing that they
                        // are run as programs, and openTb2 ignores a null result.
                        if ( !userCmd( f0)) {
                                openTb2 ( proc.openExec( f0,  f1 ) );
                        }
                }
        }

/*---
ユーザーコマンド
引数：コマンド行
    注意：実行ファイル名に拡張子をつけること！
---*/
                public bool userCmd ( string s) {
                        // Config.usrCmd lines have the form "name,command". The first line whose
                        // name equals s wins, and everything after its first comma is the command.
                        string com = null;
                        int i=0;
                        for ( int n=0;  n< Config.usrCmd.Length; n++ ) {
                                string line = Config.usrCmd[n];
                                string name = null;
                                // A line with no comma keeps name null and cannot match.
                                i = line.IndexOf(',');
                                if (i != -1)  name = line.Substring ( 0, line.IndexOf(',') );
                                // Equals is case-sensitive, and s arrives lowercased from
                                // cmdCheck, so alias names must be written in lower case to match.
                                if ( s.Equals(name) ) {
                                        com = line.Substring(i+1);
                                        break;
                                }
                        }

                        if ( com == null) {
                                return false;
                        }else {
                                voice.call("ユーザーコマンド", true);
                                // The alias text is parsed like typed input, so an alias can
                                // expand to a built-in command or to another alias.
                                cmdCheck( com);
                                return true;
                        }

                }


        private void userMessage() {
                string dialog = "お試しユーザーです。　パスワードの登録は password ユーザーＩＤです";
                // The message box appears in every case, and the text is also spoken when
                // voiceType is 0.
                if ( Voice.voiceType == 0) voice.call( dialog, true);
                System.Windows.Forms.MessageBox.Show( dialog );
        }
/*---
リスの表示
引数：データ列
---*/
        private void openLb1 (string[] data)
        {
                // A null array leaves the list and focus unchanged.
                if ( data != null ) {
                        lb1.Items.Clear();
                        // BeginUpdate and EndUpdate keep the list from redrawing after each added
                        // item.
                        lb1.BeginUpdate();
                        for ( int i = 0; i < data.Length; i++ ) lb1.Items.Add( data[i] ) ;
                        lb1.EndUpdate();
                        voice.call(data.Length + "files" , true);
                        lb1.Focus();
                }

        }
        private void lb1Remake() {
                 lb1.Items.Clear();
                // The list is cleared before the lookup, so a pattern that matches nothing leaves
                // it empty.
                string[] f = cmd.getLs ( dirBack ) ;
                if ( f != null ) {
                        lb1.BeginUpdate();
                        for ( int i = 0; i < f.Length; i++ ) lb1.Items.Add( f[i] ) ;
                        lb1.EndUpdate();
                        voice.call(f.Length + "files" , false);
                }else {
                        voice.call( "ファイルが見つかりません" , true);
                }
        }
        private void lb1_enter(object sender, System.EventArgs e) {
                // Records which box last had focus, 1 for the file list and 2 for the pager.
                boxNum = 1;
        }
/*---
ファイラー
引数：データ列
---*/
                private void lb1_KeyDown(object sender, KeyEventArgs e ) {
                string fdir      = null;
                string fname =null;
                        int i;
                        listLine = lb1.SelectedIndex;
                        // With no row selected, only the keys that need no entry are taken.
                        if ( listLine == -1 && e.KeyCode != Keys.Escape && e.KeyCode != Keys.Back ) return;
                        switch ( e.KeyCode ) {
                        //　改行で選択行の実行または表示
                        case Keys.Enter:
                                        fname = getFname();
                                    // A selected folder is entered. Rooted names, such as the ones
                                    // from the drive listing, are used as they are; any other name
                                    // is joined to the current directory.
                                    if ( Directory.Exists ( fname) ) {
                                        if (Path.IsPathRooted(fname)) fdir = fname;
                                        else fdir = Directory.GetCurrentDirectory() + @"\" + fname;
                                        Directory.SetCurrentDirectory( fdir );
                                        voice.call( (Directory.GetCurrentDirectory()) , false);
                                        dirBack = "*.*";
                                        lb1Remake();
                                    }else if ( -1 != fname.IndexOf ( ".lzh" ) ) {
                                           // Archive type is found by the extension appearing
                                           // anywhere in the name, case-sensitively. Shift
                                           // extracts and a plain Enter lists, and the option text
                                           // is put in front of the file name.
                                           if ( e.Shift == true ) {
                                                voice.call("展開します", true);
                                                fdir = "x ";
                                            } else {
                                                voice.call("一覧表示", true);
                                            fdir = "l ";
                                            }
                                            openTb2 ( cmd.openLha ( fdir + fname ) );
                                        }else if ( -1 != fname.IndexOf ( ".zip" ) ) {
                                           if ( e.Shift == true ) {
                                                voice.call("展開します", true);
                                                fdir = "-x -n ";
                                            } else {
                                                voice.call("一覧表示", true);
                                            fdir = "-l -q ";
                                            }
                                            openTb2 ( cmd.openZip ( fdir + fname ) );
                                        }else if ( -1 != fname.IndexOf ( ".cab" ) ) {
                                           if ( e.Shift == true ) {
                                                voice.call("展開します", true);
                                                fdir = "-x -n ";
                                            } else {
                                                voice.call("一覧表示", true);
                                            fdir = "-l ";
                                            }
                                            openTb2 ( cmd.openCab ( fdir + fname ) );

                                        }else {
                                                try {
                                                // Any other entry is opened by the shell with its
                                                // associated program. Errors are spoken instead of
                                                // being raised.
                                                Process.Start( fname );
                                        }   catch ( Exception er) {
                                                voice.call(er.Message, false);
                                        }
                                }

                                        break;
                                        //filrリンクの場合データ部にフォーカス
                                case Keys.Escape:
                                        // Escape works even with no row selected and returns to
                                        // the command line.
                                        tb1.Focus();
                                        break;
                                        //ファイルを消去
                                case Keys.Delete:
                                        // After a successful delete the list is rebuilt and the
                                        // selection moves to the entry above. For the first row it
                                        // stays at 0; it never points past the end of the rebuilt
                                        // list, so an empty list is left with no selection.
                                        i = lb1.SelectedIndex;
                                        if( cmd.fileDelete ( getFname() ) ) {
                                                lb1Remake();
                                                if( i > 0 ) i--;
                                                lb1.SelectedIndex = Math.Min( i, lb1.Items.Count - 1 );
                                        }
                                        break;
                                        //ｃｏｐｙｒener とコピー
                                case Keys.C:
                                        // Shift+C asks for a target directory. The copy runs only
                                        // when the entered text is longer than two characters.
                                        if ( e.Shift == true ) {
                                        fname = getFname();
                                        if ( File.Exists ( fname ) ) {
                                                voice.call( "コピー先ディレクトリ名を入力してください" , true);
                                                fedt.tBox.Text = "";
                                                fedt.ShowDialog();
                                                if ( fedt.tboxStr.Length>2 )
                                                        cmd.fileCopy ( fname, fedt.tboxStr );
                                        }
                                }
                                // The saved row is selected again after any C key, with or without
                                // Shift.
                                lb1.SelectedIndex = listLine ;
                                break;
                                //ペースト
                                case Keys.F2:
                                        fname = getFname();
                                        voice.call("ページャーに貼り付け", true);
                                        // The name replaces the pager text directly. Unlike
                                        // openTb2, this does not reset lineCnt or lineMax.
                                        tb2.Text = fname ;
                                        tb2.Focus();
                                        break;
                                        //リネームスペア リネーム
                                case Keys.R:
                                        if ( e.Shift == true ) {
                                                fname = getFname();
                                        if ( File.Exists ( fname ) ) {
                                                voice.call( "新しいファイル名を入力してください" , true);
                                                // The dialog opens with the current name, so the
                                                // user edits it instead of typing it from scratch.
                                                fedt.tBox.Text = fname ;
                                                fedt.ShowDialog();
                                                if ( fedt.tboxStr.Length>0){
                                                        // The list is rebuilt only when the rename reports
                                                        // success.
                                                        if ( cmd.rename ( fname, fedt.tboxStr ) ) lb1Remake ( );
                                                }
                                        }
                                        }
                                        break;
                                        //テキスト型ファイル読込み
                                case Keys.T:
                                        if ( e.Shift == true ) {
                                                fname = getFname();
                                                openTb2 ( cmd.openText ( fname ) );
                                        }
                                break;
                                        //展開
                                case Keys.U:
                                        if ( e.Shift == true ) {
                                                fname = getFname();
                                                if ( -1 != fname.IndexOf ( ".lzh" ) ) {
                                                voice.call("展開します", true);
                                                // Shift+U extracts .lzh and .zip files with the "x "
                                                // option. Other files are left alone.
                                                openTb2 ( cmd.openLha ( "x " + fname ) );
                                        }else if ( -1 != fname.IndexOf ( ".zip" ) ) {
                                                voice.call("展開します", true);
                                                openTb2 ( cmd.openZip ( "x " + fname ) );
                                        }

                                        }
                                        lb1.SelectedIndex = listLine ;
                                        break;
                                        //ファイルを線対象スペア
                                case Keys.W:
                                        if ( e.Shift == true ) {
                                        fname = getFname();
                                        if ( File.Exists ( fname ) ) {
                                                voice.call( "新しいファイル名を入力してください" , true);
                                                fedt.tBox.Text = fname ;
                                                fedt.ShowDialog();
                                                if ( fedt.tboxStr.Length>0){
                                                        // After a successful copy under a new name, that
                                                        // name is added at the end of the list instead of
                                                        // rebuilding it.
                                                        if ( cmd.renameCopy ( fname, fedt.tboxStr ) ) lb1.Items.Add ( fedt.tboxStr );
                                                }
                                        }
                                        }
                                        lb1.SelectedIndex = listLine ;
                                        break;
                                        //読込みファイルの検索
                                case Keys.S:

                                        break;
                                //ファイルを実行
                                case Keys.X:
                                        break;
                                //エディターを開く
                                case Keys.E:
                                        if ( e.Shift == true ) {
                                                fname = getFname();
                                                if ( File.Exists ( fname ) ) {
                                                        voice.call ( "エディター", true);
                                                        proc.openExec( Config.editor, fname );

                                                }
                                        }
                                        lb1.SelectedIndex = listLine ;
                                        break;
                                // Backspace goes up one level and relists with "*.*". It works
                                // even with no row selected.
                                case Keys.Back:
                                        if( Directory.Exists( "..") ) {
                                                dirBack ="*.*";
                                                Directory.SetCurrentDirectory( ".." );
                                                voice.call(Directory.GetCurrentDirectory() , false);
                                                lb1Remake( );
                                        }
                                        break;
                        }
                }
                private void lb1_KeyPress(object sender, KeyPressEventArgs e) {
                }
                private void lb1_KeyUp(object sender, KeyEventArgs e) {
                }
                private void lb1_selectedIndexChanged(object sender, System.EventArgs e) {
                        // Each change of selection reads the new entry aloud when voiceType is 0.
                        if( Voice.voiceType == 0) voice.call((String)lb1.SelectedItem , false);
                }
                /// <summary>
                /// List entries may carry a suffix starting with '&lt;', and only the part before
                /// it, trimmed, is the file name, in its original case. lb1_KeyDown calls it only while
                /// a row is selected.
                /// </summary>
                private string getFname () {
                string fName = (String)lb1.SelectedItem;
                        // For an entry such as "notes.txt <info>", the result is "notes.txt".
                        if( fName.IndexOf ( '<' ) != -1 ) {
                                fName = fName.Substring( 0, fName.IndexOf ( '<' ) ).Trim();
                        }
                        return fName;
                }
        private void openTb2 ( string editData ) {
                if ( editData != null ) {
                        // Null output leaves the pager untouched. New text moves the line cursor
                        // back to the top.
                        tb2.Clear();
                        lineCnt = 0;
                        tb2.Text = editData;
                         // lineMax is two less than the number of lines, with 0 as the floor. For
                         // 5 lines Down stops at index 3, and a single line gives 0.
                         lineMax = ( tb2.Lines.Length - 2);
                         if ( lineMax <=0 ) lineMax = 0;
                        tb2.Select(0,0);
                        tb2.Focus();
                }
        }
        private void tb2_enter(object sender, System.EventArgs e) {
                // An empty pager passes focus on to the command line, so tabbing past it skips it.
                if ( tb2.Text.Length<1 ) tb1.Focus();
                else  {
                        boxNum = 2;
                        voice.call( "ページャー" , true);
                }
        }

        private void tb2_KeyDown(object sender, KeyEventArgs e ) {
                int start = tb2.SelectionStart;

                switch ( e.KeyCode ) {
                case Keys.Escape:
                        // Escape leaves the pager for the file list.
                        lb1.Focus();
                      break;
                case Keys.Up:
                        if ( Voice.voiceType == 0) {
                                // Up and Down move lineCnt between 0 and lineMax and speak that
                                // line, or the blank-line word for an empty one. Pressing at
                                // either end repeats the same line.
                                if( lineCnt > 0) lineCnt--;
                                if( tb2.Lines[lineCnt].Length < 1) voice.call( "空行", false);
                                else voice.call(tb2.Lines[lineCnt], false);
                        }
                        break;
                case Keys.Down:
                        if ( Voice.voiceType == 0) {
                                if(  lineCnt < lineMax   ) lineCnt++;
                                if( tb2.Lines[lineCnt].Length < 1) voice.call( "空行", false);
                                else voice.call(tb2.Lines[lineCnt], false);
                        }
                        break;
                case Keys.Left:
                        if ( Voice.voiceType == 0) {
                                        // Left speaks the character before the caret. For
                                        // "ab\r\ncd" with the caret at 4, before 'c', start
                                        // becomes 3, which is '\n', so the end-of-line word is
                                        // spoken first.
                                        if( start > 0) start--;
                                        if( '\n' == tb2.Text[start]) voice.call("行末",false);
                                        voice.callCh ( tb2.Text[start]);
                        }
                        break;
                case Keys.Right:
                        if ( Voice.voiceType == 0) {
                                        // Right speaks the character after the one being passed.
                                        // In "ab\r\ncd" with the caret at 2, start becomes 3, the
                                        // '\n', and the line-break word is spoken. Past the end of
                                        // the text nothing is spoken.
                                        if(start<tb2.MaxLength) start++;
                                        if( start < tb2.Text.Length ) {
                                                if( '\n' == tb2.Text[start])  voice.call("改行",false);
                                                voice.callCh ( tb2.Text[start]);
                                        }
                        }
                        break;
                }
        }
        private void tb2_KeyPress(object sender, KeyPressEventArgs e) {
                if( Voice.voiceType == 0) voice.callCh(e.KeyChar);
        }
        private void tb2_KeyUp(object sender, KeyEventArgs e) {
        }
        private void tb2_textChanged(object sender, System.EventArgs e) {
        }
/*---
ラベル２
---*/
        private bool lb2Remake() {
                // Fills lb2 with the subfolder names of the current directory.
                string[] dirs = Directory.GetDirectories ( Directory.GetCurrentDirectory() , @"*.*");
                // When there are no subfolders the list keeps its previous contents and false is
                // returned, and callers use that result to step back.
                if( dirs.Length > 0) {
                        lb2.Items.Clear();
                        // The full paths are cut down to folder names, so later moves in the tree
                        // are relative to the current directory.
                        for (int i=0;  i < dirs.Length ; i++) dirs[i] = Path.GetFileName(dirs[i]);

                        lb2.BeginUpdate();
                        for ( int i = 0; i < dirs.Length; i++ ) lb2.Items.Add( dirs[i] ) ;

                        lb2.EndUpdate();
                        voice.call(dirs.Length + "folders" , false);
                        return true;
                }else {
                        voice.call("フォルダはありません" , true);
                        return false;
                }
        }
/*---
ラベル2　ツリー表示
---*/
        private void lb2_enter(object sender, System.EventArgs e) {
                // Focus arriving without lb2_in set is sent back to the command line.
                if ( lb2_in == false) tb1.Focus();
                else {
                        if ( userLevel == false) userMessage();

                        // The starting directory is saved before any move, for Escape to restore.
                        treeBack = Directory.GetCurrentDirectory();
                        // A folder with no subfolders makes the view start one level up. If that
                        // also fails, focus returns to tb1 while the directory stays at the parent
                        // and lb2_in stays set.
                        if( !lb2Remake() ) {
                                Directory.SetCurrentDirectory("..");
                                if ( ! lb2Remake()) tb1.Focus();
                        }
                        // dirBack goes back to "*.*" so the file list shows everything after a
                        // folder is picked.
                        dirBack = "*.*";
                        voice.call("TreeView", true);
                }
        }
        private void lb2_KeyDown(object sender, KeyEventArgs e ) {


                switch ( e.KeyCode ) {
                case Keys.Enter:
                        // With nothing selected Enter does nothing. Otherwise the selected folder
                        // becomes current, the tree view closes, and the file list is refreshed in
                        // filer-link mode.
                        if ( lb2.SelectedItem == null ) break;
                        Directory.SetCurrentDirectory ( Directory.GetCurrentDirectory()  + @"\" + lb2.SelectedItem.ToString() );
                        lb2_in = false;
                        if ( Config.filerLink == true)  lb1Remake() ;
                        tb1.Focus();


                        break;
                case Keys.Escape:
                        lb2_in = false;
                        // Escape closes the tree view and goes back to the folder that was current
                        // when it opened.
                        Directory.SetCurrentDirectory( treeBack );
                        tb1.Focus();


                        break;
                case Keys.Up:

                                // This speaks the entry selected when the key is pressed. The
                                // entry it moves to is spoken by lb2_selectedIndexChanged.
                                if ( Voice.voiceType == 0)   voice.call((String)lb2.SelectedItem , false);

                        break;
                case Keys.Down:
                                if (  Voice.voiceType == 0)  voice.call((String)lb2.SelectedItem , false);

                        break;
                case Keys.Left:
                                if( Directory.Exists( "..") ) {
                                Directory.SetCurrentDirectory( ".." );
                                voice.call(Directory.GetCurrentDirectory() , false);
                                lb2Remake( );
                        }
                        break;
                case Keys.Right:
                        // Right goes into the selected folder. If it has no subfolders, oldDir is
                        // made current again, and the list still shows oldDir's folders because
                        // lb2Remake did not replace them.
                        if ( lb2.SelectedItem == null ) break;
                        string oldDir = Directory.GetCurrentDirectory();
                        Directory.SetCurrentDirectory( lb2.SelectedItem.ToString() );
                        voice.call(Directory.GetCurrentDirectory() , false);
                        if(!lb2Remake()) Directory.SetCurrentDirectory( oldDir );

                        break;
                case Keys.Home:
                        // "\" is the root of the current drive, so Home jumps to the top of the
                        // drive.
                        Directory.SetCurrentDirectory( @"\" );
                        voice.call(Directory.GetCurrentDirectory() , false);
                        lb2Remake( );

                        break;
                }
        }
        private void lb2_KeyPress(object sender, KeyPressEventArgs e) {
        }
        private void lb2_KeyUp(object sender, KeyEventArgs e) {
        }

        private void lb2_selectedIndexChanged(object sender, System.EventArgs e) {
                // Each selection change in the tree is spoken when voiceType is 0.
                if ( Voice.voiceType == 0) voice.call((String)lb2.SelectedItem , false);
        }


}}
