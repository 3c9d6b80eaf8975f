/*
 * Stand-in for the Windows user32.dll functions that the agent calls here (see README):
 *  - desktops: CreateDesktop, GetThreadDesktop, SetThreadDesktop, SwitchDesktop, OpenInputDesktop,
 *    GetUserObjectInformation and CloseDesktop keep a small table of named desktops, the desktop of
 *    each thread and the input desktop (this display shows one screen whatever the input desktop);
 *  - windows: SetForegroundWindow records the foreground window; GetSystemMenu, GetMenuItemCount
 *    and RemoveMenu keep each window's system-menu item count; SendMessage answers the text
 *    messages for windows of other programs, of which there are none here;
 *  - SetWinEventHook/UnhookWinEvent keep the hook (no other program raises window events here);
 *  - input: GetLastInputInfo reads the X display's idle time (MIT-SCREEN-SAVER) and SendInput moves
 *    the X pointer (XTEST), both through the display in $DISPLAY; without a display, the last input
 *    is the last SendInput or the library's load;
 *  - LockWorkStation reports the lock on stderr (there is no Windows session to lock).
 * Entry points: the plain name, and the A/W names where the callers use a character set.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static DWORD tick_count(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts); /* the clock of Mono's Environment.TickCount */
    return (DWORD)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

static DWORD thread_id(void)
{
    return (DWORD)syscall(SYS_gettid);
}

/* ---- desktops ---------------------------------------------------------------------------- */

#define MAX_DESKTOPS 16
#define MAX_HANDLES 64
#define MAX_THREADS 256
#define DESKTOP_HANDLE(i) ((void *)(uintptr_t)(0xD000 + (i)))
#define UOI_NAME 2

/* Desktops by name; handles opened on them (handle 0 is the default desktop's, never closed). */
static char desktop_names[MAX_DESKTOPS][64] = { "Default" };
static int desktop_count = 1;
static int handle_desktops[MAX_HANDLES] = { 0 };
static int handle_open[MAX_HANDLES] = { 1 };
static int input_desktop = 0;
static DWORD thread_ids[MAX_THREADS];
static int thread_handles[MAX_THREADS];
static int thread_count = 0;

/* The desktop a handle is open on, or -1. */
static int desktop_of(void *handle)
{
    uintptr_t i = (uintptr_t)handle - 0xD000;
    return (i < MAX_HANDLES && handle_open[i]) ? handle_desktops[i] : -1;
}

static void *open_handle(int desktop)
{
    for (int i = 1; i < MAX_HANDLES; i++)
        if (!handle_open[i]) {
            handle_open[i] = 1;
            handle_desktops[i] = desktop;
            return DESKTOP_HANDLE(i);
        }
    return NULL;
}

static int find_thread(DWORD tid)
{
    for (int i = 0; i < thread_count; i++)
        if (thread_ids[i] == tid)
            return i;
    return -1;
}

static void *create_desktop(const char *name)
{
    int d;
    void *handle = NULL;
    pthread_mutex_lock(&lock);
    for (d = 0; d < desktop_count && strcmp(desktop_names[d], name) != 0; d++)
        ;
    if (d == desktop_count && desktop_count < MAX_DESKTOPS)
        snprintf(desktop_names[desktop_count++], sizeof desktop_names[0], "%s", name);
    if (d < desktop_count)
        handle = open_handle(d);
    pthread_mutex_unlock(&lock);
    return handle;
}

/* HDESK CreateDesktop(LPCTSTR name, LPCTSTR device, DEVMODE *mode, DWORD flags, ACCESS_MASK, SA *):
 * opens the desktop of that name, creating it if there is none. */
void *CreateDesktopA(const char *name, void *device, void *devmode, DWORD flags, DWORD access, void *sa)
{
    (void)device; (void)devmode; (void)flags; (void)access; (void)sa;
    return name ? create_desktop(name) : NULL;
}

void *CreateDesktop(const char *name, void *device, void *devmode, DWORD flags, DWORD access, void *sa)
{
    return CreateDesktopA(name, device, devmode, flags, access, sa);
}

