/*
 * A stand-in for the Windows shell over the local file system.
 *
 * QuickFix calls shell32, shlwapi, comctl32, user32 (DestroyIcon) and kernel32 (SearchPath)
 * through DllImport; this machine has no Windows shell, so the build compiles this one library
 * into the program's folder under each of those names, where Mono finds it. Only what the program calls is here,
 * with the documented Windows semantics, and every answer comes from the file system and the
 * arguments:
 *  - item ID lists as on Windows, items {USHORT cb; BYTE abID[cb-2]} ending with a zero cb;
 *    here one item is one path component (UTF-8), and the desktop is the root "/", the empty list;
 *  - IShellFolder and IQueryInfo, COM objects whose vtables are written here;
 *  - SHGetFileInfo and the system image list, whose icons are blank libgdiplus images, the
 *    handle Mono's Icon.FromHandle takes.
 * Strings are UTF-8 (CharSet.Auto and LPTStr under Mono on Linux) unless declared LPWStr (UTF-16).
 * Memory handed to the caller comes from malloc, since Mono's Marshal.FreeCoTaskMem is free.
 */
#include <ctype.h>
#include <dlfcn.h>
#include <errno.h>
#include <iconv.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef int32_t HRESULT;
typedef uint8_t IL;   /* an item ID list, read byte by byte since items are not aligned */
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK          0
#define E_NOTIMPL     ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL        ((HRESULT)0x80004005)
#define E_INVALIDARG  ((HRESULT)0x80070057)
#define MAX_PATH 260

#define SFGAO_FILESYSTEM 0x40000000u
#define SFGAO_FOLDER     0x20000000u
#define SFGAO_BROWSABLE  0x08000000u
#define SFGAO_HIDDEN     0x00080000u

/* The interfaces answered here all read {Data1-0000-0000-C000-000000000046}. */
#define IID_IUnknown     0x00000000u
#define IID_IShellFolder 0x000214E6u
#define IID_IQueryInfo   0x00021500u

