/*
 * Stand-in for the phone's imaging service, the COM class 327ABDA8-072B-11D3-9D7B-0000F81EF32E,
 * reached through the ole32 CoCreateInstance that Mono calls. Its factory decodes a PNG buffer
 * with cairo into an IImage whose GetImageInfo gives the size and whose Draw paints it on an HDC
 * (libgdiplus's GpGraphics, whose second field is its cairo_t) at the rectangle's left and top.
 * The vtables follow the C# interface declarations; the slots the code does not call fail.
 */
#include <cairo.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define E_NOTIMPL 0x80004001u
#define E_NOINTERFACE 0x80004002u
#define E_FAIL 0x80004005u
#define CLASS_NOT_REGISTERED 0x80040154u

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { int backend; cairo_t *ct; } GraphicsHead;
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { uint32_t guid[4]; int pixel_format, width, height; uint32_t tile_width, tile_height; double xdpi, ydpi; uint32_t flags; } ImageInfo;
typedef struct { void **vtable; int refs; uint32_t iid; cairo_surface_t *surface; } Object;
typedef struct { const uint8_t *data; unsigned length, position; } Reader;

static const uint8_t imaging_tail[8] = {0x9D, 0x7B, 0x00, 0x00, 0xF8, 0x1E, 0xF3, 0x2E};
static const uint8_t unknown_tail[8] = {0xC0, 0, 0, 0, 0, 0, 0, 0x46};

static int is_imaging(const GUID *g, uint32_t d1)
{
    return g->d1 == d1 && g->d2 == 0x072B && g->d3 == 0x11D3 && !memcmp(g->d4, imaging_tail, 8);
}

static uint32_t QueryInterface(Object *self, const GUID *iid, void **out)
{
    int unknown = !iid->d1 && !iid->d2 && !iid->d3 && !memcmp(iid->d4, unknown_tail, 8);
    if (!unknown && !is_imaging(iid, self->iid)) {
        *out = NULL;
        return E_NOINTERFACE;
    }
    self->refs++;
    *out = self;
    return S_OK;
}

static uint32_t AddRef(Object *self) { return ++self->refs; }

static uint32_t Release(Object *self)
{
    int refs = --self->refs;
    if (refs == 0 && self->surface) {
        cairo_surface_destroy(self->surface);
        free(self);
    }
    return refs;
}

static uint32_t NotImplemented(void) { return E_NOTIMPL; }

static uint32_t GetImageInfo(Object *self, ImageInfo *info)
{
    memset(info, 0, sizeof *info);
    info->pixel_format = 0x26200A;
    info->width = info->tile_width = cairo_image_surface_get_width(self->surface);
    info->height = info->tile_height = cairo_image_surface_get_height(self->surface);
    info->xdpi = info->ydpi = 96;
    return S_OK;
}

static uint32_t Draw(Object *self, void *hdc, RECT *dst, RECT *src)
{
    cairo_t *cr = hdc ? ((GraphicsHead *)hdc)->ct : NULL;
    if (!cr || !dst)
        return E_FAIL;
    cairo_save(cr);
    cairo_identity_matrix(cr);
    cairo_set_source_surface(cr, self->surface, dst->left, dst->top);
    cairo_paint(cr);
    cairo_restore(cr);
    return S_OK;
}

/* IImage: GetPhysicalDimension, GetImageInfo, SetImageFlags, Draw, PushIntoSink, GetThumbnail */
static void *image_vtable[] = {QueryInterface, AddRef, Release, NotImplemented, GetImageInfo, NotImplemented, Draw, NotImplemented, NotImplemented};

static cairo_status_t read_buffer(void *closure, unsigned char *data, unsigned length)
{
    Reader *r = closure;
    if (length > r->length - r->position)
        return CAIRO_STATUS_READ_ERROR;
    memcpy(data, r->data + r->position, length);
    r->position += length;
    return CAIRO_STATUS_SUCCESS;
}

static uint32_t CreateImageFromBuffer(Object *self, const void *buffer, unsigned size, int disposal, Object **image)
{
    Reader reader = {buffer, size, 0};
    cairo_surface_t *surface = cairo_image_surface_create_from_png_stream(read_buffer, &reader);
    *image = NULL;
    if (cairo_surface_status(surface) != CAIRO_STATUS_SUCCESS) {
        cairo_surface_destroy(surface);
        return E_FAIL;
    }
    Object *result = calloc(1, sizeof *result);
    result->vtable = image_vtable;
    result->refs = 1;
    result->iid = 0x327ABDA9;
    result->surface = surface;
    *image = result;
    return S_OK;
}

/* IImagingFactory: CreateImageFromStream, CreateImageFromFile, CreateImageFromBuffer */
static void *factory_vtable[] = {QueryInterface, AddRef, Release, NotImplemented, NotImplemented, CreateImageFromBuffer};
static Object factory = {factory_vtable, 1, 0x327ABDA7, NULL};

uint32_t CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
    if (!is_imaging(clsid, 0x327ABDA8)) {
        *out = NULL;
        return CLASS_NOT_REGISTERED;
    }
    return QueryInterface(&factory, iid, out);
}
