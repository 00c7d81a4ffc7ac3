/*
 * Stand-in for the phone's system library coredll.dll (its screen, windows and power manager are
 * a device and a renderer that this machine does not have). It exports the functions that the
 * code imports from coredll.dll (and, as libCoreDll.so, from CoreDll.dll).
 *
 * Under Mono an HDC is libgdiplus's GpGraphics pointer, whose first fields are
 * `int backend; cairo_t *ct;`, so the drawing calls draw with cairo on the context behind the HDC.
 * SetViewportOrgEx moves the HDC's surface by its device offset; a surface is put back to offset
 * 0 before it is blitted from. GetDC hands out a DC on a blank bitmap and ReleaseDC frees it. The
 * other window calls and the idle timer do nothing and report success.
 */
#include <cairo.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int backend; cairo_t *ct; } GraphicsHead;
typedef struct { int x, y; } POINT;
typedef struct { int x, y; uint16_t red, green, blue, alpha; } TRIVERTEX;
typedef struct { uint32_t upper_left, lower_right; } GRADIENT_RECT;
typedef struct { uint8_t op, flags, constant_alpha, format; } BLENDFUNCTION;
typedef struct { int is_pen, style, width; uint32_t color; } GdiObject;

#define SRCPAINT 0x00EE0086u
#define SRCAND 0x008800C6u

/* libgdiplus, which Mono has already loaded and started */
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
extern int GdipGetImageGraphicsContext(void *image, void **graphics);
extern int GdipDeleteGraphics(void *graphics);
extern int GdipDisposeImage(void *image);

static cairo_t *context(void *hdc) { return hdc ? ((GraphicsHead *)hdc)->ct : NULL; }

static cairo_surface_t *source(void *hdc)
{
    cairo_surface_t *surface = cairo_get_target(context(hdc));
    cairo_surface_set_device_offset(surface, 0, 0);
    cairo_surface_flush(surface);
    return surface;
}

static void set_colorref(cairo_t *cr, uint32_t c)
{
    cairo_set_source_rgb(cr, (c & 0xFF) / 255.0, ((c >> 8) & 0xFF) / 255.0, ((c >> 16) & 0xFF) / 255.0);
}

/* SRCPAINT and SRCAND combine the pixel bits; both sides are bitmaps wherever the code uses them. */
static int bitwise(cairo_surface_t *dst, int x, int y, int w, int h, cairo_surface_t *src, int xs, int ys, uint32_t rop)
{
    if (cairo_surface_get_type(dst) != CAIRO_SURFACE_TYPE_IMAGE || cairo_surface_get_type(src) != CAIRO_SURFACE_TYPE_IMAGE)
        return 0;
    double ox, oy;
    cairo_surface_get_device_offset(dst, &ox, &oy);
    cairo_surface_flush(dst);
    int dw = cairo_image_surface_get_width(dst), dh = cairo_image_surface_get_height(dst);
    int sw = cairo_image_surface_get_width(src), sh = cairo_image_surface_get_height(src);
    for (int j = 0; j < h; j++)
        for (int i = 0; i < w; i++) {
            int dx = x + i + (int)ox, dy = y + j + (int)oy, sx = xs + i, sy = ys + j;
            if (dx < 0 || dy < 0 || dx >= dw || dy >= dh || sx < 0 || sy < 0 || sx >= sw || sy >= sh)
                continue;
            uint32_t *d = (uint32_t *)(cairo_image_surface_get_data(dst) + dy * cairo_image_surface_get_stride(dst)) + dx;
            uint32_t s = ((uint32_t *)(cairo_image_surface_get_data(src) + sy * cairo_image_surface_get_stride(src)))[sx];
            *d = rop == SRCPAINT ? (*d | s) : (*d & s);
        }
    cairo_surface_mark_dirty(dst);
    return 1;
}

int BitBlt(void *hdst, int x, int y, int w, int h, void *hsrc, int xs, int ys, uint32_t rop)
{
    cairo_t *cr = context(hdst);
    if (!cr || !hsrc)
        return 0;
    cairo_surface_t *src = source(hsrc);
    if ((rop == SRCPAINT || rop == SRCAND) && bitwise(cairo_get_target(cr), x, y, w, h, src, xs, ys, rop))
        return 1;
    cairo_save(cr);
    cairo_identity_matrix(cr);
    cairo_set_operator(cr, CAIRO_OPERATOR_SOURCE);
    cairo_set_source_surface(cr, src, x - xs, y - ys);
    cairo_rectangle(cr, x, y, w, h);
    cairo_fill(cr);
    cairo_restore(cr);
    return 1;
}

