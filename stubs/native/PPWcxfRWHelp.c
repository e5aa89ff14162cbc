/* Stand-in for the vendor's native PPWcxfRWHelp.dll (Sollano.W7S.PPWcxfNetLib), built as
   libPPWcxfRWHelp.so. The real WCXF layout is not known, so this keeps the header and the cards as
   trees of keyed objects (text, six numbers, bytes, children) in its own plain binary layout and
   reads what it writes: a magic line, the header object, then one object per card. Only the entry
   points PPWcxfClass calls are here; strings are UTF-16. */
#include <stdio.h>
#include "u16.h"

typedef struct Obj {
	u16 *key;
	u16 *text;
	int num[6];	/* a date's year..second (iType 0-5), or a number in num[0] */
	unsigned char *data;
	int size;
	struct Obj **kids;
	int nkids;
} Obj;

typedef struct { FILE *f; unsigned mode; Obj *root; Obj *card; } WcxfFile;

static const char MAGIC[16] = "PPWCXF-STAND-IN\n";

static Obj *obj_new(const u16 *key)
{
	Obj *o = calloc(1, sizeof(Obj));
	o->key = u16dup(key);
	return o;
}

static void obj_free(Obj *o)
{
	int i;
	if (!o) return;
	for (i = 0; i < o->nkids; i++) obj_free(o->kids[i]);
	free(o->kids); free(o->key); free(o->text); free(o->data); free(o);
}

static Obj *obj_add(Obj *parent, Obj *kid)
{
	if (!parent || !kid) return kid;
	parent->kids = realloc(parent->kids, (parent->nkids + 1) * sizeof(Obj *));
	parent->kids[parent->nkids++] = kid;
	return kid;
}

/* Attaches an object under a key; 1, or 0 for a null pointer. */
static int obj_attach(Obj *parent, Obj *kid, const u16 *key)
{
	if (!parent || !kid) return 0;
	free(kid->key);
	kid->key = u16dup(key);
	obj_add(parent, kid);
	return 1;
}

static Obj *kid_nth(Obj *o, const u16 *key, int idx)
{
	int i;
	if (!o || idx < 0) return NULL;
	for (i = 0; i < o->nkids; i++)
		if (!key || u16ieq(o->kids[i]->key, key))
			if (idx-- == 0) return o->kids[i];
	return NULL;
}

static int kid_count(Obj *o, const u16 *key)
{
	int i, n = 0;
	if (!o) return 0;
	if (!key) return o->nkids;
	for (i = 0; i < o->nkids; i++)
		if (u16ieq(o->kids[i]->key, key)) n++;
	return n;
}

static Obj *kid_get(Obj *o, const u16 *key, int create)
{
	Obj *k = kid_nth(o, key, 0);
	if (!k && create && o) k = obj_add(o, obj_new(key));
	return k;
}

static int add_text(Obj *o, const u16 *key, const u16 *text)
{
	Obj *k;
	if (!o) return 0;
	k = obj_add(o, obj_new(key));
	k->text = u16dup(text);
	return 1;
}

static int set_text(Obj *o, const u16 *key, const u16 *text)
{
	Obj *k = kid_get(o, key, 1);
	if (!k) return 0;
	free(k->text);
	k->text = u16dup(text);
	return 1;
}

static int set_date(Obj *o, const u16 *key, int y, int mo, int d, int h, int mi, int s)
{
	Obj *k = kid_get(o, key, 1);
	if (!k) return 0;
	k->num[0] = y; k->num[1] = mo; k->num[2] = d; k->num[3] = h; k->num[4] = mi; k->num[5] = s;
	return 1;
}

static int get_text(Obj *o, u16 *buf, int size)
{
	if (!o || !o->text) { if (buf && size > 0) buf[0] = 0; return 0; }
	return u16copy(buf, size, o->text);
}

static int get_num(Obj *o, int i)
{
	return (o && i >= 0 && i < 6) ? o->num[i] : 0;
}

/* ---- file layout: int32 lengths, UTF-16 text, little-endian as the machine writes it ---- */

static void w32(FILE *f, int v) { fwrite(&v, 4, 1, f); }

static void wtext(FILE *f, const u16 *s)
{
	int n = s ? (int)u16len(s) : -1;
	w32(f, n);
	if (n > 0) fwrite(s, sizeof(u16), n, f);
}

