/*
 * Tests CardIO and MainForm against a reader that is a temporary folder named by the FELICA_READER
 * environment variable, with the card placed as a card.txt file of tab-separated history rows.
 * Each test instance creates its own folder in the constructor, and Dispose removes both the
 * folder and the variable. Tests subscribe to CardIO events, wait on ManualResetEvent for at most
 * 10 seconds, then stop and dispose CardIO before asserting. They cover decoded history fields,
 * error causes and codes, the timeout pause and restart, and the main window's rows, balance and
 * link menu.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SFCardViewer.Tests
{
	/// <summary>
	/// CardIO とメインウィンドウを代替リーダー (stubs/SFCAccLib.c) で動かすテスト。
	/// リーダーは環境変数 FELICA_READER が指すフォルダ、カードはその中の card.txt。
	/// </summary>
	public class CardTests : IDisposable
	{
		/// <summary>
		/// A fresh GUID per instance keeps each test's reader folder separate.
		/// </summary>
		private readonly string reader = Path.Combine(Path.GetTempPath(), "reader-" + Guid.NewGuid().ToString("N"));

		public CardTests()
		{
			Directory.CreateDirectory(reader);
			Environment.SetEnvironmentVariable("FELICA_READER", reader);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("FELICA_READER", null);
			Directory.Delete(reader, true);
		}

		// カードを置く (Shift_JIS のタブ区切り、1 行 1 件)
		private void PutCard(params string[] lines)
		{
			// Rows are joined with "\n" and end with one, in the same encoding the app uses for
			// card names.
			File.WriteAllText(Path.Combine(reader, "card.txt"), string.Join("\n", lines) + "\n", MainForm.StringEncoding);
		}

		// 2 回目の Error を待つ (エラーコードは 1 回目と同じで、前の値を入れ子にしない)
		private static CardIO.ErrorEventArgs WaitError(int timeout)
		{
			// The first error is kept only so its code can be compared with the second.
			CardIO.ErrorEventArgs first = null, error = null;
			ManualResetEvent done = new ManualResetEvent(false);
			CardIO card = new CardIO();
			card.Change += delegate { };
			card.Error += delegate(CardIO sender, CardIO.ErrorEventArgs args)
			{
				if (first == null)
				{
					first = args;
				}
				else if (error == null)
				{
					error = args;
					done.Set();
				}
			};
			card.Start(timeout);
			// CardIO is stopped and disposed before the asserts, so a failed assert does not leave
			// polling running.
			bool raised = done.WaitOne(10000);
			card.Stop();
			card.Dispose();
			Assert.True(raised);
			// An equal code on the repeat shows the code is not built from the previous error's
			// code.
			Assert.Equal(first.ErrorCode, error.ErrorCode);
			return error;
		}

		[Fact]
		public void CardFoundGivesHistoryThatLogInfoDecodes()
		{
			// Fields per row, as the asserts map them: date, entry commuter flag, entry company,
			// entry station, exit flag, exit company, exit station, amount, balance, memo.
			PutCard("2026/12/10\t1\tＪＲ東\t東京\t0\t東急\t渋谷\t210\t1790\tチャージ",
				"2026/12/09\t0\t都営\t大手町\t0\tＪＲ東\t品川\t-2000\t2000\t");
			LogInfo[] logs = null;
			ManualResetEvent found = new ManualResetEvent(false);
			CardIO card = new CardIO();
			card.Change += delegate(CardIO sender, CardIO.ChangeEventArgs args)
			{
				// CardFound repeats on every read, so the null check keeps only the first history.
				if (args.Cause == CardIO.ChangeEventArgs.Causes.CardFound && logs == null)
				{
					logs = new LogInfo[sender.BlockCount];
					for (int i = 0; i < logs.Length; i++)
					{
						logs[i] = new LogInfo(ref sender.HistoryList[i]);
					}
					found.Set();
				}
			};
			card.Error += delegate { };
			// A 60-second timeout keeps a timeout error from firing during the test.
			card.Start(60000);
			bool raised = found.WaitOne(10000);
			card.Stop();
			card.Dispose();
			Assert.True(raised);

			Assert.Equal(2, logs.Length);
			Assert.Equal("2026/12/10", logs[0].Date);
			Assert.True(logs[0].InTeikiMode);
			Assert.Equal("ＪＲ東", logs[0].InCompanyName);
			Assert.Equal("東京", logs[0].InStationName);
			Assert.False(logs[0].OutTeikiMode);
			Assert.Equal("東急", logs[0].OutCompanyName);
			Assert.Equal("渋谷", logs[0].OutStationName);
			Assert.Equal(210, logs[0].Expense);
			Assert.Equal(1790, logs[0].Balance);
			Assert.Equal("チャージ", logs[0].Memo);
			Assert.Equal("品川", logs[1].OutStationName);
			Assert.Equal(-2000, logs[1].Expense);
		}

		[Fact]
		public void ReaderAndCardErrorsCarryTheirCodes()
		{
			// リーダー (フォルダ) が無い
			Environment.SetEnvironmentVariable("FELICA_READER", Path.Combine(reader, "none"));
			CardIO.ErrorEventArgs error = WaitError(60000);
			Assert.Equal(CardIO.ErrorEventArgs.Causes.PaSoRiOccupied, error.Cause);
			// Only a fragment of the error code text is checked, not the whole string.
			Assert.Contains(": 1 ;", error.ErrorCode);

			// 読めない行は 3 回の再試行のあと Read になる
			Environment.SetEnvironmentVariable("FELICA_READER", reader);
			// The amount field "百円" is not a number, so the row cannot be read.
			PutCard("2026/12/10\t0\tＪＲ東\t東京\t0\tＪＲ東\t新宿\t百円\t1640\t");
			error = WaitError(60000);
			Assert.Equal(CardIO.ErrorEventArgs.Causes.Read, error.Cause);
			Assert.Contains(": 4 ;", error.ErrorCode);
		}

		[Fact]
		public void PollingTimeoutPausesUntilRestart()
		{
			CardIO card = new CardIO();
			ManualResetEvent timedOut = new ManualResetEvent(false);
			ManualResetEvent polling = new ManualResetEvent(false);
			card.Change += delegate(CardIO sender, CardIO.ChangeEventArgs args)
			{
				if (args.Cause == CardIO.ChangeEventArgs.Causes.PollingStart)
				{
					polling.Set();
				}
			};
			card.Error += delegate(CardIO sender, CardIO.ErrorEventArgs args)
			{
				if (args.Cause == CardIO.ErrorEventArgs.Causes.PollingTimeout)
				{
					timedOut.Set();
				}
			};
			// A 300 ms timeout makes the PollingTimeout error arrive quickly.
			card.Start(300);
			bool raised = timedOut.WaitOne(10000);
			bool paused = !card.IsActive;
			card.Restart(60000);
			bool active = card.IsActive;
			// 止めたあとの Start でポーリングをやり直す
			card.Stop();
			// Reset so the wait sees the PollingStart raised by the second Start, not an earlier
			// one.
			polling.Reset();
			card.Start(60000);
			bool started = polling.WaitOne(10000);
			card.Stop();
			card.Dispose();
			Assert.True(raised && paused && active && started);
		}

		[Fact]
		public void MainWindowListsTheCardsRowsAndLinks()
		{
			// Both stations in the first row carry a flag of 1, so both are expected with the
			// "[定]" mark.
			PutCard("2026/12/10\t1\tＪＲ東\t東京\t1\tＪＲ東\t新宿\t0\t1640\t",
				"2026/12/09\t0\t東急\t渋谷\t0\t都営\t大手町\t360\t1640\t");
			using (MainForm form = new MainForm())
			{
				ListView list = (ListView)form.Controls.Find("listViewHistory", false)[0];
				Control balance = form.Controls.Find("labelBalance", false)[0];
				MenuStrip menu = (MenuStrip)form.Controls.Find("menuStripMain", false)[0];
				// Show raises Load, which starts polling. The loop pumps messages with DoEvents so
				// ShowCard, queued by BeginInvoke, runs on this thread within 10 seconds.
				form.Show();
				try
				{
					DateTime limit = DateTime.Now.AddSeconds(10);
					while (list.Items.Count == 0 && DateTime.Now < limit)
					{
						Application.DoEvents();
						Thread.Sleep(20);
					}
					// 出荷する設定ファイル (exe の横) のリンク: 3 件と区切り線
					ToolStripItemCollection links = ((ToolStripMenuItem)menu.Items[0]).DropDownItems;
					Assert.Equal(4, links.Count);
					Assert.IsType<ToolStripSeparator>(links[2]);
				}
				finally
				{
					// ポーリングを止める
					form.Close();
				}

				Assert.Equal(2, list.Items.Count);
				// Zero prints as "0" under "#,0", and the empty memo field gives an empty last
				// cell.
				Assert.Equal(new string[] { "2026/12/10", "ＪＲ東", "東京 [定]", "ＪＲ東", "新宿 [定]", "0", "1,640", "" },
					Cells(list.Items[0]));
				Assert.Equal("大手町", list.Items[1].SubItems[4].Text);
				Assert.Contains("1,640", balance.Text);
			}
		}

		/// <summary>
		/// Copies each subitem's text so a whole row can be compared in one assert.
		/// </summary>
		private static string[] Cells(ListViewItem item)
		{
			string[] cells = new string[item.SubItems.Count];
			for (int i = 0; i < cells.Length; i++)
			{
				cells[i] = item.SubItems[i].Text;
			}
			return cells;
		}
	}
}
