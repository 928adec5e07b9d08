/* Stand-in for Windows' user32.dll: the three window functions WindowsAPI declares. There are no
 * Windows windows here (Mono gives another process's window handle as 0), so each answers as
 * Windows answers for a handle that names no window: not minimised, not shown, not brought to the
 * front. */
#include <stdint.h>

int IsIconic(intptr_t hWnd)
{
    return 0;
}

int ShowWindowAsync(intptr_t hWnd, int nCmdShow)
{
    return 0;
}

int SetForegroundWindow(intptr_t hWnd)
{
    return 0;
}
