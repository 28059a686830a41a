/*
 * Speaks text through whichever screen reader is present. getVoiceType sets the shared static
 * voiceType: 1 when the PC-Talker library reports a status, 0 when a window titled WINVoice or one
 * of the Reader titles is found, and -1 otherwise. call detects again before every message and
 * routes it to the PC-Talker or Reader functions. callCh uses the last detected type without
 * checking again. The constants are flags and priorities passed to those native functions.
 */
using System;
using System.Runtime.InteropServices;

public class Voice {
	/// <summary>
	/// All instances share this field, and Form_edt reads it directly to decide whether to speak
	/// keys.
	/// </summary>
	public static int voiceType;

	//	PCTALK用
	public static int TTSPRIORITY_SYSTEM_LOW = 0;
	public static int TTSPRIORITY_LOWEST     = 1;
	public static int TTSPRIORITY_LOW        = 2;
	public static int TTSPRIORITY_MEDIUM     = 3;
	public static int TTSPRIORITY_HIGH       = 4;
	public static int TTSPRIORITY_HIGHEST    = 5;
	public static int PKDG_SYSTEM            = 0;
	public static int PKDG_BEEP              = 1;
	public static int PKDG_ON                = 2;
	public static int PKDG_ONKUN             = 3;
	public static int PKDG_SYOUSAI1          = 4;
	public static int PKDG_SYOUSAI2          = 5;
	public static int PKDG_SYOUSAI3          = 6;

	//	Reader95用
	public static int PF_DONT_IGNORE    = 0x02;
	public static int PF_DETAIL         = 0x04;
	public static int PF_CURSOR_MOVE    = 0x08;
	public static int PF_IME_CHANGE     = 0x10;
	public static int PF_TONE_DOWN      = 0x20;
	public static int PF_NATURAL_PROOF  = 0x40;
	public static int PF_ABSOLUTE_OUT   = 0x80;
	public static int PF_KEY_ECHO       = 0x400;
	public static int PF_TONE_UP        = 0x800;
	public static int PF_FORMAT         = 0x1000;

	public static int ASC = 1;
	public static int DES = 2;
	public static bool IGNORECASE = true;

	//	PCTalk用のメソッド読み込み
	[DllImport("pctkusr.dll")]
	public extern static bool PCTKStatus();
	[DllImport("pctkusr.dll")]
	public extern static bool PCTKGetVStatus();
	[DllImport("pctkusr.dll")]
	public extern static void PCTKPRead( String msg ,int priority, bool analyze);
	[DllImport("pctkusr.dll")]
	public extern static void PCTKCGuide( String lpszString ,int mode);

	// Reader95用のメソッド読み込み
	[DllImport("soundp.dll")]
	public extern static bool SoundMessage( String msg ,int flag);
	[DllImport("soundp.dll")]
	public extern static bool SoundStatus();
	[DllImport("user32.dll")]
    public static extern int FindWindow(
        string lpClassName,
        string lpWindowName);
    [DllImport("USER32.DLL")]
    public extern static int MessageBeep(int MsgType);


	//	外部音声読み上げソフトの存在を確認する
	public void getVoiceType() {
		//	VoiceTypeに数字を入れる
		//	PCTALK → 1
		//	WINVoice, Reader → 0
		//	見つからない → -1
		if( pctk_getStatus() ) voiceType = 1;
		else if( FindWindow( null , "WINVoice"  ) != 0 ) voiceType = 0;
		else if( FindWindow( null , "2000Reader") != 0 ) voiceType = 0;
		else if( FindWindow( null , "98Reader"  ) != 0 ) voiceType = 0;
		else if( FindWindow( null , "95Reader"  ) != 0 ) voiceType = 0;
		else if( FindWindow( null , "XPReader"  ) != 0 ) voiceType = 0; 
		else voiceType = -1;
	}

    public void call( String msg , bool flag ) {
		getVoiceType();
		// A null message or a type of -1 speaks nothing.
		if( voiceType != -1 && msg != null ) {
			if( voiceType == 0 ) {
				r95_speak( msg , flag );
			} else if( voiceType == 1 ) {
				pctk_speak( msg , flag );
			}
		}
	}
	public void callCh( char c ) {
		// Until getVoiceType or call has run, voiceType keeps its default of 0, so the Reader path
		// is used.
		if( voiceType != -1 ) {
			if( voiceType == 0 ) {
				r95_speakCh( c.ToString() );
			} else if( voiceType == 1 ) {
				pctk_speakCh( c.ToString() );
			}
		}
	}

	//
	//	PCTALK用のメソッド
	//						
	public bool pctk_getStatus() {
		// Without PC-Talker's library PC-Talker is not running, and the Readers are looked for.
		try {
			return PCTKStatus();
		} catch( DllNotFoundException ) {
			return false;
		}
	}
	public bool pctk_readStatus() {
		return PCTKGetVStatus();
	}

	//		かな漢字変換後の文字列を読む
	public bool pctk_speak( String msg ,bool flag ) {
		// With flag set, the message goes at the highest priority and the loop spins until
		// PCTKGetVStatus reports false, so the caller blocks until the speech ends.
		if( flag ) { 
			PCTKPRead( msg , TTSPRIORITY_HIGHEST , true );
			while( pctk_readStatus() ){
			}
		} else {
			PCTKPRead( msg , TTSPRIORITY_LOW , true );
		}
		
		return true;
	}
	//	文字１byte   を読む
	public bool pctk_speakCh( String msg ) {
		PCTKCGuide( msg , PKDG_SYSTEM );
		return true;
	}
	//
	//	Reader95用メソッド
	//
	public bool r95_status() {
		return SoundStatus();
	}

	//	かな漢字変換後の文字列を読む
	public bool r95_speak( String msg ,bool flag ) {
		if( flag ) { 
			// With flag set, the flags combine 0x02|0x80|0x40 = 0xC2 and the call waits on
			// SoundStatus, as the PC-Talker path does. Otherwise only PF_NATURAL_PROOF is sent and
			// the call returns at once.
			SoundMessage( msg , PF_DONT_IGNORE | PF_ABSOLUTE_OUT | PF_NATURAL_PROOF );
			while( r95_status() ){
			}
		} else {
			SoundMessage( msg , PF_NATURAL_PROOF );
		}
		
		return true;
	}
	//	文字１byte   を読む
	public bool r95_speakCh( String msg ) {
		// The flag value is 1 | PF_CURSOR_MOVE = 0x09.
		SoundMessage( msg , 1 | PF_CURSOR_MOVE );
		return true;
	}

}
