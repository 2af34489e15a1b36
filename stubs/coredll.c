/*
 * Stand-in for coredll.dll, the Windows CE system library, so that CeAssistant runs under Mono
 * on Linux. It is built by gcc as libcoredll.so beside CeAssistant.exe.
 *
 * - CreateEvent / WaitForSingleObject: a named auto-reset event shared across processes, held as
 *   a lock on the file ce_event_NAME.lock in $CE_EVENT_DIR (else /tmp). The lock goes away with
 *   the process that took it.
 * - keybd_event: one line per key event, "down N" or "up N" (N the virtual-key code), appended to
 *   the file named by $CE_KEYLOG, else written to standard output.
 * - GetSystemMetrics: the X display's size. BitBlt copies the X screen into the DIB.
 * - ShowWindow hides or shows the window's top-level X window, SetForegroundWindow raises it, and
 *   FindWindow finds a window by its title. Get/SetWindowLong, GetCapture: window state kept in
 *   the process (there is no CE window manager here).
 * - MessageBeep: the handheld's speaker; there is none here, so it is silent.
 * - RegisterHotKey: the handheld's scan key (VK 0xEE) has no X key, so F12 stands for it. A thread
 *   with its own X connection grabs F12 on the root window, whatever window has the focus, and
 *   posts WM_HOTKEY to the registered window for each press and release (MOD_KEYUP on a release),
 *   as Mono's message queue takes a posted message: a "_SWF_PostMessageAtom" ClientMessage.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <pthread.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <unistd.h>

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 258
#define KEYEVENTF_KEYUP 2
#define LMEM_ZEROINIT 0x40
#define MAX_HANDLES 256

/* ---- named events ---- */
static int event_initial[MAX_HANDLES];
static int event_held[MAX_HANDLES];

intptr_t CreateEvent(void *attributes, int manualReset, int initialState, const uint16_t *name)
{
    char path[512], plain[200];
    const char *dir = getenv("CE_EVENT_DIR");
    int i = 0, fd;
    (void)attributes; (void)manualReset;
    for (; name && name[i] && i < (int)sizeof(plain) - 1; i++)
        plain[i] = (name[i] < 128 && name[i] != '/') ? (char)name[i] : '_';
    plain[i] = 0;
    snprintf(path, sizeof(path), "%s/ce_event_%s.lock", dir ? dir : "/tmp", plain);
    fd = open(path, O_RDWR | O_CREAT, 0666);
    if (fd < 0 || fd >= MAX_HANDLES) return 0;
    event_initial[fd] = initialState;
    event_held[fd] = 0;
    return fd + 1;
}

int WaitForSingleObject(intptr_t handle, int milliseconds)
{
    int fd = (int)handle - 1;
    (void)milliseconds;
    if (fd < 0 || fd >= MAX_HANDLES || !event_initial[fd] || event_held[fd]) return WAIT_TIMEOUT;
    if (flock(fd, LOCK_EX | LOCK_NB) != 0) return WAIT_TIMEOUT;
    event_held[fd] = 1; /* auto-reset: the signal is taken */
    return WAIT_OBJECT_0;
}

/* ---- keyboard ---- */
void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, uint32_t extra)
{
    const char *path = getenv("CE_KEYLOG");
    FILE *f = path ? fopen(path, "a") : stdout;
    (void)scan; (void)extra;
    if (!f) return;
    fprintf(f, "%s %d\n", (flags & KEYEVENTF_KEYUP) ? "up" : "down", vk);
    if (path) fclose(f); else fflush(f);
}

/* ---- sound ---- */
int MessageBeep(uint32_t type) { (void)type; return 1; }

/* ---- windows ---- */
#define MAX_LONGS 64
static struct { intptr_t hwnd; int index; uint32_t value; } longs[MAX_LONGS];
static int long_count;

intptr_t GetCapture(void) { return 0; /* no window holds the capture */ }

static Display *display(void);

static Window top_level(Display *d, Window w)
{
    Window root, parent, *children = NULL;
    unsigned int n;
    while (XQueryTree(d, w, &root, &parent, &children, &n) && parent != root) {
        if (children) XFree(children);
        children = NULL;
        w = parent;
    }
    if (children) XFree(children);
    return w;
}