/* Paints the source rectangle (xs, ys, ws, hs) of surface stretched over (x, y, w, h), blended over what is there. */
static void stretch(cairo_t *cr, int x, int y, int w, int h, cairo_surface_t *surface, int xs, int ys, int ws, int hs, double alpha)
{
    cairo_save(cr);
    cairo_identity_matrix(cr);
    cairo_rectangle(cr, x, y, w, h);
    cairo_clip(cr);
    cairo_translate(cr, x, y);
    cairo_scale(cr, (double)w / ws, (double)h / hs);
    cairo_set_source_surface(cr, surface, -xs, -ys);
    cairo_paint_with_alpha(cr, alpha);
    cairo_restore(cr);
}

int AlphaBlend(void *hdst, int x, int y, int w, int h, void *hsrc, int xs, int ys, int ws, int hs, BLENDFUNCTION blend)
{
    cairo_t *cr = context(hdst);
    if (!cr || !hsrc || ws <= 0 || hs <= 0)
        return 0;
    stretch(cr, x, y, w, h, source(hsrc), xs, ys, ws, hs, blend.constant_alpha / 255.0);
    return 1;
}

int TransparentImage(void *hdst, int x, int y, int w, int h, void *hsrc, int xs, int ys, int ws, int hs, uint32_t key)
{
    cairo_t *cr = context(hdst);
    if (!cr || !hsrc || ws <= 0 || hs <= 0)
        return 0;
    cairo_surface_t *copy = cairo_image_surface_create(CAIRO_FORMAT_ARGB32, ws, hs);
    cairo_t *c = cairo_create(copy);
    cairo_set_operator(c, CAIRO_OPERATOR_SOURCE);
    cairo_set_source_surface(c, source(hsrc), -xs, -ys);
    cairo_paint(c);
    cairo_destroy(c);
    cairo_surface_flush(copy);
    uint32_t rgb = ((key & 0xFF) << 16) | (key & 0xFF00) | ((key >> 16) & 0xFF);
    for (int j = 0; j < hs; j++) {
        uint32_t *row = (uint32_t *)(cairo_image_surface_get_data(copy) + j * cairo_image_surface_get_stride(copy));
        for (int i = 0; i < ws; i++)
            if ((row[i] & 0xFFFFFF) == rgb)
                row[i] = 0;
    }
    cairo_surface_mark_dirty(copy);
    stretch(cr, x, y, w, h, copy, 0, 0, ws, hs, 1.0);
    cairo_surface_destroy(copy);
    return 1;
}

int GradientFill(void *hdc, TRIVERTEX *vertex, uint32_t nvertex, GRADIENT_RECT *mesh, uint32_t nmesh, uint32_t mode)
{
    cairo_t *cr = context(hdc);
    if (!cr)
        return 0;
    cairo_save(cr);
    cairo_identity_matrix(cr);
    for (uint32_t m = 0; m < nmesh; m++) {
        if (mesh[m].upper_left >= nvertex || mesh[m].lower_right >= nvertex)
            continue;
        TRIVERTEX a = vertex[mesh[m].upper_left], b = vertex[mesh[m].lower_right];
        cairo_pattern_t *p = mode == 0 ? cairo_pattern_create_linear(a.x, 0, b.x, 0) : cairo_pattern_create_linear(0, a.y, 0, b.y);
        cairo_pattern_add_color_stop_rgb(p, 0, a.red / 65280.0, a.green / 65280.0, a.blue / 65280.0);
        cairo_pattern_add_color_stop_rgb(p, 1, b.red / 65280.0, b.green / 65280.0, b.blue / 65280.0);
        cairo_set_source(cr, p);
        cairo_rectangle(cr, a.x, a.y, b.x - a.x, b.y - a.y);
        cairo_fill(cr);
        cairo_pattern_destroy(p);
    }
    cairo_restore(cr);
    return 1;
}

/* As in GDI, a DC starts with a stock pen and brush, and a selected object is not deleted. */
static GdiObject stock_pen = {1, 0, 1, 0}, stock_brush = {0, 0, 0, 0xFFFFFF};
static GdiObject *selected_pen = &stock_pen, *selected_brush = &stock_brush;

void *CreatePen(int style, int width, uint32_t color)
{
    GdiObject *pen = calloc(1, sizeof *pen);
    pen->is_pen = 1; pen->style = style; pen->width = width < 1 ? 1 : width; pen->color = color;
    return pen;
}

void *CreateSolidBrush(uint32_t color)
{
    GdiObject *brush = calloc(1, sizeof *brush);
    brush->color = color;
    return brush;
}

