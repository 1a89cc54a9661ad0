/*
 * Stand-in for Windows CE's coredll.dll: only the calls mCamView and its HookKeys make,
 * done on X11. The low-level keyboard hook records key events with the RECORD extension.
 * Strings arrive as UTF-8 char*.
 */
#include <X11/Xatom.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/XKBlib.h>
#include <X11/extensions/record.h>
#include <X11/keysym.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define WH_KEYBOARD_LL 20
#define WM_KEYDOWN 0x0100
#define WM_KEYUP 0x0101

typedef struct {
    uint32_t vkCode, scanCode, flags, time;
    uintptr_t dwExtraInfo;
} KBDLLHOOKSTRUCT;

typedef int (*HOOKPROC)(int code, intptr_t wParam, intptr_t lParam);

/* Linux has no hidden attribute: succeeds when the file exists. */
int SetFileAttributes(const char *path, uint32_t attributes)
{
    (void)attributes;
    return path && access(path, F_OK) == 0;
}

static Window top_level(Display *d, Window w)
{
    Window root, parent, *children;
    unsigned int n;
    while (w && XQueryTree(d, w, &root, &parent, &children, &n)) {
        if (children)
            XFree(children);
        if (parent == root)
            return w;
        w = parent;
    }
    return 0;
}

/* The top-level window with the keyboard focus, or under the pointer with PointerRoot focus. */
intptr_t GetForegroundWindow(void)
{
    Display *d = XOpenDisplay(NULL);
    Window focus = 0, root, child = 0;
    int revert, rx, ry, wx, wy;
    unsigned int mask;
    if (!d)
        return 0;
    XGetInputFocus(d, &focus, &revert);
    if (focus == PointerRoot) {
        XQueryPointer(d, DefaultRootWindow(d), &root, &child, &rx, &ry, &wx, &wy, &mask);
        focus = child;
    } else if (focus != None) {
        focus = top_level(d, focus);
    }
    XCloseDisplay(d);
    return (intptr_t)focus;
}

/* The window's title (_NET_WM_NAME, else WM_NAME), at most count-1 bytes; returns its length. */
int GetWindowText(intptr_t hwnd, char *buffer, int count)
{
    Display *d;
    unsigned char *title = NULL;
    Atom type;
    int format, length = 0;
    unsigned long items, after;
    if (!hwnd || !buffer || count <= 0 || !(d = XOpenDisplay(NULL)))
        return 0;
    if (XGetWindowProperty(d, (Window)hwnd, XInternAtom(d, "_NET_WM_NAME", False), 0, 1024, False,
                           XInternAtom(d, "UTF8_STRING", False), &type, &format, &items, &after,
                           &title) != Success || !title) {
        title = NULL;
        XGetWindowProperty(d, (Window)hwnd, XA_WM_NAME, 0, 1024, False, AnyPropertyType, &type,
                           &format, &items, &after, &title);
    }
    if (title) {
        length = (int)strlen((char *)title);
        if (length > count - 1)
            length = count - 1;
        memcpy(buffer, title, length);
        XFree(title);
    }
    buffer[length] = 0;
    XCloseDisplay(d);
    return length;
}

static struct hook {
    HOOKPROC proc;
    Display *control, *data, *keys;
    XRecordContext context;
    pthread_t thread;
} *current_hook;

static uint32_t virtual_key(KeySym s)
{
    switch (s) {
    case XK_Up: return 0x26;
    case XK_Down: return 0x28;
    case XK_Left: return 0x25;
    case XK_Right: return 0x27;
    case XK_Return: return 0x0D;
    case XK_Escape: return 0x1B;
    }
    if (s >= XK_0 && s <= XK_9)
        return (uint32_t)s;
    if (s >= XK_a && s <= XK_z)
        return (uint32_t)(s - XK_a + 'A');
    if (s >= XK_A && s <= XK_Z)
        return (uint32_t)s;
    return 0;
}

static void record_key(XPointer closure, XRecordInterceptData *data)
{
    struct hook *h = (struct hook *)closure;
    if (data->category == XRecordFromServer && h->keys) {
        const unsigned char *event = data->data;
        int type = event[0] & 0x7F;
        if (type == KeyPress || type == KeyRelease) {
            KBDLLHOOKSTRUCT info = { 0 };
            info.scanCode = event[1];
            info.vkCode = virtual_key(XkbKeycodeToKeysym(h->keys, event[1], 0, 0));
            info.flags = type == KeyRelease ? 0x80 : 0;
            info.time = (uint32_t)data->server_time;
            h->proc(0, type == KeyPress ? WM_KEYDOWN : WM_KEYUP, (intptr_t)&info);
        }
    }
    XRecordFreeData(data);
}

static void *record_thread(void *arg)
{
    struct hook *h = (struct hook *)arg;
    h->keys = XOpenDisplay(NULL);
    XRecordEnableContext(h->data, h->context, record_key, (XPointer)h);
    XCloseDisplay(h->keys);
    return NULL;
}

intptr_t SetWindowsHookEx(int id, HOOKPROC proc, intptr_t module, uint32_t thread)
{
    struct hook *h;
    XRecordClientSpec clients = XRecordAllClients;
    XRecordRange *range;
    int major, minor;
    (void)module; (void)thread;
    if (id != WH_KEYBOARD_LL || !proc || !(h = calloc(1, sizeof *h)))
        return 0;
    h->proc = proc;
    h->control = XOpenDisplay(NULL);
    h->data = XOpenDisplay(NULL);
    if (!h->control || !h->data || !XRecordQueryVersion(h->control, &major, &minor))
        goto fail;
    range = XRecordAllocRange();
    range->device_events.first = KeyPress;
    range->device_events.last = KeyRelease;
    h->context = XRecordCreateContext(h->control, 0, &clients, 1, &range, 1);
    XFree(range);
    XSync(h->control, False);
    if (!h->context || pthread_create(&h->thread, NULL, record_thread, h) != 0)
        goto fail;
    current_hook = h;
    return (intptr_t)h;
fail:
    if (h->control)
        XCloseDisplay(h->control);
    if (h->data)
        XCloseDisplay(h->data);
    free(h);
    return 0;
}

int UnhookWindowsHookEx(intptr_t handle)
{
    struct hook *h = (struct hook *)handle;
    if (!h || h != current_hook)
        return 0;
    current_hook = NULL;
    XRecordDisableContext(h->control, h->context);
    XSync(h->control, False);
    pthread_join(h->thread, NULL);
    XRecordFreeContext(h->control, h->context);
    XCloseDisplay(h->data);
    XCloseDisplay(h->control);
    free(h);
    return 1;
}

int CallNextHookEx(intptr_t hook, int code, intptr_t wParam, intptr_t lParam)
{
    (void)hook; (void)code; (void)wParam; (void)lParam;
    return 0;
}

intptr_t GetModuleHandle(const char *name)
{
    (void)name;
    return 1;
}
