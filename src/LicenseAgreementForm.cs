/*
 * Shows the license text in a list that cannot be selected and lets the user accept or decline it.
 * OK starts disabled and follows the agree radio button through CheckedChanged. Because the
 * decline button starts checked, OK stays off until agree is chosen. OK sets
 * MainForm.LicenseAgreementFlagSkipEnabled when agree is checked and then closes the dialog;
 * Cancel only closes it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SFCardViewer
{
	/// <summary>
	/// 使用許諾契約ダイアログです。
	/// </summary>
	public class LicenseAgreementForm : System.Windows.Forms.Form
	{
	    private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RadioButton licenseAgreeBtn;
		private System.Windows.Forms.RadioButton licenseDisagreeBtn;
		private System.Windows.Forms.ImageList imageListOK;
		private PictureButton pictureBoxOK;
		private System.Windows.Forms.ImageList imageListCancel2;
		private PictureButton pictureButtonCancel;
		private System.Windows.Forms.ImageList imageListCancel;

		public LicenseAgreementForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

		}

		private void licenseAgreeBtn_CheckedChanged(object sender, System.EventArgs e)
		{
			// 「使用許諾契約の条項に同意します」チェックボタンがチェックされていたら、
			// 「ＯＫ」ボタンを有効にする。
			pictureBoxOK.Enabled = licenseAgreeBtn.Checked;
		}

		private void pictureBoxOK_Click_1(object sender, System.EventArgs e)
		{
			// Any exception while setting the MainForm flag is reported as a registry access
			// failure with code 2004, and the dialog still closes afterwards.
			try
			{
				if(licenseAgreeBtn.Checked == true)
				{
					MainForm.LicenseAgreementFlagSkipEnabled = true;
				}
			}
			catch
			{
				String errMes = "レジストリ(HKEY_CURRENT_USER\\Software\\Sony Corporation\\SFCard Viewer 2)のアクセスに失敗しました。\n";
				errMes +=    "( エラーコード : 0 ; " + ((int)FeliCaIO.SFCVError.REGISTRYACCESSERROR).ToString("D") + " ) \n";
				MessageBox.Show(this, errMes, "SFCard Viewer 2", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// 使用許諾契約ダイアログ画面を閉じる
			Close();
		}

		private void pictureButtonCancel_Click(object sender, System.EventArgs e)
		{
			// 使用許諾契約ダイアログ画面を閉じる
			Close();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns the three ImageLists created in InitializeComponent, so disposing it
			// releases them.
			if( disposing )
				if (components != null) 
				{
					components.Dispose();
				}

			base.Dispose( disposing );
		}
		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.ListBox LicenseListBox;
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseAgreementForm));
			this.licenseAgreeBtn = new System.Windows.Forms.RadioButton();
			this.licenseDisagreeBtn = new System.Windows.Forms.RadioButton();
			this.imageListOK = new System.Windows.Forms.ImageList(this.components);
			this.imageListCancel2 = new System.Windows.Forms.ImageList(this.components);
			this.imageListCancel = new System.Windows.Forms.ImageList(this.components);
			this.pictureButtonCancel = new SFCardViewer.PictureButton();
			this.pictureBoxOK = new SFCardViewer.PictureButton();
			LicenseListBox = new System.Windows.Forms.ListBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureButtonCancel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxOK)).BeginInit();
			this.SuspendLayout();
			// 
			// LicenseListBox
			// 
			LicenseListBox.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			LicenseListBox.CausesValidation = false;
			LicenseListBox.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			LicenseListBox.HorizontalScrollbar = true;
			LicenseListBox.ImeMode = System.Windows.Forms.ImeMode.Disable;
			LicenseListBox.ItemHeight = 12;
			LicenseListBox.Items.AddRange(new object[] {
														   "\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000使用許諾契約",
														   "",
														   "第１条（総則）",
														   "　　　ソニーイメージングプロダクツ＆ソリューションズ株式会社（以降、raldarel）",
														   "　　　は本ソフトウェアの日本国内における非独占的かつ譲渡不能な使用権を使用者",
														   "　　　に許諾します。",
														   "第２条（使用権）",
														   "　　　使用者の本ソフトウェアの使用は個人的範囲に限定されるものとし、使用者は",
														   "　　　本ソフトウェアおよび関連書類の一部もしくは全部を複製（本ソフトウェアを",
														   "　　　ダウンロードしてパーソナルコンピューターにインストールする場合を除く）、",
														   "　　　複写、営利目的での頒布、もしくは修正、追加等の改変をすることはできませ",
														   "　　　ん。",
														   "第３条（譲渡等の禁止）",
														   "　１．使用者は、ソニーの事前の文書による承諾なくして、前条に規定する使用権を",
														   "　　　第三者に譲渡し、もしくはその他の方法で使用させてはならないものとします。",
														   "　２．使用者は本ソフトウェアに関し逆アセンブル、逆コンパイル等の解析作業を行っ",
														   "　　　てはならないものとします。",
														   "第４条（本ソフトウェアの権利）",
														   "　　　本ソフトウェアおよびその関連書類に関する著作権、特許権その他の一切の知",
														   "　　　的財産権は、ソニーまたはソニーが本ソフトウェアの使用、再許諾を許諾され",
														   "　　　た原権利者（以下原権利者とします）にあり、使用者は本ソフトウェアおよび",
														   "　　　その関連書類に関して本契約に基づき許諾された使用権以外の権利を有しない",
														   "　　　ものとします。",
														   "第５条（ソニーの免責）",
														   "　　　ソニーは使用者が本契約に基づき許諾された使用権を行使することにより生じ",
														   "　　　た使用者もしくは第三者の損害に関していかなる保証も行わないものとします。",
														   "第６条（契約の解除）",
														   "　　　ソニーは使用者が本契約に定める条項に違反したときは、直ちに本契約を解除",
														   "　　　することができるものとします。",
														   "第７条（本ソフトウェアの廃棄）",
														   "　　　前条の規定により本契約が終了した場合、使用者は直ちに本ソフトウェア、関",
														   "　　　連書類およびその複製物を廃棄するものとします。",
														   "第８条（本契約の変更等）",
														   "　　　ソニーは、何等予告なしに任意に本契約を変更または追加することができるも",
														   "　　　のとし、使用者は変更後の契約に従うものとします。",
														   "第９条（協議解決）",
														   "　１．本契約に定めなき事項もしくは本契約の解釈に疑義を生じた場合は、raldarel、",
														   "　　　使用者は誠意をもって協議し、解決するものとします。",
														   "　２．協議しても解決できない場合は、東京地方裁判所を第一審の専属管轄裁判所と",
														   "　　　します。",
														   "",
														   "\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000\u3000以上"});
			LicenseListBox.Location = new System.Drawing.Point(13, 16);
			LicenseListBox.Name = "LicenseListBox";
			LicenseListBox.SelectionMode = System.Windows.Forms.SelectionMode.None;
			LicenseListBox.Size = new System.Drawing.Size(516, 172);
			LicenseListBox.TabIndex = 0;
			LicenseListBox.TabStop = false;
			LicenseListBox.UseTabStops = false;
			// 
			// licenseAgreeBtn
			// 
			this.licenseAgreeBtn.AutoSize = true;
			this.licenseAgreeBtn.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.licenseAgreeBtn.Location = new System.Drawing.Point(13, 196);
			this.licenseAgreeBtn.Name = "licenseAgreeBtn";
			this.licenseAgreeBtn.Size = new System.Drawing.Size(215, 16);
			this.licenseAgreeBtn.TabIndex = 1;
			this.licenseAgreeBtn.Text = "使用許諾契約の全条項に同意します";
			this.licenseAgreeBtn.UseVisualStyleBackColor = true;
			this.licenseAgreeBtn.CheckedChanged += new System.EventHandler(this.licenseAgreeBtn_CheckedChanged);
			// 
			// licenseDisagreeBtn
			// 
			this.licenseDisagreeBtn.AutoSize = true;
			this.licenseDisagreeBtn.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.licenseDisagreeBtn.Checked = true;
			this.licenseDisagreeBtn.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.licenseDisagreeBtn.Location = new System.Drawing.Point(13, 218);
			this.licenseDisagreeBtn.Name = "licenseDisagreeBtn";
			this.licenseDisagreeBtn.Size = new System.Drawing.Size(215, 16);
			this.licenseDisagreeBtn.TabIndex = 2;
			this.licenseDisagreeBtn.TabStop = true;
			this.licenseDisagreeBtn.Text = "使用許諾契約の条項に同意しません";
			this.licenseDisagreeBtn.UseVisualStyleBackColor = false;
			// 
			// imageListOK
			// 
			this.imageListOK.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListOK.ImageStream")));
			this.imageListOK.TransparentColor = System.Drawing.Color.DimGray;
			this.imageListOK.Images.SetKeyName(0, "");
			this.imageListOK.Images.SetKeyName(1, "");
			this.imageListOK.Images.SetKeyName(2, "");
			this.imageListOK.Images.SetKeyName(3, "");
			// 
			// imageListCancel2
			// 
			this.imageListCancel2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListCancel2.ImageStream")));
			this.imageListCancel2.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListCancel2.Images.SetKeyName(0, "cancel_default.jpg");
			this.imageListCancel2.Images.SetKeyName(1, "cancel_click.jpg");
			this.imageListCancel2.Images.SetKeyName(2, "cancel_default.jpg");
			this.imageListCancel2.Images.SetKeyName(3, "cancel_over.jpg");
			// 
			// imageListCancel
			// 
			this.imageListCancel.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListCancel.ImageStream")));
			this.imageListCancel.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListCancel.Images.SetKeyName(0, "");
			this.imageListCancel.Images.SetKeyName(1, "");
			this.imageListCancel.Images.SetKeyName(2, "");
			this.imageListCancel.Images.SetKeyName(3, "");
			// 
			// pictureButtonCancel
			// 
			this.pictureButtonCancel.BackColor = System.Drawing.Color.Transparent;
			this.pictureButtonCancel.Click = null;
			this.pictureButtonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			((System.Windows.Forms.PictureBox)(this.pictureButtonCancel)).Image = ((System.Drawing.Image)(resources.GetObject("pictureButtonCancel.Image")));
			this.pictureButtonCancel.ImageList = this.imageListCancel2;
			this.pictureButtonCancel.Location = new System.Drawing.Point(453, 257);
			this.pictureButtonCancel.Name = "pictureButtonCancel";
			this.pictureButtonCancel.Size = new System.Drawing.Size(78, 19);
			this.pictureButtonCancel.TabIndex = 4;
			this.pictureButtonCancel.TabStop = false;
			this.pictureButtonCancel.Click += new System.EventHandler(this.pictureButtonCancel_Click);
			// 
			// pictureBoxOK
			// 
			this.pictureBoxOK.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxOK.Click = null;
			this.pictureBoxOK.Enabled = false;
			this.pictureBoxOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			((System.Windows.Forms.PictureBox)(this.pictureBoxOK)).Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxOK.Image")));
			this.pictureBoxOK.ImageList = this.imageListOK;
			this.pictureBoxOK.Location = new System.Drawing.Point(358, 257);
			this.pictureBoxOK.Name = "pictureBoxOK";
			this.pictureBoxOK.Size = new System.Drawing.Size(78, 19);
			this.pictureBoxOK.TabIndex = 3;
			this.pictureBoxOK.TabStop = false;
			this.pictureBoxOK.Click += new System.EventHandler(this.pictureBoxOK_Click_1);
			// 
			// LicenseAgreementForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.ClientSize = new System.Drawing.Size(542, 288);
			this.ControlBox = false;
			this.Controls.Add(this.pictureButtonCancel);
			this.Controls.Add(this.pictureBoxOK);
			this.Controls.Add(this.licenseDisagreeBtn);
			this.Controls.Add(this.licenseAgreeBtn);
			this.Controls.Add(LicenseListBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicenseAgreementForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "使用許諾契約";
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.pictureButtonCancel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxOK)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