/* Hides (SW_HIDE 0, SW_MINIMIZE 6) or shows the window's top-level X window. */
int ShowWindow(intptr_t hwnd, int cmd)
{
    Display *d = display();
    Window w;
    XWindowAttributes attributes;
    int was_visible;
    if (!d || !hwnd) return 0;
    w = top_level(d, (Window)hwnd);
    was_visible = XGetWindowAttributes(d, w, &attributes) && attributes.map_state == IsViewable;
    if (cmd == 0 || cmd == 6) XUnmapWindow(d, w); else XMapWindow(d, w);
    XFlush(d);
    return was_visible;
}

int SetForegroundWindow(intptr_t hwnd)
{
    Display *d = display();
    if (!d || !hwnd) return 0;
    XRaiseWindow(d, top_level(d, (Window)hwnd));
    XFlush(d);
    return 1;
}

/* The first window, depth first, whose title (WM_NAME) is name. */
static Window find_window(Display *d, Window w, const char *name)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int n, i;
    char *title;
    if (XFetchName(d, w, &title)) {
        if (strcmp(title, name) == 0) found = w;
        XFree(title);
        if (found) return found;
    }
    if (!XQueryTree(d, w, &root, &parent, &children, &n)) return 0;
    for (i = 0; i < n && !found; i++) found = find_window(d, children[i], name);
    if (children) XFree(children);
    return found;
}

/* The window class is not kept here: only the title is compared. */
intptr_t FindWindow(const uint16_t *className, const uint16_t *windowName)
{
    Display *d = display();
    char plain[200];
    int i = 0;
    (void)className;
    if (!d || !windowName) return 0;
    for (; windowName[i] && i < (int)sizeof(plain) - 1; i++)
        plain[i] = windowName[i] < 128 ? (char)windowName[i] : '?';
    plain[i] = 0;
    return find_window(d, DefaultRootWindow(d), plain);
}

uint32_t GetWindowLong(intptr_t hwnd, int index)
{
    int i;
    for (i = 0; i < long_count; i++)
        if (longs[i].hwnd == hwnd && longs[i].index == index) return longs[i].value;
    return 0;
}

uint32_t SetWindowLong(intptr_t hwnd, int index, uint32_t value)
{
    int i;
    uint32_t old = GetWindowLong(hwnd, index);
    for (i = 0; i < long_count && !(longs[i].hwnd == hwnd && longs[i].index == index); i++) ;
    if (i == long_count) { if (long_count == MAX_LONGS) return 0; long_count++; }
    longs[i].hwnd = hwnd; longs[i].index = index; longs[i].value = value;
    return old;
}

/* ---- hot key: F12 stands for the scan key ---- */
#define WM_HOTKEY 0x0312
#define MOD_KEYUP 0x1000
#define VK_SCAN 0xEE
static intptr_t hotkey_hwnd;
static int hotkey_id;
static uint32_t hotkey_modifiers;

static void *hotkey_thread(void *arg)
{
    Display *d = arg;
    Atom post = XInternAtom(d, "_SWF_PostMessageAtom", False);
    XEvent event, message;
    XGrabKey(d, XKeysymToKeycode(d, XK_F12), AnyModifier, DefaultRootWindow(d), False, GrabModeAsync, GrabModeAsync);
    for (;;) {
        XNextEvent(d, &event);
        if (event.type != KeyPress && event.type != KeyRelease) continue;
        memset(&message, 0, sizeof(message));
        message.xclient.type = ClientMessage;
        message.xclient.window = (Window)hotkey_hwnd;
        message.xclient.message_type = post;
        message.xclient.format = 32;
        message.xclient.data.l[0] = hotkey_hwnd;
        message.xclient.data.l[1] = WM_HOTKEY;
        message.xclient.data.l[2] = hotkey_id;
        message.xclient.data.l[3] = (VK_SCAN << 16) | (event.type == KeyRelease ? MOD_KEYUP : (hotkey_modifiers & ~MOD_KEYUP));
        XSendEvent(d, (Window)hotkey_hwnd, False, NoEventMask, &message);
        XFlush(d);
    }
    return NULL;
}

/* One grab per process: a later registration takes the key over for its window. */
int RegisterHotKey(intptr_t hwnd, int id, uint32_t modifiers, uint32_t vk)
{
    static Display *d;
    pthread_t thread;
    if (vk != VK_SCAN || !hwnd) return 0;
    hotkey_hwnd = hwnd; hotkey_id = id; hotkey_modifiers = modifiers;
    if (d) return 1;
    if (!(d = XOpenDisplay(NULL))) return 0;
    return pthread_create(&thread, NULL, hotkey_thread, d) == 0;
}