static void obj_write(FILE *f, Obj *o)
{
	int i;
	wtext(f, o->key);
	wtext(f, o->text);
	for (i = 0; i < 6; i++) w32(f, o->num[i]);
	w32(f, o->size);
	if (o->size > 0) fwrite(o->data, 1, o->size, f);
	w32(f, o->nkids);
	for (i = 0; i < o->nkids; i++) obj_write(f, o->kids[i]);
}

static int r32(FILE *f, int *v) { return fread(v, 4, 1, f) == 1; }

static int rtext(FILE *f, u16 **s)
{
	int n;
	*s = NULL;
	if (!r32(f, &n) || n < -1 || n > (1 << 28)) return 0;
	if (n < 0) return 1;
	*s = malloc((n + 1) * sizeof(u16));
	(*s)[n] = 0;
	return (int)fread(*s, sizeof(u16), n, f) == n;
}

static Obj *obj_read(FILE *f)
{
	Obj *o = calloc(1, sizeof(Obj));
	int i, n;
	if (!rtext(f, &o->key) || !rtext(f, &o->text)) goto bad;
	for (i = 0; i < 6; i++) if (!r32(f, &o->num[i])) goto bad;
	if (!r32(f, &o->size) || o->size < 0) goto bad;
	if (o->size > 0) {
		o->data = malloc(o->size);
		if ((int)fread(o->data, 1, o->size, f) != o->size) goto bad;
	}
	if (!r32(f, &n) || n < 0) goto bad;
	for (i = 0; i < n; i++) {
		Obj *k = obj_read(f);
		if (!k) goto bad;
		obj_add(o, k);
	}
	return o;
bad:
	obj_free(o);
	return NULL;
}

/* ---- files and header ---- */

/* mode 0 reads (the header is loaded), 1 writes a new file; null when the file can't be used. */
void *OpenWCXFFile(const u16 *fileName, unsigned mode)
{
	char *path = u16to8(fileName), magic[16];
	WcxfFile *w = calloc(1, sizeof(WcxfFile));
	w->mode = mode;
	w->f = fopen(path, mode == 1 ? "wb" : "rb");
	free(path);
	if (w->f && mode == 1) w->root = obj_new(NULL);
	else if (w->f && mode == 0 && fread(magic, 1, 16, w->f) == 16 && memcmp(magic, MAGIC, 16) == 0)
		w->root = obj_read(w->f);
	if (!w->root) {
		if (w->f) fclose(w->f);
		free(w);
		return NULL;
	}
	return w;
}

int CloseWCXFFile(WcxfFile *w)
{
	if (!w) return 0;
	fclose(w->f);
	obj_free(w->root);
	obj_free(w->card);
	free(w);
	return 1;
}

#define ROOT(w) ((w) ? (w)->root : NULL)
#define CARD(w) ((w) ? (w)->card : NULL)

int GetGlobal_kWCXF_R_CardCount(WcxfFile *w) { return get_num(kid_get(ROOT(w), u"CardCount", 0), 0); }
int GetGlobal_kWCXF_R_FormatVersion(WcxfFile *w) { return get_num(kid_get(ROOT(w), u"FormatVersion", 0), 0); }
int GetGlobal_kWCXF_R_Generator(WcxfFile *w, u16 *buf, int size) { return get_text(kid_get(ROOT(w), u"Generator", 0), buf, size); }
int GetGlobal_kWCXF_R_FileID(WcxfFile *w, u16 *buf, int size) { return get_text(kid_get(ROOT(w), u"FileID", 0), buf, size); }
void *GetGlobal_kWCXF_R_FileCreateTimeObject(WcxfFile *w) { return kid_get(ROOT(w), u"FileCreateTime", 0); }

int SetGlobal_kWCXF_R_CardCount(WcxfFile *w, int n) { Obj *k = kid_get(ROOT(w), u"CardCount", 1); if (!k) return 0; k->num[0] = n; return 1; }
int SetGlobal_kWCXF_R_FormatVersion(WcxfFile *w, int n) { Obj *k = kid_get(ROOT(w), u"FormatVersion", 1); if (!k) return 0; k->num[0] = n; return 1; }
int SetGlobal_kWCXF_R_Generator(WcxfFile *w, const u16 *s) { return set_text(ROOT(w), u"Generator", s); }
int SetGlobal_kWCXF_R_FileID(WcxfFile *w, const u16 *s) { return set_text(ROOT(w), u"FileID", s); }
int SetGlobal_kWCXF_R_FileCreateTime(WcxfFile *w, int y, int mo, int d, int h, int mi, int s) { return set_date(ROOT(w), u"FileCreateTime", y, mo, d, h, mi, s); }

