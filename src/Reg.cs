/*
 * Wraps registry access under HKEY_CURRENT_USER for the key path held in sources, which callers
 * set before use. The value methods open sources itself. createSubKey and getValueNames(name) join
 * a name straight onto sources, with no separator added. setPassword stores a code under the value
 * "passWord" only after the same checks that checkPassword applies.
 */
using System;
using Microsoft.Win32;
public class Reg {
	private Voice voice = new Voice();

	public String sources;

	//		指定したサブキーがあるかどうかチェックし、無ければ作成する
	public void checkReg() {
		// Makes sure the parent key exists.
		Registry.CurrentUser.CreateSubKey( "Software\\welretor\\");
		Registry.CurrentUser.CreateSubKey( sources );
	}

	//		サブキーを削除する
	public void deleteSubKey() {
		// A null sources skips deletion; otherwise the whole tree under it is removed.
		if( this.sources != null ) Registry.CurrentUser.DeleteSubKeyTree( sources );
	}

	//		サブキー作成
	public void createSubKey( String name ) {
		Registry.CurrentUser.CreateSubKey( sources + name );
	}


	//		指定したサブキーのValue名をすべて取得する
	public String[] getValueNames(String name) {
		// OpenSubKey returns null if the key is missing, so createSubKey should run first.
		RegistryKey key = Registry.CurrentUser.OpenSubKey(sources + name,false);
		return key.GetValueNames();
	}

	//		指定したサブキー中のValueのデータを書き込む
	public void setValue( String name, String data ) {
		RegistryKey key = Registry.CurrentUser.OpenSubKey(sources,true);
		key.SetValue( name, data );
	}

	//		指定したサブキー中のValueのデータを読み込む
	public String getValue( String name ) {
		RegistryKey key = Registry.CurrentUser.OpenSubKey(sources,true);

		String[] valueNames = key.GetValueNames();
		// Returns the stored value as text, or null when no value has that name.
		foreach (String valueName in valueNames) {
			if( valueName.Equals(name)) {
				return key.GetValue(name).ToString();
			}
		}
		return null;
	}

	//		指定したサブキー中の指定したValueのデータを削除する
	public void deleteValue( String name ) {
		RegistryKey key = Registry.CurrentUser.OpenSubKey(sources,true);
		if( name != null ) key.DeleteValue(name);
	}

	//		指定したサブキー中にあるValue名をすべて返す
	public String[] getValueNames() {
		RegistryKey key = Registry.CurrentUser.OpenSubKey(sources);
		return key.GetValueNames();
	}

	//		パスワード指定サブキーのセットと確認
	public bool checkPassword(String s) {
		// The code needs the prefix "comados" and at least 11 characters, so toInt can read
		// indexes 7 to 10.
		if( s.Length < 11 || ! s.StartsWith("comados")) return false;
		if( 3 == toInt(s) ) return true;
		return false;
	}

	//	パスワードを設定
	public bool setPassword(String s) {
		if( ( ! s.StartsWith("comados") ) || s.Length < 11 ) {
			voice.call( s +"パスワードが違います" , true ); 
			return false;
		}
		if( 3 == toInt(s) ) {
			setValue( "passWord" , s );
			voice.call( "登録完了" , true ); 
			return true;
		} else {
			voice.call( s +"パスワードが違います" , true ); 
			return false;
		}
	}

	//	パスワードの評価関数
	private int toInt( String s ) {
		// Characters 7 to 10 must be digits, or int.Parse throws. Digits a, b, c, d give
		// (a+d)-(b+c); for example 5,1,2,1 give 6-3=3, the value that the checks accept.
		int a = int.Parse(s[7].ToString());
		int b = int.Parse(s[8].ToString());
		int c = int.Parse(s[9].ToString());
		int d = int.Parse(s[10].ToString());
		int w = (a+d);
		int x = (b+c);
		return w-x;
	}
}
