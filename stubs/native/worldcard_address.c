/* Stand-in for the vendor's native worldcard_address.dll (WorldCardAddressNet), built as
   libworldcard_address.so: detects the country and address format (1-10, the order of
   WCCAddressFormatType) of an address from its parts, lays the parts out in that format's order and
   builds a map query. Its country table is its own and small; strings are UTF-16, cdecl. */
#include <uchar.h>
#include "u16.h"

#define U(s) ((const u16 *)u##s)

typedef struct { const char *code; int format; const u16 *name[3]; } Country;	/* names: 0 En, 1 Ja, 2 TW */

static const Country countries[] = {
	{ "cn", 1, { U("China"), U("中国"), U("中國") } },
	{ "hk", 1, { U("Hong Kong"), U("香港"), U("香港") } },
	{ "mo", 1, { U("Macao"), U("マカオ"), U("澳門") } },
	{ "us", 2, { U("United States"), U("アメリカ合衆国"), U("美國") } },
	{ "gb", 2, { U("United Kingdom"), U("イギリス"), U("英國") } },
	{ "au", 2, { U("Australia"), U("オーストラリア"), U("澳洲") } },
	{ "nz", 2, { U("New Zealand"), U("ニュージーランド"), U("紐西蘭") } },
	{ "ie", 2, { U("Ireland"), U("アイルランド"), U("愛爾蘭") } },
	{ "ph", 2, { U("Philippines"), U("フィリピン"), U("菲律賓") } },
	{ "my", 2, { U("Malaysia"), U("マレーシア"), U("馬來西亞") } },
	{ "th", 2, { U("Thailand"), U("タイ"), U("泰國") } },
	{ "vn", 2, { U("Viet Nam"), U("ベトナム"), U("越南") } },
	{ "id", 2, { U("Indonesia"), U("インドネシア"), U("印尼") } },
	{ "mx", 2, { U("Mexico"), U("メキシコ"), U("墨西哥") } },
	{ "de", 3, { U("Germany"), U("ドイツ"), U("德國") } },
	{ "fr", 3, { U("France"), U("フランス"), U("法國") } },
	{ "it", 3, { U("Italy"), U("イタリア"), U("義大利") } },
	{ "es", 3, { U("Spain"), U("スペイン"), U("西班牙") } },
	{ "pt", 3, { U("Portugal"), U("ポルトガル"), U("葡萄牙") } },
	{ "nl", 3, { U("Netherlands"), U("オランダ"), U("荷蘭") } },
	{ "be", 3, { U("Belgium"), U("ベルギー"), U("比利時") } },
	{ "ch", 3, { U("Switzerland"), U("スイス"), U("瑞士") } },
	{ "at", 3, { U("Austria"), U("オーストリア"), U("奧地利") } },
	{ "se", 3, { U("Sweden"), U("スウェーデン"), U("瑞典") } },
	{ "no", 3, { U("Norway"), U("ノルウェー"), U("挪威") } },
	{ "dk", 3, { U("Denmark"), U("デンマーク"), U("丹麥") } },
	{ "fi", 3, { U("Finland"), U("フィンランド"), U("芬蘭") } },
	{ "pl", 3, { U("Poland"), U("ポーランド"), U("波蘭") } },
	{ "cz", 3, { U("Czechia"), U("チェコ"), U("捷克") } },
	{ "gr", 3, { U("Greece"), U("ギリシャ"), U("希臘") } },
	{ "tr", 3, { U("Turkey"), U("トルコ"), U("土耳其") } },
	{ "br", 3, { U("Brazil"), U("ブラジル"), U("巴西") } },
	{ "jp", 4, { U("Japan"), U("日本"), U("日本") } },
	{ "tw", 5, { U("Taiwan"), U("台湾"), U("台灣") } },
	{ "kr", 5, { U("South Korea"), U("韓国"), U("南韓") } },
	{ "sg", 6, { U("Singapore"), U("シンガポール"), U("新加坡") } },
	{ "in", 7, { U("India"), U("インド"), U("印度") } },
	{ "ca", 8, { U("Canada"), U("カナダ"), U("加拿大") } },
	{ "ru", 9, { U("Russia"), U("ロシア"), U("俄羅斯") } },
	{ "ua", 9, { U("Ukraine"), U("ウクライナ"), U("烏克蘭") } },
	{ "hu", 10, { U("Hungary"), U("ハンガリー"), U("匈牙利") } },
};
#define NCOUNTRIES ((int)(sizeof(countries) / sizeof(countries[0])))

/* Part order (S street, C city, P province, Z postal code, N country) and the separator put before
   each part, per format 1-10; an empty part is left out with its separator. */