static Display *display(void)
{
    static Display *d;
    if (!d) d = XOpenDisplay(NULL);
    return d;
}

int GetSystemMetrics(int index)
{
    Display *d = display();
    if (!d) return 0;
    if (index == 0) return DisplayWidth(d, DefaultScreen(d));
    if (index == 1) return DisplayHeight(d, DefaultScreen(d));
    return 0;
}

/* ---- memory ---- */
void *LocalAlloc(uint32_t flags, int size)
{
    return (flags & LMEM_ZEROINIT) ? calloc(1, size) : malloc(size);
}

void *LocalFree(void *mem) { free(mem); return NULL; }

/* ---- GDI: device contexts and device-independent bitmaps ---- */
typedef struct {
    int32_t biSize, biWidth, biHeight;
    uint16_t biPlanes, biBitCount;
    int32_t biCompression, biSizeImage, biXPelsPerMeter, biYPelsPerMeter;
    uint32_t biClrUsed, biClrImportant;
} BITMAPINFOHEADER;

typedef struct { int is_dc; int screen; void *selected; } DC;
typedef struct { int is_dc; int width, height, bits, stride; unsigned char *pixels; } DIB;

void *GetDC(intptr_t hwnd)
{
    DC *dc = calloc(1, sizeof(DC));
    dc->is_dc = 1;
    dc->screen = hwnd == 0;
    return dc;
}

void *CreateCompatibleDC(DC *hdc)
{
    DC *dc = calloc(1, sizeof(DC));
    (void)hdc;
    dc->is_dc = 1;
    return dc;
}

void *CreateDIBSection(DC *hdc, const BITMAPINFOHEADER *header, uint32_t colors, void **bits, void *file, uint32_t offset)
{
    DIB *dib;
    int height, size;
    (void)hdc; (void)colors; (void)file; (void)offset;
    if (!header || header->biWidth <= 0 || header->biHeight == 0) return NULL;
    dib = calloc(1, sizeof(DIB));
    height = header->biHeight < 0 ? -header->biHeight : header->biHeight;
    dib->width = header->biWidth;
    dib->height = header->biHeight;
    dib->bits = header->biBitCount;
    dib->stride = ((header->biWidth * header->biBitCount + 31) / 32) * 4;
    size = dib->stride * height;
    if (header->biSizeImage > size) size = header->biSizeImage;
    dib->pixels = calloc(1, size);
    *bits = dib->pixels;
    return dib;
}

void *SelectObject(DC *hdc, void *object)
{
    void *old;
    if (!hdc) return NULL;
    old = hdc->selected;
    hdc->selected = object;
    return old;
}

int BitBlt(DC *dest, int x, int y, int width, int height, DC *src, int xs, int ys, uint32_t rop)
{
    DIB *dib = dest ? dest->selected : NULL;
    Display *d = display();
    XImage *image;
    int row, col, rows;
    (void)rop;
    if (!dib || !src || !src->screen || dib->bits != 24) return 0;
    if (!d) return 1; /* no X display: the bitmap stays blank */
    rows = dib->height < 0 ? -dib->height : dib->height;
    if (width > dib->width - x) width = dib->width - x;
    if (height > rows - y) height = rows - y;
    image = XGetImage(d, DefaultRootWindow(d), xs, ys, width, height, AllPlanes, ZPixmap);
    if (!image) return 0;
    for (row = 0; row < height; row++) {
        /* a positive height is a bottom-up bitmap */
        int line = dib->height > 0 ? rows - 1 - (y + row) : y + row;
        unsigned char *p = dib->pixels + line * dib->stride + x * 3;
        for (col = 0; col < width; col++, p += 3) {
            unsigned long pixel = XGetPixel(image, col, row);
            p[0] = pixel & 0xff;
            p[1] = (pixel >> 8) & 0xff;
            p[2] = (pixel >> 16) & 0xff;
        }
    }
    XDestroyImage(image);
    return 1;
}

int DeleteObject(void *object)
{
    DIB *dib = object;
    if (!dib || dib->is_dc) return 0;
    free(dib->pixels);
    free(dib);
    return 1;
}

int DeleteDC(DC *hdc) { free(hdc); return 1; }

int ReleaseDC(intptr_t hwnd, DC *hdc) { (void)hwnd; free(hdc); return 1; }