static int is_iid(const GUID *g, uint32_t d1)
{
	static const uint8_t tail[8] = { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
	return g && g->d1 == d1 && !g->d2 && !g->d3 && !memcmp(g->d4, tail, 8);
}

/* ---- Item ID lists ---- */

static unsigned cb(const IL *p) { return p[0] | p[1] << 8; }

unsigned ILGetSize(const IL *p)   /* in bytes, the terminator included; 0 for NULL */
{
	unsigned n = 0;
	if (!p) return 0;
	while (cb(p + n)) n += cb(p + n);
	return n + 2;
}

IL *ILClone(const IL *p)
{
	unsigned n = ILGetSize(p);
	IL *r = n ? malloc(n) : NULL;
	return r ? memcpy(r, p, n) : NULL;
}

IL *ILCloneFirst(const IL *p)
{
	IL *r = p ? malloc(cb(p) + 2) : NULL;
	if (!r) return NULL;
	memcpy(r, p, cb(p));
	r[cb(p)] = r[cb(p) + 1] = 0;
	return r;
}

/* A new list, the first followed by the second; with one of them NULL, a copy of the other. */
IL *ILCombine(const IL *a, const IL *b)
{
	unsigned na, nb;
	IL *r;
	if (!a || !b) return ILClone(a ? a : b);
	na = ILGetSize(a) - 2, nb = ILGetSize(b);
	if (!(r = malloc(na + nb))) return NULL;
	memcpy(r, a, na);
	memcpy(r + na, b, nb);
	return r;
}

void ILFree(IL *p) { free(p); }

/* The item after this one (the terminator after the last); NULL at the terminator itself. */
IL *ILGetNext(const IL *p) { return p && cb(p) ? (IL *)p + cb(p) : NULL; }

/* The last item; the list itself when it is empty. */
IL *ILFindLastID(const IL *p)
{
	const IL *last = p;
	if (!p) return NULL;
	for (; cb(p); p += cb(p)) last = p;
	return (IL *)last;
}

int ILRemoveLastID(IL *p)   /* in place; FALSE for an empty list */
{
	if (!p || !cb(p)) return 0;
	p = ILFindLastID(p);
	p[0] = p[1] = 0;
	return 1;
}

int ILIsEqual(const IL *a, const IL *b)
{
	return a && b && ILGetSize(a) == ILGetSize(b) && !memcmp(a, b, ILGetSize(a));
}

/* ---- Lists and paths ---- */

/* The path of a list below the folder path base, written to dst; NULL when it would not fit. */
static char *il_path(const char *base, const IL *p, char *dst, size_t size)
{
	size_t n = strlen(base);
	if (n >= size) return NULL;
	memcpy(dst, base, n + 1);
	for (; cb(p); p += cb(p)) {
		size_t k = cb(p) - 2, sep = dst[n - 1] != '/';
		if (n + sep + k >= size) return NULL;
		if (sep) dst[n++] = '/';
		memcpy(dst + n, p + 2, k);
		dst[n += k] = 0;
	}
	return dst;
}

/* The list of an absolute path: one item per component, empty and "." components skipped. */
static IL *path_il(const char *path)
{
	IL *r = malloc(2 * strlen(path) + 2), *q = r;
	if (!r) return NULL;
	while (*path) {
		size_t k;
		while (*path == '/') path++;
		k = strcspn(path, "/");
		if (k && !(k == 1 && *path == '.')) {
			q[0] = (k + 2) & 0xFF, q[1] = (k + 2) >> 8;
			memcpy(q + 2, path, k);
			q += k + 2;
		}
		path += k;
	}
	q[0] = q[1] = 0;
	return r;
}

/* The item a list handed to a folder names. Lists are relative to the folder, but the program
 * also hands a folder absolute lists (ShellFolder(path, parent) makes the child's list from the
 * full path): a list that names nothing below the folder is taken from the root. */
static char *item_path(const char *folder, const IL *p, char *dst)
{
	struct stat st;
	if (!p || !il_path(folder, p, dst, PATH_MAX)) return NULL;
	if (stat(dst, &st) && strcmp(folder, "/")) return il_path("/", p, dst, PATH_MAX);
	return dst;
}

static const char *base_name(const char *path)   /* "/" for the root */
{
	const char *s = strrchr(path, '/');
	return s && s[1] ? s + 1 : path;
}

/* As Windows names types it has no registered name for: "File Folder", "TXT File", "File". */
static void type_name(const char *path, int dir, char *dst)
{
	const char *ext = strrchr(base_name(path), '.');
	if (dir) strcpy(dst, "File Folder");
	else if (ext && ext[1]) {
		size_t i, n = strlen(ext + 1) < MAX_PATH - 6 ? strlen(ext + 1) : MAX_PATH - 6;
		for (i = 0; i < n; i++) dst[i] = toupper((unsigned char)ext[1 + i]);
		strcpy(dst + n, " File");
	} else strcpy(dst, "File");
}

static uint32_t attributes(const char *path)   /* 0 when the item does not exist */
{
	struct stat st;
	if (stat(path, &st)) return 0;
	return (S_ISDIR(st.st_mode) ? SFGAO_FOLDER | SFGAO_BROWSABLE | SFGAO_FILESYSTEM : SFGAO_FILESYSTEM)
		| (base_name(path)[0] == '.' ? SFGAO_HIDDEN : 0);
}

/* Converts n bytes of text into dst (size bytes, ending with two zero bytes); 0 on failure. */
static int convert(const char *to, const char *from, const void *src, size_t n, void *dst, size_t size)
{
	iconv_t cd = iconv_open(to, from);
	char *in = (char *)src, *out = dst;
	size_t left = size - 2;
	int ok = cd != (iconv_t)-1 && iconv(cd, &in, &n, &out, &left) != (size_t)-1;
	if (cd != (iconv_t)-1) iconv_close(cd);
	out[0] = out[1] = 0;
	return ok;
}

/* ---- Icons: blank images from libgdiplus, the same library System.Drawing uses ---- */

#define PixelFormat32bppARGB 0x26200A
#define GdiplusNotInitialized 18

static void *blank_image(void)
{
	static int (*create)(int, int, int, int, void *, void **);
	static int (*startup)(uintptr_t *, const void *, void *);
	void *lib, *image = NULL;
	if (!create) {
		if (!(lib = dlopen("libgdiplus.so.0", RTLD_NOW))) return NULL;
		startup = (int (*)(uintptr_t *, const void *, void *))dlsym(lib, "GdiplusStartup");
		create = (int (*)(int, int, int, int, void *, void **))dlsym(lib, "GdipCreateBitmapFromScan0");
		if (!create) return NULL;
	}
	if (create(16, 16, 64, PixelFormat32bppARGB, NULL, &image) == GdiplusNotInitialized && startup) {
		/* System.Drawing starts libgdiplus on first use; before that, it is started here. */
		struct { uint32_t version; void *callback; int suppress_thread, suppress_codecs; } in = { 1 };
		struct { void *hook, *unhook; } out;
		uintptr_t token;
		if (!startup(&token, &in, &out)) create(16, 16, 64, PixelFormat32bppARGB, NULL, &image);
	}
	return image;
}

/* user32's DestroyIcon: an icon handle here is a libgdiplus image. */
int DestroyIcon(void *icon)
{
	static int (*dispose)(void *);
	void *lib;
	if (!dispose && (lib = dlopen("libgdiplus.so.0", RTLD_NOW)))
		dispose = (int (*)(void *))dlsym(lib, "GdipDisposeImage");
	return icon && dispose && !dispose(icon);
}

/* The system image list: blank placeholders, index 0 for folders and 1 for files. The handle is
 * read, not compared: each library name is a copy of this file, loaded apart (comctl32 gets the
 * list that shell32 handed out). */
typedef struct { int count; } ImageList;
static const ImageList system_image_list = { 2 };

int ImageList_GetImageCount(const ImageList *himl)
{
	return himl ? himl->count : 0;
}

void *ImageList_GetIcon(const ImageList *himl, int i, unsigned flags)
{
	return i >= 0 && i < ImageList_GetImageCount(himl) ? blank_image() : NULL;
}

/* ---- COM objects: IShellFolder on a folder, IQueryInfo on an item ---- */

typedef struct { void **vtbl; int refs; uint32_t iid; char path[]; } Obj;
static void *folder_vtbl[13], *info_vtbl[5];

static void *new_obj(void **vtbl, uint32_t iid, const char *path)
{
	Obj *o = malloc(sizeof *o + strlen(path) + 1);
	if (!o) return NULL;
	o->vtbl = vtbl, o->refs = 1, o->iid = iid;
	strcpy(o->path, path);
	return o;
}

static HRESULT QueryInterface(Obj *o, const GUID *riid, void **ppv)
{
	if (!is_iid(riid, IID_IUnknown) && !is_iid(riid, o->iid)) return *ppv = NULL, E_NOINTERFACE;
	__atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
	*ppv = o;
	return S_OK;
}

static unsigned AddRef(Obj *o) { return __atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST); }

