/*
 * Reads start-up settings into static fields that the rest of the program shares. getIni first
 * resets the user lists. It then stores the TEMP folder and the PATH entries, each ending in a
 * backslash. If comados.ini exists in the given folder, it reads the file line by line to fill the
 * editor, database, filer-link, drive-path and command settings. Proc.exeCheck later searches
 * envPath and the first usrPathNum entries of usrPath.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

//		初期設定取得
class Config {

	public static String[] envPath = new String[30];
	public static String[] usrCmd  = new String[30];
	public static String[] usrPath = new String[30];
	public static String usrTemp = null;
	public static String editor = "notepad.exe";
	public static String database = null;
	public static int usrPathNum = 0;
	public static int usrCmdNum = 0;
	public static bool filerLink = true;

	public bool getIni( String startPath ) {
		//		初期化
		usrPathNum = 0;
		usrCmdNum  = 0;
		envPath = new String[30];
		for( int i=0; i<30; i++ ) {
			usrPath[i] = "";
			envPath[i] = "";
			usrCmd[i]  = "";
		}

		usrTemp = Environment.GetEnvironmentVariable("TEMP") + "\\";

		//		環境変数に登録されているパスを取得する
		String strs = Environment.GetEnvironmentVariable("PATH");
		envPath = strs.Split(Path.PathSeparator);
		for( int i=0; i<envPath.Length; i++ ) {
			if( !envPath[i].EndsWith( "\\") ) envPath[i] += "\\";
		}

		//		INIファイルの存在を調べる
		if( !File.Exists(startPath+"comados.ini")) return false;

		FileStream     fs  = File.Open( startPath+"comados.ini", FileMode.Open );
		// The ini file is decoded with code page 932.
		StreamReader   sr  = new StreamReader( fs, Encoding.GetEncoding(932) );
		String         buf = null;

		//		一行ずつ読み込み
		while( ( buf = sr.ReadLine() ) != null ) {
			// val is the text after the first '='; for example "set_editor=vim.exe" gives
			// "vim.exe". A line without '=' gives pos 0, so val is then the whole line.
			int pos = buf.IndexOf('=') + 1;
			String val = buf.Substring( pos );

			if( buf.StartsWith("set_editor") && val != null ) {
				editor = val;
			}
			if( buf.StartsWith("set_database") && val != null ) {
				database = val;
			}
			if( buf.StartsWith("set_filerLink") ) {
				// Any value other than exactly "yes" turns the link off.
				if( val.Equals("yes")) {
					filerLink = true;
				} else {
					filerLink = false;
				}
			}
			if( buf.StartsWith("set_drivePath") && val != null ) {
				if( !val.EndsWith("\\") ) val += "\\";
				// Drive paths and commands are appended in file order, and usrPathNum and
				// usrCmdNum count them into the 30-slot arrays.
				usrPath[usrPathNum++] = val;
			}
			if( buf.StartsWith("set_command") && val != null ) {
				usrCmd[usrCmdNum++] = val;
			}
		}
		fs.Close();
		sr.Close();
		return true;
	}
}