void *CreateDesktopW(const uint16_t *name, void *device, void *devmode, DWORD flags, DWORD access, void *sa)
{
    char narrow[64];
    int n = 0;
    if (!name)
        return NULL;
    while (name[n] && n < (int)sizeof narrow - 1) {
        narrow[n] = name[n] < 0x80 ? (char)name[n] : '?';
        n++;
    }
    narrow[n] = 0;
    return CreateDesktopA(narrow, device, devmode, flags, access, sa);
}

/* HDESK GetThreadDesktop(DWORD threadId): a thread is on the default desktop until it moves. */
void *GetThreadDesktop(DWORD threadId)
{
    pthread_mutex_lock(&lock);
    int t = find_thread(threadId);
    int h = t >= 0 ? thread_handles[t] : 0;
    pthread_mutex_unlock(&lock);
    return DESKTOP_HANDLE(h);
}

/* BOOL SetThreadDesktop(HDESK) */
BOOL SetThreadDesktop(void *desktop)
{
    BOOL ok = 0;
    pthread_mutex_lock(&lock);
    if (desktop_of(desktop) >= 0) {
        int t = find_thread(thread_id());
        if (t < 0 && thread_count < MAX_THREADS) {
            t = thread_count++;
            thread_ids[t] = thread_id();
        }
        if (t >= 0) {
            thread_handles[t] = (int)((uintptr_t)desktop - 0xD000);
            ok = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* BOOL SwitchDesktop(HDESK): makes it the desktop that receives the user's input. */
BOOL SwitchDesktop(void *desktop)
{
    pthread_mutex_lock(&lock);
    int d = desktop_of(desktop);
    if (d >= 0)
        input_desktop = d;
    pthread_mutex_unlock(&lock);
    return d >= 0;
}

/* HDESK OpenInputDesktop(DWORD flags, BOOL inherit, ACCESS_MASK access): a new handle. */
void *OpenInputDesktop(DWORD flags, BOOL inherit, DWORD access)
{
    (void)flags; (void)inherit; (void)access;
    pthread_mutex_lock(&lock);
    void *handle = open_handle(input_desktop);
    pthread_mutex_unlock(&lock);
    return handle;
}

/* BOOL CloseDesktop(HDESK): the default desktop's first handle stays open. */
BOOL CloseDesktop(void *desktop)
{
    uintptr_t i = (uintptr_t)desktop - 0xD000;
    pthread_mutex_lock(&lock);
    int d = desktop_of(desktop);
    if (d >= 0 && i > 0)
        handle_open[i] = 0;
    pthread_mutex_unlock(&lock);
    return d >= 0;
}

/* BOOL GetUserObjectInformation(HANDLE, int index, void *info, DWORD length, DWORD *needed):
 * UOI_NAME of a desktop. */
BOOL GetUserObjectInformationA(void *object, int32_t index, void *info, DWORD length, DWORD *needed)
{
    char name[64];
    pthread_mutex_lock(&lock);
    int d = desktop_of(object);
    if (d >= 0)
        memcpy(name, desktop_names[d], sizeof name);
    pthread_mutex_unlock(&lock);
    if (d < 0 || index != UOI_NAME)
        return 0;
    DWORD size = (DWORD)strlen(name) + 1;
    if (needed)
        *needed = size;
    if (!info || length < size)
        return 0;
    memcpy(info, name, size);
    return 1;
}

BOOL GetUserObjectInformation(void *object, int32_t index, void *info, DWORD length, DWORD *needed)
{
    return GetUserObjectInformationA(object, index, info, length, needed);
}

BOOL GetUserObjectInformationW(void *object, int32_t index, void *info, DWORD length, DWORD *needed)
{
    char name[64];
    DWORD narrowNeeded = 0;
    GetUserObjectInformationA(object, index, name, sizeof name, &narrowNeeded);
    if (narrowNeeded == 0)
        return 0;
    DWORD size = narrowNeeded * 2;
    if (needed)
        *needed = size;
    if (!info || length < size)
        return 0;
    for (DWORD i = 0; i < narrowNeeded; i++)
        ((uint16_t *)info)[i] = (unsigned char)name[i];
    return 1;
}

/* ---- windows and menus ------------------------------------------------------------------- */

#define MAX_MENUS 64
#define SYSTEM_MENU_ITEMS 7 /* Restore, Move, Size, Minimize, Maximize, separator, Close */
#define MF_BYPOSITION 0x400

static void *foreground_window;
static void *menu_windows[MAX_MENUS];
static int menu_counts[MAX_MENUS];
static int menu_count;

/* BOOL SetForegroundWindow(HWND) */
BOOL SetForegroundWindow(void *window)
{
    pthread_mutex_lock(&lock);
    if (window)
        foreground_window = window;
    pthread_mutex_unlock(&lock);
    return window != NULL;
}

/* HMENU GetSystemMenu(HWND, BOOL revert): the window's copy of the system menu; revert restores it. */
void *GetSystemMenu(void *window, BOOL revert)
{
    void *menu = NULL;
    pthread_mutex_lock(&lock);
    int i;
    for (i = 0; i < menu_count && menu_windows[i] != window; i++)
        ;
    if (i == menu_count && menu_count < MAX_MENUS) {
        menu_windows[i] = window;
        menu_counts[i] = SYSTEM_MENU_ITEMS;
        menu_count++;
    }
    if (i < menu_count) {
        if (revert)
            menu_counts[i] = SYSTEM_MENU_ITEMS;
        else
            menu = (void *)(uintptr_t)(0xE000 + i);
    }
    pthread_mutex_unlock(&lock);
    return menu;
}

static int menu_index(void *menu)
{
    uintptr_t i = (uintptr_t)menu - 0xE000;
    return i < (uintptr_t)menu_count ? (int)i : -1;
}

/* int GetMenuItemCount(HMENU) */
int32_t GetMenuItemCount(void *menu)
{
    pthread_mutex_lock(&lock);
    int i = menu_index(menu);
    int count = i >= 0 ? menu_counts[i] : -1;
    pthread_mutex_unlock(&lock);
    return count;
}

/* BOOL RemoveMenu(HMENU, UINT position, UINT flags): only positions are used here. */
BOOL RemoveMenu(void *menu, int32_t position, int32_t flags)
{
    BOOL ok = 0;
    pthread_mutex_lock(&lock);
    int i = menu_index(menu);
    if (i >= 0 && (flags & MF_BYPOSITION) && position >= 0 && position < menu_counts[i]) {
        menu_counts[i]--;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* LRESULT SendMessage(HWND, UINT, WPARAM, LPARAM): the agent sends WM_GETTEXTLENGTH and WM_GETTEXT
 * to other programs' windows; none exist here, so each has empty text. */
#define WM_GETTEXT 0x000D
static intptr_t send_message(void *window, uint32_t message, intptr_t wparam, intptr_t lparam, int wide)
{
    (void)window;
    if (message == WM_GETTEXT && lparam && (int32_t)wparam > 0) {
        if (wide)
            *(uint16_t *)lparam = 0;
        else
            *(char *)lparam = 0;
    }
    return 0;
}

intptr_t SendMessage(void *window, uint32_t message, intptr_t wparam, intptr_t lparam)
{
    return send_message(window, message, wparam, lparam, 0);
}

intptr_t SendMessageA(void *window, uint32_t message, intptr_t wparam, intptr_t lparam)
{
    return send_message(window, message, wparam, lparam, 0);
}

intptr_t SendMessageW(void *window, uint32_t message, intptr_t wparam, intptr_t lparam)
{
    return send_message(window, message, wparam, lparam, 1);
}

/* ---- window-event hooks ------------------------------------------------------------------ */

typedef void (*WinEventProc)(void *, DWORD, void *, int32_t, int32_t, DWORD, DWORD);
#define MAX_HOOKS 8
static WinEventProc hooks[MAX_HOOKS];

/* HWINEVENTHOOK SetWinEventHook(DWORD min, DWORD max, HMODULE, WINEVENTPROC, DWORD process,
 * DWORD thread, DWORD flags) */
void *SetWinEventHook(DWORD eventMin, DWORD eventMax, void *module, WinEventProc proc,
                      DWORD process, DWORD thread, DWORD flags)
{
    (void)eventMin; (void)eventMax; (void)module; (void)process; (void)thread; (void)flags;
    void *hook = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HOOKS && proc; i++)
        if (!hooks[i]) {
            hooks[i] = proc;
            hook = (void *)(uintptr_t)(0xF000 + i);
            break;
        }
    pthread_mutex_unlock(&lock);
    return hook;
}

/* BOOL UnhookWinEvent(HWINEVENTHOOK) */
BOOL UnhookWinEvent(void *hook)
{
    uintptr_t i = (uintptr_t)hook - 0xF000;
    BOOL ok = 0;
    pthread_mutex_lock(&lock);
    if (i < MAX_HOOKS && hooks[i]) {
        hooks[i] = NULL;
        ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* ---- input ------------------------------------------------------------------------------- */

typedef struct { void *window; int32_t state, kind; unsigned long til_or_since, idle, event_mask; } XScreenSaverInfo;

static DWORD last_input_tick;
static void *display;
static int (*x_flush)(void *);
static int (*xss_query)(void *, unsigned long, XScreenSaverInfo *);
static unsigned long (*x_root)(void *);
static int (*xtest_motion)(void *, int, int, unsigned long);

__attribute__((constructor)) static void on_load(void)
{
    last_input_tick = tick_count();
}

/* Opens the X display once (under the lock); NULL without one. */
static void *x_display(void)
{
    static int tried;
    if (!tried) {
        tried = 1;
        void *x11 = dlopen("libX11.so.6", RTLD_NOW);
        void *(*x_open)(const char *) = x11 ? (void *(*)(const char *))dlsym(x11, "XOpenDisplay") : NULL;
        if (x_open && (display = x_open(NULL))) {
            x_flush = (int (*)(void *))dlsym(x11, "XFlush");
            x_root = (unsigned long (*)(void *))dlsym(x11, "XDefaultRootWindow");
            void *xss = dlopen("libXss.so.1", RTLD_NOW);
            void *xtst = dlopen("libXtst.so.6", RTLD_NOW);
            xss_query = xss ? (int (*)(void *, unsigned long, XScreenSaverInfo *))dlsym(xss, "XScreenSaverQueryInfo") : NULL;
            xtest_motion = xtst ? (int (*)(void *, int, int, unsigned long))dlsym(xtst, "XTestFakeRelativeMotionEvent") : NULL;
        }
    }
    return display;
}

typedef struct { DWORD cbSize; DWORD dwTime; } LASTINPUTINFO;

/* BOOL GetLastInputInfo(LASTINPUTINFO *): dwTime is the tick count of the last input. */
BOOL GetLastInputInfo(LASTINPUTINFO *info)
{
    if (!info || info->cbSize != sizeof(LASTINPUTINFO))
        return 0;
    XScreenSaverInfo xss;
    pthread_mutex_lock(&lock);
    DWORD now = tick_count();
    if (x_display() && xss_query && x_root && xss_query(display, x_root(display), &xss))
        info->dwTime = now - (DWORD)xss.idle;
    else
        info->dwTime = last_input_tick;
    pthread_mutex_unlock(&lock);
    return 1;
}

#define INPUT_MOUSE 0
#define MOUSEEVENTF_MOVE 0x0001
typedef struct { int32_t dx, dy; DWORD mouseData, dwFlags, time; uintptr_t dwExtraInfo; } MOUSEINPUT;

/* UINT SendInput(UINT count, INPUT *inputs, int size): relative mouse moves; each INPUT is its type
 * followed by the union, which starts at pointer alignment. */
uint32_t SendInput(uint32_t count, const unsigned char *inputs, int32_t size)
{
    uint32_t sent = 0;
    if (!inputs || size < (int32_t)(sizeof(void *) + sizeof(MOUSEINPUT)))
        return 0;
    pthread_mutex_lock(&lock);
    for (uint32_t i = 0; i < count; i++) {
        const unsigned char *input = inputs + (size_t)i * size;
        MOUSEINPUT mouse;
        if (*(const DWORD *)input != INPUT_MOUSE)
            continue;
        memcpy(&mouse, input + sizeof(void *), sizeof mouse);
        if ((mouse.dwFlags & MOUSEEVENTF_MOVE) && x_display() && xtest_motion)
            xtest_motion(display, mouse.dx, mouse.dy, 0);
        sent++;
    }
    if (display && x_flush)
        x_flush(display);
    last_input_tick = tick_count();
    pthread_mutex_unlock(&lock);
    return sent;
}

/* BOOL LockWorkStation(void) */
BOOL LockWorkStation(void)
{
    fprintf(stderr, "user32 stand-in: LockWorkStation - the workstation is locked\n");
    return 1;
}
