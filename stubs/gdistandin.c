/*
 * Stand-in of the Windows display device context (gdi32's CreateDC/DeleteDC)
 * for running under Mono. Mono maps gdi32 to libgdiplus, which has BitBlt but
 * no CreateDC/DeleteDC; BeltaRex.dll.config sends those two here.
 *
 * The handle is a libgdiplus Graphics over the root window of the X display
 * (XOpenDisplay(NULL)), because that is what libgdiplus's BitBlt and
 * GdipCreateFromHDC (Graphics.FromHdc) take an HDC to be. A bare Display*
 * would crash them. CreateDC returns NULL when there is no X display.
 *
 * Built by GdiStandIn.targets: gcc -shared -fPIC gdistandin.c -lX11
 */
#include <X11/Xlib.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdlib.h>

/* libgdiplus is already loaded by System.Drawing; looked up at run time so no
   link-time dependency on it. */
typedef int (*CreateFromXDrawableFn)(Drawable d, Display *dpy, void **graphics);
typedef int (*DeleteGraphicsFn)(void *graphics);

/* Each handle remembers its own display connection, to close it in DeleteDC. */
struct dc_entry {
    void *graphics;
    Display *display;
    struct dc_entry *next;
};

static struct dc_entry *dc_list;
static pthread_mutex_t dc_lock = PTHREAD_MUTEX_INITIALIZER;

static void *gdiplus_symbol(const char *name)
{
    static void *lib;
    if (!lib)
        lib = dlopen("libgdiplus.so.0", RTLD_LAZY);
    return lib ? dlsym(lib, name) : NULL;
}

void *CreateDC(const char *driver, const char *device, const char *output, void *initData)
{
    CreateFromXDrawableFn create;
    struct dc_entry *entry;
    Display *display;
    void *graphics = NULL;

    (void)driver; (void)device; (void)output; (void)initData;

    create = (CreateFromXDrawableFn)gdiplus_symbol("GdipCreateFromXDrawable_linux");
    if (!create)
        return NULL;

    display = XOpenDisplay(NULL);
    if (!display)
        return NULL;

    entry = malloc(sizeof *entry);
    if (!entry || create(DefaultRootWindow(display), display, &graphics) != 0 || !graphics) {
        free(entry);
        XCloseDisplay(display);
        return NULL;
    }

    entry->graphics = graphics;
    entry->display = display;
    pthread_mutex_lock(&dc_lock);
    entry->next = dc_list;
    dc_list = entry;
    pthread_mutex_unlock(&dc_lock);
    return graphics;
}

int DeleteDC(void *dc)
{
    DeleteGraphicsFn destroy;
    struct dc_entry **link, *entry = NULL;

    pthread_mutex_lock(&dc_lock);
    for (link = &dc_list; *link; link = &(*link)->next) {
        if ((*link)->graphics == dc) {
            entry = *link;
            *link = entry->next;
            break;
        }
    }
    pthread_mutex_unlock(&dc_lock);

    if (!entry)
        return 0;

    destroy = (DeleteGraphicsFn)gdiplus_symbol("GdipDeleteGraphics");
    if (destroy)
        destroy(entry->graphics);
    XCloseDisplay(entry->display);
    free(entry);
    return 1;
}
