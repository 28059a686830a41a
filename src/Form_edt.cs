/*
 * A small input box that reports its text in tboxStr when it closes: Enter keeps the typed text
 * and Escape leaves an empty string. While the shared Voice.voiceType is 0, each typed character
 * is spoken, and so is the character reached with Left or Right.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class Form_edt : Form {
	public String tboxStr;
	public TextBox tBox = new TextBox();
	private Button button1 = new Button();
	private Voice voice = new Voice();
	public int pos1 = 0;

	public Form_edt() {
		initForm();
		this.tBox.Focus();
	}

	private void tBox_enter( object sender, EventArgs e ) {
	}
	
	private void tBox_KeyDown( object sender, KeyEventArgs e ) {
		// This local copy of the caret is taken before the key moves it; the field pos1 is not
		// changed here.
		int pos1 = this.tBox.SelectionStart;

		//		Enterが押されたとき
		if(e.KeyCode == Keys.Enter) {
			tboxStr = this.tBox.Text;
			Close();
		}
		//		ESCを押されたとき
		if( e.KeyCode == Keys.Escape ) {
			tboxStr = "";
			Close();
		}
		//		←を押されたとき
		if( e.KeyCode == Keys.Left ) {
			if( Voice.voiceType == 0 ) {
				if( this.tBox.Text.Length > 0 ) {
					// For example, with text "abc" and the caret at 1, pos1 becomes 0, so "行頭" is
					// spoken and then 'a'.
					if( pos1 > 0 ) pos1--;
					if( pos1 == 0 ) voice.call( "行頭" , false );
					voice.callCh( tBox.Text[pos1] );
				}
			}
		}
		//		→を押されたとき
		if( e.KeyCode == Keys.Right ) {
			if( Voice.voiceType == 0 ) {
				if( this.tBox.Text.Length > 0 ) {
					if( pos1 < this.tBox.Text.Length ) pos1++;
					// Moving past the last character speaks "行末" and steps pos1 back so that it
					// stays a valid index; with "abc" and the caret at 0, pos1 becomes 1 and 'b'
					// is spoken.
					if( pos1 == this.tBox.Text.Length ) {
						voice.call( "行末" , false );
						pos1--;
					}
					else voice.callCh( tBox.Text[pos1] );

				}
			}
		}
	}

	private void tBox_KeyPress( object sender, KeyPressEventArgs e ) {
		if( Voice.voiceType == 0 ) voice.callCh( e.KeyChar );
	}

	private void initForm() {
		ClientSize = new Size( 200 , 50 );

		tBox.Name = "";
		tBox.Size = new Size( 200, 25 );
		tBox.Location = new Point( 0, 12 );
		tBox.Enter      += this.tBox_enter;
		tBox.KeyDown    += this.tBox_KeyDown;
		tBox.KeyPress   += this.tBox_KeyPress;

		Controls.Add( tBox );
	}
}
