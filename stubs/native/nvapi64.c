/* Stand-in for the NVIDIA driver library nvapi64.dll, for running GamingOptimizer under Mono on
 * Linux (loaded as libnvapi64.so through the kernel32 stand-in's LoadLibrary). It answers the three
 * interfaces that HardwareMonitor asks for. The GPU's temperature is the setting GPU_TEMP (°C);
 * without it no GPU is enumerated, as on a PC without an NVIDIA card. */
#include <stdint.h>
#include <stdlib.h>

#define NVAPI_OK                           0
#define NVAPI_NVIDIA_DEVICE_NOT_FOUND     -6
#define NVAPI_INCOMPATIBLE_STRUCT_VERSION -9

typedef struct {
    uint32_t version, count;
    struct { int32_t controller; uint32_t defaultMinTemp, defaultMaxTemp, currentTemp, target; } sensor[3];
} NV_GPU_THERMAL_SETTINGS;

static int gpu; /* the one GPU handle points here */

static int initialize(void) { return NVAPI_OK; }

static int enum_physical_gpus(void **handles, int *count)
{
    *count = 0;
    if (getenv("GPU_TEMP") == NULL) return NVAPI_NVIDIA_DEVICE_NOT_FOUND;
    handles[0] = &gpu;
    *count = 1;
    return NVAPI_OK;
}

static int get_thermal_settings(void *handle, uint32_t index, NV_GPU_THERMAL_SETTINGS *s)
{
    (void)handle; (void)index;
    const char *temp = getenv("GPU_TEMP");
    if (s->version != ((1u << 16) | sizeof *s) && s->version != ((2u << 16) | sizeof *s))
        return NVAPI_INCOMPATIBLE_STRUCT_VERSION;
    s->count = 1;
    s->sensor[0].controller     = 1; /* GPU internal */
    s->sensor[0].defaultMinTemp = 0;
    s->sensor[0].defaultMaxTemp = 127;
    s->sensor[0].currentTemp    = temp ? (uint32_t)atoi(temp) : 0;
    s->sensor[0].target         = 1; /* GPU */
    return NVAPI_OK;
}

void *nvapi_QueryInterface(unsigned id)
{
    switch (id)
    {
        case 0x0150E828u: return (void *)initialize;
        case 0xE5AC921Fu: return (void *)enum_physical_gpus;
        case 0xE3640A56u: return (void *)get_thermal_settings;
        default:          return NULL;
    }
}
