/*
 * Turns one native StrHistoryList record into a read-only usage-history entry. The constructor
 * copies expense and balance unchanged and sets each TeikiMode flag from its byte. It converts
 * each fixed-size byte field to text through ByteArrayToString, which stops at the first zero
 * byte.
 */
using System.Text;

namespace SFCardViewer
{
	/// <summary>
	/// 利用履歴情報クラス
	/// </summary>
	public class LogInfo
	{
		private string date;
		private bool inTeikiMode;
		private string inCompanyName;
		private string inStationName;
		private bool outTeikiMode;
		private string outCompanyName;
		private string outStationName;
		private int expense;
		private int balance;
		private string memo;

		public LogInfo(ref FeliCaIO.StrHistoryList historyList)
		{
			date = GetDate(historyList.cDate);
			inCompanyName = GetInCompanyName(historyList.ucInCompanyName);
			inStationName = GetInStationName(historyList.ucInStationName);
			outCompanyName = GetOutCompanyName(historyList.ucOutCompanyName);
			outStationName = GetOutStationName(historyList.ucOutStationName);
			expense = historyList.lExpense;
			balance = historyList.lBalance;
			// Only a byte of exactly 1 gives true; 0 and any other value give false.
			inTeikiMode = (historyList.bInCommutationTicket == 1);
			outTeikiMode = (historyList.bOutCommutationTicket == 1);
			memo = GetMemo(historyList.ucMemo);
		}

		public bool InTeikiMode
		{
			get
			{
				return inTeikiMode;
			}
		}

		/// <summary>
		/// 乗車会社名称
		/// </summary>
		public string InCompanyName
		{
			get
			{
				return inCompanyName;
			}
		}

		/// <summary>
		/// 乗車駅名称
		/// </summary>
		public string InStationName
		{
			get
			{
				return inStationName;
			}
		}

		public bool OutTeikiMode
		{
			get
			{
				return outTeikiMode;
			}
		}

		/// <summary>
		/// 下車会社名称
		/// </summary>
		public string OutCompanyName
		{
			get
			{
				return outCompanyName;
			}
		}

		/// <summary>
		/// 下車駅名称
		/// </summary>
		public string OutStationName
		{
			get
			{
				return outStationName;
			}
		}

		/// <summary>
		/// 日時
		/// </summary>
		public string Date
		{
			get
			{
				return date;
			}
		}

		/// <summary>
		/// メモ
		/// </summary>
		public string Memo
		{
			get
			{
				return memo;
			}
		}

		public int Expense
		{
			get
			{
				return expense;
			}
		}

		public int Balance
		{
			get
			{
				return balance;
			}
		}

		/// <summary>
		/// 日時文字列を返す
		/// </summary>
		/// <param name="cDate">char日時文字列配列</param>
		public static string GetDate(char[] cDate)
		{
			// Every char is kept, so any NUL characters in cDate stay in the returned string.
			return new string(cDate);
		}

		/// <summary>
		/// Decodes up to the first zero byte; with no zero, cont ends at buffer.Length and the
		/// whole array is used. For example, bytes 41 42 00 43 decode only the first two.
		/// </summary>
		private static string ByteArrayToString(byte[] buffer)
		{
			int cont = 0;
			for (cont = 0; cont < buffer.Length; cont ++)
			{
				if (buffer[cont] == 0)
				{
					break;
				}
			}
			// This is the same MainForm.StringEncoding that LinkConf uses for its file, so both
			// depend on that one setting.
			return MainForm.StringEncoding.GetString(buffer, 0, cont);
		}


		/// <summary>
		/// 乗車会社文字列を返す
		/// </summary>
		public static string GetInCompanyName(byte[] ucInCompanyName)
		{
			return ByteArrayToString(ucInCompanyName);
		}
		/// <summary>
		/// 下車会社文字列を返す
		/// </summary>
		public static string GetOutCompanyName(byte[] ucOutCompanyName)
		{
			return ByteArrayToString(ucOutCompanyName);
		}
		/// <summary>
		/// 乗車駅文字列を返す
		/// </summary>
		public static string GetInStationName(byte[] ucInStationName)
		{
			return ByteArrayToString(ucInStationName);
		}
		/// <summary>
		/// 下車駅文字列を返す
		/// </summary>
		public static string GetOutStationName(byte[] ucOutStationName)
		{
			return ByteArrayToString(ucOutStationName);
		}
		/// <summary>
		/// メモ文字列を返す
		/// </summary>
		public static string GetMemo(byte[] ucMemo)
		{
			return ByteArrayToString(ucMemo);
		}


	}
}