int PPWcxf_WriteRootInfo(WcxfFile *w)
{
	if (!w || w->mode != 1) return 0;
	fwrite(MAGIC, 1, 16, w->f);
	obj_write(w->f, w->root);
	return 1;
}

/* ---- reading cards ---- */

/* Loads the next card; 1, or 0 at the end of the file. */
int GetOneCardData(WcxfFile *w)
{
	if (!w || w->mode != 0) return 0;
	obj_free(w->card);
	w->card = obj_read(w->f);
	return w->card ? 1 : 0;
}

int GetFieldCount(WcxfFile *w, const u16 *fieldType) { return kid_count(CARD(w), fieldType); }
void *GetFieldObject_L1(WcxfFile *w, const u16 *fieldType, int idx) { return kid_nth(CARD(w), fieldType, idx); }
int GetFieldPPCStringW(Obj *o, u16 *buf, int size) { return get_text(o, buf, size); }

int Get_SF_UniqueID(WcxfFile *w, u16 *buf, int size) { return get_text(kid_get(CARD(w), u"UniqueID", 0), buf, size); }
int Get_SF_RecogLang(WcxfFile *w, int iFB) { return get_num(kid_get(CARD(w), u"RecogLang", 0), iFB); }
int Get_SF_Note_Length(WcxfFile *w) { Obj *k = kid_get(CARD(w), u"Note", 0); return k ? (int)u16len(k->text) : 0; }
int Get_SF_Note(WcxfFile *w, u16 *buf, int size) { return get_text(kid_get(CARD(w), u"Note", 0), buf, size); }
int Get_SF_BloodType(WcxfFile *w, u16 *buf, int size) { return get_text(kid_get(CARD(w), u"BloodType", 0), buf, size); }
int Get_SF_Sex(WcxfFile *w, u16 *buf, int size) { return get_text(kid_get(CARD(w), u"Sex", 0), buf, size); }
int Get_SF_Horoscope(WcxfFile *w, u16 *buf, int size) { return get_text(kid_get(CARD(w), u"Horoscope", 0), buf, size); }
int Get_SF_Education(WcxfFile *w, u16 *buf, int size) { return get_text(kid_get(CARD(w), u"Education", 0), buf, size); }
int Get_SF_Birthday(WcxfFile *w, int iType) { return get_num(kid_get(CARD(w), u"Birthday", 0), iType); }
int Get_SF_CreateTime(WcxfFile *w, int iType) { return get_num(kid_get(CARD(w), u"CreateTime", 0), iType); }
int Get_SF_ModifiedTime(WcxfFile *w, int iType) { return get_num(kid_get(CARD(w), u"ModifiedTime", 0), iType); }
int Get_SF_RecognizedTime(WcxfFile *w, int iType) { return get_num(kid_get(CARD(w), u"RecognizedTime", 0), iType); }

static int image_size(WcxfFile *w, const u16 *key) { Obj *k = kid_get(CARD(w), key, 0); return k ? k->size : 0; }

static int image_copy(WcxfFile *w, const u16 *key, void *mem)
{
	Obj *k = kid_get(CARD(w), key, 0);
	if (!k || !mem) return 0;
	if (k->size) memcpy(mem, k->data, k->size);
	return 1;
}

/* 1 front, 2 back, 4 photo: the images the card holds. */
int GetImageFlag(WcxfFile *w)
{
	return (image_size(w, u"FrontImage") ? 1 : 0) | (image_size(w, u"BackImage") ? 2 : 0) | (image_size(w, u"PhotoImage") ? 4 : 0);
}
int GetFrontImageSize(WcxfFile *w) { return image_size(w, u"FrontImage"); }
int GetBackImageSize(WcxfFile *w) { return image_size(w, u"BackImage"); }
int GetPhotoImageSize(WcxfFile *w) { return image_size(w, u"PhotoImage"); }
int GetFrontImage(WcxfFile *w, void *mem) { return image_copy(w, u"FrontImage", mem); }
int GetBackImage(WcxfFile *w, void *mem) { return image_copy(w, u"BackImage", mem); }
int GetPhotoImage(WcxfFile *w, void *mem) { return image_copy(w, u"PhotoImage", mem); }

