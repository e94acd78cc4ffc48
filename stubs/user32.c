/*
 * user32.c - user32.dll の代替 (stand-in)
 *
 * MainForm が宣言する Windows の user32 関数 2 つの、Mono 上で使う代わりです。
 * Mono は user32.dll を自身の libMonoSupportW.so へ割り当てますが、そこにはこの
 * 2 関数がありません。プロジェクトのビルドが gcc で libuser32.so として exe の横に
 * 置き、App.config の dllmap が user32.dll をここへ向けます。
 * マウスのキャプチャやウィンドウの前面化は Mono の Windows Forms 自身が受け持つので、
 * ここでは何もせず成功を返します。
 */

/* マウスのキャプチャを解放する: 成功 (0 以外) を返す */
int ReleaseCapture(void)
{
	return 1;
}

/* ウィンドウを前面に出す: 成功 (0 以外) を返す */
int SetForegroundWindow(void *hWnd)
{
	(void)hWnd;
	return 1;
}
