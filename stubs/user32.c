/* Stand-in for the Windows host's user32.dll under Mono: the entry points the program imports (ReleaseCapture,
   SendMessage, MonitorFromWindow, GetMonitorInfo, RedrawWindow). Built as libuser32.dll.so beside the program, where
   Mono looks for it. A caption or edge button-down (WM_NCLBUTTONDOWN) runs a move/resize loop on the X window until
   the button is released, as Windows' own modal loop does. */
#include <X11/Xlib.h>
#include <unistd.h>

static Display *dpy;

int ReleaseCapture(void) { return 1; }

void *MonitorFromWindow(void *hwnd, unsigned flags) { return 0; }   /* no monitor: the caller keeps its defaults */

int GetMonitorInfo(void *monitor, void *info) { return 0; }

int RedrawWindow(unsigned long hwnd, void *rect, void *region, unsigned flags)
{
    if (!dpy && !(dpy = XOpenDisplay(NULL))) return 0;
    XClearArea(dpy, hwnd, 0, 0, 0, 0, True);   /* exposes the whole window: Mono repaints it */
    XFlush(dpy);
    return 1;
}

long SendMessage(unsigned long hwnd, int msg, int hit, int lparam)
{
    if (msg != 0xA1 /* WM_NCLBUTTONDOWN */) return 0;
    if (!dpy && !(dpy = XOpenDisplay(NULL))) return 0;
    Window root, parent = hwnd, top, *kids, child;
    unsigned n, mask;
    do {   /* the top-level window: Mono's handle is its client window */
        top = parent;
        if (!XQueryTree(dpy, top, &root, &parent, &kids, &n)) return 0;
        if (kids) XFree(kids);
    } while (parent != root);
    XWindowAttributes a;
    XGetWindowAttributes(dpy, top, &a);
    int x0, y0, x, y, wx, wy;
    XQueryPointer(dpy, root, &root, &child, &x0, &y0, &wx, &wy, &mask);
    while (XQueryPointer(dpy, root, &root, &child, &x, &y, &wx, &wy, &mask) && (mask & Button1Mask)) {
        int dx = x - x0, dy = y - y0, nx = a.x, ny = a.y, nw = a.width, nh = a.height;
        if (hit == 2 /* HTCAPTION */) { nx += dx; ny += dy; }
        if (hit == 10 || hit == 13 || hit == 16) { nx += dx; nw -= dx; }   /* left edges */
        if (hit == 11 || hit == 14 || hit == 17) nw += dx;                 /* right edges */
        if (hit == 12 || hit == 13 || hit == 14) { ny += dy; nh -= dy; }   /* top edges */
        if (hit == 15 || hit == 16 || hit == 17) nh += dy;                 /* bottom edges */
        if (nw > 100 && nh > 100) XMoveResizeWindow(dpy, top, nx, ny, nw, nh);
        XFlush(dpy);
        usleep(10000);
    }
    return 0;
}
