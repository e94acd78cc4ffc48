/*
 * Declares the entry points into the native SFCAccLib.dll card library, a set of application error
 * codes, and the layout of one usage-history record. Every imported function returns a byte.
 * Further results come back through ref or out parameters, or through byte arrays the caller
 * supplies. GetHistoryList fills a StrHistoryList, which LogInfo then turns into strings and
 * numbers.
 */
using System;
using System.Windows.Forms;

namespace SFCardViewer
{
	/// <summary>
	/// FeliCa アクセスライブラリの呼び出し定義です。
	/// </summary>
	public class FeliCaIO
	{
		/// <summary>
		/// アプリケーション内で使用するエラーコードを定義する
		/// </summary>
		public enum SFCVError
		{
			// SFCardViewer独自のエラーコード定義
			INITIALIZEERROR = 2000,		//２０００ FeliCa,R/W 初期化 失敗
			/// <summary>
			/// Members after INITIALIZEERROR each take the next integer, so these run from 2001 to
			/// 2005. LicenseAgreementForm prints REGISTRYACCESSERROR, 2004, in its error text.
			/// </summary>
			INITIALIZEEXCEPTIONERROR,	//２００１ FeliCa,R/W 初期化異常終了
			GETCOUNTOFHISTORYERROR,		//２００２ 利用履歴件数 取得
			GETHISTORYLISTERROR,		//２００３ 利用履歴構造体 取得処理
			REGISTRYACCESSERROR,		//２００４ レジストリのアクセスに失敗した
			DISPOSEEXCEPTIONERROR,		//２００５ 終了処理中に例外発生
		}

		#region SFCAccLib.dll 外部関数定義

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte Initialize(byte[] data);

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte Dispose();

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte OpenReaderWriter();

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte CloseReaderWriter();

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte ReconnectReaderWriter();

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte Disconnect();

		/// <summary>
		/// No length is passed with idm or pmm, so how many bytes the native side reads or writes
		/// is set by its own contract, not by this declaration.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte OpenCard(
			byte[] idm,
			byte[] pmm
			);

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte ReadCard();

		/// <summary>
		/// These parameters are ref, so callers must assign the Int32 variables before the call;
		/// the codes come back through them.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte GetLastFelicaErrorCodes(
			ref Int32 felicaErrorCode,
			ref Int32 rwErrorCode
			);

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte GetLastErrorCode(
			ref Int32 ErrorCode
			);

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte ClearErrorCodes();

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte GetAccessLibraryVersionNumber(
			ref uint version,
			ref uint interfaceVersion
			);

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte GetRepositoryVersionNumber(
			ref uint version,
			ref uint interfaceVersion
			);

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte GetFelicaLibraryVersionNumber(
			ref uint felicaVersion,
			ref uint rwVersion
			);

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte SetTimeOut(
			uint value
			);

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte GetTimeOut(
			ref uint value
			);

		/// <summary>
		/// These two use out, so flag need not be set beforehand; it is a byte, not a bool.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte IsReaderWriterConnected(
			out byte flag
			);

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte IsOpenReaderWriter(
			out byte flag
			);

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte GetCurrentBalance(
			ref uint balance);

		/// <summary>
		/// The count comes back in a byte array the caller supplies. GetHistoryList takes a byte
		/// index, so only entries 0 to 255 can be addressed.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte GetCountOfHistoryList(
			byte[] count
			);

		[System.Runtime.InteropServices.DllImport("SFCAccLib.dll")]
		public static extern byte GetHistoryList(
			byte index,
			ref StrHistoryList history
			);

		#endregion SFCAccLib.dll 外部関数定義

		#region 構造体定義

		/// <summary>
		/// A struct with no StructLayout attribute is laid out sequentially, so the field order and
		/// the SizeConst lengths fix the native layout. Reordering a field or changing a size
		/// shifts every later field. ByValArray embeds each array inline at exactly its SizeConst
		/// length.
		/// </summary>
		public struct StrHistoryList
		{

			/// <summary>
			/// Under the default Ansi character set each char of cDate is marshalled as one byte,
			/// so this field takes 10 bytes.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAs(
				System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=10)] 
			public char[] cDate;
			public byte bInCommutationTicket;
			[System.Runtime.InteropServices.MarshalAs(
				System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=6)] 
			public byte[] ucInCompanyName;
			[System.Runtime.InteropServices.MarshalAs(
				System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=40)] 
			public byte[] ucInStationName;
			public byte bOutCommutationTicket;
			[System.Runtime.InteropServices.MarshalAs(
				System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=6)] 
			public byte[] ucOutCompanyName;
			[System.Runtime.InteropServices.MarshalAs(
				System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=40)] 
			public byte[] ucOutStationName;
			/// <summary>
			/// lExpense and lBalance are copied unchanged into LogInfo.Expense and LogInfo.Balance.
			/// </summary>
			public int lExpense;
			public int lBalance;
			[System.Runtime.InteropServices.MarshalAs(
				System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=20)] 
			public byte[] ucMemo;
			public uint ulSFLogId;
		}

		#endregion
	}
}