static unsigned Release(Obj *o)   /* Mono's finalizer thread may release too */
{
	int n = __atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
	if (!n) free(o);
	return n;
}

static HRESULT ParseDisplayName(Obj *o, void *hwnd, void *pbc, const uint16_t *name, uint32_t *eaten, IL **ppidl, uint32_t *attrs)
{
	*ppidl = NULL;
	return E_NOTIMPL;
}

static HRESULT EnumObjects(Obj *o, void *hwnd, int flags, void **ppenum)
{
	*ppenum = NULL;
	return E_NOTIMPL;
}

/* A new IShellFolder for a directory below this folder. */
static HRESULT BindToObject(Obj *o, const IL *pidl, void *pbc, const GUID *riid, void **ppv)
{
	char path[PATH_MAX];
	*ppv = NULL;
	if (!item_path(o->path, pidl, path) || !(attributes(path) & SFGAO_FOLDER)) return E_INVALIDARG;
	if (!is_iid(riid, IID_IUnknown) && !is_iid(riid, IID_IShellFolder)) return E_NOINTERFACE;
	return (*ppv = new_obj(folder_vtbl, IID_IShellFolder, path)) ? S_OK : E_FAIL;
}

static HRESULT BindToStorage(Obj *o, const IL *pidl, void *pbc, const GUID *riid, void **ppv)
{
	*ppv = NULL;
	return E_NOTIMPL;
}

