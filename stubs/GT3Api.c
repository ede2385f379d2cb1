/*
 * Stand-in for the printer's native library GT3Api.dll and for gdi32's DeleteObject, neither of
 * which can be had off Windows. It drives no printer: a job becomes a file in its own plain layout
 * (JOBHEAD, then the platen's 150 dpi preview as B,G,R,A pixels), written to Option.szFileName for
 * the file-output printer, or as the next numbered .arp file in the folder of an installed printer,
 * which is a folder of the printer's name in the folder named by the environment variable
 * GT3_PRINTERS. Only the entries that GT3CMD's jobs call are here.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <time.h>
#include <unistd.h>
#include <sys/stat.h>

#define GT3_NOPRINTER   -1      /* the printer is not installed */
#define GT3_NOJOB       -2      /* the file is missing or not a job file */
#define GT3_WRITE       -3      /* the job file can't be written */

#define PATHLEN 4096
#define PREVIEW_DPI 150
#define PixelFormat32bppARGB 0x26200A

/* libgdiplus, which holds the bitmaps that Mono's System.Drawing uses */
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, uint8_t *scan0, void **bitmap);
int GdipCloneBitmapAreaI(int x, int y, int width, int height, int format, void *original, void **bitmap);
int GdipDisposeImage(void *image);

#pragma pack(push, 1)
typedef struct {
    uint8_t byPlatenSize;
    uint8_t byResolution;
    uint8_t byInk;
    uint8_t byTransLayer;
    char szJobName[64];
    char szJobComment[31];
    char szFileName[260];
    char szTransFile[260];
} GTOPTION;

typedef struct {
    uint8_t byMachineMode;
    char szDateTime[20];
    char szJobComment[31];
    char szJobName[64];
    char szPlatenSize[8];
    uint8_t byResolution, byInk, byInkVolume, byHighlight, byMask, byTime;
    int32_t iWhiteness;
    int32_t bBlackInk, bCMYGray, bMultiple, bTransColor;
    int32_t colorTrans;
    uint8_t byTolerance, byChoke;
    int32_t bPause;
    uint8_t bySaturation, byBrightness, byContrast;
    int32_t bUniPrint;
    int32_t iInkColor, iInkWhite, iCopies;
} GTDATA;

typedef struct {
    char magic[4];
    char szDateTime[20];
    char szJobName[64];
    char szJobComment[31];
    char szPlatenSize[8];
    uint8_t byResolution;
    uint8_t byInk;
    int32_t width;
    int32_t height;
} JOBHEAD;
#pragma pack(pop)

typedef struct { int32_t cx, cy; } SIZE;

typedef struct {
    GTOPTION option;
    char path[PATHLEN];     /* the job file, or the printer's folder */
    int folder;
    JOBHEAD head;
    uint8_t *pixels;
} PRINTER;

static const char MAGIC[4] = { 'G', 'T', '3', 'J' };

