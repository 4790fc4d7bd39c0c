/* Stand-in for Windows' user32.dll and kernel32.dll on Linux: the test and example projects build
 * it under both names so that the library's P/Invoke calls are answered here. Memory and processor
 * facts are this machine's own. On Windows the real DLLs answer and this file is not built. */
#include <stdint.h>
#include <string.h>
#include <sys/utsname.h>
#include <unistd.h>

typedef struct
{
    uint32_t dwLength, dwMemoryLoad;
    uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile;
    uint64_t ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

int GlobalMemoryStatusEx(MEMORYSTATUSEX *status)
{
    /* As on Windows, the caller must set dwLength to the structure's size. */
    if (status->dwLength != sizeof *status)
        return 0;
    uint64_t page = (uint64_t)sysconf(_SC_PAGESIZE);
    status->ullTotalPhys = page * (uint64_t)sysconf(_SC_PHYS_PAGES);
    status->ullAvailPhys = page * (uint64_t)sysconf(_SC_AVPHYS_PAGES);
    return 1;
}

int IsWow64Process2(intptr_t process, uint16_t *processMachine, uint16_t *nativeMachine)
{
    struct utsname name;
    if (uname(&name) != 0)
        return 0;
    /* IMAGE_FILE_MACHINE_UNKNOWN: the process does not run under WOW64. */
    *processMachine = 0;
    *nativeMachine = strcmp(name.machine, "x86_64") == 0 ? 0x8664
                   : strcmp(name.machine, "aarch64") == 0 ? 0xAA64 : 0;
    return 1;
}

intptr_t GetCurrentProcess(void)
{
    return -1;
}