typedef struct { const char *order; const char *sep[5]; } Layout;

static const Layout layouts[11] = {
	{ "SCPZN", { "", ", ", ", ", " ", ", " } },	/* unknown: as English */
	{ "NPCSZ", { "", " ", " ", " ", " " } },	/* 1 China, Hong Kong */
	{ "SCPZN", { "", ", ", ", ", " ", ", " } },	/* 2 English */
	{ "SZCPN", { "", ", ", " ", ", ", ", " } },	/* 3 Europe */
	{ "NZPCS", { "", " ", " ", " ", " " } },	/* 4 Japan */
	{ "ZNPCS", { "", " ", " ", " ", " " } },	/* 5 Taiwan, Korea */
	{ "SCPNZ", { "", ", ", ", ", ", ", " " } },	/* 6 Singapore */
	{ "SCZPN", { "", ", ", " - ", ", ", ", " } },	/* 7 India */
	{ "SCPZN", { "", ", ", " ", "  ", ", " } },	/* 8 Canada */
	{ "SCPZN", { "", ", ", ", ", ", ", ", " } },	/* 9 Russia */
	{ "CSZPN", { "", ", ", ", ", ", ", ", " } },	/* 10 Hungary */
};

static int code_eq(const u16 *s, const char *code)
{
	return u16len(s) == 2 && u16lower(s[0]) == (u16)code[0] && u16lower(s[1]) == (u16)code[1];
}

static const Country *by_code(const char *code)
{
	int i;
	for (i = 0; i < NCOUNTRIES; i++)
		if (strcmp(countries[i].code, code) == 0) return &countries[i];
	return NULL;
}

static const Country *by_code16(const u16 *s)
{
	int i;
	for (i = 0; i < NCOUNTRIES; i++)
		if (code_eq(s, countries[i].code)) return &countries[i];
	return NULL;
}

/* A country named in any of the table's languages, or given by its code. */
static const Country *by_name(const u16 *s)
{
	int i, k;
	if (u16len(s) == 0) return NULL;
	for (i = 0; i < NCOUNTRIES; i++)
		for (k = 0; k < 3; k++)
			if (u16ieq(s, countries[i].name[k])) return &countries[i];
	return by_code16(s);
}

static int has_range(const u16 *s, u16 lo, u16 hi)
{
	size_t i, n = u16len(s);
	for (i = 0; i < n; i++)
		if (s[i] >= lo && s[i] <= hi) return 1;
	return 0;
}

static int has_text(const u16 *s, const u16 *t)
{
	size_t i, n = u16len(s), m = u16len(t);
	for (i = 0; m && i + m <= n; i++)
		if (memcmp(s + i, t, m * sizeof(u16)) == 0) return 1;
	return 0;
}