/* Objects of a card: a field's value under a type, and lists (…DQ) of texts or objects. */
int GetNameDetailField(Obj *o, const u16 *wType, u16 *buf, int size) { return get_text(kid_get(o, wType, 0), buf, size); }
int GetCompanyDetailField(Obj *o, const u16 *wType, u16 *buf, int size) { return get_text(kid_get(o, wType, 0), buf, size); }
int GetPhoneDetailField_Count(Obj *o, const u16 *wType) { return kid_count(kid_get(o, wType, 0), NULL); }
void *GetPhoneDetailField_Object(Obj *o, const u16 *wType) { return kid_get(o, wType, 0); }
int GetPPCStringWDQ_Count(Obj *dq) { return kid_count(dq, NULL); }
int GetPPCStringWDQ_PPCString_Idx(Obj *dq, int idx, u16 *buf, int size) { return get_text(kid_nth(dq, NULL, idx), buf, size); }
void *GetAddressL2_Object(Obj *o, const u16 *wType) { return kid_get(o, wType, 0); }
int GetAddressL3_AdrsL3PtrDQ_Count(Obj *dq) { return kid_count(dq, NULL); }
void *GetAddressL3_AdrsL3PtrDQ_Object(Obj *dq, int idx) { return kid_nth(dq, NULL, idx); }
int GetAddressL3_AdrsL3_Field(Obj *o, const u16 *wType, u16 *buf, int size) { return get_text(kid_get(o, wType, 0), buf, size); }
void *GetEmailL2_Object(Obj *o, const u16 *wType) { return kid_get(o, wType, 0); }
void *GetURLL2_Object(Obj *o, const u16 *wType) { return kid_get(o, wType, 0); }
void *GetIML2_Object(Obj *o, const u16 *wType) { return kid_get(o, wType, 0); }
int GetIML3_IML3PtrDQ_Count(Obj *dq) { return kid_count(dq, NULL); }
void *GetIML3_IML3PtrDQ_Object(Obj *dq, int idx) { return kid_nth(dq, NULL, idx); }
void *GetIML3_IML3PtrDQ_Object_Field(Obj *o, const u16 *wType) { return kid_get(o, wType, 0); }
void *GetDateL2_Object(Obj *o, const u16 *wType) { return kid_get(o, wType, 0); }
int GetPPDatePtrDQ_Count(Obj *dq) { return kid_count(dq, NULL); }
void *GetPPDatePtrDQ_PPDate_Idx(Obj *dq, int idx) { return kid_nth(dq, NULL, idx); }
int Get_PPDate_Data(Obj *o, int iType) { return get_num(o, iType); }
void *GetGroupV2_L2_Object(Obj *o, const u16 *wType) { return kid_get(o, wType, 0); }
int GetUserDefine_L2_Count(Obj *o) { return kid_count(o, NULL); }
void *GetUserDefine_L2_Object(Obj *o, int idx) { return kid_nth(o, NULL, idx); }
int GetUserDefine_L2_Field(Obj *o, const u16 *wType, u16 *buf, int size) { return get_text(kid_get(o, wType, 0), buf, size); }
int GetTag_L2_Count(Obj *o) { return kid_count(o, NULL); }
void *GetTag_L2_Object(Obj *o, int idx) { return kid_nth(o, NULL, idx); }
int GetTag_L2_Field(Obj *o, const u16 *wType, u16 *buf, int size) { return get_text(kid_get(o, wType, 0), buf, size); }

/* ---- writing cards ---- */

int WriteOneCardData(WcxfFile *w, Obj *rec)
{
	if (!w || w->mode != 1 || !rec) return 0;
	obj_write(w->f, rec);
	return 1;
}

void *PPWcxf_AllocWCXFRecord(void) { return obj_new(NULL); }
int PPWcxf_FreeWCXFRecord(Obj *rec) { obj_free(rec); return 1; }

