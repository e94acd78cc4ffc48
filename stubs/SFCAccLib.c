/*
 * SFCAccLib.c - FeliCa アクセスライブラリ SFCAccLib.dll とカードリーダーの代替 (stand-in)
 *
 * 本物のリーダーライタとベンダーのライブラリの代わりに、CardIO (src/cardio.cs) が呼ぶ
 * 関数だけを持ちます。プロジェクトのビルドが gcc で libSFCAccLib.so として exe の横に
 * 置き、Mono は "SFCAccLib.dll" の DllImport をこれで解決します。
 *
 * - リーダーは環境変数 FELICA_READER が指すフォルダです。変数もフォルダも無ければ
 *   リーダーは無いものとします。
 * - そのフォルダに card.txt がある間、カードがリーダーに置かれています。1 行が利用履歴
 *   1 件で、タブ区切りの項目は FeliCaIO.StrHistoryList の順です:
 *   日付, 乗車定期フラグ, 乗車会社, 乗車駅, 下車定期フラグ, 下車会社, 下車駅, 金額, 残額, メモ
 *   文字列はそのままのバイト列 (Shift_JIS) を構造体の大きさで切って渡します。
 *   読めない行があれば ReadCard がエラーコード付きで失敗します。
 * - 各関数は成功で 1、失敗で 0 を返し、失敗の理由は GetLastErrorCode で取得します。
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <sys/stat.h>

/* この代替ライブラリのエラーコード */
enum {
	ERROR_NO_READER = 1,	/* リーダー (フォルダ) が無い */
	ERROR_NOT_OPENED = 2,	/* リーダーが開かれていない */
	ERROR_NO_CARD = 3,		/* カード (card.txt) が無い */
	ERROR_BAD_CARD = 4,		/* card.txt の行が読めない */
	ERROR_INDEX = 5			/* 利用履歴の番号が範囲外 */
};

#define MAX_HISTORY 256

/* FeliCaIO.StrHistoryList と同じ並び (136 バイト) */
typedef struct {
	char cDate[10];
	unsigned char bInCommutationTicket;
	unsigned char ucInCompanyName[6];
	unsigned char ucInStationName[40];
	unsigned char bOutCommutationTicket;
	unsigned char ucOutCompanyName[6];
	unsigned char ucOutStationName[40];
	int32_t lExpense;
	int32_t lBalance;
	unsigned char ucMemo[20];
	uint32_t ulSFLogId;
} StrHistoryList;

static int opened = 0;
static int lastError = 0;
static StrHistoryList history[MAX_HISTORY];
static int historyCount = 0;

/* リーダーのフォルダが有れば card.txt のパスを path に入れて 1 を返す */
static int ReaderPath(char *path, size_t size)
{
	struct stat st;
	const char *dir = getenv("FELICA_READER");
	if (dir == NULL || stat(dir, &st) != 0 || !S_ISDIR(st.st_mode)) {
		lastError = ERROR_NO_READER;
		return 0;
	}
	snprintf(path, size, "%s/card.txt", dir);
	return 1;
}

/* 置かれたカードのファイルを開く */
static FILE *OpenCardFile(void)
{
	char path[4096];
	FILE *fp;
	if (!opened) {
		lastError = ERROR_NOT_OPENED;
		return NULL;
	}
	if (!ReaderPath(path, sizeof(path))) {
		return NULL;
	}
	fp = fopen(path, "rb");
	if (fp == NULL) {
		lastError = ERROR_NO_CARD;
	}
	return fp;
}

/* 文字列項目を size バイトまで写す (残りは 0) */
static void CopyText(unsigned char *dest, size_t size, const char *text)
{
	size_t len = strlen(text);
	memset(dest, 0, size);
	memcpy(dest, text, len < size ? len : size);
}

/* 数値項目を読む: 項目全体が数でなければ 0 を返す */
static int ParseNumber(const char *text, long *value)
{
	char *end;
	*value = strtol(text, &end, 10);
	return *text != '\0' && *end == '\0';
}