/* By name, item by item, a shorter list first; the result in the HRESULT's code (0 equal). */
static HRESULT CompareIDs(Obj *o, uint32_t lparam, const IL *a, const IL *b)
{
	int c = 0;
	if (!a || !b) return E_INVALIDARG;
	for (; !c && cb(a) && cb(b); a += cb(a), b += cb(b))
		if (!(c = memcmp(a + 2, b + 2, (cb(a) < cb(b) ? cb(a) : cb(b)) - 2))) c = (int)cb(a) - (int)cb(b);
	if (!c) c = (int)cb(a) - (int)cb(b);
	return (uint16_t)(c < 0 ? -1 : c > 0);
}

static HRESULT CreateViewObject(Obj *o, void *hwnd, GUID riid, void **ppv)
{
	*ppv = NULL;
	return E_NOTIMPL;
}

/* Keeps the bits of the mask that hold for every item. */
static HRESULT GetAttributesOf(Obj *o, uint32_t cidl, const IL **apidl, uint32_t *rgf)
{
	char path[PATH_MAX];
	HRESULT hr = S_OK;
	for (uint32_t i = 0; i < cidl; i++) {
		uint32_t a = item_path(o->path, apidl[i], path) ? attributes(path) : 0;
		if (!a) hr = E_INVALIDARG;
		*rgf &= a;
	}
	return hr;
}

/* Only IQueryInfo, for one item: this machine has no context menus or other UI objects. */
static HRESULT GetUIObjectOf(Obj *o, void *hwnd, uint32_t cidl, const IL **apidl, const GUID *riid, void *reserved, void **ppv)
{
	char path[PATH_MAX];
	*ppv = NULL;
	if (!is_iid(riid, IID_IQueryInfo)) return E_NOINTERFACE;
	if (cidl != 1 || !item_path(o->path, apidl[0], path) || !attributes(path)) return E_INVALIDARG;
	return (*ppv = new_obj(info_vtbl, IID_IQueryInfo, path)) ? S_OK : E_FAIL;
}

/* STRRET as on Windows x64: the union after a 4-byte type, aligned to 8. */
#define STRRET_CSTR 2
typedef struct { uint32_t uType; union { uint16_t *pOleStr; uint32_t uOffset; char cStr[MAX_PATH]; }; } STRRET;

static HRESULT GetDisplayNameOf(Obj *o, const IL *pidl, int flags, STRRET *name)
{
	char path[PATH_MAX];
	if (!item_path(o->path, pidl, path)) return E_INVALIDARG;
	name->uType = STRRET_CSTR;
	snprintf(name->cStr, MAX_PATH, "%s", base_name(path));
	return S_OK;
}

static HRESULT SetNameOf(Obj *o, void *hwnd, const IL *pidl, const uint16_t *name, int flags, IL **ppidl)
{
	*ppidl = NULL;
	return E_NOTIMPL;
}

/* StrFormatByteSize's form: "512 bytes", "1.50 KB", "12.3 MB", "123 GB". */
static void byte_size(long long n, char *dst)
{
	static const char *unit[] = { "bytes", "KB", "MB", "GB", "TB" };
	double v = n;
	int u = 0;
	for (; v >= 1024 && u < 4; u++) v /= 1024;
	if (!u) sprintf(dst, "%lld bytes", n);
	else sprintf(dst, "%.*f %s", v < 10 ? 2 : v < 100 ? 1 : 0, v, unit[u]);
}

