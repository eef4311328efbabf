/* Stand-in for the one call the add-in makes into Windows' user32: GetActiveWindow answers
   the X display's focused window, 0 when there is none. */
#include <X11/Xlib.h>

void *GetActiveWindow(void)
{
    Display *display = XOpenDisplay(NULL);
    Window focus = 0;
    int revert;

    if (display == NULL)
        return 0;
    XGetInputFocus(display, &focus, &revert);
    XCloseDisplay(display);
    return focus == None || focus == PointerRoot ? 0 : (void *)focus;
}
