/* Stand-in for user32's SendMessage off Windows (built into user32.dll.so, the name the runtime
   probes for "user32.dll"): there are no windows to answer, so the message is printed to
   standard error and 0 returned. lParam of WM_DEVICECHANGE points to a DEV_BROADCAST_HDR. */
#include <stdint.h>
#include <stdio.h>

int SendMessage(intptr_t hWnd, int wMsg, intptr_t wParam, intptr_t lParam)
{
    fprintf(stderr, "user32 SendMessage: hWnd 0x%lx, message 0x%x, wParam 0x%lx", (long)hWnd, wMsg, (long)wParam);
    if (wMsg == 0x219 && lParam != 0)
        fprintf(stderr, ", device type %d", ((const int32_t *)lParam)[1]);
    fprintf(stderr, "\n");
    return 0;
}
