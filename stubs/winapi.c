/* Stand-in for the Windows API (user32 and kernel32) on Linux: a small model of a desktop, for running
 * and testing the program under Mono. Built as libuser32.so, with libkernel32.so a link to it.
 * It exports the entry points that src/Native.cs declares and answers them from a table of top-level
 * windows and one low-level mouse hook. Calls that send input or change a window print one line
 * and add it to the record (stub_record). Not part of the program. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef intptr_t (*HOOKPROC)(int code, uintptr_t wparam, intptr_t lparam);
typedef struct { int32_t x, y; } POINT;
typedef struct { POINT pt; uint32_t mouseData, flags, time; uintptr_t extra; } MSLLHOOKSTRUCT;
typedef struct { int32_t dx, dy; uint32_t mouseData, flags, time; uintptr_t extra; } MOUSEINPUT;
typedef struct { uint16_t vk, scan; uint32_t flags, time; uintptr_t extra; } KEYBDINPUT;
typedef struct { uint32_t type; union { MOUSEINPUT mi; KEYBDINPUT ki; } u; } INPUT;

enum { NORMAL, MINIMIZED, MAXIMIZED, CLOSED };
typedef struct { uintptr_t hwnd; uint32_t pid; uint16_t path[260]; int left, top, right, bottom, state; } WINDOW;

#define HOOK_HANDLE 0x4B00
#define PROCESS_BASE 0x7000
static WINDOW windows[64];
static int window_count;
static HOOKPROC hook;
static uintptr_t foreground;
static POINT cursor;
static char record[65536], record_out[65536];

static void note(const char *fmt, ...)
{
    char line[256];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(line, sizeof line - 1, fmt, ap);
    va_end(ap);
    strcat(line, "\n");
    fputs(line, stdout);
    fflush(stdout);
    if (strlen(record) + strlen(line) < sizeof record)
        strcat(record, line);
}

static WINDOW *find(uintptr_t hwnd)
{
    for (int i = 0; i < window_count; i++)
        if (windows[i].hwnd == hwnd && windows[i].state != CLOSED)
            return &windows[i];
    return NULL;
}

static const char *message_name(uintptr_t msg)
{
    switch (msg) {
    case 0x200: return "move";
    case 0x201: return "left down";
    case 0x202: return "left up";
    case 0x204: return "right down";
    case 0x205: return "right up";
    case 0x207: return "middle down";
    case 0x208: return "middle up";
    default: return "other";
    }
}

/* Hands one mouse event to the hook; what the hook does not swallow reaches the desktop. */
static int deliver(uintptr_t msg, uint32_t flags, uintptr_t extra)
{
    MSLLHOOKSTRUCT s = { cursor, 0, flags, 0, extra };
    int swallowed = hook && hook(0, msg, (intptr_t)&s) != 0;
    if (!swallowed && msg != 0x200)
        note("desktop %s %d %d", message_name(msg), cursor.x, cursor.y);
    return swallowed;
}

/* ---- the stand-in's own entries ---- */

void stub_add_window(uintptr_t hwnd, uint32_t pid, const uint16_t *path, int left, int top, int right, int bottom)
{
    if (window_count == 64)
        return;
    WINDOW *w = &windows[window_count++];
    memset(w, 0, sizeof *w);
    w->hwnd = hwnd;
    w->pid = pid;
    for (int i = 0; path[i] && i < 259; i++)
        w->path[i] = path[i];
    w->left = left, w->top = top, w->right = right, w->bottom = bottom;
}

int stub_mouse(uint32_t msg, int x, int y)
{
    cursor.x = x, cursor.y = y;
    return deliver(msg, 0, 0);
}

const char *stub_record(void)
{
    strcpy(record_out, record);
    record[0] = 0;
    return record_out;
}

/* ---- user32 ---- */

uintptr_t SetWindowsHookExW(int id, HOOKPROC proc, uintptr_t module, uint32_t thread)
{
    if (id != 14 || !proc)
        return 0;
    hook = proc;
    return HOOK_HANDLE;
}

int UnhookWindowsHookEx(uintptr_t handle)
{
    if (handle != HOOK_HANDLE || !hook)
        return 0;
    hook = NULL;
    return 1;
}

