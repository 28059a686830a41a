/*
 * Runs external programs and returns their console output. dospro sends one command and then
 * "exit" to a hidden cmd.exe on a writer thread, while a reader thread collects all of the output;
 * it then trims the prompts and the echo. openExec resolves a program name with exeCheck, which
 * tries the name itself, then the PATH folders, then the ini drive paths from Config. It returns
 * the program's error text, or its normal output when that is empty.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

//	プロセス管理
public class Proc {
	private Process p;
	private String result;
	private String command;

	private Voice voice = new Voice();

	//		DOSのコマンドを実行
	public String dospro(String cmds) {
		p = new Process();
		p.StartInfo.FileName        = "cmd.exe";
		p.StartInfo.CreateNoWindow  = true;
		p.StartInfo.UseShellExecute = false;
		p.StartInfo.RedirectStandardInput = true;
		p.StartInfo.RedirectStandardOutput= true;
		p.Start();

		command = cmds;
		StartThread();
		p.WaitForExit();
		String buf=null;
		try {
			// The first cut ends just before the drive letter of the last prompt, which drops the
			// final "X:\...>exit" line. The second cut starts one character after the first echo
			// of cmds. If either cut fails, the message is spoken and null is returned.
			String str = result.Substring( 0, result.LastIndexOf(":\\")-1);
			buf = str.Substring( result.IndexOf(cmds)+cmds.Length+1 );

		}catch( Exception e ) {
			voice.call( e.Message , false );
		}

		return buf;
	}

	void ReadThread() {
		result = p.StandardOutput.ReadToEnd();
	}
	
	void WriteThread() {
		p.StandardInput.WriteLine(command);
		p.StandardInput.WriteLine("exit");
	}

	public void StartThread() {
		Thread READ  = new Thread(this.ReadThread);
		Thread WRITE = new Thread(this.WriteThread);
		READ.Name   = "ReadThread";
		WRITE.Name  = "WriteThread";
		READ.Start();
		WRITE.Start();
		// Both threads are joined before WaitForExit, so result is complete by the time dospro
		// parses it.
		WRITE.Join();
		READ.Join();
	}

	/*****************************************************
	 *	実行ファイル(*.exe)をコールする
	 *	引数に渡して実行する
	 *	コールする実行ファイルのパスを追加する
	 *	対象とする実行ファイルは*.exe
	 *****************************************************/
	public String openExec( String name ,String param ) {
		//		実行ファイルのパスを返す
		String result = null;

		String str = exeCheck( name );

		if( str == null ) {
			voice.call( name + "実行ファイルが見つかりません" , true );
			return null;
		}

		Process p = new Process();
		p.StartInfo.FileName        = str;
		p.StartInfo.Arguments       = param;
		p.StartInfo.UseShellExecute = false;
		p.StartInfo.CreateNoWindow  = false;
		p.StartInfo.RedirectStandardInput  = false;
		p.StartInfo.RedirectStandardOutput = true;
		p.StartInfo.RedirectStandardError  = true;
		p.Start();
		// Both streams are read while the program runs, so a full pipe cannot stall it.
		Task<String> error  = p.StandardError.ReadToEndAsync();
		Task<String> output = p.StandardOutput.ReadToEndAsync();

		//		実行開始から12時間たっても終わらなければ失敗
		if( ! p.WaitForExit( 12*60*60*1000 ) ) {
			throw new Exception( name + ":実行失敗" );
		}

		result = error.Result;
		if( result.Length == 0 ) {
			result = output.Result;
		}
		return result;


	}
	public String exeCheck( String name ) {
		//		書庫名に".exe"が含まれているかどうかをチェック
		String str;
		// For example, "tool" becomes "tool.exe", while a name that already contains ".exe" is
		// used as it is.
		if( -1 == name.IndexOf(".exe")) {
			str = name + ".exe";
		} else {
			str = name;
		}
			if(File.Exists( str )) return str;

		for( int i=0; i < Config.envPath.Length; i++ ) {
			String str2 = Config.envPath[i] + str;
			if(File.Exists( str2 )) return str2;
		}

		for( int i=0; i < Config.usrPathNum; i++ ) {
			String str2 = Config.usrPath[i] + str;
			if(File.Exists( str2 )) return str2;
		}
		return null;
	}

	public bool checkExe() {
		// Returns true when any running process named comados is responding.
		Process[] ps = Process.GetProcessesByName("comados");
		foreach (Process p in ps) {
			if (p.Responding) {
				return true;
			}
		}
		return false;
	}
}
