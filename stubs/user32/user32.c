/*
 * Stands in for the Windows user32 library on Linux: the window entry points the programs call
 * through P/Invoke (mapped by <dllmap dll="user32.dll"> in each program's App.config).
 *
 * The desktop is simulated. The top-level windows are the lines of the text file named by the
 * environment variable USER32_WINDOWS (read again on every call, so a run or test can change it while
 * a program waits); no variable or no file means no windows. A window's handle is its line number
 * (from 1). A line holds tab-separated fields; a field "prop:NAME=VALUE" is a window property
 * (as SetProp would store it), for example "prop:SED2hostroot=4242"; "title=TEXT" is its caption
 * (FindWindow, WM_GETTEXT), "parent=N" makes it a child of window N (EnumChildWindows). A window that is
 * sent WM_CLOSE or SC_CLOSE is closed: its line is emptied (the handles of the others stay).
 * kernel32's SetLastError is here too (a <dllentry> maps it).
 * mouse_event is not simulated: it presses and releases buttons on the X display the program runs on
 * (XTest, loaded when there), where the pointer is, so a click lands on the window under it.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t (*EnumWindowsProc)(intptr_t hwnd, int32_t lParam);
typedef int32_t (*EnumChildProc)(intptr_t hwnd, const char *lParam);

#define LINE_MAX_LEN 4096

/* Copies line number hwnd (from 1) of the windows file into line; returns 0 if there is no such window. */
static int window_line(intptr_t hwnd, char *line)
{
    const char *path = getenv("USER32_WINDOWS");
    FILE *file = (path != NULL && hwnd > 0) ? fopen(path, "r") : NULL;
    int found = 0;
    if (file == NULL)
    {
        return 0;
    }
    for (intptr_t n = 1; fgets(line, LINE_MAX_LEN, file) != NULL; n++)
    {
        if (n == hwnd)
        {
            line[strcspn(line, "\r\n")] = '\0';
            found = 1;
            break;
        }
    }
    fclose(file);
    return found;
}

/* Finds the field "KEY=" in a window line; returns its value (up to the next tab) or NULL. */
static const char *window_field(const char *line, const char *key, char *value)
{
    size_t keyLen = strlen(key);
    for (const char *field = line; *field != '\0'; )
    {
        size_t fieldLen = strcspn(field, "\t");
        if (fieldLen > keyLen && strncmp(field, key, keyLen) == 0 && field[keyLen] == '=')
        {
            size_t valueLen = fieldLen - keyLen - 1;
            memcpy(value, field + keyLen + 1, valueLen);
            value[valueLen] = '\0';
            return value;
        }
        field += fieldLen;
        if (*field == '\t')
        {
            field++;
        }
    }
    return NULL;
}

/* Calls callback for each top-level window until it returns 0. */
int32_t EnumWindows(EnumWindowsProc callback, int32_t lParam)
{
    char line[LINE_MAX_LEN];
    for (intptr_t hwnd = 1; window_line(hwnd, line); hwnd++)
    {
        if (callback(hwnd, lParam) == 0)
        {
            break;
        }
    }
    return 1;
}

/* Returns the value of the window's property name, or 0 (NULL) if it has none. */
intptr_t GetProp(intptr_t hwnd, const char *name)
{
    char line[LINE_MAX_LEN];
    char key[LINE_MAX_LEN];
    char value[LINE_MAX_LEN];
    snprintf(key, sizeof key, "prop:%s", name);
    if (!window_line(hwnd, line) || window_field(line, key, value) == NULL)
    {
        return 0;
    }
    return (intptr_t)strtoll(value, NULL, 0);
}

/* Returns the first window whose caption is title, or 0. */
intptr_t FindWindow(const char *className, const char *title)
{
    char line[LINE_MAX_LEN];
    char value[LINE_MAX_LEN];
    for (intptr_t hwnd = 1; window_line(hwnd, line); hwnd++)
    {
        if (title != NULL && window_field(line, "title", value) != NULL && strcmp(value, title) == 0)
        {
            return hwnd;
        }
    }
    return 0;
}

