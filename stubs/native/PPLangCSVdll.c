/* Stand-in for the vendor's native PPLangCSVdll.dll (PPLangCSVNet), built as libPPLangCSVdll.so:
   loads a UTF-8 CSV table (language.csv: header rows 0-1 hold the language codes, column 0 the
   country codes, data from row 2) and answers its rows and columns. Strings are UTF-16. */
#include <stdio.h>
#include "u16.h"

static u16 ***g_rows;	/* g_rows[row][col] */
static int *g_cols;	/* number of columns per row */
static int g_count;

static void csv_free(void)
{
	int r, c;
	for (r = 0; r < g_count; r++) {
		for (c = 0; c < g_cols[r]; c++) free(g_rows[r][c]);
		free(g_rows[r]);
	}
	free(g_rows); free(g_cols);
	g_rows = NULL; g_cols = NULL; g_count = 0;
}

static void cell_add(char *cell, size_t len, u16 ***row, int *ncol)
{
	*row = realloc(*row, (*ncol + 1) * sizeof(u16 *));
	(*row)[(*ncol)++] = u16from8(cell, len);
}

/* Parses the whole file: fields split by commas, quoted fields may hold commas, quotes ("") and
   line breaks; a leading UTF-8 byte order mark is skipped; empty lines are ignored. */
static void csv_parse(const char *s, size_t n)
{
	size_t i = 0, len = 0;
	char *cell = malloc(n + 1);
	u16 **row = NULL;
	int ncol = 0, quoted = 0, any = 0;

	if (n >= 3 && memcmp(s, "\xEF\xBB\xBF", 3) == 0) i = 3;
	for (; i <= n; i++) {
		char c = i < n ? s[i] : '\n';
		if (quoted) {
			if (c == '"' && i + 1 < n && s[i + 1] == '"') { cell[len++] = '"'; i++; }
			else if (c == '"') quoted = 0;
			else cell[len++] = c;
		} else if (c == '"') { quoted = 1; any = 1; }
		else if (c == ',') { cell_add(cell, len, &row, &ncol); len = 0; any = 1; }
		else if (c == '\n') {
			if (len > 0 && cell[len - 1] == '\r') len--;
			if (any || len > 0) {
				cell_add(cell, len, &row, &ncol);
				g_rows = realloc(g_rows, (g_count + 1) * sizeof(u16 **));
				g_cols = realloc(g_cols, (g_count + 1) * sizeof(int));
				g_rows[g_count] = row; g_cols[g_count] = ncol; g_count++;
			}
			row = NULL; ncol = 0; len = 0; any = 0;
		} else cell[len++] = c;
	}
	free(row);
	free(cell);
}

/* Loads the table; returns 1, or 0 when the file cannot be read (the table is then empty). */
int InitCSVFile(const u16 *fileName)
{
	char *path = u16to8(fileName), *data;
	FILE *f = fopen(path, "rb");
	long n;

	free(path);
	csv_free();
	if (!f) return 0;
	fseek(f, 0, SEEK_END); n = ftell(f); fseek(f, 0, SEEK_SET);
	data = malloc(n > 0 ? n : 1);
	n = (long)fread(data, 1, n, f);
	fclose(f);
	csv_parse(data, (size_t)n);
	free(data);
	return 1;
}

int GetRowNumber(void)
{
	return g_count;
}

/* Column of a language code in the header rows (0 and 1), or -1. */
int FindColumnString(const u16 *recogLang)
{
	int r, c;
	if (u16len(recogLang) == 0) return -1;
	for (r = 0; r < 2 && r < g_count; r++)
		for (c = 0; c < g_cols[r]; c++)
			if (u16ieq(g_rows[r][c], recogLang)) return c;
	return -1;
}

/* Cell text into retString (retSize units with the NUL); 1, or 0 when out of range or too small. */
int GetLanguageStringByIdx(int iRowIdx, int iColumnIdx, u16 *retString, int retSize)
{
	if (iRowIdx < 0 || iRowIdx >= g_count || iColumnIdx < 0 || iColumnIdx >= g_cols[iRowIdx]) {
		if (retString && retSize > 0) retString[0] = 0;
		return 0;
	}
	return u16copy(retString, retSize, g_rows[iRowIdx][iColumnIdx]);
}

/* The text of the data row whose column 0 is rowLang, in the column of language recogLang. */
int GetLanguageString(const u16 *rowLang, const u16 *recogLang, u16 *retString, int retSize)
{
	int r, c = FindColumnString(recogLang);
	for (r = 2; c >= 0 && r < g_count; r++)
		if (g_cols[r] > 0 && u16ieq(g_rows[r][0], rowLang))
			return GetLanguageStringByIdx(r, c, retString, retSize);
	if (retString && retSize > 0) retString[0] = 0;
	return 0;
}
