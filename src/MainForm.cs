/*
 * Main window of a stored-value card viewer. Main gates startup on a license dialog and an
 * optional disclaimer dialog, whose flags are DWORD values under a per-user registry key, then
 * runs the form. On load the form builds the link menu and reads the polling timeout from an ini
 * file beside the executable, then subscribes to CardIO's Change and Error events and starts
 * polling. Those events arrive off the UI thread, so the handlers turn each cause into a message
 * by array index and pass every control update to the UI thread through BeginInvoke. A polling
 * timeout enables the restart button, and closing the form disposes CardIO.
 */
using System;
using System.Drawing;
using System.Text;
using System.IO;
using System.Diagnostics;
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
			// GetValue falls back to 0 when the value is absent, so the flag reads false until a
			// dialog saves it.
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

		/// <summary>
		/// Returns true only when the key exists and its value converts to exactly 1. A missing key
		/// gives false without creating it, and any other number, such as 2, also gives false.
		/// </summary>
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
			// CreateSubKey opens the key if it exists or creates it, so the first save also
			// creates the key path.
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyName))
			{
				// Stored as DWORD 1 or 0, the form GetRegistryFlag compares against.
				key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
			}
		}

		// リンク・設定ファイル (exe と同じフォルダ)
		private const string LinkConfFileName = "LinkConf.ini";
		// ポーリングのタイムアウト (ミリ秒): 設定ファイルの [Configuration] の値、無ければ既定値
		private const string PollingTimeoutKey = "PollingTimeout";
		/// <summary>
		/// Ten minutes in milliseconds. It applies when the ini value is absent, not a number, or
		/// not positive.
		/// </summary>
		private const int DefaultPollingTimeout = 600000;

		// CardIO.ChangeEventArgs.Causes の順
		private static readonly string[] ChangeMessages = {
			"カードを読み込みました。",
			"カードが離れました。",
			"カードをリーダーライタに置いてください。",
			"ポーリングを停止しました。",
			"リーダーライタを検出しました。",
			"リーダーライタを閉じました。"
		};

		// CardIO.ErrorEventArgs.Causes の順
		private static readonly string[] ErrorMessages = {
			"FeliCa ライブラリの初期化に失敗しました。",
			"FeliCa ライブラリの終了処理に失敗しました。",
			"カードの読み込みに失敗しました。",
			"利用履歴の取得に失敗しました。",
			"ポーリング回数が上限に達しました。",
			"ポーリングがタイムアウトしました。「ポーリング再開」で再開します。",
			"リーダーライタが見つかりません。",
			"リーダーライタが切断されました。"
		};

		/// <summary>
		/// Created in MainForm_Load and disposed in MainForm_FormClosing. All polling control goes
		/// through it.
		/// </summary>
		private CardIO cardIO;
		/// <summary>
		/// May be replaced from the ini in MainForm_Load. Restart reuses it, so a restart gets the
		/// same limit as the first start.
		/// </summary>
		private int pollingTimeout = DefaultPollingTimeout;
		// 表示中のカードの IDm (ポーリングスレッドだけが使う)
		private string shownIdm = null;

		private System.Windows.Forms.MenuStrip menuStripMain;
		private System.Windows.Forms.ToolStripMenuItem menuLink;
		private System.Windows.Forms.Label labelBalance;
		private System.Windows.Forms.Button buttonRestart;
		private System.Windows.Forms.ListView listViewHistory;
		private System.Windows.Forms.ColumnHeader columnDate;
		private System.Windows.Forms.ColumnHeader columnInCompany;
		private System.Windows.Forms.ColumnHeader columnInStation;
		private System.Windows.Forms.ColumnHeader columnOutCompany;
		private System.Windows.Forms.ColumnHeader columnOutStation;
		private System.Windows.Forms.ColumnHeader columnExpense;
		private System.Windows.Forms.ColumnHeader columnBalance;
		private System.Windows.Forms.ColumnHeader columnMemo;
		private System.Windows.Forms.Label labelStatus;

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
			this.menuStripMain = new System.Windows.Forms.MenuStrip();
			this.menuLink = new System.Windows.Forms.ToolStripMenuItem();
			this.labelBalance = new System.Windows.Forms.Label();
			this.buttonRestart = new System.Windows.Forms.Button();
			this.listViewHistory = new System.Windows.Forms.ListView();
			this.columnDate = new System.Windows.Forms.ColumnHeader();
			this.columnInCompany = new System.Windows.Forms.ColumnHeader();
			this.columnInStation = new System.Windows.Forms.ColumnHeader();
			this.columnOutCompany = new System.Windows.Forms.ColumnHeader();
			this.columnOutStation = new System.Windows.Forms.ColumnHeader();
			this.columnExpense = new System.Windows.Forms.ColumnHeader();
			this.columnBalance = new System.Windows.Forms.ColumnHeader();
			this.columnMemo = new System.Windows.Forms.ColumnHeader();
			this.labelStatus = new System.Windows.Forms.Label();
			this.menuStripMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStripMain
			// 
			this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																						   this.menuLink});
			this.menuStripMain.Location = new System.Drawing.Point(0, 0);
			this.menuStripMain.Name = "menuStripMain";
			this.menuStripMain.Size = new System.Drawing.Size(760, 24);
			this.menuStripMain.TabIndex = 4;
			// 
			// menuLink
			// 
			this.menuLink.Name = "menuLink";
			this.menuLink.Size = new System.Drawing.Size(60, 20);
			this.menuLink.Text = "リンク(&L)";
			// 
			// labelBalance
			// 
			this.labelBalance.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.labelBalance.Location = new System.Drawing.Point(12, 36);
			this.labelBalance.Name = "labelBalance";
			this.labelBalance.Size = new System.Drawing.Size(400, 24);
			this.labelBalance.TabIndex = 0;
			this.labelBalance.Text = "残額 :";
			// 
			// buttonRestart
			// 
			this.buttonRestart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonRestart.Enabled = false;
			this.buttonRestart.Location = new System.Drawing.Point(628, 34);
			this.buttonRestart.Name = "buttonRestart";
			this.buttonRestart.Size = new System.Drawing.Size(120, 26);
			this.buttonRestart.TabIndex = 1;
			this.buttonRestart.Text = "ポーリング再開";
			this.buttonRestart.Click += new System.EventHandler(this.buttonRestart_Click);
			// 
			// listViewHistory
			// 
			this.listViewHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewHistory.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						  this.columnDate,
																						  this.columnInCompany,
																						  this.columnInStation,
																						  this.columnOutCompany,
																						  this.columnOutStation,
																						  this.columnExpense,
																						  this.columnBalance,
																						  this.columnMemo});
			this.listViewHistory.FullRowSelect = true;
			this.listViewHistory.GridLines = true;
			this.listViewHistory.Location = new System.Drawing.Point(12, 66);
			this.listViewHistory.Name = "listViewHistory";
			this.listViewHistory.Size = new System.Drawing.Size(736, 318);
			this.listViewHistory.TabIndex = 2;
			this.listViewHistory.View = System.Windows.Forms.View.Details;
			// 
			// columnDate
			// 
			this.columnDate.Text = "日付";
			this.columnDate.Width = 84;
			// 
			// columnInCompany
			// 
			this.columnInCompany.Text = "乗車会社";
			this.columnInCompany.Width = 70;
			// 
			// columnInStation
			// 
			this.columnInStation.Text = "乗車駅";
			this.columnInStation.Width = 120;
			// 
			// columnOutCompany
			// 
			this.columnOutCompany.Text = "下車会社";
			this.columnOutCompany.Width = 70;
			// 
			// columnOutStation
			// 
			this.columnOutStation.Text = "下車駅";
			this.columnOutStation.Width = 120;
			// 
			// columnExpense
			// 
			this.columnExpense.Text = "金額";
			this.columnExpense.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnExpense.Width = 70;
			// 
			// columnBalance
			// 
			this.columnBalance.Text = "残額";
			this.columnBalance.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnBalance.Width = 70;
			// 
			// columnMemo
			// 
			this.columnMemo.Text = "メモ";
			this.columnMemo.Width = 120;
			// 
			// labelStatus
			// 
			this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelStatus.Location = new System.Drawing.Point(12, 392);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(736, 20);
			this.labelStatus.TabIndex = 3;
			// 
			// MainForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(760, 420);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.listViewHistory);
			this.Controls.Add(this.buttonRestart);
			this.Controls.Add(this.labelBalance);
			this.Controls.Add(this.menuStripMain);
			this.MainMenuStrip = this.menuStripMain;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SFCard Viewer 2";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.menuStripMain.ResumeLayout(false);
			this.menuStripMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// 設定ファイルを読み、リンクのメニューを作り、カードのポーリングを始める。
		/// Change と Error は Start の前に登録する。
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// The ini is found from the assembly's location, not the working directory, so it
			// resolves beside the exe wherever the program is launched from.
			LinkConf linkConf = new LinkConf(Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), LinkConfFileName));
			linkConf.Load();
			// Entries are added in file order. Each URL is kept in the item's Tag so one shared
			// click handler can serve every link.
			for (int i = 0; i < linkConf.Count; i++)
			{
				// "-" は区切り線
				if (linkConf.Url(i) == "-")
				{
					menuLink.DropDownItems.Add(new ToolStripSeparator());
				}
				else
				{
					ToolStripMenuItem item = new ToolStripMenuItem(linkConf.Text(i));
					item.Tag = linkConf.Url(i);
					item.Click += new System.EventHandler(this.menuLinkItem_Click);
					menuLink.DropDownItems.Add(item);
				}
			}
			int timeout;
			// An absent key reads as an empty string, which TryParse rejects. Zero or negative
			// values also leave the default in place.
			if (int.TryParse(linkConf.Conf(PollingTimeoutKey), out timeout) && timeout > 0)
			{
				pollingTimeout = timeout;
			}

			cardIO = new CardIO();
			cardIO.Change += new CardIO.OnChange(cardIO_Change);
			cardIO.Error += new CardIO.OnError(cardIO_Error);
			cardIO.Start(pollingTimeout);
		}

		/// <summary>
		/// ポーリングを止め、ライブラリを解放する (Dispose がポーリングを止める)
		/// </summary>
		private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			cardIO.Dispose();
		}

		/// <summary>
		/// リンク先をブラウザで開く
		/// </summary>
		private void menuLinkItem_Click(object sender, System.EventArgs e)
		{
			// The Tag was set to the entry's URL when the menu was built.
			string url = (string)((ToolStripItem)sender).Tag;
			try
			{
				// Mono 6.6 以降の Process.Start(url) は Linux で URL を開けないので、xdg-open に渡す
				if (Environment.OSVersion.Platform == PlatformID.Unix)
				{
					Process.Start("xdg-open", url);
				}
				else
				{
					// With shell execution, Windows opens the URL in the default browser.
					Process.Start(url);
				}
			}
			catch (Exception ex)
			{
				// Launch failures are shown with the URL instead of propagating, so a bad link
				// does not end the program.
				MessageBox.Show(this, url + "\n" + ex.Message, "SFCard Viewer 2", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void buttonRestart_Click(object sender, System.EventArgs e)
		{
			// Disabling the button first also lets cardIO_Change write the status label again,
			// because it skips that update while the button is enabled.
			buttonRestart.Enabled = false;
			labelStatus.Text = "ポーリングを再開しました。";
			cardIO.Restart(pollingTimeout);
		}

		/// <summary>
		/// ポーリングスレッドから呼ばれる。画面の更新は UI スレッドへ渡す。
		/// </summary>
		private void cardIO_Change(CardIO sender, CardIO.ChangeEventArgs args)
		{
			switch (args.Cause)
			{
				case CardIO.ChangeEventArgs.Causes.CardFound:
					// CardFound は読むたびに通知されるので、IDm が変わったときだけ表示する
					string idm = BitConverter.ToString(sender.GetIdm());
					if (idm == shownIdm)
					{
						// Returning here also skips the status update below, so repeated reads of
						// the same card leave the label alone.
						return;
					}
					shownIdm = idm;
					// History is copied into LogInfo objects on the polling thread, so the UI
					// delegate uses only this local array and not CardIO's buffer.
					LogInfo[] logs = new LogInfo[sender.BlockCount];
					for (int i = 0; i < logs.Length; i++)
					{
						logs[i] = new LogInfo(ref sender.HistoryList[i]);
					}
					BeginInvoke((MethodInvoker)delegate { ShowCard(logs); });
					break;
				case CardIO.ChangeEventArgs.Causes.CardLost:
					// Forgetting the IDm makes the same card show again when it is put back.
					shownIdm = null;
					break;
			}
			// The message is looked up here, and the delegate captures only the string.
			string text = ChangeMessages[(int)args.Cause];
			BeginInvoke((MethodInvoker)delegate
			{
				// 一時停止中はタイムアウトの表示を残す
				if (!buttonRestart.Enabled)
				{
					labelStatus.Text = text;
				}
			});
		}

		/// <summary>
		/// ポーリングスレッド (タイムアウトはタイマーのスレッド) から呼ばれる
		/// </summary>
		private void cardIO_Error(CardIO sender, CardIO.ErrorEventArgs args)
		{
			// The status text is the cause message, the error code and the library version,
			// separated by spaces.
			string text = ErrorMessages[(int)args.Cause] + " " + args.ErrorCode + " " + sender.DLLVersion;
			// Only a timeout enables the restart button. Any other error just replaces the status
			// text.
			bool timeout = (args.Cause == CardIO.ErrorEventArgs.Causes.PollingTimeout);
			BeginInvoke((MethodInvoker)delegate
			{
				labelStatus.Text = text;
				if (timeout)
				{
					buttonRestart.Enabled = true;
				}
			});
		}

		/// <summary>
		/// カードの残額と利用履歴を表示する
		/// </summary>
		private void ShowCard(LogInfo[] logs)
		{
			// BeginUpdate and EndUpdate keep the list from repainting for every added row.
			listViewHistory.BeginUpdate();
			listViewHistory.Items.Clear();
			foreach (LogInfo log in logs)
			{
				// Cells follow the column order set in InitializeComponent. "#,0" groups digits,
				// so 1640 shows as "1,640" and -2000 as "-2,000".
				listViewHistory.Items.Add(new ListViewItem(new string[] {
					log.Date,
					log.InCompanyName,
					StationText(log.InStationName, log.InTeikiMode),
					log.OutCompanyName,
					StationText(log.OutStationName, log.OutTeikiMode),
					log.Expense.ToString("#,0"),
					log.Balance.ToString("#,0"),
					log.Memo}));
			}
			listViewHistory.EndUpdate();
			// The balance comes from the first log. With no logs the label keeps only its prefix
			// and shows no amount.
			labelBalance.Text = "残額 : " + (logs.Length > 0 ? logs[0].Balance.ToString("#,0") + " 円" : "");
		}

		// 定期券区間には印を付ける
		private static string StationText(string station, bool teiki)
		{
			// For example, "東京" with teiki true becomes "東京 [定]".
			return teiki ? station + " [定]" : station;
		}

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
				// The dialog decides by writing the registry flag, not by a return value, so the
				// flag is read again after it closes.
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
				// The disclaimer's outcome does not stop startup. It only decides whether the
				// dialog shows next time.
				using (ExemptionForm exemption = new ExemptionForm())
				{
					exemption.ShowDialog();
				}
			}

			Application.Run(new MainForm());
		}
	}
}
