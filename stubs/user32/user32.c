/* Stand-in for Windows' user32.dll: the functions PInvoke declares, over X11.
 * Top-level windows are the root's children; class is WM_CLASS, text WM_NAME. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <stdio.h>
#include <string.h>

typedef int (*EnumWindowProc)(long window, void *parameter);

static int ignore_error(Display *display, XErrorEvent *event)
{
    return 0;
}

static Display *display(void)
{
    static Display *shared = NULL;
    if (shared == NULL)
    {
        XSetErrorHandler(ignore_error);
        shared = XOpenDisplay(NULL);
    }
    return shared;
}

/* Copies text into buffer, or only measures it, and frees it. */
static int copy_text(char *text, char *buffer, int size)
{
    int length = text ? strlen(text) : 0;
    if (buffer != NULL && size > 0)
    {
        snprintf(buffer, size, "%s", text ? text : "");
        length = length < size ? length : size - 1;
    }
    XFree(text);
    return length;
}

int EnumWindows(EnumWindowProc callback, void *parameter)
{
    Window root, parent, *children = NULL;
    unsigned int count = 0, i;
    if (!XQueryTree(display(), DefaultRootWindow(display()), &root, &parent, &children, &count))
    {
        return 0;
    }
    for (i = 0; i < count && callback((long)children[i], parameter); i++)
    {
    }
    XFree(children);
    return 1;
}

int GetClassName(long window, char *buffer, int size)
{
    XClassHint hint = { NULL, NULL };
    XGetClassHint(display(), window, &hint);
    XFree(hint.res_name);
    return copy_text(hint.res_class, buffer, size);
}

int GetWindowText(long window, char *buffer, int size)
{
    char *name = NULL;
    XFetchName(display(), window, &name);
    return copy_text(name, buffer, size);
}

int GetWindowTextLength(long window)
{
    return GetWindowText(window, NULL, 0);
}

int PostMessage(long window, unsigned int message, long wParam, long lParam)
{
    XEvent event = { 0 };
    event.xclient.type = ClientMessage;
    event.xclient.window = window;
    event.xclient.message_type = XInternAtom(display(), "WM_PROTOCOLS", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = XInternAtom(display(), "WM_DELETE_WINDOW", False);
    /* WM_CLOSE (0x0010) is the only message the project posts. */
    return message == 0x0010 && XSendEvent(display(), window, False, NoEventMask, &event) && XFlush(display());
}
