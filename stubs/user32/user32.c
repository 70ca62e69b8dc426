/* Stand-in for Windows' user32, used where it is missing (Mono on Linux): not the real
   library. Its DefWindowProc turns no monitor off; it reports the call on stderr and returns 0. */
#include <stdio.h>

int DefWindowProc(int hwnd, int msg, int wParam, int lParam)
{
    fprintf(stderr, "user32 stand-in: DefWindowProc(hwnd=0x%x, msg=0x%x, wParam=0x%x, lParam=%d)\n",
            hwnd, msg, wParam, lParam);
    return 0;
}