/* New objects; each is owned by the record once attached to it (or to an object of it). */
void *PPWcxfRec_CreateObj_Name(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_Company(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_Phone(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_Address(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_AddressL3(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_Email(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_URL(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_IM(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_IML3(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_Date(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_PPDate(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_GroupV2(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_UD1(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_UD2(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_Tag_L1(void) { return obj_new(NULL); }
void *PPWcxfRec_CreateObj_Tag_L2(void) { return obj_new(NULL); }

int PPWcxfRec_SetObj_NameValue(Obj *o, const u16 *wType, const u16 *v) { return set_text(o, wType, v); }
int PPWcxfRec_SetObj_CompanyValue(Obj *o, const u16 *wType, const u16 *v) { return set_text(o, wType, v); }
int PPWcxfRec_SetObjData_AddressL3(Obj *o, const u16 *wType, const u16 *v) { return set_text(o, wType, v); }
int PPWcxfRec_SetObjData_UD2(Obj *o, const u16 *wType, const u16 *v) { return set_text(o, wType, v); }
int PPWcxfRec_SetObjData_Tag_L2(Obj *o, const u16 *wType, const u16 *v) { return set_text(o, wType, v); }
int PPWcxfRec_SetObjData_PPDate(Obj *o, int iType, int v) { if (!o || iType < 0 || iType > 5) return 0; o->num[iType] = v; return 1; }

/* A text appended to the list an object keeps under a type. */
int PPWcxfRec_AddObjData_Phone(Obj *rec, Obj *o, const u16 *wType, const u16 *v) { return add_text(kid_get(o, wType, 1), NULL, v); }
int PPWcxfRec_AddObjData_Email(Obj *rec, Obj *o, const u16 *wType, const u16 *v) { return add_text(kid_get(o, wType, 1), NULL, v); }
int PPWcxfRec_AddObjData_URL(Obj *rec, Obj *o, const u16 *wType, const u16 *v) { return add_text(kid_get(o, wType, 1), NULL, v); }
int PPWcxfRec_AddObjData_IML3(Obj *rec, Obj *o, const u16 *wType, const u16 *v) { return add_text(kid_get(o, wType, 1), NULL, v); }
int PPWcxfRec_SetObjData_GroupV2(Obj *rec, Obj *o, const u16 *wType, const u16 *v) { return add_text(kid_get(o, wType, 1), NULL, v); }

/* An object appended to the list an object keeps under a type (or to its own list). */
int PPWcxfRec_AddObjData_Address(Obj *rec, Obj *l1, Obj *l3, const u16 *wType) { return obj_attach(kid_get(l1, wType, 1), l3, NULL); }
int PPWcxfRec_AddObjData_IM(Obj *rec, Obj *l1, Obj *l3, const u16 *wType) { return obj_attach(kid_get(l1, wType, 1), l3, NULL); }
int PPWcxfRec_AddObjData_Date(Obj *rec, Obj *l1, Obj *pd, const u16 *wType) { return obj_attach(kid_get(l1, wType, 1), pd, NULL); }
int PPWcxfRec_AddObjData_UD2(Obj *rec, Obj *l1, Obj *l2) { return obj_attach(l1, l2, NULL); }
int PPWcxfRec_AddObjData_Tag_L2(Obj *rec, Obj *l1, Obj *l2) { return obj_attach(l1, l2, NULL); }

/* Objects and texts of the record itself. */
int PPWcxfRec_Add_Name(Obj *rec, Obj *o) { return obj_attach(rec, o, u"Name"); }
int PPWcxfRec_Add_Company(Obj *rec, Obj *o) { return obj_attach(rec, o, u"Company"); }
int PPWcxfRec_Add_Phone(Obj *rec, Obj *o) { return obj_attach(rec, o, u"Phone"); }
int PPWcxfRec_Add_Address(Obj *rec, Obj *o) { return obj_attach(rec, o, u"Address"); }
int PPWcxfRec_Add_Email(Obj *rec, Obj *o) { return obj_attach(rec, o, u"Email"); }
int PPWcxfRec_Add_URL(Obj *rec, Obj *o) { return obj_attach(rec, o, u"URL"); }
int PPWcxfRec_Add_IM(Obj *rec, Obj *o) { return obj_attach(rec, o, u"IM"); }
int PPWcxfRec_Add_Date(Obj *rec, Obj *o) { return obj_attach(rec, o, u"Date"); }
int PPWcxfRec_AddObjData_GroupV2(Obj *rec, Obj *o) { return obj_attach(rec, o, u"GroupV2"); }
int PPWcxfRec_Add_UD1(Obj *rec, Obj *o) { return obj_attach(rec, o, u"UserDefine"); }
int PPWcxfRec_Add_Tag_L1(Obj *rec, Obj *o) { return obj_attach(rec, o, u"Tag"); }

int PPWcxfRec_Add_Group(Obj *rec, const u16 *v) { return add_text(rec, u"Group", v); }
int PPWcxfRec_Add_NickName(Obj *rec, const u16 *v) { return add_text(rec, u"NickName", v); }
int PPWcxfRec_Add_Position(Obj *rec, const u16 *v) { return add_text(rec, u"Position", v); }
int PPWcxfRec_Add_Department(Obj *rec, const u16 *v) { return add_text(rec, u"Department", v); }
int PPWcxfRec_Add_Skype(Obj *rec, const u16 *v) { return add_text(rec, u"Skype", v); }
int PPWcxfRec_Add_Other(Obj *rec, const u16 *v) { return add_text(rec, u"Other", v); }
int PPWcxfRec_Add_UnifiedBusinessNumber(Obj *rec, const u16 *v) { return add_text(rec, u"UnifiedBusinessNumber", v); }
int PPWcxfRec_Add_Children(Obj *rec, const u16 *v) { return add_text(rec, u"Children", v); }
int PPWcxfRec_Add_Spouse(Obj *rec, const u16 *v) { return add_text(rec, u"Spouse", v); }
int PPWcxfRec_Add_PPAccountID(Obj *rec, const u16 *v) { return add_text(rec, u"PPAccountID", v); }

int PPWcxfRec_Set_UniqueID(Obj *rec, const u16 *v) { return set_text(rec, u"UniqueID", v); }
int PPWcxfRec_Set_Note(Obj *rec, const u16 *v) { return set_text(rec, u"Note", v); }
int PPWcxfRec_Set_BloodType(Obj *rec, const u16 *v) { return set_text(rec, u"BloodType", v); }
int PPWcxfRec_Set_Sex(Obj *rec, const u16 *v) { return set_text(rec, u"Sex", v); }
int PPWcxfRec_Set_Horoscope(Obj *rec, const u16 *v) { return set_text(rec, u"Horoscope", v); }
int PPWcxfRec_Set_Education(Obj *rec, const u16 *v) { return set_text(rec, u"Education", v); }
int PPWcxfRec_Set_RecogLang(Obj *rec, int iFB, int v) { Obj *k = kid_get(rec, u"RecogLang", 1); if (!k || iFB < 0 || iFB > 5) return 0; k->num[iFB] = v; return 1; }
int PPWcxfRec_Set_Birthday(Obj *rec, int y, int mo, int d, int h, int mi, int s) { return set_date(rec, u"Birthday", y, mo, d, h, mi, s); }
int PPWcxfRec_Set_CreateTime(Obj *rec, int y, int mo, int d, int h, int mi, int s) { return set_date(rec, u"CreateTime", y, mo, d, h, mi, s); }
int PPWcxfRec_Set_ModifiedTime(Obj *rec, int y, int mo, int d, int h, int mi, int s) { return set_date(rec, u"ModifiedTime", y, mo, d, h, mi, s); }
int PPWcxfRec_Set_RecognizedTime(Obj *rec, int y, int mo, int d, int h, int mi, int s) { return set_date(rec, u"RecognizedTime", y, mo, d, h, mi, s); }

static int set_image(Obj *rec, const u16 *key, const void *mem, int size)
{
	Obj *k = kid_get(rec, key, 1);
	if (!k || size < 0 || (size > 0 && !mem)) return 0;
	free(k->data);
	k->data = size > 0 ? malloc(size) : NULL;
	if (size > 0) memcpy(k->data, mem, size);
	k->size = size;
	return 1;
}
int PPWcxfRec_Set_FrontImage(Obj *rec, const void *mem, int size) { return set_image(rec, u"FrontImage", mem, size); }
int PPWcxfRec_Set_BackImage(Obj *rec, const void *mem, int size) { return set_image(rec, u"BackImage", mem, size); }
int PPWcxfRec_Set_PhotoImage(Obj *rec, const void *mem, int size) { return set_image(rec, u"PhotoImage", mem, size); }
