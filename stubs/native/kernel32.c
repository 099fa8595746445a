/* Stand-in for the kernel32.dll functions that GamingOptimizer imports, for running it under Mono
 * on Linux. Mono resolves kernel32.dll in the process itself, so stubs/run loads this library with
 * LD_PRELOAD. Memory figures are the machine's own, from sysinfo(2). */
#include <dlfcn.h>
#include <malloc.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/sysinfo.h>

typedef struct {
    uint32_t dwLength, dwMemoryLoad;
    uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile,
             ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

int GlobalMemoryStatusEx(MEMORYSTATUSEX *m)
{
    struct sysinfo si;
    if (m == NULL || m->dwLength < sizeof(MEMORYSTATUSEX) || sysinfo(&si) != 0) return 0;
    uint64_t unit  = si.mem_unit ? si.mem_unit : 1;
    uint64_t total = si.totalram * unit;
    uint64_t avail = (si.freeram + si.bufferram) * unit;
    m->ullTotalPhys     = total;
    m->ullAvailPhys     = avail;
    m->dwMemoryLoad     = total ? (uint32_t)((total - avail) * 100 / total) : 0;
    m->ullTotalPageFile = total + si.totalswap * unit;
    m->ullAvailPageFile = avail + si.freeswap * unit;
    m->ullTotalVirtual  = m->ullAvailVirtual = (uint64_t)1 << 47;
    m->ullAvailExtendedVirtual = 0;
    return 1;
}

/* (-1, -1) asks Windows to trim the working set; here the allocator hands free pages back. */
int SetProcessWorkingSetSize(void *process, intptr_t min, intptr_t max)
{
    (void)process;
    if (min == -1 && max == -1) malloc_trim(0);
    return 1;
}

/* "name.dll" is loaded as "libname.so" from LD_LIBRARY_PATH; a missing one gives NULL as on Windows. */
void *LoadLibrary(const char *name)
{
    char so[256];
    size_t len = strlen(name);
    if (len > 4 && strcmp(name + len - 4, ".dll") == 0) len -= 4;
    snprintf(so, sizeof so, "lib%.*s.so", (int)len, name);
    return dlopen(so, RTLD_NOW);
}
void *GetProcAddress(void *lib, const char *name) { return dlsym(lib, name); }
int FreeLibrary(void *lib) { return dlclose(lib) == 0; }