intptr_t CallNextHookEx(uintptr_t handle, int code, uintptr_t wparam, intptr_t lparam) { return 0; }

uint32_t SendInput(uint32_t count, const INPUT *inputs, int size)
{
    static const struct { uint32_t flag; uintptr_t msg; } buttons[] = {
        { 0x2, 0x201 }, { 0x4, 0x202 }, { 0x8, 0x204 }, { 0x10, 0x205 }, { 0x20, 0x207 }, { 0x40, 0x208 } };
    if (size != sizeof(INPUT))
        return 0;
    for (uint32_t i = 0; i < count; i++) {
        const INPUT *in = &inputs[i];
        if (in->type == 1) {
            note("key %s 0x%02X", in->u.ki.flags & 2 ? "up" : "down", in->u.ki.vk);
            continue;
        }
        for (int b = 0; b < 6; b++)
            if (in->u.mi.flags & buttons[b].flag)
                deliver(buttons[b].msg, 1 /* LLMHF_INJECTED */, in->u.mi.extra);
    }
    return count;
}

uintptr_t WindowFromPoint(POINT p)
{
    for (int i = window_count - 1; i >= 0; i--) {
        WINDOW *w = &windows[i];
        if (w->state != CLOSED && w->state != MINIMIZED &&
            p.x >= w->left && p.x < w->right && p.y >= w->top && p.y < w->bottom)
            return w->hwnd;
    }
    return 0;
}

uintptr_t GetForegroundWindow(void) { return foreground; }

int SetForegroundWindow(uintptr_t hwnd)
{
    if (!find(hwnd))
        return 0;
    foreground = hwnd;
    note("foreground 0x%lX", (unsigned long)hwnd);
    return 1;
}

uintptr_t GetAncestor(uintptr_t hwnd, uint32_t flags) { return find(hwnd) ? hwnd : 0; }

uint32_t GetWindowThreadProcessId(uintptr_t hwnd, uint32_t *pid)
{
    WINDOW *w = find(hwnd);
    if (pid)
        *pid = w ? w->pid : 0;
    return w ? w->pid + 1 : 0;
}

int IsZoomed(uintptr_t hwnd)
{
    WINDOW *w = find(hwnd);
    return w && w->state == MAXIMIZED;
}

int PostMessageW(uintptr_t hwnd, uint32_t msg, uintptr_t wparam, intptr_t lparam)
{
    WINDOW *w = find(hwnd);
    if (!w)
        return 0;
    if (msg == 0x10)
        w->state = CLOSED;
    else if (msg == 0x112 && (wparam & 0xFFF0) == 0xF020)
        w->state = MINIMIZED;
    else if (msg == 0x112 && (wparam & 0xFFF0) == 0xF030)
        w->state = MAXIMIZED;
    else if (msg == 0x112 && (wparam & 0xFFF0) == 0xF120)
        w->state = NORMAL;
    else
        return 1;
    static const char *states[] = { "restored", "minimized", "maximized", "closed" };
    note("window 0x%lX %s", (unsigned long)hwnd, states[w->state]);
    return 1;
}

/* No window of this desktop is an edit control, so no message is answered. */
intptr_t SendMessageW(uintptr_t hwnd, uint32_t msg, uintptr_t wparam, const uint16_t *lparam) { return 0; }

/* ---- kernel32 ---- */

uintptr_t GetModuleHandleW(const uint16_t *name) { return name ? 0 : 0x400000; }

uintptr_t OpenProcess(uint32_t access, int inherit, uint32_t pid)
{
    for (int i = 0; i < window_count; i++)
        if (windows[i].pid == pid)
            return PROCESS_BASE + i;
    return 0;
}

int QueryFullProcessImageNameW(uintptr_t process, uint32_t flags, uint16_t *name, int *size)
{
    int i = (int)(process - PROCESS_BASE), n = 0;
    if (i < 0 || i >= window_count)
        return 0;
    while (windows[i].path[n])
        n++;
    if (n >= *size)
        return 0;
    memcpy(name, windows[i].path, (n + 1) * sizeof(uint16_t));
    *size = n;
    return 1;
}

int CloseHandle(uintptr_t handle) { return handle >= PROCESS_BASE && handle < PROCESS_BASE + 64; }