/* "Type: ...\nSize: ...\nDate modified: ..." (no size for folders), in malloc'd UTF-16. */
static HRESULT GetInfoTip(Obj *o, uint32_t flags, uint16_t **tip)
{
	char type[MAX_PATH], size[32] = "", date[32], text[400];
	struct stat st;
	struct tm tm;
	size_t n;
	*tip = NULL;
	if (stat(o->path, &st)) return E_FAIL;
	type_name(o->path, S_ISDIR(st.st_mode), type);
	if (!S_ISDIR(st.st_mode)) byte_size(st.st_size, size);
	strftime(date, sizeof date, "%Y-%m-%d %H:%M", localtime_r(&st.st_mtime, &tm));
	n = snprintf(text, sizeof text, "Type: %s\n%s%s%sDate modified: %s", type,
		*size ? "Size: " : "", size, *size ? "\n" : "", date);
	if (!(*tip = malloc(2 * n + 2)) || !convert("UTF-16LE", "UTF-8", text, n, *tip, 2 * n + 2)) {
		free(*tip), *tip = NULL;
		return E_FAIL;
	}
	return S_OK;
}

static HRESULT GetInfoFlags(Obj *o, uint32_t *flags)
{
	*flags = 0;
	return E_NOTIMPL;
}

static void *folder_vtbl[13] = { QueryInterface, AddRef, Release, ParseDisplayName, EnumObjects, BindToObject,
	BindToStorage, CompareIDs, CreateViewObject, GetAttributesOf, GetUIObjectOf, GetDisplayNameOf, SetNameOf };
static void *info_vtbl[5] = { QueryInterface, AddRef, Release, GetInfoTip, GetInfoFlags };

/* ---- shell32 ---- */

HRESULT SHGetDesktopFolder(void **ppshf)
{
	return (*ppshf = new_obj(folder_vtbl, IID_IShellFolder, "/")) ? S_OK : E_FAIL;
}

/* Only the desktop: this machine has no Control Panel, Recycle Bin, printers or My Computer. */
HRESULT SHGetSpecialFolderLocation(void *hwnd, int csidl, IL **ppidl)
{
	*ppidl = csidl == 0 /* CSIDL_DESKTOP */ ? calloc(1, 2) : NULL;
	return *ppidl ? S_OK : E_INVALIDARG;
}

/* The list of an existing absolute path; *rgfInOut, when given, keeps the attributes that hold. */
HRESULT SHILCreateFromPath(const char *path, IL **ppidl, uint32_t *rgfInOut)
{
	uint32_t a = path && path[0] == '/' ? attributes(path) : 0;
	*ppidl = a ? path_il(path) : NULL;
	if (rgfInOut) *rgfInOut &= a;
	return *ppidl ? S_OK : E_FAIL;
}

/* The "/" joined path into a MAX_PATH buffer; FALSE and an empty string when it would not fit. */
int SHGetPathFromIDList(const IL *pidl, char *path)
{
	if (pidl && il_path("/", pidl, path, MAX_PATH)) return 1;
	*path = 0;
	return 0;
}

#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define SHGFI_ICON              0x000100
#define SHGFI_DISPLAYNAME       0x000200
#define SHGFI_TYPENAME          0x000400
#define SHGFI_SYSICONINDEX      0x004000
#define SHGFI_PIDL              0x000008
#define SHGFI_USEFILEATTRIBUTES 0x000010

/* As ShellFolder.SHFILEINFO marshals under Mono: its strings are 260 UTF-8 bytes each. */
typedef struct { void *hIcon; int iIcon; uint32_t dwAttributes; char szDisplayName[MAX_PATH], szTypeName[MAX_PATH]; } SHFILEINFO;

/* For a path, or a list with SHGFI_PIDL; with SHGFI_USEFILEATTRIBUTES from the given attributes
 * and the name alone. iIcon is always the item's index in the system image list (SELECTED gives
 * the same one), and SYSICONINDEX returns that list. */
