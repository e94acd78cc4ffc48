using System;
using System.Drawing;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SFCardViewer
{
	/// <summary>
	/// メインウィンドウです。
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		// 設定を保存するレジストリキー (HKEY_CURRENT_USER 以下)
		private const string RegistryKeyName = "Software\\Sony Corporation\\SFCard Viewer 2";

		/// <summary>
		/// カードの名称 (Shift_JIS) と設定ファイルの文字コード
		/// </summary>
		public static readonly Encoding StringEncoding = Encoding.GetEncoding(932);

		[DllImport("user32.dll")]
		public static extern bool ReleaseCapture();

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// 使用許諾契約に同意済みなら true (次回から使用許諾契約ダイアログを表示しない)
		/// </summary>
		public static bool LicenseAgreementFlagSkipEnabled
		{
			get { return GetRegistryFlag("LicenseAgreementFlagSkipEnabled"); }
			set { SetRegistryFlag("LicenseAgreementFlagSkipEnabled", value); }
		}

		/// <summary>
		/// 次回から免責事項ダイアログを表示しないなら true
		/// </summary>
		public static bool ExemptionSkipEnabled
		{
			get { return GetRegistryFlag("ExemptionSkipEnabled"); }
			set { SetRegistryFlag("ExemptionSkipEnabled", value); }
		}

		private static bool GetRegistryFlag(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyName))
			{
				return key != null && Convert.ToInt32(key.GetValue(name, 0)) == 1;
			}
		}

		/// <summary>
		/// 書き込みに失敗すると例外を投げる (呼び出し側がエラーコード 2004 を表示する)
		/// </summary>
		private static void SetRegistryFlag(string name, bool value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyName))
			{
				key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
			}
		}

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public MainForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// MainForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(760, 420);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SFCard Viewer 2";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main()
		{
			// 使用許諾契約に同意していなければ、使用許諾契約ダイアログを表示する。
			// 同意しないまま閉じられたら (キャンセル) 終了する。
			if (!LicenseAgreementFlagSkipEnabled)
			{
				using (LicenseAgreementForm license = new LicenseAgreementForm())
				{
					license.ShowDialog();
				}
				if (!LicenseAgreementFlagSkipEnabled)
				{
					return;
				}
			}

			// 免責事項ダイアログ (「次回表示しない」が保存されていなければ表示する)
			if (!ExemptionSkipEnabled)
			{
				using (ExemptionForm exemption = new ExemptionForm())
				{
					exemption.ShowDialog();
				}
			}

			Application.Run(new MainForm());
		}
	}
}
