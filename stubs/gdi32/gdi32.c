/*
 * Stand-in for the GDI32.dll functions that PrintScreenForm.CaptureScreen calls, on an X display
 * (not Windows' GDI32.dll). Handles are small ints into one table of DCs and bitmaps. BitBlt
 * writes only into a memory DC's bitmap: WHITENESS fills white, SRCCOPY copies from the display.
 * StandInCreateBitmapFromHBITMAP takes GdipCreateBitmapFromHBITMAP's place in Mono's
 * System.Drawing (through a dllmap), so that Image.FromHbitmap reads these bitmaps; Mono then
 * looks up all of GDI+ here, and finds it in libgdiplus, which this library is linked to.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { FREE, DISPLAY_DC, MEMORY_DC, BITMAP };

typedef struct {
    int kind;
    Display *display;
    int selected;
    int width, height;
    uint32_t *pixels;
} Object;

static Object objects[256];

static int New(int kind) {
    for (int i = 1; i < 256; i++) {
        if (objects[i].kind == FREE) {
            memset(&objects[i], 0, sizeof(Object));
            objects[i].kind = kind;
            return i;
        }
    }
    return 0;
}

static Object *Get(intptr_t handle, int kind) {
    return handle > 0 && handle < 256 && objects[handle].kind == kind ? &objects[handle] : NULL;
}

int CreateDC(const char *driver, const char *device, const char *output, void *initData) {
    Display *display = driver && strcmp(driver, "DISPLAY") == 0 ? XOpenDisplay(NULL) : NULL;
    int dc = display ? New(DISPLAY_DC) : 0;
    if (dc) {
        objects[dc].display = display;
    } else if (display) {
        XCloseDisplay(display);
    }
    return dc;
}

int CreateCompatibleDC(int hdc) {
    return New(MEMORY_DC);
}

int CreateCompatibleBitmap(int hdc, int width, int height) {
    if (width <= 0 || height <= 0) {
        return 0;
    }
    int bitmap = New(BITMAP);
    if (bitmap) {
        objects[bitmap].width = width;
        objects[bitmap].height = height;
        objects[bitmap].pixels = calloc((size_t)width * height, sizeof(uint32_t));
    }
    return bitmap;
}

int SelectObject(int hdc, int object) {
    Object *dc = Get(hdc, MEMORY_DC);
    if (!dc || !Get(object, BITMAP)) {
        return 0;
    }
    int previous = dc->selected;
    dc->selected = object;
    return previous;
}

int DeleteDC(int hdc) {
    Object *dc = Get(hdc, DISPLAY_DC);
    if (dc) {
        XCloseDisplay(dc->display);
    } else if (!(dc = Get(hdc, MEMORY_DC))) {
        return 0;
    }
    dc->kind = FREE;
    return 1;
}

int DeleteObject(int object) {
    Object *bitmap = Get(object, BITMAP);
    if (!bitmap) {
        return 0;
    }
    free(bitmap->pixels);
    bitmap->kind = FREE;
    return 1;
}

int BitBlt(int hdcDest, int xDest, int yDest, int width, int height, int hdcSrc, int xSrc, int ySrc,
           int rop) {
    Object *dest = Get(hdcDest, MEMORY_DC);
    Object *bitmap = dest ? Get(dest->selected, BITMAP) : NULL;
    Object *src = Get(hdcSrc, DISPLAY_DC);
    rop &= ~0x40000000;
    if (!bitmap || (rop != 0x00FF0062 && (rop != 0x00CC0020 || !src))) {
        return 0;
    }

    // Clip the destination rectangle to the bitmap and move the source point with it.
    if (xDest < 0) {
        width += xDest;
        xSrc -= xDest;
        xDest = 0;
    }
    if (yDest < 0) {
        height += yDest;
        ySrc -= yDest;
        yDest = 0;
    }
    if (width > bitmap->width - xDest) {
        width = bitmap->width - xDest;
    }
    if (height > bitmap->height - yDest) {
        height = bitmap->height - yDest;
    }
    if (width <= 0 || height <= 0) {
        return 1;
    }

    XImage *image = NULL;
    if (rop == 0x00CC0020) {
        image = XGetImage(src->display, DefaultRootWindow(src->display), xSrc, ySrc, width, height,
                          AllPlanes, ZPixmap);
        if (!image) {
            return 0;
        }
    }
    for (int y = 0; y < height; y++) {
        uint32_t *row = bitmap->pixels + (size_t)(yDest + y) * bitmap->width + xDest;
        for (int x = 0; x < width; x++) {
            row[x] = 0xFF000000u | (image ? (uint32_t)XGetPixel(image, x, y) & 0xFFFFFFu : 0xFFFFFFu);
        }
    }
    if (image) {
        XDestroyImage(image);
    }
    return 1;
}

/* libgdiplus's own functions; this library is linked to it, so Mono finds the rest of GDI+ here. */
int GdipCreateBitmapFromHBITMAP(void *hbitmap, void *palette, void **bitmap);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipCloneImage(void *image, void **clone);
int GdipDisposeImage(void *image);

int StandInCreateBitmapFromHBITMAP(void *hbitmap, void *palette, void **result) {
    Object *bitmap = Get((intptr_t)hbitmap, BITMAP);
    if (!bitmap) {
        return GdipCreateBitmapFromHBITMAP(hbitmap, palette, result);
    }

    // The first image only points at the pixels; its clone owns a copy of them.
    void *image = NULL;
    int status = GdipCreateBitmapFromScan0(bitmap->width, bitmap->height, bitmap->width * 4, 0x00022009,
                                           bitmap->pixels, &image);
    if (status == 0) {
        status = GdipCloneImage(image, result);
        GdipDisposeImage(image);
    }
    return status;
}
