/* Stand-in for the user32.dll functions that GamingOptimizer imports, for running it under Mono
 * on Linux (loaded as libuser32.so from LD_LIBRARY_PATH). There is no Windows shell here: each
 * call is written to the file that STUB_LOG names, so a run shows what the program asked for. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static void log_line(const char *fmt, unsigned a, long b, long c)
{
    const char *path = getenv("STUB_LOG");
    FILE *f = path ? fopen(path, "a") : NULL;
    if (f == NULL) return;
    fprintf(f, fmt, a, b, c);
    fputc('\n', f);
    fclose(f);
}

typedef struct { uint32_t cbSize; int32_t iMinAnimate; } ANIMATIONINFO;

int SystemParametersInfo(unsigned action, unsigned param, void *pv, unsigned winIni)
{
    const ANIMATIONINFO *info = pv;
    long animate = (action == 0x0049 && info != NULL && param >= sizeof(ANIMATIONINFO)) ? info->iMinAnimate : -1;
    log_line("user32 SystemParametersInfo action=0x%04x iMinAnimate=%ld fWinIni=%ld", action, animate, (long)winIni);
    return 1;
}

intptr_t SendMessage(void *hwnd, int msg, int wParam, int lParam)
{
    (void)hwnd;
    log_line("user32 SendMessage msg=0x%x wParam=%ld lParam=%ld", (unsigned)msg, (long)wParam, (long)lParam);
    return 0;
}

int ReleaseCapture(void) { return 1; }
