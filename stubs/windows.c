/* Stand-in for Windows' user32.dll and kernel32.dll on Linux: the test and example projects build
 * it under both names so that the library's P/Invoke calls are answered here. Memory and processor
 * facts are this machine's own; the screen is a small table of windows. On Windows the real DLLs
 * answer and this file is not built. */
#include <pthread.h>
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

#define WS_CHILD 0x40000000u
#define WS_POPUP 0x80000000u
#define WS_VISIBLE 0x10000000u
#define GW_OWNER 4
#define MAX_WINDOWS 256
#define MAX_TITLE 256

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;
typedef int (*WNDENUMPROC)(intptr_t hwnd, intptr_t lParam);

/* The parent of a WS_CHILD window, the owner of any other. */
struct window { intptr_t handle, parent; uint32_t style; RECT rect; uint16_t title[MAX_TITLE]; int length; };

/* Oldest first, so the newest window is on top. The monitor reads it from its own thread. */
static struct window windows[MAX_WINDOWS];
static int count;
static intptr_t next_handle = 0x10000;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static struct window *find(intptr_t hwnd)
{
    for (int i = 0; i < count; i++)
        if (windows[i].handle == hwnd)
            return &windows[i];
    return NULL;
}

static int is_descendant(const struct window *window, intptr_t ancestor)
{
    while (window && (window->style & WS_CHILD))
    {
        if (window->parent == ancestor)
            return 1;
        window = find(window->parent);
    }
    return 0;
}

intptr_t CreateWindowExW(uint32_t exStyle, const uint16_t *className, const uint16_t *windowName,
                         uint32_t style, int x, int y, int width, int height, intptr_t parent,
                         intptr_t menu, intptr_t instance, void *param)
{
    pthread_mutex_lock(&lock);
    intptr_t hwnd = 0;
    if (count < MAX_WINDOWS)
    {
        struct window *parent_window = find(parent), *window = &windows[count++];
        /* A child's position is relative to its parent. */
        if ((style & WS_CHILD) && parent_window)
        {
            x += parent_window->rect.left;
            y += parent_window->rect.top;
        }
        hwnd = next_handle++;
        *window = (struct window){ hwnd, parent, style, { x, y, x + width, y + height } };
        while (windowName && window->length < MAX_TITLE && windowName[window->length])
        {
            window->title[window->length] = windowName[window->length];
            window->length++;
        }
    }
    pthread_mutex_unlock(&lock);
    return hwnd;
}

/* As on Windows, the window's children and owned windows go with it. Call with the lock held. */
static int destroy(intptr_t hwnd)
{
    struct window *window = find(hwnd);
    if (!window)
        return 0;
    int i = (int)(window - windows);
    memmove(window, window + 1, (size_t)(--count - i) * sizeof *window);
    /* They are newer, so they stand after i. */
    while (i < count)
        if (windows[i].parent != hwnd || !destroy(windows[i].handle))
            i++;
    return 1;
}

int DestroyWindow(intptr_t hwnd)
{
    pthread_mutex_lock(&lock);
    int destroyed = destroy(hwnd);
    pthread_mutex_unlock(&lock);
    return destroyed;
}

intptr_t WindowFromPoint(POINT point)
{
    pthread_mutex_lock(&lock);
    intptr_t hwnd = 0;
    for (int i = count - 1; i >= 0 && !hwnd; i--)
    {
        RECT r = windows[i].rect;
        if ((windows[i].style & WS_VISIBLE) && point.x >= r.left && point.x < r.right
            && point.y >= r.top && point.y < r.bottom)
            hwnd = windows[i].handle;
    }
    pthread_mutex_unlock(&lock);
    return hwnd;
}

intptr_t GetActiveWindow(void)
{
    pthread_mutex_lock(&lock);
    intptr_t hwnd = 0;
    for (int i = count - 1; i >= 0 && !hwnd; i--)
        if ((windows[i].style & (WS_VISIBLE | WS_CHILD)) == WS_VISIBLE)
            hwnd = windows[i].handle;
    pthread_mutex_unlock(&lock);
    return hwnd;
}

int GetWindowRect(intptr_t hwnd, RECT *rect)
{
    pthread_mutex_lock(&lock);
    struct window *window = find(hwnd);
    if (window)
        *rect = window->rect;
    pthread_mutex_unlock(&lock);
    return window != NULL;
}

intptr_t GetParent(intptr_t hwnd)
{
    pthread_mutex_lock(&lock);
    struct window *window = find(hwnd);
    intptr_t parent = window && (window->style & (WS_CHILD | WS_POPUP)) ? window->parent : 0;
    pthread_mutex_unlock(&lock);
    return parent;
}

intptr_t GetWindow(intptr_t hwnd, uint32_t command)
{
    pthread_mutex_lock(&lock);
    struct window *window = find(hwnd);
    intptr_t owner = command == GW_OWNER && window && !(window->style & WS_CHILD) ? window->parent : 0;
    pthread_mutex_unlock(&lock);
    return owner;
}

int EnumChildWindows(intptr_t parent, WNDENUMPROC callback, intptr_t lParam)
{
    /* The callback may call back in, so it runs on a copy taken under the lock. */
    intptr_t children[MAX_WINDOWS];
    int found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < count; i++)
        if (is_descendant(&windows[i], parent))
            children[found++] = windows[i].handle;
    pthread_mutex_unlock(&lock);
    for (int i = 0; i < found && callback(children[i], lParam); i++)
        ;
    return 1;
}

int GetWindowTextLengthW(intptr_t hwnd)
{
    pthread_mutex_lock(&lock);
    struct window *window = find(hwnd);
    int length = window ? window->length : 0;
    pthread_mutex_unlock(&lock);
    return length;
}

int GetWindowTextW(intptr_t hwnd, uint16_t *text, int maxCount)
{
    if (maxCount <= 0)
        return 0;
    pthread_mutex_lock(&lock);
    struct window *window = find(hwnd);
    int length = window ? window->length : 0;
    if (length > maxCount - 1)
        length = maxCount - 1;
    if (window)
        memcpy(text, window->title, (size_t)length * sizeof *text);
    text[length] = 0;
    pthread_mutex_unlock(&lock);
    return length;
}