/* 1 行 (改行を除いたもの) を利用履歴 1 件にする */
static int ParseLine(char *line, StrHistoryList *entry)
{
	char *field[10];
	long inFlag, outFlag, expense, balance;
	int count = 0;
	char *p = line;

	while (count < 10) {
		field[count++] = p;
		p = strchr(p, '\t');
		if (p == NULL) {
			break;
		}
		*p++ = '\0';
	}
	if (count != 10 || p != NULL
		|| !ParseNumber(field[1], &inFlag) || !ParseNumber(field[4], &outFlag)
		|| !ParseNumber(field[7], &expense) || !ParseNumber(field[8], &balance)) {
		return 0;
	}
	memset(entry, 0, sizeof(*entry));
	CopyText((unsigned char *)entry->cDate, sizeof(entry->cDate), field[0]);
	entry->bInCommutationTicket = (unsigned char)inFlag;
	CopyText(entry->ucInCompanyName, sizeof(entry->ucInCompanyName), field[2]);
	CopyText(entry->ucInStationName, sizeof(entry->ucInStationName), field[3]);
	entry->bOutCommutationTicket = (unsigned char)outFlag;
	CopyText(entry->ucOutCompanyName, sizeof(entry->ucOutCompanyName), field[5]);
	CopyText(entry->ucOutStationName, sizeof(entry->ucOutStationName), field[6]);
	entry->lExpense = (int32_t)expense;
	entry->lBalance = (int32_t)balance;
	CopyText(entry->ucMemo, sizeof(entry->ucMemo), field[9]);
	return 1;
}

unsigned char Initialize(unsigned char *key)
{
	(void)key;
	return 1;
}

unsigned char Dispose(void)
{
	opened = 0;
	historyCount = 0;
	return 1;
}

unsigned char OpenReaderWriter(void)
{
	char path[4096];
	if (!ReaderPath(path, sizeof(path))) {
		return 0;
	}
	opened = 1;
	return 1;
}

unsigned char CloseReaderWriter(void)
{
	opened = 0;
	return 1;
}

unsigned char IsReaderWriterConnected(unsigned char *flag)
{
	char path[4096];
	*flag = (unsigned char)(opened && ReaderPath(path, sizeof(path)));
	return 1;
}

/* カードを捕捉し、IDm にファイルの内容から作った 8 バイト (FNV-1a) を入れる */
unsigned char OpenCard(unsigned char *idm, unsigned char *pmm)
{
	uint64_t hash = 14695981039346656037ULL;
	int c, i;
	FILE *fp = OpenCardFile();
	if (fp == NULL) {
		return 0;
	}
	while ((c = fgetc(fp)) != EOF) {
		hash = (hash ^ (unsigned char)c) * 1099511628211ULL;
	}
	fclose(fp);
	for (i = 0; i < 8; i++) {
		idm[i] = (unsigned char)(hash >> (56 - 8 * i));
		pmm[i] = 0;
	}
	return 1;
}

/* カードのファイルを読み、利用履歴を作り直す */
unsigned char ReadCard(void)
{
	char line[1024];
	int count = 0;
	FILE *fp = OpenCardFile();
	if (fp == NULL) {
		return 0;
	}
	historyCount = 0;
	while (fgets(line, sizeof(line), fp) != NULL) {
		line[strcspn(line, "\r\n")] = '\0';
		if (line[0] == '\0') {
			continue;
		}
		if (count == MAX_HISTORY || !ParseLine(line, &history[count])) {
			fclose(fp);
			lastError = ERROR_BAD_CARD;
			return 0;
		}
		history[count].ulSFLogId = (uint32_t)(count + 1);
		count++;
	}
	fclose(fp);
	historyCount = count;
	return 1;
}

/* 件数を 16 ビットのリトルエンディアンで先頭 2 バイトに書く */
unsigned char GetCountOfHistoryList(unsigned char *count)
{
	count[0] = (unsigned char)(historyCount & 0xFF);
	count[1] = (unsigned char)(historyCount >> 8);
	return 1;
}

unsigned char GetHistoryList(unsigned char index, StrHistoryList *entry)
{
	if (index >= historyCount) {
		lastError = ERROR_INDEX;
		return 0;
	}
	*entry = history[index];
	return 1;
}

unsigned char GetLastErrorCode(int32_t *errorCode)
{
	*errorCode = lastError;
	return 1;
}

unsigned char ClearErrorCodes(void)
{
	lastError = 0;
	return 1;
}

/* ファイルの読み込みは待たないので、タイムアウト値は使わない */
unsigned char SetTimeOut(unsigned int value)
{
	(void)value;
	return 1;
}

/* バージョン番号はこの代替ライブラリ自身のもの (1.00) */
unsigned char GetAccessLibraryVersionNumber(unsigned int *version, unsigned int *interfaceVersion)
{
	*version = 100;
	*interfaceVersion = 100;
	return 1;
}

unsigned char GetRepositoryVersionNumber(unsigned int *version, unsigned int *interfaceVersion)
{
	*version = 100;
	*interfaceVersion = 100;
	return 1;
}

unsigned char GetFelicaLibraryVersionNumber(unsigned int *felicaVersion, unsigned int *rwVersion)
{
	*felicaVersion = 100;
	*rwVersion = 100;
	return 1;
}
