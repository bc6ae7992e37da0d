/*
 * Stand-in for PDFLib.dll, the PDF rendering engine behind PDFViewerEngineRuntime (not in the repo).
 * It implements the functions that PDFViewerEngineRuntime imports: it keeps the document bytes it is
 * given, takes the page count and page sizes from the PDF's own page objects (/Type /Page, /MediaBox),
 * refuses a file that is not a PDF and an encrypted one opened without a password, and "renders" every
 * page blank (white). Handles are small numbers; where PDFViewerEngineRuntime reads a handle through a
 * 32-bit address, the address points into a block mapped below 4 GiB.
 * Build: gcc -shared -fPIC -o libPDFLib.so pdflib.c
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>

enum { FS_E_SUCCESS = 0, FS_E_PARAMETER = 2, FS_E_FILE_ACCESS = 5, FS_E_FORMAT = 6, FS_E_PASSWORD = 8 };
#define MAX_HANDLES 256

typedef struct { char *name; unsigned char *data; long len; } File;
typedef struct { int used; int file; int pages; float *width; float *height; } Doc;
typedef struct { int used; int doc; int index; } Page;
typedef struct { int used; int width; int height; uint32_t *pixels; } Bitmap;

static File files[MAX_HANDLES];     /* fileRead handles; [0] unused */
static File arrays[MAX_HANDLES];    /* byte arrays registered by name */
static Doc docs[MAX_HANDLES];
static Page pages[MAX_HANDLES];
static Bitmap bitmaps[MAX_HANDLES];
static int32_t *slots;              /* below 4 GiB: PDFViewerEngineRuntime reads handles through 32-bit addresses */
static int next_slot;