void *SelectObject(void *hdc, GdiObject *object)
{
    if (!object)
        return NULL;
    GdiObject **slot = object->is_pen ? &selected_pen : &selected_brush;
    GdiObject *old = *slot;
    *slot = object;
    return old;
}

int DeleteObject(GdiObject *object)
{
    if (!object || object == selected_pen || object == selected_brush || object == &stock_pen || object == &stock_brush)
        return 0;
    free(object);
    return 1;
}

static POINT brush_origin;

int SetBrushOrgEx(void *hdc, int x, int y, POINT *old)
{
    if (old) *old = brush_origin;
    brush_origin.x = x; brush_origin.y = y;
    return 1;
}

int RoundRect(void *hdc, int left, int top, int right, int bottom, int ew, int eh)
{
    cairo_t *cr = context(hdc);
    if (!cr)
        return 0;
    double x = left + 0.5, y = top + 0.5, w = right - left - 1, h = bottom - top - 1;
    double rx = ew / 2.0 > w / 2 ? w / 2 : ew / 2.0, ry = eh / 2.0 > h / 2 ? h / 2 : eh / 2.0;
    cairo_save(cr);
    cairo_identity_matrix(cr);
    cairo_new_path(cr);
    if (rx > 0 && ry > 0) {
        double corners[4][3] = {{x + w - rx, y + ry, -90}, {x + w - rx, y + h - ry, 0}, {x + rx, y + h - ry, 90}, {x + rx, y + ry, 180}};
        for (int i = 0; i < 4; i++) {
            cairo_save(cr);
            cairo_translate(cr, corners[i][0], corners[i][1]);
            cairo_scale(cr, rx, ry);
            cairo_arc(cr, 0, 0, 1, corners[i][2] * 3.14159265358979 / 180, (corners[i][2] + 90) * 3.14159265358979 / 180);
            cairo_restore(cr);
        }
        cairo_close_path(cr);
    } else
        cairo_rectangle(cr, x, y, w, h);
    set_colorref(cr, selected_brush->color);
    cairo_fill_preserve(cr);
    set_colorref(cr, selected_pen->color);
    cairo_set_line_width(cr, selected_pen->width);
    double dash = 4;
    cairo_set_dash(cr, &dash, selected_pen->style == 1 ? 1 : 0, 0);
    cairo_stroke(cr);
    cairo_restore(cr);
    return 1;
}

int SetViewportOrgEx(void *hdc, int x, int y, POINT *old)
{
    cairo_t *cr = context(hdc);
    if (!cr)
        return 0;
    cairo_surface_t *surface = cairo_get_target(cr);
    double ox, oy;
    cairo_surface_get_device_offset(surface, &ox, &oy);
    if (old) { old->x = (int)ox; old->y = (int)oy; }
    cairo_surface_set_device_offset(surface, x, y);
    return 1;
}

/* A DC of the screen or of a window: a real libgdiplus graphics on a blank bitmap. */
typedef struct Dc { void *graphics, *bitmap; struct Dc *next; } Dc;
static Dc *dcs;

void *GetDC(void *hwnd)
{
    Dc *dc = calloc(1, sizeof *dc);
    if (GdipCreateBitmapFromScan0(1, 1, 0, 0x26200A, NULL, &dc->bitmap) != 0 || GdipGetImageGraphicsContext(dc->bitmap, &dc->graphics) != 0) {
        free(dc);
        return NULL;
    }
    dc->next = dcs;
    dcs = dc;
    return dc->graphics;
}

void *GetWindowDC(void *hwnd) { return GetDC(hwnd); }

int ReleaseDC(void *hwnd, void *hdc)
{
    for (Dc **p = &dcs; *p; p = &(*p)->next)
        if ((*p)->graphics == hdc) {
            Dc *dc = *p;
            *p = dc->next;
            GdipDeleteGraphics(dc->graphics);
            GdipDisposeImage(dc->bitmap);
            free(dc);
            return 1;
        }
    return 0;
}

/* Deletes only DCs made by CreateCompatibleDC, which nothing here makes; those of GetDC go back
   through ReleaseDC. */
void *DeleteDC(void *hdc) { return NULL; }

typedef int (*WNDENUMPROC)(void *hwnd, uint32_t lparam);
int EnumWindows(WNDENUMPROC callback, uint32_t lparam) { return 1; }
int IsWindowVisible(void *hwnd) { return 1; }
int InvalidateRect(void *hwnd, void *rect, int erase) { return 1; }
int UpdateWindow(void *hwnd) { return 1; }

void SystemIdleTimerReset(void)
{
    fprintf(stderr, "coredll stand-in: SystemIdleTimerReset\n");
}
