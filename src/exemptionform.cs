/*
 * Shows a fixed-size, top-most disclaimer dialog with a text label, a checkbox and an image OK
 * button. Clicking OK stores the checkbox choice through MainForm.ExemptionSkipEnabled and shows a
 * registry error message if storing throws. The dialog closes in either case.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SFCardViewer
{
	public class ExemptionForm : System.Windows.Forms.Form
	{
		private PictureButton pictureBoxOK;
		private System.Windows.Forms.ImageList imageListOK;
		private System.Windows.Forms.CheckBox checkBoxShow;
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;

		public ExemptionForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// Reading Handle creates the window handle if needed, so the dialog can be brought to
			// the front as soon as it is constructed.
			MainForm.SetForegroundWindow(Handle);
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
 
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			base.OnPaintBackground (pevent);
			// Under high contrast, the background image, if any, is drawn explicitly at the top-left at its
			// own size, after the base painting.
			if (SystemInformation.HighContrast == true && this.BackgroundImage != null) {
				pevent.Graphics.DrawImage(this.BackgroundImage, 0, 0, 
										  this.BackgroundImage.Width, 
										  this.BackgroundImage.Height);
			}
		}
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExemptionForm));
			this.checkBoxShow = new System.Windows.Forms.CheckBox();
			this.imageListOK = new System.Windows.Forms.ImageList(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.pictureBoxOK = new PictureButton();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxOK)).BeginInit();
			this.SuspendLayout();
			// 
			// checkBoxShow
			// 
			this.checkBoxShow.BackColor = System.Drawing.Color.Transparent;
			this.checkBoxShow.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.checkBoxShow.Location = new System.Drawing.Point(24, 201);
			this.checkBoxShow.Name = "checkBoxShow";
			this.checkBoxShow.Size = new System.Drawing.Size(250, 24);
			this.checkBoxShow.TabIndex = 0;
			this.checkBoxShow.Text = "次回起動した時に、この画面を表示しない";
			this.checkBoxShow.UseVisualStyleBackColor = false;
			// 
			// imageListOK
			// 
			this.imageListOK.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListOK.ImageStream")));
			this.imageListOK.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListOK.Images.SetKeyName(0, "");
			this.imageListOK.Images.SetKeyName(1, "");
			this.imageListOK.Images.SetKeyName(2, "");
			this.imageListOK.Images.SetKeyName(3, "");
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("MS UI Gothic", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label1.Location = new System.Drawing.Point(24, 35);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(250, 132);
			this.label1.TabIndex = 1;
			this.label1.Text = "SFCard Viewer 2 は交通系ICカード（ストアードフェア機能カード）上の残額および利用履歴を表示しております。\r\n残額および利用履歴の表示には万全を期しておりますが、その内容を保証するものではありません。残" +
				"額および利用履歴は参考情報としてご利用ください。";
			this.label1.UseCompatibleTextRendering = true;
			// 
			// pictureBoxOK
			// 
			this.pictureBoxOK.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxOK.Click = null;
			this.pictureBoxOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.pictureBoxOK.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxOK.Image")));
			this.pictureBoxOK.ImageList = this.imageListOK;
			this.pictureBoxOK.Location = new System.Drawing.Point(110, 240);
			this.pictureBoxOK.Name = "pictureBoxOK";
			this.pictureBoxOK.Size = new System.Drawing.Size(78, 19);
			this.pictureBoxOK.TabIndex = 0;
			this.pictureBoxOK.TabStop = false;
			this.pictureBoxOK.Click += new System.EventHandler(this.pictureBoxOK_Click);
			// 
			// ExemptionForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.LightGray;
			this.ClientSize = new System.Drawing.Size(302, 266);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBoxOK);
			this.Controls.Add(this.checkBoxShow);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExemptionForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "免責事項";
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxOK)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void pictureBoxOK_Click(object sender, System.EventArgs e)
		{
			try {
				if(checkBoxShow.Checked) {
					// The setting is only ever set to true here; leaving the box unchecked does
					// not change it.
					MainForm.ExemptionSkipEnabled = true;
				}
			}
			catch {
				String errmsg;
				errmsg  = "レジストリ(HKEY_CURRENT_USER\\Software\\Sony Corporation\\SFCard Viewer 2)のアクセスに失敗しました。\n";
				// The message uses the same code layout as CardIO's errors, with the last-error
				// part fixed at 0.
				errmsg += "( エラーコード : 0 ; " + FeliCaIO.SFCVError.REGISTRYACCESSERROR.ToString("D") + " ) \n";

				MessageBox.Show(this, errmsg, "SFCard Viewer 2", 
								MessageBoxButtons.OK, 
								MessageBoxIcon.Error);
			}
			// The dialog closes whether or not storing the choice succeeded.
			this.Close();		
		}
	}
}