static int32_t slot_for(int handle)
{
	if (slots == NULL) {
		void *p = mmap((void *)0x40000000, 1 << 16, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
#ifdef MAP_32BIT
		if (p == MAP_FAILED || (uintptr_t)p >= 0x80000000u)
			p = mmap(NULL, 1 << 16, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
#endif
		slots = (int32_t *)p;
	}
	int i = next_slot++ % ((1 << 16) / 4);
	slots[i] = handle;
	return (int32_t)(uintptr_t)&slots[i];
}

static char *dupstr(const char *s) { char *d = malloc(strlen(s) + 1); strcpy(d, s); return d; }

static const unsigned char *find(const unsigned char *from, const unsigned char *end, const char *what)
{
	size_t n = strlen(what);
	for (const unsigned char *p = from; p + n <= end; p++)
		if (memcmp(p, what, n) == 0) return p;
	return NULL;
}

static int read_box(const unsigned char *p, const unsigned char *end, float *w, float *h)
{
	float x0, y0, x1, y1;
	char buf[128];
	size_t n = end - p < 127 ? (size_t)(end - p) : 127;
	memcpy(buf, p, n);
	buf[n] = 0;
	if (sscanf(buf, "/MediaBox [ %f %f %f %f", &x0, &y0, &x1, &y1) != 4 &&
		sscanf(buf, "/MediaBox[%f %f %f %f", &x0, &y0, &x1, &y1) != 4) return 0;
	*w = x1 - x0;
	*h = y1 - y0;
	return 1;
}

/* Page objects in file order, each with its /MediaBox or the first one in the file (the page tree's). */
static int parse_pages(Doc *d, const unsigned char *data, long len)
{
	const unsigned char *end = data + len, *p = data;
	float dw = 612, dh = 792;
	const unsigned char *first = find(data, end, "/MediaBox");
	if (first) read_box(first, end, &dw, &dh);
	d->pages = 0;
	d->width = malloc(sizeof(float) * MAX_HANDLES);
	d->height = malloc(sizeof(float) * MAX_HANDLES);
	while ((p = find(p, end, "/Type")) != NULL && d->pages < MAX_HANDLES) {
		const unsigned char *q = p + 5;
		while (q < end && (*q == ' ' || *q == '\r' || *q == '\n')) q++;
		p = q;
		if (end - q < 6 || memcmp(q, "/Page", 5) != 0 || q[5] == 's') continue;
		const unsigned char *objend = find(q, end, "endobj");
		const unsigned char *objstart = q;
		while (objstart > data && memcmp(objstart, "obj", 3) != 0) objstart--;
		const unsigned char *box = find(objstart, objend ? objend : end, "/MediaBox");
		float w = dw, h = dh;
		if (box) read_box(box, end, &w, &h);
		d->width[d->pages] = w;
		d->height[d->pages] = h;
		d->pages++;
	}
	return d->pages;
}

void FSInitLibrary(void) {}
void FSDestroyLibrary(void) {}
int FSMemInitFixedMemory(int size) { return FS_E_SUCCESS; }
void FSMemDestroyMemory(void) {}
void FSFontLoadGBCMap(void) {}
void FSFontLoadGBExtCMap(void) {}
void FSFontLoadCNSCMap(void) {}
void FSFontLoadKoreaCMap(void) {}
void FSFontLoadJapanCMap(void) {}
void FSFontLoadJapanExtCMap(void) {}
void FSLoadJbig2Decoder(void) {}
void FSLoadJpeg2000Decoder(void) {}
int FSSetFileFontmap(const char *path) { return FS_E_SUCCESS; }
int FSPauseHandlerAlloc(int32_t *pause) { *pause = 1; return FS_E_SUCCESS; }
void FSPauseHandlerRelease(int pause) {}
void FSPauseHandlerPause(int pause, int is_pause) {}

int FPDFSetByteArray(const unsigned char *data, int len, const char *filename)
{
	for (int i = 1; i < MAX_HANDLES; i++) {
		if (arrays[i].name == NULL || strcmp(arrays[i].name, filename) == 0) {
			free(arrays[i].data);
			free(arrays[i].name);
			arrays[i].name = dupstr(filename);
			arrays[i].data = malloc(len > 0 ? len : 1);
			memcpy(arrays[i].data, data, len);
			arrays[i].len = len;
			return FS_E_SUCCESS;
		}
	}
	return FS_E_PARAMETER;
}

int FSFileReadAlloc(const char *path, int32_t *fileRead)
{
	for (int h = 1; h < MAX_HANDLES; h++) {
		if (files[h].data != NULL) continue;
		for (int i = 1; i < MAX_HANDLES; i++) {
			if (arrays[i].name != NULL && strcmp(arrays[i].name, path) == 0) {
				files[h].data = malloc(arrays[i].len > 0 ? arrays[i].len : 1);
				memcpy(files[h].data, arrays[i].data, arrays[i].len);
				files[h].len = arrays[i].len;
				*fileRead = h;
				return FS_E_SUCCESS;
			}
		}
		FILE *f = fopen(path, "rb");
		if (f == NULL) return FS_E_FILE_ACCESS;
		fseek(f, 0, SEEK_END);
		files[h].len = ftell(f);
		fseek(f, 0, SEEK_SET);
		files[h].data = malloc(files[h].len > 0 ? files[h].len : 1);
		files[h].len = (long)fread(files[h].data, 1, files[h].len, f);
		fclose(f);
		*fileRead = h;
		return FS_E_SUCCESS;
	}
	return FS_E_FILE_ACCESS;
}

void FSFileReadRelease(int fileRead)
{
	if (fileRead > 0 && fileRead < MAX_HANDLES) {
		free(files[fileRead].data);
		files[fileRead].data = NULL;
	}
}

int FPDFDocLoad(int fileRead, const char *password, int32_t *document)
{
	if (fileRead <= 0 || fileRead >= MAX_HANDLES || files[fileRead].data == NULL) return FS_E_PARAMETER;
	File *f = &files[fileRead];
	if (f->len < 5 || memcmp(f->data, "%PDF-", 5) != 0) return FS_E_FORMAT;
	if (password == NULL && find(f->data, f->data + f->len, "/Encrypt")) return FS_E_PASSWORD;
	for (int h = 1; h < MAX_HANDLES; h++) {
		if (docs[h].used) continue;
		if (parse_pages(&docs[h], f->data, f->len) == 0) return FS_E_FORMAT;
		docs[h].used = 1;
		docs[h].file = fileRead;
		*document = slot_for(h);
		return FS_E_SUCCESS;
	}
	return FS_E_PARAMETER;
}

int FPDFDocClose(int document)
{
	if (document <= 0 || document >= MAX_HANDLES || !docs[document].used) return FS_E_PARAMETER;
	free(docs[document].width);
	free(docs[document].height);
	docs[document].used = 0;
	return FS_E_SUCCESS;
}

int FPDFDocGetPageCount(int document, int32_t *count)
{
	if (document <= 0 || document >= MAX_HANDLES || !docs[document].used) return FS_E_PARAMETER;
	*count = docs[document].pages;
	return FS_E_SUCCESS;
}

int FPDFPageLoad(int document, int index, int32_t *page)
{
	if (document <= 0 || document >= MAX_HANDLES || !docs[document].used) return FS_E_PARAMETER;
	if (index < 0 || index >= docs[document].pages) return FS_E_PARAMETER;
	for (int h = 1; h < MAX_HANDLES; h++) {
		if (pages[h].used) continue;
		pages[h].used = 1;
		pages[h].doc = document;
		pages[h].index = index;
		*page = slot_for(h);
		return FS_E_SUCCESS;
	}
	return FS_E_PARAMETER;
}

static Page *page_of(int page) { return page > 0 && page < MAX_HANDLES && pages[page].used ? &pages[page] : NULL; }

int FPDFPageClose(int page)
{
	Page *p = page_of(page);
	if (p == NULL) return FS_E_PARAMETER;
	p->used = 0;
	return FS_E_SUCCESS;
}

int FPDFPageStartParse(int page, int is_text_only, int pause) { return page_of(page) ? FS_E_SUCCESS : FS_E_PARAMETER; }
int FPDFPageContinueParse(int page, int pause) { return page_of(page) ? FS_E_SUCCESS : FS_E_PARAMETER; }

int FPDFPageGetSize(int page, float *width, float *height)
{
	Page *p = page_of(page);
	if (p == NULL) return FS_E_PARAMETER;
	*width = docs[p->doc].width[p->index];
	*height = docs[p->doc].height[p->index];
	return FS_E_SUCCESS;
}

int FSBitmapCreate(int width, int height, int format, void *buffer, int stride, int32_t *dib)
{
	if (width <= 0 || height <= 0) return FS_E_PARAMETER;
	for (int h = 1; h < MAX_HANDLES; h++) {
		if (bitmaps[h].used) continue;
		bitmaps[h].used = 1;
		bitmaps[h].width = width;
		bitmaps[h].height = height;
		bitmaps[h].pixels = calloc((size_t)width * height, 4);
		*dib = slot_for(h);
		return FS_E_SUCCESS;
	}
	return FS_E_PARAMETER;
}

static Bitmap *bitmap_of(int dib) { return dib > 0 && dib < MAX_HANDLES && bitmaps[dib].used ? &bitmaps[dib] : NULL; }

int FSBitmapDestroy(int dib)
{
	Bitmap *b = bitmap_of(dib);
	if (b == NULL) return FS_E_PARAMETER;
	free(b->pixels);
	b->used = 0;
	return FS_E_SUCCESS;
}

int FSBitmapGetBuffer(int dib, void **buffer, int32_t *size)
{
	Bitmap *b = bitmap_of(dib);
	if (b == NULL) return FS_E_PARAMETER;
	*buffer = b->pixels;
	*size = b->width * b->height * 4;
	return FS_E_SUCCESS;
}

int FSBitmapFillColor(int dib, int argb)
{
	Bitmap *b = bitmap_of(dib);
	if (b == NULL) return FS_E_PARAMETER;
	for (long i = 0; i < (long)b->width * b->height; i++) b->pixels[i] = (uint32_t)argb;
	return FS_E_SUCCESS;
}

/* A blank page: the clip area of the bitmap is painted white. */
int FPDFRenderPageStart(int dib, int page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags, void *clip, int pause)
{
	Bitmap *b = bitmap_of(dib);
	if (b == NULL || page_of(page) == NULL) return FS_E_PARAMETER;
	for (long i = 0; i < (long)b->width * b->height; i++) b->pixels[i] = 0xFFFFFFFFu;
	return FS_E_SUCCESS;
}

int FPDFRenderPageContinue(int page, int pause) { return page_of(page) ? FS_E_SUCCESS : FS_E_PARAMETER; }
int FPDFRenderPageCancel(int page) { return page_of(page) ? FS_E_SUCCESS : FS_E_PARAMETER; }
