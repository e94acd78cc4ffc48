/*
 * Runs a background polling loop against a FeliCa reader through the FeliCaIO base, and reports
 * state changes and failures through the Change and Error events. It also exposes the last card's
 * history list and ID. Start creates the polling thread and arms a one-shot timer; when the timer
 * fires, PollingTimeout pauses polling and raises a timeout error. The thread loop waits while
 * paused, initializes the library, opens the reader, and polls up to MaxPollingCount times,
 * reading the history whenever a card responds. Reset interrupts the thread so it drops out of
 * polling and opens the reader again. The flags that steer the loop are shared with the calling
 * thread, and Pause and Reset rely on the pollingThread that Start sets.
 */
using System;
using System.Threading;
using System.IO;

namespace SFCardViewer {
	public class CardIO : FeliCaIO, IDisposable {
		public delegate void OnChange(CardIO sender, ChangeEventArgs args);
		public delegate void OnError(CardIO sender, ErrorEventArgs args);

		/// <summary>
		/// Change is raised from the polling thread and Error also from the timer callback, so
		/// handlers run off the calling thread.
		/// </summary>
		public event OnChange Change;
		public event OnError Error;
        
		/// <summary>
		/// Arguments of the Change event
        /// </summary>
		public class ChangeEventArgs : EventArgs {
			public enum Causes {
				CardFound,
				CardLost,
				PollingStart,		// ポーリング開始
				PollingStop,		// ポーリング終了
				PaSoRiFound,
				PaSoRiLost
			}
			private Causes cause; 

			public ChangeEventArgs(Causes cause) {
				this.cause = cause;
			}
			public Causes Cause { 
				get { return cause; } 
			} 
		}
		/// <summary>
		/// Arguments of the Error event
        /// </summary>
		public class ErrorEventArgs : EventArgs {
			public enum Causes {
				Initialize,
				Dispose,
				Read,
				GetHistory,
				MaxPollingCount,
				PollingTimeout,		// ポーリングタイムアウト
				PaSoRiOccupied,
				PaSoRiDisconnected
			}
			private Causes cause; 
			private string errorCode;

			public ErrorEventArgs(Causes cause, string code) {
				this.cause = cause;
				errorCode = code;
			}
			public Causes Cause { 
				get { return cause; } 
			}
			public  string ErrorCode {
				get { return errorCode; } 
			}
		}
		// フィールド
        private string errorCodes = "";
		private Thread pollingThread = null;
		private System.Threading.Timer timer;
		/// <summary>
		/// OpenCard fills idm and pmm on every poll, and GetIdm returns this same idm array, so its
		/// contents change while polling continues.
		/// </summary>
		private byte[] idm = new byte[8];
		private byte[] pmm = new byte[8];

		/// <summary>
		/// A new array replaces this one on each successful read, and GetHistoryList fills its
		/// elements one by one.
		/// </summary>
		StrHistoryList[] historyList = null;

		private int readBlockCount = 0;

		/// <summary>
		/// These flags are volatile because the caller's thread writes them and the polling loop
		/// reads them outside any lock.
		/// </summary>
		private volatile bool	stopFlag = false;
		private volatile bool	resetFlag = false;
		private volatile bool	pauseFlag = false;
		private bool	initializeFlag = false;
		private bool	pasoriFound = false;
		private bool	cardFound = false;

		private uint felicaVersion=0,
					 felicaInterfaceVersion=0,
					 SFCAccVersion=0,
					 SFCAccInterfaceVersion=0,
					 SFCRepVersion=0,
					 SFCRepInterfaceVersion=0;
		/// <summary>
		/// Each poll sleeps at least 50 ms, so 1000 polls take at least about 50 seconds before the
		/// MaxPollingCount error and the reopen of the reader.
		/// </summary>
		public const int MaxPollingCount = 1000;	//ポーリング回数
		public String ErrorCodes {
			get {return errorCodes;} 
			set {errorCodes = value;} 
		}
		public int BlockCount {
			get {return readBlockCount;} 
		}

		public StrHistoryList[] HistoryList
		{
			get {return historyList;} 
		}

