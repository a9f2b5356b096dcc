/* Stand-in for the Windows API (user32, gdi32, shell32, kernel32) under Mono, built into
 * libwin32.so. WriteFile writes to a file descriptor; IsWindow, IsWindowVisible and GetWindowRect
 * answer from the X server; ChildWindowFromPoint finds no child; the rest succeed and do nothing. */
#include <stdint.h>
#include <unistd.h>
#include <X11/Xlib.h>

typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t left, top, right, bottom; } RECT;

static int x_error;

static int on_x_error(Display *display, XErrorEvent *event)
{
    x_error = 1;
    return 0;
}

/* Reads a window's attributes and its top-left on the root; 0 when it is no window. */
static int window_info(Window window, XWindowAttributes *attributes, int *x, int *y)
{
    static Display *display;
    Window child;
    if (!display && !(display = XOpenDisplay(NULL)))
        return 0;
    int (*old_handler)(Display *, XErrorEvent *) = XSetErrorHandler(on_x_error);
    x_error = 0;
    int ok = XGetWindowAttributes(display, window, attributes)
        && XTranslateCoordinates(display, window, attributes->root, 0, 0, x, y, &child);
    XSync(display, False);
    XSetErrorHandler(old_handler);
    return ok && !x_error;
}

int IsWindow(intptr_t window)
{
    XWindowAttributes attributes;
    int x, y;
    return window != 0 && window_info((Window)window, &attributes, &x, &y);
}

int IsWindowVisible(intptr_t window)
{
    XWindowAttributes attributes;
    int x, y;
    return window != 0 && window_info((Window)window, &attributes, &x, &y) && attributes.map_state == IsViewable;
}

int GetWindowRect(intptr_t window, RECT *rect)
{
    XWindowAttributes attributes;
    int x, y;
    if (window == 0 || !window_info((Window)window, &attributes, &x, &y))
        return 0;
    rect->left = x;
    rect->top = y;
    rect->right = x + attributes.width;
    rect->bottom = y + attributes.height;
    return 1;
}

int WriteFile(intptr_t file, const void *buffer, uint32_t length, uint32_t *written, void *overlapped)
{
    ssize_t count = write((int)file, buffer, length);
    *written = count < 0 ? 0 : (uint32_t)count;
    return count == (ssize_t)length;
}

intptr_t ChildWindowFromPoint(intptr_t parent, POINT point) { return parent; }
int SetCurrentProcessExplicitAppUserModelID(const void *app_id) { return 0; }
int SetForegroundWindow(intptr_t window) { return 1; }
int ShowWindow(intptr_t window, int command) { return 1; }
int MoveWindow(intptr_t window, int x, int y, int width, int height, int repaint) { return 1; }
int ReleaseCapture(void) { return 1; }
intptr_t SendMessage(intptr_t window, int message, int wparam, int lparam) { return 0; }
int32_t SetWindowLong(intptr_t window, int index, int32_t value) { return 0; }
intptr_t SetWindowLongPtr(intptr_t window, int index, intptr_t value) { return 0; }
int UpdateLayeredWindow(intptr_t window, intptr_t dst, POINT *dst_point, void *size, intptr_t src,
                        POINT *src_point, int key, void *blend, int flags) { return 1; }
intptr_t GetDC(intptr_t window) { return 1; }
int ReleaseDC(intptr_t window, intptr_t dc) { return 1; }
intptr_t CreateCompatibleDC(intptr_t dc) { return 1; }
int DeleteDC(intptr_t dc) { return 1; }
intptr_t SelectObject(intptr_t dc, intptr_t object) { return 1; }
int DeleteObject(intptr_t object) { return 1; }
