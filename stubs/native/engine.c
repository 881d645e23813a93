/* Stands in for the product's native engine, which is not in this repository: built as
 * myTalkeyLib2.dll (001, wrapper myTalkeyLib) and, with -DRENROLOR, as myRenroLor.dll (003,
 * wrapper myRenroLor). It does no cryptography. Its state lives in the folder named by
 * ENGINE_STANDIN_DIR (default $HOME/.engine-standin), shared by both builds:
 *   token      connected while it exists; it holds the PIN
 *   attempts   PIN attempts left (MAX_ATTEMPTS when absent); logged: the user is logged in
 *   certs      one address a line: the addresses that have a certificate
 *   engine.log LogWrite lines and the calls of the client programs, which are not here
 *   destroyed  destroyed mail ids; opens-<id>: times a container was opened
 *   profile    the default security profile of new mails (0 when absent)
 * Licence: LicenseLeftDays is 0 and IsPerm false, always.
 * Strings are UTF-8 in; returned strings are malloc'ed (the wrappers free() them). */
#include <ctype.h>
#include <dirent.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#ifdef RENROLOR
#define NAME(talkey, wellemex) wellemex
#else
#define NAME(talkey, wellemex) talkey
#endif

typedef int BOOL;
#define MAX_ATTEMPTS 3
#define MAGIC "ENGINE-STANDIN-CONTAINER\n"

enum { EXC_TOKEN_IS_NOT_CONNECTED = 1, EXC_KEY_NOT_FOUND = 2, EXC_KEY_NOT_OPENED = 3, EXC_UNKNOWN = 10, EXC_DECRYPT_21 = 21,
       EXC_TIME_KEY_EXPIRED = 23, EXC_COUNT_KEY_EXPIRED = 24, EXC_TIME_KEY_NOT_YET = 231,
       BAD_PIN = 160, TOKEN_BLOCKED = 164 };

static char *state_path(const char *name)
{
    static char buf[4096];
    const char *dir = getenv("ENGINE_STANDIN_DIR");
    char home[2048];
    if (!dir || !*dir) {
        snprintf(home, sizeof home, "%s/.engine-standin", getenv("HOME") ? getenv("HOME") : ".");
        dir = home;
    }
    mkdir(dir, 0700);
    snprintf(buf, sizeof buf, "%s/%s", dir, name);
    return buf;
}