		public bool PasoriOpened {
			get { return pasoriFound; } 
		}
		/// <summary>
		/// This is false only between Pause and a later Restart or Stop.
		/// </summary>
		public bool IsActive {
			get { return !pauseFlag; } 
		}
		/// <summary>
		/// A part is empty while its version fields are still zero, which is the case before the
		/// first successful InitializeLibrary; for example "( ; ; )".
		/// </summary>
		public string DLLVersion {
			get { return "(" + GetSFCAccLibVersion() + " ; "
						     + GetSFCRepVersion() + " ; "
						     + GetFelicaVersion() + ")"; } 
		}

		// Constructor
		public CardIO() : base() {
			// The timer is created disarmed; Start and Restart arm it once with the given timeout,
			// and Pause and Stop disarm it.
			timer = new System.Threading.Timer(new TimerCallback(PollingTimeout), this, Timeout.Infinite, Timeout.Infinite);
		}
		// Destructor
		~CardIO() {
			// On the finalizer path disposing is false, so Stop is not called and the timer is
			// only set to null.
			Dispose(false);
		}
		// IDisposable
		protected virtual void Dispose(bool disposing) {
			// Stop runs before the timer is cleared because Stop itself calls timer.Change.
			if (disposing && timer != null) {
				Stop();
			}
			lock (this) {
				if (timer != null) {
					try {
						if (disposing) {
							timer.Dispose();
						}
					}
					finally {
						timer = null;
					}
				}
			}
		}
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/* ライブラリーの初期化 */
		private bool InitializeLibrary() {
			byte[]	FCKey = new byte[8] {
				0x00, 0x00, 0x00, 0x00, 
				0x00, 0x00, 0x00, 0x00 
			};
			byte [] FCKey2 = new byte[8];

			lock(this) {
				if(initializeFlag == false) {
					// ストアードフェア機能専用の NFCIP-1 方式の認証コードの設定(FeliCa ver1)
					// 上位4バイトと下位4バイトを入れ替える
					Array.Copy(FCKey, 4, FCKey2, 0, 4);
					Array.Copy(FCKey, 0, FCKey2, 4, 4);
					try {

						// Initialize returns 0 on failure. The "D" format writes the enum value as
						// decimal digits, and GetErrorCodes then adds the library's last error in
						// front.
						if(FeliCaIO.Initialize(FCKey2)==0) {
							// 初期化失敗
							this.ErrorCodes = FeliCaIO.SFCVError.INITIALIZEERROR.ToString("D");

							GetErrorCodes();

							Error(this, 
								new ErrorEventArgs(ErrorEventArgs.Causes.Initialize, ErrorCodes)
							);
							return false;
						}
					}
					catch {
						// 初期化エラー
						ErrorCodes = "( エラーコード : 0 ; " + FeliCaIO.SFCVError.INITIALIZEEXCEPTIONERROR.ToString("D") + ")";

						Error(this, 
							new ErrorEventArgs(ErrorEventArgs.Causes.Initialize, ErrorCodes)
						);
						return false;
					}
					// The flag is set only after success; on failure PollingStart breaks out of
					// its loop and the thread ends.
					initializeFlag = true;

					FeliCaIO.GetFelicaLibraryVersionNumber(ref felicaVersion,
														   ref felicaInterfaceVersion);

					FeliCaIO.GetAccessLibraryVersionNumber(ref SFCAccVersion,
														   ref SFCAccInterfaceVersion);

					FeliCaIO.GetRepositoryVersionNumber(ref SFCRepVersion,
														ref SFCRepInterfaceVersion);

					// タイムアウト値を 1秒に設定する 
					FeliCaIO.SetTimeOut (1000);
				}
			}

			return true;
		}
		/* ライブラリーの破棄 */
		private bool DisposeLibrary() {
			lock(this) {
				if(initializeFlag) {
					// The flag is cleared before the library's Dispose call, so the next
					// InitializeLibrary initializes again even if that call throws.
					initializeFlag = false;
					try {
						return (FeliCaIO.Dispose()!=0);
					}
					catch {
						// 破棄エラー
						ErrorCodes = "( エラーコード : 0 ; " + FeliCaIO.SFCVError.DISPOSEEXCEPTIONERROR.ToString("D") + ")";
						Error(this, 
							new ErrorEventArgs(ErrorEventArgs.Causes.Dispose, ErrorCodes)
						);
						return false;
					}
				}
				else {
					return true;
				}
			}
		}
		/* リーダーライタのオープン */
		private bool Open() {
			lock (this) {
				// Opening is skipped while the reader is already open, so PaSoRiFound is raised
				// only when the state changes.
				if(!pasoriFound) {
					if(FeliCaIO.OpenReaderWriter()==0) {
						// PaSoRi の使用権行使失敗
						ErrorCodes = "";
						GetErrorCodes();

						Error(this, 
							new ErrorEventArgs(ErrorEventArgs.Causes.PaSoRiOccupied, 
										   ErrorCodes)
						);
						return false;
					}
					pasoriFound = true;
					Change(this, new ChangeEventArgs(ChangeEventArgs.Causes.PaSoRiFound));
				}
				return true;
			}
		}
		/* リーダーライタのクローズ */
		private bool Close() {
			lock (this) {
				if(pasoriFound) {
					// The flag is cleared and PaSoRiLost is raised before the close call; the
					// result is whether CloseReaderWriter returned nonzero.
					pasoriFound = false;
					Change(this, new ChangeEventArgs(ChangeEventArgs.Causes.PaSoRiLost));
					return (FeliCaIO.CloseReaderWriter()!=0);
				}
				return true;
			}
		}
		/* リーダーライタの接続確認 */
		private bool DeviceCheck() {
			lock (this) {
				// A short 100 ms timeout keeps this check from stalling the polling loop, and the
				// finally block restores 1000 ms even if the call throws.
				FeliCaIO.SetTimeOut(100);
				try {
					byte	connected;
					return (FeliCaIO.IsReaderWriterConnected(out connected)!=0 && connected!=0);
				}
				finally {
					FeliCaIO.SetTimeOut(1000);
				}
			}
		}
		/// <summary>
		/// ポーリングスタート multi-thread
		/// </summary>
		public void PollingStart() {
			// This is a four-byte buffer for the history count, but only its first two bytes are
			// read, as an Int16.
			byte[] historyCountBytes = new byte[4];

			while(!stopFlag) {
				try {
					lock (this) {
						// A paused thread waits here until Restart or Stop pulses it. An interrupt
						// from Reset restarts the outer loop, which then checks again.
						while (pauseFlag && !stopFlag) {
							Monitor.Wait(this);
						}
					}
				}
				catch (ThreadInterruptedException) {
					continue;
				}
				// When stopped, or after initialization failed and was reported, the thread ends.
				if (stopFlag || !InitializeLibrary()) {
					break;
				}
				try {
					// Reset sets resetFlag and interrupts the thread; the
					// ThreadInterruptedException from a Sleep ends this inner loop. After
					// MaxPollingCount polls with no reset, the loop opens the reader again.
					resetFlag=false;
					while(!resetFlag) {
						//リーダーライタのオープン
						if(!Open()) {
							// Opening is retried every 500 ms until it succeeds or a reset
							// arrives.
							Thread.Sleep(500);
							continue;
						}
						try {
							Change(this, new ChangeEventArgs(ChangeEventArgs.Causes.PollingStart));

							int readFailureCount=0;
							for(int i=0; i<MaxPollingCount; ++i) {
								// ポーリング
								if (FeliCaIO.OpenCard(idm, pmm) == 1) {
									//カード読み込み
									if (FeliCaIO.ReadCard() == 1) {
										readFailureCount = 0;
										FeliCaIO.ClearErrorCodes();

										//グローバルヒストリリストの要素数の取得
										if (FeliCaIO.GetCountOfHistoryList(historyCountBytes) == 0) {
											//エラーコード取得
											ErrorCodes = FeliCaIO.SFCVError.GETCOUNTOFHISTORYERROR.ToString("D");
											//GetHistory error
											GetErrorCodes();

											Error(this, 
												new ErrorEventArgs(ErrorEventArgs.Causes.GetHistory, ErrorCodes)
											);
											// Returning ends the polling thread, but the finally
											// blocks still raise PollingStop, close the reader and
											// dispose the library.
											return;
										}
										// On a little-endian machine the bytes 05 00 give a count
										// of 5.
										readBlockCount = BitConverter.ToInt16(historyCountBytes, 0);

										/* 利用履歴の読み込み */
										historyList = new StrHistoryList[readBlockCount];
			
										// Convert.ToByte throws OverflowException for any index
										// above 255.
										for(int j = 0; j < readBlockCount; ++j) {
											//グローバルヒストリリストの要素の取得
											if (FeliCaIO.GetHistoryList(
												Convert.ToByte(j), 
												ref historyList[j] 
											) == 0) {
												//エラーコード取得
												ErrorCodes = FeliCaIO.SFCVError.GETHISTORYLISTERROR.ToString("D");
												//GetHistory error
												GetErrorCodes();

												Error(this, 
													new ErrorEventArgs(ErrorEventArgs.Causes.GetHistory, ErrorCodes)
												);
												return;
											}
										}
										// CardFound is raised after every successful read, not
										// only on the first detection, because cardFound is not
										// checked here.
										cardFound = true;
										Change(this, new ChangeEventArgs(ChangeEventArgs.Causes.CardFound));
									}
										//読み込み失敗
									else {
										Thread.Sleep(50);
										// The first three consecutive failures pass silently; the
										// fourth and every later one raise a Read error until a
										// successful read or a lost card resets the count.
										if(readFailureCount<3) {
											++readFailureCount;
										}
										else {
											ErrorCodes = "";
											GetErrorCodes();
											Error(this, 
												new ErrorEventArgs(ErrorEventArgs.Causes.Read, 
															   ErrorCodes)
											);
										}
									}
								} else {
									// CardLost is raised only when the state changes from found.
									if(cardFound) {
										cardFound = false;
										Change(this, new ChangeEventArgs(
											ChangeEventArgs.Causes.CardLost));
									}

									//カード未検出の場合,PaSoRi の動作をチェックする
									readFailureCount = 0;
									// The device check runs only on polls that find no card, and
									// polling continues after a disconnect is reported.
									if(!DeviceCheck()) {
										//PaSoRiの切断を検出
										ErrorCodes = "";
										GetErrorCodes();
										Error(this, 
											new ErrorEventArgs(ErrorEventArgs.Causes.PaSoRiDisconnected, 
														   ErrorCodes)
										);
									}
								}
								// Reset's interrupt is usually delivered during this sleep.
								Thread.Sleep(50);
							}
							//MaxPollingCount
							Error(this, 
								new ErrorEventArgs(ErrorEventArgs.Causes.MaxPollingCount, "")
							);
						} finally {
							// This runs on every exit from the polling block, whether by reset,
							// return or the polling limit.
							Change(this, new ChangeEventArgs(ChangeEventArgs.Causes.PollingStop));
							Close();
						}
					}
				}
				catch (ThreadInterruptedException) {
				}
				finally {
					// The library is disposed on every outer pass, so the next pass, for example
					// after a pause, initializes it again.
					DisposeLibrary();
				}
			}
		}
		public void PollingStop() {
			// This only sets the flag and does not interrupt, so the thread notices it at its next
			// check.
			stopFlag = true;
		}
		public void Start(int timeout) {
			// A new thread is started after Stop, or when the last one has ended.
			if(pollingThread == null || !pollingThread.IsAlive) {
				stopFlag = false;
				pollingThread = new Thread(new ThreadStart(PollingStart));
				pollingThread.Name = "PollingThread";
				pollingThread.IsBackground = true;
				pollingThread.SetApartmentState(ApartmentState.STA);
				pollingThread.Start();
			}
			// The timer is armed again even when the thread is already running, which restarts the
			// timeout countdown.
			timer.Change(timeout, Timeout.Infinite);
		}
		public void Stop() {
			// The timer is disarmed first so PollingTimeout cannot call Pause during teardown.
			timer.Change(Timeout.Infinite, Timeout.Infinite);
			if (pollingThread != null) {
				try {
					if (pauseFlag) {
						lock (this) {
							pauseFlag = false;
							Monitor.Pulse(this);
						}
					}
					// The stop flag is set before the interrupt, so the interrupted thread sees it.
					PollingStop();
					Reset();
					// The thread gets 500 ms to end by itself before it is aborted.
					if (!pollingThread.Join(500)) {
						pollingThread.Abort();
					}
				} finally {
					// The field is cleared even if teardown throws, so the next Start creates a
					// new thread.
					pollingThread = null;
				}
			}
		}
		public void Pause() {
			lock (this) {
				timer.Change(Timeout.Infinite, Timeout.Infinite);
				if (!pauseFlag) {
					pauseFlag = true;
					// Reset drops the thread out of polling; the reader closes, the library is
					// disposed, and the outer loop then waits because pauseFlag is set.
					Reset();
				}
			}
		}
		public void Restart(int timeout) {
			lock (this) {
				if (pauseFlag) {
					pauseFlag = false;
					Monitor.Pulse(this);
				}
				// Restart always arms the timer again, even when polling was not paused.
				timer.Change(timeout, Timeout.Infinite);
			}
		}
		public void Reset() {
			// Call Reset only after Start, because pollingThread must be non-null. A second call before
			// the thread clears resetFlag does not interrupt again.
			if(!resetFlag) {
				resetFlag = true;
				pollingThread.Interrupt();
			}
		}
		/// <summary>
		/// This runs on a thread-pool thread when the timer elapses. It pauses rather than stops,
		/// so Restart can resume polling.
		/// </summary>
		private void PollingTimeout(Object state) {
			Pause();
			Error(this, new ErrorEventArgs(ErrorEventArgs.Causes.PollingTimeout, ""));
		}
		/// <summary>
		/// GetLastErrorCode で取得したエラーコードを ErrorCodes に付加する
		/// </summary>
		private void GetErrorCodes() {
			int errorcode=0;
			FeliCaIO.GetLastErrorCode(ref errorcode);
			// The caller sets ErrorCodes to its own code, or clears it, first. For example, last
			// error 5 with ErrorCodes "12" gives "( エラーコード : 5 ; 12 ) ".
			this.ErrorCodes = "( エラーコード : " + errorcode.ToString() + " ; " + ErrorCodes + " ) ";
		}
		/* バージョン情報からバージョンを文字列に変換 */
		private string  VersionChange(uint version) {
			// For example, 123 becomes "1.23".
			return string.Format("{0,3:F2}", (double)version / 100);
		}
		private string  FeliCaLibVersionChange(uint version) {
			// Values of 1000 and above get three decimals, so 1234 gives "1.234", while 250 gives
			// "2.50".
			if (version < 1000)
			{
				return string.Format("{0,3:F2}", (double)version / 100);
			} else {
				return string.Format("{0,3:F3}", (double)version / 1000);
			}
		}
		/* FeliCa ライブラリのバージョンを文字列で返す */
		private string GetFelicaVersion() {
			if(felicaVersion == 0 || felicaInterfaceVersion == 0) {
				return "";
			}
			return FeliCaLibVersionChange(felicaVersion);
		}
		/* SFC ACC.DLLバージョンを文字列で返す */
		private string GetSFCAccLibVersion() {
			if(SFCAccVersion == 0 || SFCAccInterfaceVersion == 0) {
				return "";
			}
			return VersionChange(SFCAccVersion);
		}
		/* SFC REP.DLLバージョンを文字列で返す */
		private string GetSFCRepVersion() {
			if(SFCRepVersion == 0 || SFCRepInterfaceVersion == 0) {
				return "";
			}
			return VersionChange(SFCRepVersion);
		}

		/// <summary>
		/// This returns the same array that OpenCard writes to on every poll.
		/// </summary>
		public byte[] GetIdm()
		{
			return idm;
		}
	}
}
