/*
 * Stand-in for the Windows API parts that TORNETIA calls, for Mono on Linux (mapped through the
 * <dllmap> entries of TORNETIA.exe.config):
 *   kernel32.dll  GetPrivateProfileString reads real INI files, as Windows does.
 *   winspool.drv  EnumPortsA, OpenPrinter, GetPrinter, ClosePrinter answer from the spooler file
 *                 named by the TORNETIA_SPOOLER setting (environment): its [Ports] section holds
 *                 port=description, its [Printers] section printer=port. Only this machine's
 *                 spooler is served: EnumPortsA fails for any other server name.
 * Strings are UTF-8, as Mono marshals them on Linux.
 */
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_ENTRIES 64
#define MAX_TEXT 256
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_LEVEL 124
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PRINTER_NAME 1801
#define RPC_S_SERVER_UNAVAILABLE 1722

typedef struct {
    char *pPortName;
    char *pMonitorName;
    char *pDescription;
    int32_t fPortType;
    int32_t Reserved;
} PORT_INFO_2;

typedef struct {
    char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    void *pDevMode;
    char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    uint32_t Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2;

typedef struct {
    int count;
    char key[MAX_ENTRIES][MAX_TEXT];
    char value[MAX_ENTRIES][MAX_TEXT];
} SECTION;

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

/* Reads the key=value lines of one section; names compare without case. 0 when no file. */
static int read_section(const char *file, const char *section, SECTION *out)
{
    char line[2 * MAX_TEXT], *s, *eq;
    int inside = 0;
    FILE *fp = file ? fopen(file, "r") : NULL;
    out->count = 0;
    if (!fp) return 0;
    while (fgets(line, sizeof line, fp)) {
        s = trim(line);
        if (*s == '[') {
            if ((eq = strchr(s, ']'))) *eq = '\0';
            inside = strcasecmp(trim(s + 1), section) == 0;
        } else if (inside && *s != ';' && (eq = strchr(s, '=')) && out->count < MAX_ENTRIES) {
            *eq = '\0';
            snprintf(out->key[out->count], MAX_TEXT, "%s", trim(s));
            s = trim(eq + 1);
            /* Windows drops one pair of quotes around a value. */
            if (strlen(s) >= 2 && (*s == '"' || *s == '\'') && s[strlen(s) - 1] == *s) {
                s[strlen(s) - 1] = '\0';
                s++;
            }
            snprintf(out->value[out->count], MAX_TEXT, "%s", s);
            out->count++;
        }
    }
    fclose(fp);
    return 1;
}

static int find_key(const SECTION *sec, const char *key)
{
    int i;
    for (i = 0; i < sec->count; i++)
        if (strcasecmp(sec->key[i], key) == 0) return i;
    return -1;
}

/* The value, else the default, cut to size - 1 characters; gives the characters copied. */
int GetPrivateProfileString(const char *app, const char *key, const char *def, char *buf, int size, const char *file)
{
    SECTION sec;
    const char *value = def ? def : "";
    int i;
    if (!buf || size <= 0) return 0;
    if (app && key && read_section(file, app, &sec) && (i = find_key(&sec, key)) >= 0)
        value = sec.value[i];
    snprintf(buf, size, "%s", value);
    return (int)strlen(buf);
}

static int read_spooler(const char *section, SECTION *out)
{
    return read_section(getenv("TORNETIA_SPOOLER"), section, out);
}

/* Copies s behind the structures and gives where it went. */
static char *put_string(char **next, const char *s)
{
    char *p = *next;
    strcpy(p, s);
    *next += strlen(s) + 1;
    return p;
}

int EnumPortsA(const char *name, int level, void *buf, int cb, int *needed, int *returned)
{
    SECTION ports;
    int i, need;
    PORT_INFO_2 *info = buf;
    char *next;
    *returned = 0;
    if (name && *name) {
        errno = RPC_S_SERVER_UNAVAILABLE;
        return 0;
    }
    if (level != 2) {
        errno = ERROR_INVALID_LEVEL;
        return 0;
    }
    read_spooler("Ports", &ports);
    need = ports.count * (int)sizeof(PORT_INFO_2);
    for (i = 0; i < ports.count; i++)
        need += (int)(strlen(ports.key[i]) + strlen(ports.value[i]) + strlen("Local Port") + 3);
    *needed = need;
    if (!buf || cb < need) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    next = (char *)buf + ports.count * sizeof(PORT_INFO_2);
    for (i = 0; i < ports.count; i++) {
        info[i].pPortName = put_string(&next, ports.key[i]);
        info[i].pMonitorName = put_string(&next, "Local Port");
        info[i].pDescription = put_string(&next, ports.value[i]);
        info[i].fPortType = 0x1 | 0x2;
        info[i].Reserved = 0;
    }
    *returned = ports.count;
    return 1;
}

/* The handle is the printer's line number in [Printers], counted from 1. */
int OpenPrinter(const char *printerName, intptr_t *handle, void *defaults)
{
    SECTION printers;
    int i;
    (void)defaults;
    *handle = 0;
    read_spooler("Printers", &printers);
    if (!printerName || (i = find_key(&printers, printerName)) < 0) {
        errno = ERROR_INVALID_PRINTER_NAME;
        return 0;
    }
    *handle = i + 1;
    return 1;
}

int GetPrinter(intptr_t handle, int level, void *buf, int cb, int *needed)
{
    SECTION printers;
    PRINTER_INFO_2 *info = buf;
    char *next;
    int i = (int)handle - 1;
    *needed = 0;
    read_spooler("Printers", &printers);
    if (i < 0 || i >= printers.count) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (level != 2) {
        errno = ERROR_INVALID_LEVEL;
        return 0;
    }
    *needed = (int)(sizeof(PRINTER_INFO_2) + strlen(printers.key[i]) + strlen(printers.value[i]) + 2);
    if (!buf || cb < *needed) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memset(info, 0, sizeof *info);
    next = (char *)buf + sizeof(PRINTER_INFO_2);
    info->pPrinterName = put_string(&next, printers.key[i]);
    info->pPortName = put_string(&next, printers.value[i]);
    return 1;
}

int ClosePrinter(intptr_t handle)
{
    return handle != 0;
}