static char *read_all(const char *file, long *len)
{
    FILE *f = fopen(file, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *buf = malloc(n + 1);
    n = (long)fread(buf, 1, n, f);
    fclose(f);
    buf[n] = 0;
    if (len) *len = n;
    return buf;
}

static int write_all(const char *file, const char *data, long len)
{
    FILE *f = fopen(file, "wb");
    if (!f) return 0;
    int ok = fwrite(data, 1, len, f) == (size_t)len;
    return fclose(f) == 0 && ok;
}

static int state_int(const char *name, int dflt)
{
    char *s = read_all(state_path(name), NULL);
    int v = s ? atoi(s) : dflt;
    free(s);
    return v;
}

static void set_state_int(const char *name, int v)
{
    char s[32];
    snprintf(s, sizeof s, "%d\n", v);
    write_all(state_path(name), s, strlen(s));
}

static void log_line(const char *fmt, ...)
{
    FILE *f = fopen(state_path("engine.log"), "a");
    if (!f) return;
    char stamp[32];
    time_t now = time(NULL);
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S ", localtime(&now));
    fputs(stamp, f);
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* 1 when the file `name` of the state folder has the line `value` (case-insensitive). */
static int has_line(const char *name, const char *value)
{
    char *all = read_all(state_path(name), NULL), *save = NULL;
    int found = 0;
    if (!all) return 0;
    for (char *l = strtok_r(all, "\r\n", &save); l && !found; l = strtok_r(NULL, "\r\n", &save))
        found = strcasecmp(trim(l), value) == 0;
    free(all);
    return found;
}

static void add_line(const char *name, const char *value)
{
    FILE *f = fopen(state_path(name), "a");
    if (f) { fprintf(f, "%s\n", value); fclose(f); }
}

static char *dup_str(const char *s) { return strdup(s ? s : ""); }

/* ---- token ---- */

int TokenConnected(void) { return access(state_path("token"), F_OK) == 0; }

int IsUserLogged(const char *fileName) { return TokenConnected() && access(state_path("logged"), F_OK) == 0; }

int GetTokenAttempts(void) { return state_int("attempts", MAX_ATTEMPTS); }

int IsTokenSw(void) { return 0; }

int IsKestrelInstallation(void) { return 0; }

int TokenClose(void) { unlink(state_path("logged")); return 0; }

int TokenLogin(const char *password)
{
    char *pin = read_all(state_path("token"), NULL);
    if (!pin) return -1;
    int left = GetTokenAttempts(), ok = password && strcmp(trim(pin), password) == 0;
    free(pin);
    if (left <= 0) return TOKEN_BLOCKED;
    if (ok) {
        set_state_int("attempts", MAX_ATTEMPTS);
        write_all(state_path("logged"), "", 0);
        return 0;
    }
    set_state_int("attempts", --left);
    unlink(state_path("logged"));
    return left > 0 ? BAD_PIN : TOKEN_BLOCKED;
}

/* ---- texts, log, licence, certificates ---- */

char *GetResourceText(const char *context, const char *key) { return dup_str(key); }

char *NAME(GetTalkeyVersion, GetWellemexVersion)(void) { return dup_str("0.0 (engine stand-in)"); }

#ifdef RENROLOR
void LogWrite(int level, const char *errCode, const char *message)
{
    log_line("%d %s: %s", level, errCode ? errCode : "", message ? message : "");
}
void QApplicationCreate(int appId, BOOL useQCore) {}
void QApplicationFree(int appId) {}
#else
void LogWrite(const char *errCode, const char *message)
{
    log_line("%s: %s", errCode ? errCode : "", message ? message : "");
}
void QApplicationCreate(const char *logName, BOOL useQCore) {}
void QApplicationFree(void) {}
#endif

int LicenseLeftDays(void) { return 0; }

BOOL IsPerm(int func) { return 0; }

BOOL IsEmailDestroyingEnabled(void) { return 0; }

int GetSecurityProfile(void) { return state_int("profile", 0); }

/* 1 when every address of the list (separated by , ; or spaces) has a line in `certs`. */
int HasCert(const char *emails, BOOL downloadInThread)
{
    char *list = dup_str(emails), *save = NULL;
    int n = 0, all = 1;
    for (char *e = strtok_r(list, ",; \t", &save); e; e = strtok_r(NULL, ",; \t", &save), n++)
        all = all && has_line("certs", e);
    free(list);
    return n > 0 && all;
}

int HasSenderCert(const char *email, BOOL downloadInThread) { return HasCert(email, downloadInThread); }

void DeleteCertsCache(void) {}

/* ---- client programs: not here, the call is recorded ---- */

int NAME(RunTalkeyClient, RunWellemexClient)(const char *args)
{
    log_line("%s %s", NAME("RunTalkeyClient", "RunWellemexClient"), args ? args : "");
    return 0;
}

void NAME(RunTalkeyInvite, RunWellemexInvite)(void) { log_line("%s", NAME("RunTalkeyInvite", "RunWellemexInvite")); }

int NAME(RunTalkeyMail, RunWellemexMail)(const char *fileName, const char *entryId)
{
    log_line("%s %s %s", NAME("RunTalkeyMail", "RunWellemexMail"), fileName ? fileName : "", entryId ? entryId : "");
    return 0;
}

void StartUpdateProcess(void) { log_line("StartUpdateProcess"); }

/* ---- container: a text header, a blank line, then the bytes unchanged ---- */

typedef struct {
    char id[64], recipients[2048], destroy[100];
    int from, to, count, close, noreply, profile;
} header;

/* Parses a container; returns the offset of the bytes, or -1 when it is not one. */
static long parse(const char *buf, long len, header *h)
{
    memset(h, 0, sizeof *h);
    long magic = strlen(MAGIC);
    if (len < magic || memcmp(buf, MAGIC, magic) != 0) return -1;
    const char *end = memmem(buf, len, "\n\n", 2);
    if (!end) return -1;
    char *text = strndup(buf + magic, end - buf - magic + 1), *save = NULL;
    for (char *l = strtok_r(text, "\n", &save); l; l = strtok_r(NULL, "\n", &save)) {
        char *v = strchr(l, '=');
        if (!v) continue;
        *v++ = 0;
        if (!strcmp(l, "id")) snprintf(h->id, sizeof h->id, "%s", v);
        else if (!strcmp(l, "recipients")) snprintf(h->recipients, sizeof h->recipients, "%s", v);
        else if (!strcmp(l, "destroy")) snprintf(h->destroy, sizeof h->destroy, "%s", v);
        else if (!strcmp(l, "from")) h->from = atoi(v);
        else if (!strcmp(l, "to")) h->to = atoi(v);
        else if (!strcmp(l, "count")) h->count = atoi(v);
        else if (!strcmp(l, "close")) h->close = atoi(v);
        else if (!strcmp(l, "noreply")) h->noreply = atoi(v);
        else if (!strcmp(l, "profile")) h->profile = atoi(v);
    }
    free(text);
    return end - buf + 2;
}

/* The unlock window (seconds since 1970, 0 = open) and the open count (0 = unlimited) are
 * enforced; an open counts. */
static int open_container(const header *h)
{
    if (h->destroy[0] && has_line("destroyed", h->destroy)) return EXC_KEY_NOT_FOUND;
    time_t now = time(NULL);
    if (h->from && now < h->from) return EXC_TIME_KEY_NOT_YET;
    if (h->to && now > h->to) return EXC_TIME_KEY_EXPIRED;
    if (h->count > 0) {
        char name[80];
        snprintf(name, sizeof name, "opens-%s", h->id);
        int opens = state_int(name, 0);
        if (opens >= h->count) return EXC_COUNT_KEY_EXPIRED;
        set_state_int(name, opens + 1);
    }
    return 0;
}

static char *read_container(const char *fileName, long *len, header *h, long *offset)
{
    char *buf = fileName ? read_all(fileName, len) : NULL;
    *offset = buf ? parse(buf, *len, h) : -1;
    return buf;
}

#ifdef RENROLOR
int FileEncrypt(const char *fileName, const char *recipients, int decryptFrom, int decryptTo, int decryptCount,
                int closeWindow, int noReply, const char *destroyableStr, const char *deniableMsg,
                const char *deniableAtt, int securityProfile, int decryptCountForMe)
#else
int FileEncrypt(const char *fileName, const char *recipients, int decryptFrom, int decryptTo, int decryptCount,
                int closeWindow, int noReply, const char *destroyableStr, const char *deniableMsg,
                const char *deniableAtt, int securityProfile)
#endif
{
    static unsigned serial;
    long len;
    if (!TokenConnected()) return EXC_TOKEN_IS_NOT_CONNECTED;
    char *data = fileName ? read_all(fileName, &len) : NULL;
    if (!data) return EXC_UNKNOWN;
    char *out = malloc(len + 4096);
    int n = snprintf(out, 4096, MAGIC "id=%lx-%x-%x\nrecipients=%.2000s\nfrom=%d\nto=%d\ncount=%d\nclose=%d\n"
                     "noreply=%d\ndestroy=%.99s\nprofile=%d\n\n", (long)time(NULL), (unsigned)getpid(), ++serial,
                     recipients ? recipients : "", decryptFrom, decryptTo, decryptCount, closeWindow, noReply,
                     destroyableStr ? destroyableStr : "", securityProfile);
    memcpy(out + n, data, len);
    int ok = write_all(fileName, out, n + len);
    free(data);
    free(out);
    return ok ? 0 : EXC_UNKNOWN;
}

#ifdef RENROLOR
int FileDecrypt(const char *fileName, int *noReply, int *closeWindow, char *destroyableId, int *from, int *to,
                char *verifySignatureMsg, BOOL downloadInThread)
#else
int FileDecrypt(const char *fileName, int *noReply, int *closeWindow, char *destroyableId, int *from, int *to,
                BOOL downloadInThread)
#endif
{
    header h;
    long len, offset;
    destroyableId[0] = 0;
#ifdef RENROLOR
    verifySignatureMsg[0] = 0;
#endif
    if (!TokenConnected()) return EXC_TOKEN_IS_NOT_CONNECTED;
    if (!IsUserLogged(NULL)) return EXC_KEY_NOT_OPENED;
    char *buf = read_container(fileName, &len, &h, &offset);
    if (offset < 0) { free(buf); return EXC_DECRYPT_21; }
    *noReply = h.noreply;
    *closeWindow = h.close;
    *from = h.from;
    *to = h.to;
    strcpy(destroyableId, h.destroy);
    int err = open_container(&h);
    if (!err && !write_all(fileName, buf + offset, len - offset)) err = EXC_UNKNOWN;
    free(buf);
    return err;
}

char *BufferDecrypt(const char *buffer, int bufferSize, int *error, int *resultSize, char *destroyableId)
{
    header h;
    long offset = buffer ? parse(buffer, bufferSize, &h) : -1;
    destroyableId[0] = 0;
    *resultSize = 0;
    *error = !TokenConnected() ? EXC_TOKEN_IS_NOT_CONNECTED : !IsUserLogged(NULL) ? EXC_KEY_NOT_OPENED
           : offset < 0 ? EXC_DECRYPT_21 : open_container(&h);
    if (*error) return NULL;
    strcpy(destroyableId, h.destroy);
    *resultSize = bufferSize - (int)offset;
    char *out = malloc(*resultSize + 1);
    memcpy(out, buffer + offset, *resultSize);
    return out;
}

int IsNoReply(const char *filename)
{
    header h;
    long len, offset;
    free(read_container(filename, &len, &h, &offset));
    return offset >= 0 && h.noreply > 0;
}

int IsAdvancedSettingsCount(const char *buffer, int bufferSize)
{
    header h;
    return buffer && parse(buffer, bufferSize, &h) >= 0 && h.count > 0;
}

/* One line a recipient: "address|cert" or "address|no cert". */
char *GetCertInfo(const char *fileName)
{
    header h;
    long len, offset;
    free(read_container(fileName, &len, &h, &offset));
    char *out = calloc(1, 10 * sizeof h.recipients), *save = NULL;
    if (offset < 0) return out;
    for (char *e = strtok_r(h.recipients, ",; \t", &save); e; e = strtok_r(NULL, ",; \t", &save))
        sprintf(out + strlen(out), "%s|%s\n", e, has_line("certs", e) ? "cert" : "no cert");
    return out;
}

int DestroyEmail(const char *id, const char *from)
{
    if (!id || !*id) return 0;
    add_line("destroyed", id);
    log_line("DestroyEmail %s %s", id, from ? from : "");
    return 1;
}

/* ---- files ---- */

char *GetTempFolder(const char *subFolder)
{
    char path[4200];
    snprintf(path, sizeof path, "%s", state_path("temp"));
    mkdir(path, 0700);
    if (subFolder && *subFolder) {
        strcat(path, "/");
        strncat(path, subFolder, 100);
        mkdir(path, 0700);
    }
    return dup_str(path);
}

static void remove_tree(const char *path)
{
    DIR *d = opendir(path);
    if (d) {
        struct dirent *e;
        char child[4200];
        while ((e = readdir(d)))
            if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..")) {
                snprintf(child, sizeof child, "%s/%s", path, e->d_name);
                remove_tree(child);
            }
        closedir(d);
        rmdir(path);
    } else
        unlink(path);
}

/* Empties the folder, keeping the entry named ignoreFolder (by name or by full path). */
BOOL ClearTempFolder(const char *folder, const char *ignoreFolder)
{
    DIR *d = folder ? opendir(folder) : NULL;
    if (!d) return 0;
    struct dirent *e;
    char child[4200];
    while ((e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        snprintf(child, sizeof child, "%s/%s", folder, e->d_name);
        if (ignoreFolder && *ignoreFolder && (!strcmp(e->d_name, ignoreFolder) || !strcmp(child, ignoreFolder))) continue;
        remove_tree(child);
    }
    closedir(d);
    return 1;
}

/* Overwrites the file with zeros before deleting it. */
BOOL DeleteFileSafely(const char *fileName)
{
    FILE *f = fileName ? fopen(fileName, "r+b") : NULL;
    if (!f) return 0;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    for (long i = 0; i < n; i++) fputc(0, f);
    fflush(f);
    fsync(fileno(f));
    fclose(f);
    return unlink(fileName) == 0;
}