intptr_t SHGetFileInfo(const char *item, uint32_t attrs, SHFILEINFO *sfi, unsigned size, unsigned flags)
{
	char path[PATH_MAX];
	struct stat st;
	int dir;
	memset(sfi, 0, sizeof *sfi);
	if (flags & SHGFI_PIDL) {
		if (!item || !il_path("/", (const IL *)item, path, sizeof path)) return 0;
	} else snprintf(path, sizeof path, "%s", item ? item : "");
	if (flags & SHGFI_USEFILEATTRIBUTES) dir = (attrs & FILE_ATTRIBUTE_DIRECTORY) != 0;
	else if (stat(path, &st)) return 0;
	else dir = S_ISDIR(st.st_mode);
	sfi->iIcon = dir ? 0 : 1;
	if (flags & SHGFI_DISPLAYNAME) snprintf(sfi->szDisplayName, MAX_PATH, "%s", base_name(path));
	if (flags & SHGFI_TYPENAME) type_name(path, dir, sfi->szTypeName);
	if (flags & SHGFI_ICON) sfi->hIcon = blank_image();
	return flags & SHGFI_SYSICONINDEX ? (intptr_t)&system_image_list : 1;
}

/* No dialog here: TRUE when the object (a file path, UTF-16) exists. */
int SHObjectProperties(void *hwnd, unsigned type, const uint16_t *object, const uint16_t *page)
{
	char path[PATH_MAX];
	size_t n = 0;
	if (type != 2 /* SHOP_FILEPATH */ || !object) return 0;
	while (object[n]) n++;
	return convert("UTF-8", "UTF-16LE", object, 2 * n, path, sizeof path) && attributes(path);
}

/* ---- shlwapi: the name GetDisplayNameOf gave, which is always in cStr here ---- */

HRESULT StrRetToBuf(STRRET *sr, const IL *pidl, char *buf, unsigned cch)
{
	if (sr->uType != STRRET_CSTR) return E_FAIL;
	snprintf(buf, cch, "%s", sr->cStr);
	return S_OK;
}

/* ---- kernel32 ---- */

/* Whether file (absolute, or below the len bytes of dir; the current folder when dir is empty
 * or relative) exists; its full path goes to full. */
static int found_in(const char *dir, size_t len, const char *file, char *full)
{
	char cwd[PATH_MAX] = "";
	struct stat st;
	if (file[0] == '/') snprintf(full, PATH_MAX, "%s", file);
	else if (len && dir[0] == '/') snprintf(full, PATH_MAX, "%.*s/%s", (int)len, dir, file);
	else snprintf(full, PATH_MAX, "%s/%.*s%s%s", getcwd(cwd, sizeof cwd) ? cwd : "", (int)len, dir, len ? "/" : "", file);
	return !stat(full, &st);
}

/* Searches lpPath (folders separated by ';') when given, else the current folder and then each
 * PATH folder; the extension is added when the name has none. Found: the full path's length,
 * written when the buffer holds it, else the size needed. Not found: 0. */
uint32_t SearchPath(const char *lpPath, const char *name, const char *ext, uint32_t size, char *buf, char **part)
{
	char file[PATH_MAX], full[PATH_MAX];
	const char *d = lpPath ? lpPath : getenv("PATH"), *e;
	char sep = lpPath ? ';' : ':';
	int hit;
	size_t n;
	if (part) *part = NULL;
	snprintf(file, sizeof file, "%s%s", name, ext && !strchr(base_name(name), '.') ? ext : "");
	for (hit = !lpPath && found_in("", 0, file, full); !hit && d; d = e ? e + 1 : NULL) {
		e = strchr(d, sep);
		hit = found_in(d, e ? (size_t)(e - d) : strlen(d), file, full);
	}
	if (!hit) return errno = ENOENT, 0;
	if ((n = strlen(full)) >= size) return n + 1;
	memcpy(buf, full, n + 1);
	if (part) *part = buf + (base_name(full) - full);
	return n;
}
