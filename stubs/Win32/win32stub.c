/*
 * Stand-in for the Windows calls behind the remote power management plug-in's DllImports
 * (kernel32.dll, advapi32.dll, wtsapi32.dll), mapped to this library by
 * RemotePowerManagement.ServicePlugIn.dll.config. WTSSendMessage asks on the terminal and reads
 * the answer (y or n) from standard input; InitiateSystemShutdown prints what it was asked and
 * shuts nothing down; the token, handle and session calls succeed.
 */
#include <stdio.h>
#include <stdint.h>
#include <unistd.h>

#define IDYES 6
#define IDNO 7

int WTSGetActiveConsoleSessionId(void)
{
    return 1;
}

int WTSSendMessage(void *server, int sessionId, const char *title, int titleLength,
                   const char *message, int messageLength, int style, int timeout,
                   int *response, int wait)
{
    char line[256];

    printf("[%s] %s (y/n)\n", title, message);
    fflush(stdout);
    for (;;) {
        if (fgets(line, sizeof line, stdin) == NULL) {
            /* No answer will come: wait on, as a session whose user is away,
               until the runtime interrupts the thread to end it. */
            pause();
            *response = 0;
            return 0;
        }
        if (line[0] == 'y' || line[0] == 'Y') {
            *response = IDYES;
            return 1;
        }
        if (line[0] == 'n' || line[0] == 'N') {
            *response = IDNO;
            return 1;
        }
    }
}

intptr_t GetCurrentProcess(void)
{
    return -1;
}

int OpenProcessToken(intptr_t process, int access, intptr_t *token)
{
    *token = 1;
    return 1;
}

int LookupPrivilegeValue(const char *host, const char *name, int64_t *luid)
{
    *luid = 19;
    return 1;
}

int AdjustTokenPrivileges(intptr_t token, int disableAll, void *newState, int length,
                          void *previousState, void *returnLength)
{
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return 1;
}

int SetProcessShutdownParameters(int level, int flags)
{
    return 1;
}

int InitiateSystemShutdown(const char *machine, const char *message, int timeout,
                           int forceAppsClosed, int rebootAfterShutdown)
{
    printf("Shutdown requested: message \"%s\", timeout %d s, force %s, reboot %s\n",
           message, timeout, forceAppsClosed ? "yes" : "no", rebootAfterShutdown ? "yes" : "no");
    fflush(stdout);
    return 1;
}
