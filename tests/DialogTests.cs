/*
 * Tests the license and disclaimer dialogs and PictureButton. Both registry flags are captured
 * when the instance is created, then set to false, so each test starts as not agreed and not
 * skipped. Dispose writes the captured values back. Mouse input is simulated by calling Control's
 * protected On methods through reflection on controls found by name, so no form is ever shown.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// 代替ライブラリ (stubs/) とレジストリは共有なので、テストは順に実行する
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SFCardViewer.Tests
{
	/// <summary>
	/// 使用許諾契約・免責事項ダイアログと PictureButton のテスト。
	/// レジストリの値はテストの前後で元に戻す。
	/// </summary>
	public class DialogTests : IDisposable
	{
		/// <summary>
		/// Field initializers run before the constructor body, so these capture the user's values
		/// before they are reset.
		/// </summary>
		private readonly bool savedLicense = MainForm.LicenseAgreementFlagSkipEnabled;
		private readonly bool savedExemption = MainForm.ExemptionSkipEnabled;

		public DialogTests()
		{
			MainForm.LicenseAgreementFlagSkipEnabled = false;
			MainForm.ExemptionSkipEnabled = false;
		}

		public void Dispose()
		{
			MainForm.LicenseAgreementFlagSkipEnabled = savedLicense;
			MainForm.ExemptionSkipEnabled = savedExemption;
		}

		private static void Mouse(Control control, string method, EventArgs e)
		{
			// Calls the protected handler directly instead of sending window messages.
			typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
		}

		// 左ボタンを押して離す
		private static void Press(Control control)
		{
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
			Mouse(control, "OnMouseDown", e);
			Mouse(control, "OnMouseUp", e);
		}

		private static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, false)[0];
		}

		[Fact]
		public void LicenseOkWithAgreeStoresAgreementAndCancelStoresNone()
		{
			using (LicenseAgreementForm form = new LicenseAgreementForm())
			{
				// 「同意しません」のままでは OK は押せない
				Press(Find<PictureButton>(form, "pictureBoxOK"));
				Assert.False(MainForm.LicenseAgreementFlagSkipEnabled);

				// Cancel must not store agreement either.
				Press(Find<PictureButton>(form, "pictureButtonCancel"));
				Assert.False(MainForm.LicenseAgreementFlagSkipEnabled);
			}
			using (LicenseAgreementForm form = new LicenseAgreementForm())
			{
				// A new form is used so state left by the first form cannot carry over. Choosing
				// agree is what lets OK store the flag.
				Find<RadioButton>(form, "licenseAgreeBtn").Checked = true;
				Press(Find<PictureButton>(form, "pictureBoxOK"));
				Assert.True(MainForm.LicenseAgreementFlagSkipEnabled);
			}
		}

		[Fact]
		public void ExemptionOkStoresSkipOnlyWhenChecked()
		{
			using (ExemptionForm form = new ExemptionForm())
			{
				Press(Find<PictureButton>(form, "pictureBoxOK"));
				Assert.False(MainForm.ExemptionSkipEnabled);
			}
			using (ExemptionForm form = new ExemptionForm())
			{
				// Checking the box is what makes OK store the skip flag.
				Find<CheckBox>(form, "checkBoxShow").Checked = true;
				Press(Find<PictureButton>(form, "pictureBoxOK"));
				Assert.True(MainForm.ExemptionSkipEnabled);
			}
		}

		[Fact]
		public void PictureButtonClicksOnReleaseAfterLeftPressOnly()
		{
			using (PictureButton button = new PictureButton())
			{
				int clicks = 0;
				// It is assigned with =, so this Click is PictureButton's own delegate member, not
				// the inherited Control.Click event.
				button.Click = delegate { clicks++; };
				MouseEventArgs left = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
				MouseEventArgs right = new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0);

				// 離しただけ、右ボタンでは発火しない
				Mouse(button, "OnMouseUp", left);
				Mouse(button, "OnMouseDown", right);
				Mouse(button, "OnMouseUp", right);
				Assert.Equal(0, clicks);

				// 押したあとポインタが離れたら発火しない
				Mouse(button, "OnMouseDown", left);
				Mouse(button, "OnMouseLeave", EventArgs.Empty);
				Mouse(button, "OnMouseUp", left);
				Assert.Equal(0, clicks);

				// 無効の間は発火しない
				button.Enabled = false;
				Press(button);
				Assert.Equal(0, clicks);

				button.Enabled = true;
				// Only an enabled button pressed and released with the left button, without the
				// pointer leaving, counts exactly one click.
				Press(button);
				Assert.Equal(1, clicks);
			}
		}
	}
}
