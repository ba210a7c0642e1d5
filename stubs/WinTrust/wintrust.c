/* Stand-in for Windows' wintrust.dll (Authenticode), built as libwintrust.so, to which
 * BravaTo.exe.config maps "wintrust.dll". WinVerifyTrust hands the file named in its
 * WINTRUST_DATA (a file check, WTD_CHOICE_FILE) to Debian's `osslsigncode verify`, which checks
 * the file's embedded signature against its digest and its certificate chain against the
 * machine's trusted roots (/etc/ssl/certs/ca-certificates.crt, or the file the environment
 * variable WINTRUST_CAFILE names), and answers 0 (trusted) when osslsigncode succeeds,
 * TRUST_E_NOSIGNATURE when the file can't be checked at all and TRUST_E_SUBJECT_NOT_TRUSTED
 * otherwise. Under Mono the file path arrives as UTF-8 text. */
#include <stdint.h>
#include <stdlib.h>
#include <spawn.h>
#include <sys/wait.h>
#include <fcntl.h>
#include <unistd.h>

extern char **environ;

typedef struct {
    uint32_t cbStruct;
    const char *pcwszFilePath;
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

#define TRUST_E_NOSIGNATURE 0x800B0100u
#define TRUST_E_SUBJECT_NOT_TRUSTED 0x800B0004u
#define WTD_CHOICE_FILE 1

uint32_t WinVerifyTrust(void *hwnd, void *action, WINTRUST_DATA *data)
{
    (void)hwnd;
    (void)action;
    if (data == NULL || data->dwUnionChoice != WTD_CHOICE_FILE || data->pFile == NULL || data->pFile->pcwszFilePath == NULL)
        return TRUST_E_NOSIGNATURE;

    const char *cafile = getenv("WINTRUST_CAFILE");
    char *argv[] = { "osslsigncode", "verify", "-in", (char *)data->pFile->pcwszFilePath,
                     cafile ? "-CAfile" : NULL, (char *)cafile, NULL };

    posix_spawn_file_actions_t quiet;
    posix_spawn_file_actions_init(&quiet);
    posix_spawn_file_actions_addopen(&quiet, 1, "/dev/null", O_WRONLY, 0);
    posix_spawn_file_actions_addopen(&quiet, 2, "/dev/null", O_WRONLY, 0);
    pid_t pid;
    int status;
    int started = posix_spawnp(&pid, "osslsigncode", &quiet, NULL, argv, environ);
    posix_spawn_file_actions_destroy(&quiet);
    if (started != 0 || waitpid(pid, &status, 0) != pid)
        return TRUST_E_NOSIGNATURE;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 0 : TRUST_E_SUBJECT_NOT_TRUSTED;
}