/* The strings that Mono passes for CharSet.Unicode are UTF-16. */
static void utf8(const uint16_t *s, char *out, size_t size)
{
    size_t n = 0;
    for (; *s && n + 4 < size; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | (c >> 6 & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xF0 | c >> 18); out[n++] = (char)(0x80 | (c >> 12 & 0x3F)); out[n++] = (char)(0x80 | (c >> 6 & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

/* Where a printer's jobs go: the file-output printer (its name ends in FileOutput) and the alpha
 * layer of a two-layer job write to Option.szFileName, any other printer to its folder. */
static int printer_path(const uint16_t *szPrinter, const GTOPTION *option, char *path, int *folder)
{
    char name[PATHLEN];
    const char *root = getenv("GT3_PRINTERS");
    struct stat st;
    size_t n;

    utf8(szPrinter, name, sizeof name);
    n = strlen(name);
    if (option && (option->byTransLayer == 1 || (n >= 10 && strcmp(name + n - 10, "FileOutput") == 0))) {
        snprintf(path, PATHLEN, "%s", option->szFileName);
        *folder = 0;
        return 0;
    }
    if (!root || snprintf(path, PATHLEN, "%s/%s", root, name) >= PATHLEN || stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
        return GT3_NOPRINTER;
    *folder = 1;
    return 0;
}

static uint8_t *read_job(const char *file, JOBHEAD *head)
{
    FILE *fp = fopen(file, "rb");
    uint8_t *pixels = NULL;
    size_t n;

    if (!fp) return NULL;
    if (fread(head, sizeof *head, 1, fp) == 1 && memcmp(head->magic, MAGIC, 4) == 0 &&
        head->width >= 0 && head->height >= 0) {
        n = (size_t)head->width * head->height * 4;
        pixels = malloc(n + 1);
        if (pixels && fread(pixels, 1, n, fp) != n) {
            free(pixels);
            pixels = NULL;
        }
    }
    fclose(fp);
    return pixels;
}

/* Writes to the file at path, or as the next numbered job in the folder at path. */
static int write_job(const char *path, int folder, const JOBHEAD *head, const uint8_t *pixels)
{
    char file[PATHLEN + 16];
    size_t n = (size_t)head->width * head->height * 4;
    int i = 1;
    FILE *fp;

    if (!folder)
        snprintf(file, sizeof file, "%s", path);
    else
        do snprintf(file, sizeof file, "%s/%d.arp", path, i++); while (access(file, F_OK) == 0);
    fp = fopen(file, "wb");
    if (!fp) return GT3_WRITE;
    if (fwrite(head, sizeof *head, 1, fp) != 1 || fwrite(pixels, 1, n, fp) != n) {
        fclose(fp);
        return GT3_WRITE;
    }
    return fclose(fp) == 0 ? 0 : GT3_WRITE;
}

int GT3OpenPrinter(PRINTER **hHandle, const uint16_t *szPrinter, GTOPTION Option)
{
    static const int platen[4][2] = { { 14, 16 }, { 10, 12 }, { 7, 8 }, { 16, 18 } };
    PRINTER *p = calloc(1, sizeof *p);
    time_t now = time(NULL);
    int ret = printer_path(szPrinter, &Option, p->path, &p->folder);

    if (ret < 0) {
        free(p);
        return ret;
    }
    p->option = Option;
    memcpy(p->head.magic, MAGIC, 4);
    strftime(p->head.szDateTime, sizeof p->head.szDateTime, "%Y/%m/%d %H:%M:%S", localtime(&now));
    memcpy(p->head.szJobName, Option.szJobName, sizeof p->head.szJobName);
    memcpy(p->head.szJobComment, Option.szJobComment, sizeof p->head.szJobComment);
    p->head.byResolution = Option.byResolution;
    p->head.byInk = Option.byInk;
    if (Option.byPlatenSize < 4) {
        p->head.width = platen[Option.byPlatenSize][0] * PREVIEW_DPI;
        p->head.height = platen[Option.byPlatenSize][1] * PREVIEW_DPI;
        snprintf(p->head.szPlatenSize, sizeof p->head.szPlatenSize, "%dx%d",
                 platen[Option.byPlatenSize][0], platen[Option.byPlatenSize][1]);
    }
    /* Rows that no strip reaches stay transparent. */
    p->pixels = calloc((size_t)p->head.width * p->head.height * 4 + 1, 1);
    *hHandle = p;
    return 0;
}

/* A strip of sz.cx x sz.cy pixels, R,G,B, from platen row iY; the preview keeps every step-th. */
int GT3ProcessImage(PRINTER *p, SIZE sz, const uint8_t *pBits, int iY)
{
    int step = (p->option.byResolution == 0 ? 600 : 1200) / PREVIEW_DPI;
    int r, x, y;

    for (r = 0; r < sz.cy; r++) {
        y = iY + r;
        if (y % step != 0 || y / step >= p->head.height)
            continue;
        for (x = 0; x < p->head.width && x * step < sz.cx; x++) {
            const uint8_t *src = pBits + ((size_t)r * sz.cx + (size_t)x * step) * 3;
            uint8_t *dst = p->pixels + ((size_t)(y / step) * p->head.width + x) * 4;
            dst[0] = src[2];
            dst[1] = src[1];
            dst[2] = src[0];
            dst[3] = 255;
        }
    }
    return 0;
}

int GT3ClosePrinter(PRINTER *p)
{
    JOBHEAD alpha;
    uint8_t *layer;
    int ret = 0;
    size_t i;

    /* The colour layer takes its alpha from the grey of the alpha layer's job. */
    if (p->option.byTransLayer == 2) {
        layer = read_job(p->option.szTransFile, &alpha);
        if (!layer || alpha.width != p->head.width || alpha.height != p->head.height)
            ret = GT3_NOJOB;
        for (i = 0; ret == 0 && i < (size_t)alpha.width * alpha.height; i++)
            p->pixels[i * 4 + 3] = layer[i * 4 + 2];
        free(layer);
    }
    if (ret == 0)
        ret = write_job(p->path, p->folder, &p->head, p->pixels);
    free(p->pixels);
    free(p);
    return ret;
}

int GT3PrintData(const uint16_t *szPrinter, const uint16_t *szArpFile)
{
    char file[PATHLEN], path[PATHLEN];
    JOBHEAD head;
    uint8_t *pixels;
    int folder, ret;

    utf8(szArpFile, file, sizeof file);
    pixels = read_job(file, &head);
    if (!pixels) return GT3_NOJOB;
    ret = printer_path(szPrinter, NULL, path, &folder);
    if (ret == 0)
        ret = write_job(path, folder, &head, pixels);
    free(pixels);
    return ret;
}

int GT3ExtractData(const uint16_t *szArpFile, GTDATA *data, void **hBitmap)
{
    char file[PATHLEN];
    JOBHEAD head;
    uint8_t *pixels;
    void *bitmap = NULL;

    utf8(szArpFile, file, sizeof file);
    pixels = read_job(file, &head);
    if (!pixels) return GT3_NOJOB;
    memset(data, 0, sizeof *data);
    memcpy(data->szDateTime, head.szDateTime, sizeof data->szDateTime);
    memcpy(data->szJobName, head.szJobName, sizeof data->szJobName);
    memcpy(data->szJobComment, head.szJobComment, sizeof data->szJobComment);
    memcpy(data->szPlatenSize, head.szPlatenSize, sizeof data->szPlatenSize);
    data->byResolution = head.byResolution;
    data->byInk = head.byInk;
    /* The bitmap made over the pixels is cloned, so the copy handed back owns its own. */
    if (GdipCreateBitmapFromScan0(head.width, head.height, head.width * 4, PixelFormat32bppARGB, pixels, &bitmap) == 0) {
        GdipCloneBitmapAreaI(0, 0, head.width, head.height, PixelFormat32bppARGB, bitmap, hBitmap);
        GdipDisposeImage(bitmap);
    }
    free(pixels);
    return 0;
}

int DeleteObject(void *hObject)
{
    return GdipDisposeImage(hObject) == 0;
}