static int is_digit(u16 c) { return c >= '0' && c <= '9'; }
static int is_alpha(u16 c) { return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'); }

/* Matches a postal code against a pattern: 9 a digit, A a letter, anything else itself. */
static int zip_is(const u16 *z, const char *pat)
{
	size_t i, n = u16len(z);
	if (n != strlen(pat)) return 0;
	for (i = 0; i < n; i++) {
		if (pat[i] == '9') { if (!is_digit(z[i])) return 0; }
		else if (pat[i] == 'A') { if (!is_alpha(z[i])) return 0; }
		else if (z[i] != (u16)pat[i]) return 0;
	}
	return 1;
}

/* Guesses the country from the script of the parts and the shape of the postal code; null when
   nothing tells. */
static const Country *detect(const u16 *parts[4], int bcrLang, int sysLang)
{
	const u16 *zip = parts[3], *prov = parts[2];
	int i;
	for (i = 0; i < 4; i++) {
		const u16 *s = parts[i];
		if (has_range(s, 0x3040, 0x30FF)) return by_code("jp");	/* kana */
		if (has_range(s, 0xAC00, 0xD7AF) || has_range(s, 0x1100, 0x11FF)) return by_code("kr");	/* hangul */
		if (has_range(s, 0x0400, 0x04FF)) return by_code("ru");	/* cyrillic */
	}
	for (i = 0; i < 4; i++) {
		const u16 *s = parts[i];
		if (!has_range(s, 0x4E00, 0x9FFF)) continue;
		if (has_text(s, U("香港"))) return by_code("hk");
		if (has_text(s, U("台")) || has_text(s, U("臺"))) return by_code("tw");
		if (bcrLang == 1 || (bcrLang < 0 && sysLang == 1)) return by_code("jp");
		if (bcrLang == 2 || (bcrLang < 0 && sysLang == 2)) return by_code("tw");
		return by_code("cn");
	}
	if (zip_is(zip, "999-9999")) return by_code("jp");
	if (zip_is(zip, "A9A 9A9") || zip_is(zip, "A9A9A9")) return by_code("ca");
	if ((zip_is(zip, "99999") || zip_is(zip, "99999-9999")) && zip_is(prov, "AA")) return by_code("us");
	if (zip_is(zip, "A9 9AA") || zip_is(zip, "A99 9AA") || zip_is(zip, "AA9 9AA") || zip_is(zip, "AA99 9AA")
		|| zip_is(zip, "A9A 9AA") || zip_is(zip, "AA9A 9AA")) return by_code("gb");
	return NULL;
}

/* The country of the recognition language (1 ja, 2 tw, 3 en) or else of the system language
   (0 En, 1 Ja, 2 TW). */
static const Country *by_language(int bcrLang, int sysLang)
{
	if (bcrLang == 1) return by_code("jp");
	if (bcrLang == 2) return by_code("tw");
	if (bcrLang == 3) return by_code("us");
	if (sysLang == 1) return by_code("jp");
	if (sysLang == 2) return by_code("tw");
	return by_code("us");
}

/* Detects the country of an address (from its code, else its name, else its parts, else the
   languages), writes its name in the system language and its code, and returns the address format:
   iFormatID when it is one (1-10), else the country's. */
int AddressFormatID(const u16 *wStreet, const u16 *wCity, const u16 *wProvince, const u16 *wPostalCode,
	u16 *ctryName, int iFormatID, u16 *ctryCode, int bcrLang, int sysLang)
{
	const u16 *parts[4] = { wStreet, wCity, wProvince, wPostalCode };
	const Country *c = by_code16(ctryCode);
	int lang = (sysLang >= 0 && sysLang <= 2) ? sysLang : 0;

	if (!c) c = by_name(ctryName);
	if (!c && u16len(ctryName) == 0) c = detect(parts, bcrLang, sysLang);
	if (!c && u16len(ctryName) == 0) c = by_language(bcrLang, sysLang);
	if (c) {
		u16copy(ctryName, 128, c->name[lang]);
		ctryCode[0] = (u16)c->code[0]; ctryCode[1] = (u16)c->code[1]; ctryCode[2] = 0;
	}
	if (iFormatID >= 1 && iFormatID <= 10) return iFormatID;
	return c ? c->format : 2;
}

static void put(u16 *out, size_t *o, const u16 *s)
{
	size_t n = u16len(s);
	if (n) memcpy(out + *o, s, n * sizeof(u16));
	*o += n;
}

static void put8(u16 *out, size_t *o, const char *s)
{
	while (*s) out[(*o)++] = (u16)*s++;
}

/* The one-line address in the order of format FormatID (by the country's when it is not 1-10).
   The caller's buffer holds the parts plus 16. */
void FullAddress(const u16 *wStreet, const u16 *wCity, const u16 *wProvince, const u16 *wPostalCode,
	const u16 *CtryName, int FormatID, u16 *wAddress)
{
	const u16 *parts[5] = { wStreet, wCity, wProvince, wPostalCode, CtryName };
	const Layout *l;
	size_t o = 0;
	int i;

	if (FormatID < 1 || FormatID > 10) {
		const Country *c = by_name(CtryName);
		FormatID = c ? c->format : 0;
	}
	l = &layouts[FormatID];
	for (i = 0; i < 5; i++) {
		const u16 *s = parts[strchr("SCPZN", l->order[i]) - "SCPZN"];
		if (u16len(s) == 0) continue;
		if (o > 0) put8(wAddress, &o, l->sep[i]);
		put(wAddress, &o, s);
	}
	wAddress[o] = 0;
}

/* A map search query: the parts and the country code joined by commas, spaces as '+'. The caller's
   buffer holds the parts plus 8. */
void GoogleMapAddress(const u16 *wStreet, const u16 *wCity, const u16 *wProvince, const u16 *wPostalCode,
	const u16 *CtryCode, u16 *wAddress)
{
	const u16 *parts[5] = { wStreet, wCity, wProvince, wPostalCode, CtryCode };
	size_t o = 0, k;
	int i;

	for (i = 0; i < 5; i++) {
		size_t n = u16len(parts[i]);
		if (n == 0) continue;
		if (o > 0) wAddress[o++] = ',';
		for (k = 0; k < n; k++) wAddress[o++] = parts[i][k] == ' ' ? '+' : parts[i][k];
	}
	wAddress[o] = 0;
}
