/* Stand-in support: UTF-16 string helpers shared by the C stand-ins in this folder, which take
   and return strings as .NET's CharSet.Unicode marshals them (UTF-16, NUL-terminated). */
#ifndef U16_H
#define U16_H

#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t u16;

static inline size_t u16len(const u16 *s)
{
	size_t n = 0;
	if (s) while (s[n]) n++;
	return n;
}

static inline u16 u16lower(u16 c)
{
	return (c >= 'A' && c <= 'Z') ? (u16)(c + 32) : c;
}

/* Case-insensitive (ASCII) comparison; a null string equals an empty one. */
static inline int u16ieq(const u16 *a, const u16 *b)
{
	size_t i = 0;
	if (!a || !b) return u16len(a) == u16len(b);
	for (; a[i] && b[i]; i++)
		if (u16lower(a[i]) != u16lower(b[i])) return 0;
	return a[i] == b[i];
}

static inline u16 *u16dup(const u16 *s)
{
	size_t n = u16len(s);
	u16 *d = malloc((n + 1) * sizeof(u16));
	if (n) memcpy(d, s, n * sizeof(u16));
	d[n] = 0;
	return d;
}

/* Copies s into a buffer of size units; returns 1, or 0 when it does not fit (buffer emptied). */
static inline int u16copy(u16 *buf, int size, const u16 *s)
{
	size_t n = u16len(s);
	if (!buf || size <= 0) return 0;
	if ((int)n + 1 > size) { buf[0] = 0; return 0; }
	if (n) memcpy(buf, s, n * sizeof(u16));
	buf[n] = 0;
	return 1;
}

/* UTF-8 (n bytes) to a new NUL-terminated UTF-16 string. */
static inline u16 *u16from8(const char *s, size_t n)
{
	u16 *d = malloc((n + 1) * sizeof(u16));
	size_t i = 0, o = 0;
	while (i < n) {
		unsigned char c = (unsigned char)s[i];
		uint32_t cp; int k;
		if (c < 0x80) { cp = c; k = 0; }
		else if ((c & 0xE0) == 0xC0) { cp = c & 0x1F; k = 1; }
		else if ((c & 0xF0) == 0xE0) { cp = c & 0x0F; k = 2; }
		else { cp = c & 0x07; k = 3; }
		i++;
		while (k-- > 0 && i < n) cp = (cp << 6) | ((unsigned char)s[i++] & 0x3F);
		if (cp >= 0x10000) {
			cp -= 0x10000;
			d[o++] = (u16)(0xD800 | (cp >> 10));
			d[o++] = (u16)(0xDC00 | (cp & 0x3FF));
		} else d[o++] = (u16)cp;
	}
	d[o] = 0;
	return d;
}

/* UTF-16 to a new NUL-terminated UTF-8 string. */
static inline char *u16to8(const u16 *s)
{
	size_t n = u16len(s), i, o = 0;
	char *d = malloc(n * 3 + 1);
	for (i = 0; i < n; i++) {
		uint32_t cp = s[i];
		if (cp >= 0xD800 && cp < 0xDC00 && i + 1 < n) {
			cp = 0x10000 + ((cp - 0xD800) << 10) + (s[i + 1] - 0xDC00);
			i++;
		}
		if (cp < 0x80) d[o++] = (char)cp;
		else if (cp < 0x800) { d[o++] = (char)(0xC0 | (cp >> 6)); d[o++] = (char)(0x80 | (cp & 0x3F)); }
		else if (cp < 0x10000) { d[o++] = (char)(0xE0 | (cp >> 12)); d[o++] = (char)(0x80 | ((cp >> 6) & 0x3F)); d[o++] = (char)(0x80 | (cp & 0x3F)); }
		else { d[o++] = (char)(0xF0 | (cp >> 18)); d[o++] = (char)(0x80 | ((cp >> 12) & 0x3F)); d[o++] = (char)(0x80 | ((cp >> 6) & 0x3F)); d[o++] = (char)(0x80 | (cp & 0x3F)); }
	}
	d[o] = 0;
	return d;
}

#endif