/* Calls callback for each child of parent until it returns 0. */
int32_t EnumChildWindows(intptr_t parent, EnumChildProc callback, const char *lParam)
{
    char line[LINE_MAX_LEN];
    char value[LINE_MAX_LEN];
    for (intptr_t hwnd = 1; window_line(hwnd, line); hwnd++)
    {
        if (window_field(line, "parent", value) != NULL && strtoll(value, NULL, 0) == parent && callback(hwnd, lParam) == 0)
        {
            break;
        }
    }
    return 1;
}

/* Empties line hwnd of the windows file. */
static void close_window(intptr_t hwnd)
{
    const char *path = getenv("USER32_WINDOWS");
    char line[LINE_MAX_LEN];
    char text[64 * LINE_MAX_LEN] = "";
    FILE *file = path != NULL ? fopen(path, "r") : NULL;
    if (file == NULL)
    {
        return;
    }
    for (intptr_t n = 1; fgets(line, LINE_MAX_LEN, file) != NULL && strlen(text) + LINE_MAX_LEN < sizeof text; n++)
    {
        strcat(text, n == hwnd ? "\n" : line);
    }
    fclose(file);
    file = fopen(path, "w");
    fputs(text, file);
    fclose(file);
}

/* WM_CLOSE and WM_SYSCOMMAND/SC_CLOSE close the window; WM_GETTEXT copies its caption into lParam. */
intptr_t SendMessage(intptr_t hwnd, int32_t msg, intptr_t wParam, intptr_t lParam)
{
    char line[LINE_MAX_LEN];
    char value[LINE_MAX_LEN];
    if (!window_line(hwnd, line))
    {
        return 0;
    }
    if (msg == 0x0010 || (msg == 0x0112 && wParam == 0xF060))
    {
        close_window(hwnd);
    }
    else if (msg == 0x000D && window_field(line, "title", value) != NULL && wParam > 0)
    {
        snprintf((char *)lParam, (size_t)wParam, "%s", value);
        return (intptr_t)strlen((char *)lParam);
    }
    return 0;
}

static int32_t lastError;

/* kernel32: sets the calling code's last error. */
int32_t SetLastError(int32_t code)
{
    lastError = code;
    return 0;
}

/* Presses (LEFTDOWN 0x02, RIGHTDOWN 0x08) and releases (LEFTUP 0x04, RIGHTUP 0x10) buttons at the pointer
   on the X display of DISPLAY; without a display or the X libraries it does nothing. */
void mouse_event(uint32_t flags, uint32_t dx, uint32_t dy, uint32_t data, intptr_t extraInfo)
{
    void *x11 = dlopen("libX11.so.6", RTLD_LAZY);
    void *xtst = dlopen("libXtst.so.6", RTLD_LAZY);
    void *(*openDisplay)(const char *) = x11 != NULL ? (void *(*)(const char *))dlsym(x11, "XOpenDisplay") : NULL;
    int (*closeDisplay)(void *) = x11 != NULL ? (int (*)(void *))dlsym(x11, "XCloseDisplay") : NULL;
    int (*fakeButton)(void *, unsigned int, int, unsigned long) =
        xtst != NULL ? (int (*)(void *, unsigned int, int, unsigned long))dlsym(xtst, "XTestFakeButtonEvent") : NULL;
    void *display = openDisplay != NULL && closeDisplay != NULL && fakeButton != NULL ? openDisplay(NULL) : NULL;
    if (display != NULL)
    {
        if (flags & 0x02) fakeButton(display, 1, 1, 0);
        if (flags & 0x04) fakeButton(display, 1, 0, 0);
        if (flags & 0x08) fakeButton(display, 3, 1, 0);
        if (flags & 0x10) fakeButton(display, 3, 0, 0);
        closeDisplay(display);
    }
}
