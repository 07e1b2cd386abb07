/*
 * Stand-in for the attendance devices. It is not the vendor's driver: it exports the FK_* and ST_*
 * calls that the app's DllImports name, and each device is a folder of plain text files under
 * $BELSANIA_DEVICES, named by how it is reached: network "IP-port", USB "usb-N", serial "comN".
 * No folder: the device does not answer.
 *
 *   clock      seconds the device clock is ahead of this machine (missing: in step)
 *   logs.txt   a punch a line: enrollId verifyMode inOutMode yyyy-MM-dd HH:mm:ss [temperature]
 *   readmark   how many punches a "new only" read has already taken
 *   users.txt  a slot a line: enrollId backupNumber privilege enabled password hexbytes|-
 *   names.txt  enrollId<TAB>name (UTF-8)
 *   photo-ID.jpg  the user's photo
 *
 * One source is built as FKAttend.dll.so, FKAttendF21.dll.so and ComMain.dll.so (see Makefile).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <sys/stat.h>

#define OK 1
#define NOT_CONNECTED -2
#define BAD_PARAM -5
#define DATA_END -7
#define NO_DATA -8
#define MAX_DEVICES 64
#define ID_LEN 64

typedef struct { char id[ID_LEN]; int backup, priv, enabled, password; unsigned char *data; int size; } Slot;
typedef struct { char id[ID_LEN]; int verify, inout, temperature; double when; } Punch;
typedef struct {
    int open, st, enabled, last_error;
    char dir[1024];
    Punch *punches; int punch_count, punch_next;
    Slot *list; int list_count, list_next;
} Device;

static Device devices[MAX_DEVICES];

/* ---- files ---- */

static void path_of(Device *d, const char *name, char *out) { snprintf(out, 1100, "%s/%s", d->dir, name); }

static int read_int_file(Device *d, const char *name, long *value)
{
    char p[1100]; path_of(d, name, p);
    FILE *f = fopen(p, "r");
    if (!f) return 0;
    int ok = fscanf(f, "%ld", value) == 1;
    fclose(f);
    return ok;
}

static void write_int_file(Device *d, const char *name, long value)
{
    char p[1100]; path_of(d, name, p);
    FILE *f = fopen(p, "w");
    if (f) { fprintf(f, "%ld\n", value); fclose(f); }
}

static int load_slots(Device *d, Slot **out)
{
    char p[1100]; path_of(d, "users.txt", p);
    FILE *f = fopen(p, "r");
    *out = NULL;
    if (!f) return 0;
    int count = 0, cap = 0;
    char *line = NULL; size_t len = 0;
    while (getline(&line, &len, f) > 0) {
        Slot s = {0};
        char *hex = malloc(strlen(line) + 1);
        if (sscanf(line, "%63s %d %d %d %d %s", s.id, &s.backup, &s.priv, &s.enabled, &s.password, hex) == 6) {
            if (strcmp(hex, "-") != 0) {
                s.size = (int)strlen(hex) / 2;
                s.data = malloc(s.size);
                for (int i = 0; i < s.size; i++) sscanf(hex + 2 * i, "%2hhx", &s.data[i]);
            }
            if (count == cap) *out = realloc(*out, sizeof(Slot) * (cap = cap ? cap * 2 : 16));
            (*out)[count++] = s;
        }
        free(hex);
    }
    free(line);
    fclose(f);
    return count;
}

static void save_slots(Device *d, Slot *slots, int count)
{
    char p[1100]; path_of(d, "users.txt", p);
    FILE *f = fopen(p, "w");
    if (!f) return;
    for (int i = 0; i < count; i++) {
        if (!slots[i].id[0]) continue;
        fprintf(f, "%s %d %d %d %d ", slots[i].id, slots[i].backup, slots[i].priv, slots[i].enabled, slots[i].password);
        if (slots[i].size == 0) fputc('-', f);
        for (int j = 0; j < slots[i].size; j++) fprintf(f, "%02x", slots[i].data[j]);
        fputc('\n', f);
    }
    fclose(f);
}

static void free_slots(Slot *slots, int count)
{
    for (int i = 0; i < count; i++) free(slots[i].data);
    free(slots);
}

static void photo_path(Device *d, const char *id, char *out)
{
    char name[ID_LEN + 16]; snprintf(name, sizeof name, "photo-%s.jpg", id);
    path_of(d, name, out);
}

static int has_photo(Device *d, const char *id)
{
    char p[1100]; photo_path(d, id, p);
    return access(p, F_OK) == 0;
}

/* Returns the name's length, or -1 when the user has none. */
static int get_name(Device *d, const char *id, char *out, int cap)
{
    char p[1100]; path_of(d, "names.txt", p);
    FILE *f = fopen(p, "r");
    if (!f) return -1;
    char line[1024]; int found = -1;
    while (fgets(line, sizeof line, f)) {
        char *tab = strchr(line, '\t');
        if (!tab) continue;
        *tab = 0;
        if (strcmp(line, id) != 0) continue;
        tab[strcspn(tab + 1, "\r\n") + 1] = 0;
        snprintf(out, cap, "%s", tab + 1);
        found = (int)strlen(out);
    }
    fclose(f);
    return found;
}

/* A null name removes the user's line. */
static void set_name(Device *d, const char *id, const char *name)
{
    char p[1100], tmp[1100]; path_of(d, "names.txt", p); path_of(d, "names.tmp", tmp);
    FILE *in = fopen(p, "r"), *out = fopen(tmp, "w");
    if (!out) { if (in) fclose(in); return; }
    char line[1024];
    while (in && fgets(line, sizeof line, in)) {
        size_t n = strlen(id);
        if (strncmp(line, id, n) == 0 && line[n] == '\t') continue;
        fputs(line, out);
    }
    if (name) fprintf(out, "%s\t%s\n", id, name);
    if (in) fclose(in);
    fclose(out);
    rename(tmp, p);
}

/* ---- time: OLE dates (days since 1899-12-30) against this machine's local clock ---- */

static long days_from_civil(int y, int m, int d)
{
    y -= m <= 2;
    long era = (y >= 0 ? y : y - 399) / 400;
    long yoe = y - era * 400, doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    return era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy - 719468;
}

static const long OleEpoch = -25569; /* 1899-12-30 in days from 1970-01-01 */

static double to_ole(int y, int mo, int d, int h, int mi, int s)
{
    return (double)(days_from_civil(y, mo, d) - OleEpoch) + (h * 3600 + mi * 60 + s) / 86400.0;
}

static double local_now_ole(void)
{
    time_t now = time(NULL);
    struct tm t; localtime_r(&now, &t);
    return to_ole(t.tm_year + 1900, t.tm_mon + 1, t.tm_mday, t.tm_hour, t.tm_min, t.tm_sec);
}

/* ---- connection ---- */

static Device *dev(int handle)
{
    return handle >= 1 && handle <= MAX_DEVICES && devices[handle - 1].open ? &devices[handle - 1] : NULL;
}

static int open_device(const char *folder, int st)
{
    const char *root = getenv("BELSANIA_DEVICES");
    char dir[1024]; struct stat info;
    if (!root) return NOT_CONNECTED;
    snprintf(dir, sizeof dir, "%s/%s", root, folder);
    if (stat(dir, &info) != 0 || !S_ISDIR(info.st_mode)) return NOT_CONNECTED;
    for (int i = 0; i < MAX_DEVICES; i++) {
        if (devices[i].open) continue;
        memset(&devices[i], 0, sizeof(Device));
        devices[i].open = 1; devices[i].st = st; devices[i].enabled = 1;
        snprintf(devices[i].dir, sizeof devices[i].dir, "%s", dir);
        return i + 1;
    }
    return -9;
}

static int connect_net(const char *ip, int port, int st)
{
    char folder[128]; snprintf(folder, sizeof folder, "%s-%d", ip, port);
    return open_device(folder, st);
}

static int connect_usb(int machine, int st)
{
    char folder[32]; snprintf(folder, sizeof folder, "usb-%d", machine);
    return open_device(folder, st);
}

static int connect_comm(int port, int st)
{
    char folder[32]; snprintf(folder, sizeof folder, "com%d", port);
    return open_device(folder, st);
}

static void disconnect(int handle)
{
    Device *d = dev(handle);
    if (!d) return;
    free(d->punches);
    if (d->list) free_slots(d->list, d->list_count);
    d->open = 0;
}

static int fail(Device *d, int code) { if (d) d->last_error = code; return code; }

static int enable(int handle, unsigned char flag)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    d->enabled = flag != 0;
    return OK;
}

static int get_time(int handle, double *when)
{
    Device *d = dev(handle);
    long offset = 0;
    if (!d) return NOT_CONNECTED;
    read_int_file(d, "clock", &offset);
    *when = local_now_ole() + offset / 86400.0;
    return OK;
}

static int set_time(int handle, double when)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    double seconds = (when - local_now_ole()) * 86400.0;
    write_int_file(d, "clock", (long)(seconds + (seconds < 0 ? -0.5 : 0.5)));
    return OK;
}

/* ---- punches ---- */

static int load_logs(int handle, int read_mark)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    free(d->punches);
    d->punches = NULL; d->punch_count = d->punch_next = 0;
    char p[1100]; path_of(d, "logs.txt", p);
    FILE *f = fopen(p, "r");
    int total = 0, cap = 0;
    char line[512];
    while (f && fgets(line, sizeof line, f)) {
        Punch x = {0};
        int y, mo, day, h, mi, s;
        int n = sscanf(line, "%63s %d %d %d-%d-%d %d:%d:%d %d", x.id, &x.verify, &x.inout, &y, &mo, &day, &h, &mi, &s, &x.temperature);
        if (n < 9) continue;
        x.when = to_ole(y, mo, day, h, mi, s);
        if (total == cap) d->punches = realloc(d->punches, sizeof(Punch) * (cap = cap ? cap * 2 : 64));
        d->punches[total++] = x;
    }
    if (f) fclose(f);
    d->punch_count = total;
    if (read_mark) {
        long mark = 0;
        read_int_file(d, "readmark", &mark);
        d->punch_next = mark < total ? (int)mark : total;
        write_int_file(d, "readmark", total);
    }
    return d->punch_next < d->punch_count ? OK : fail(d, NO_DATA);
}

static Punch *next_punch(int handle, int *rc)
{
    Device *d = dev(handle);
    if (!d) { *rc = NOT_CONNECTED; return NULL; }
    if (d->punch_next >= d->punch_count) { *rc = fail(d, DATA_END); return NULL; }
    *rc = OK;
    return &d->punches[d->punch_next++];
}

/* ---- users ---- */

/* Template bytes a slot holds, by the kind its backup number names in each family. */
static int slot_size(int st, int backup)
{
    int fingerprint = st ? backup <= 19 : backup <= 9;
    if (backup < 0) return 0;
    if (fingerprint) return 1680;
    if (backup == (st ? 20 : 10) || backup == (st ? 21 : 11)) return 40;
    if (backup == (st ? 22 : 12) || (backup >= (st ? 23 : 13) && backup <= (st ? 26 : 16))) return 20080;
    if (backup == (st ? 50 : 30)) return 40080;
    return 1680;
}

static int begin_list(int handle)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    if (d->list) free_slots(d->list, d->list_count);
    d->list_count = load_slots(d, &d->list);
    d->list_next = 0;
    /* FK devices list a photo under its own backup number. */
    for (int i = 0; !d->st && i < d->list_count; i++) {
        int first = 1;
        for (int j = 0; j < i; j++) if (strcmp(d->list[j].id, d->list[i].id) == 0) first = 0;
        if (!first || !has_photo(d, d->list[i].id)) continue;
        d->list = realloc(d->list, sizeof(Slot) * (d->list_count + 1));
        Slot photo = d->list[i];
        photo.backup = 50; photo.data = NULL; photo.size = 0;
        d->list[d->list_count++] = photo;
    }
    return d->list_count > 0 ? OK : fail(d, NO_DATA);
}

static Slot *next_listed(int handle, int *rc)
{
    Device *d = dev(handle);
    if (!d) { *rc = NOT_CONNECTED; return NULL; }
    if (d->list_next >= d->list_count) { *rc = fail(d, DATA_END); return NULL; }
    *rc = OK;
    return &d->list[d->list_next++];
}

static int get_enroll(int handle, const char *id, int backup, int *priv, unsigned char *data, int *password)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    Slot *slots; int count = load_slots(d, &slots), rc = fail(d, NO_DATA);
    for (int i = 0; i < count; i++) {
        if (strcmp(slots[i].id, id) != 0 || slots[i].backup != backup) continue;
        *priv = slots[i].priv; *password = slots[i].password;
        memcpy(data, slots[i].data, slots[i].size);
        rc = OK;
    }
    free_slots(slots, count);
    return rc;
}

static int put_enroll(int handle, const char *id, int backup, int priv, const unsigned char *data, int password)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    if (!id[0] || strlen(id) >= ID_LEN || strpbrk(id, " \t\r\n")) return fail(d, BAD_PARAM);
    Slot *slots; int count = load_slots(d, &slots), at = -1;
    for (int i = 0; i < count; i++) if (strcmp(slots[i].id, id) == 0 && slots[i].backup == backup) at = i;
    if (at < 0) {
        slots = realloc(slots, sizeof(Slot) * (count + 1));
        at = count++;
        memset(&slots[at], 0, sizeof(Slot));
        snprintf(slots[at].id, ID_LEN, "%s", id);
        slots[at].backup = backup; slots[at].enabled = 1;
    }
    free(slots[at].data);
    slots[at].size = slot_size(dev(handle)->st, backup);
    slots[at].data = malloc(slots[at].size);
    memcpy(slots[at].data, data, slots[at].size);
    slots[at].priv = priv; slots[at].password = password;
    save_slots(d, slots, count);
    free_slots(slots, count);
    return OK;
}

/* Backup -1 deletes every slot of the user, with the name and photo. */
static int delete_enroll(int handle, const char *id, int backup)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    char photo[1100]; photo_path(d, id, photo);
    Slot *slots; int count = load_slots(d, &slots), found = 0, left = 0;
    for (int i = 0; i < count; i++) {
        if (strcmp(slots[i].id, id) != 0) continue;
        if (backup < 0 || slots[i].backup == backup) { slots[i].id[0] = 0; found = 1; }
        else left = 1;
    }
    if ((backup < 0 || backup == 50) && remove(photo) == 0) found = 1;
    save_slots(d, slots, count);
    free_slots(slots, count);
    if (!left && !has_photo(d, id)) set_name(d, id, NULL);
    return found ? OK : fail(d, NO_DATA);
}

static int get_photo(int handle, const char *id, unsigned char *image, int *length)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    char p[1100]; photo_path(d, id, p);
    FILE *f = fopen(p, "rb");
    if (!f) { *length = 0; return fail(d, NO_DATA); }
    fseek(f, 0, SEEK_END);
    int size = (int)ftell(f);
    fseek(f, 0, SEEK_SET);
    /* The bytes are copied only into a buffer the caller says is large enough. */
    if (*length >= size && fread(image, 1, size, f) != (size_t)size) size = 0;
    fclose(f);
    *length = size;
    return OK;
}

static int set_photo(int handle, const char *id, const unsigned char *image, int length)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    if (length <= 0) return fail(d, BAD_PARAM);
    char p[1100]; photo_path(d, id, p);
    FILE *f = fopen(p, "wb");
    if (!f) return fail(d, -3);
    fwrite(image, 1, length, f);
    fclose(f);
    return OK;
}

static int last_error(int handle) { Device *d = dev(handle); return d ? d->last_error : NOT_CONNECTED; }

/* ---- FK family (FKAttend.dll, FKAttendF21.dll): numeric enroll ids ---- */

static void id_text(int enroll, char *out) { snprintf(out, ID_LEN, "%d", enroll); }

int FK_ConnectNet(int machine, const char *ip, int port, int timeout, int protocol, int password, int license) { return connect_net(ip, port, 0); }
int FK_ConnectUSB(int machine, int license) { return connect_usb(machine, 0); }
int FK_ConnectComm(int machine, int port, int baud, const char *tel, int wait, int license, int timeout) { return connect_comm(port, 0); }
void FK_DisConnect(int handle) { disconnect(handle); }
int FK_GetLastError(int handle) { return last_error(handle); }
int FK_EnableDevice(int handle, unsigned char flag) { return enable(handle, flag); }
int FK_GetDeviceTime(int handle, double *when) { return get_time(handle, when); }
int FK_SetDeviceTime(int handle, double when) { return set_time(handle, when); }
int FK_LoadGeneralLogData(int handle, int read_mark) { return load_logs(handle, read_mark); }

int FK_GetTemperatureLogData(int handle, int *enroll, int *verify, int *inout, double *when, int *temperature)
{
    int rc; Punch *p = next_punch(handle, &rc);
    if (!p) return rc;
    *enroll = atoi(p->id); *verify = p->verify; *inout = p->inout; *when = p->when; *temperature = p->temperature;
    return OK;
}

int FK_GetGeneralLogData(int handle, int *enroll, int *verify, int *inout, double *when)
{
    int temperature;
    return FK_GetTemperatureLogData(handle, enroll, verify, inout, when, &temperature);
}

int FK_ReadAllUserID(int handle) { return begin_list(handle); }

int FK_GetAllUserID(int handle, int *enroll, int *backup, int *priv, int *enabled)
{
    int rc; Slot *s = next_listed(handle, &rc);
    if (!s) return rc;
    *enroll = atoi(s->id); *backup = s->backup; *priv = s->priv; *enabled = s->enabled;
    return OK;
}

int FK_GetEnrollData(int handle, int enroll, int backup, int *priv, unsigned char *data, int *password)
{
    char id[ID_LEN]; id_text(enroll, id);
    return get_enroll(handle, id, backup, priv, data, password);
}

int FK_PutEnrollData(int handle, int enroll, int backup, int priv, const unsigned char *data, int password)
{
    char id[ID_LEN]; id_text(enroll, id);
    return put_enroll(handle, id, backup, priv, data, password);
}

int FK_SaveEnrollData(int handle) { return dev(handle) ? OK : NOT_CONNECTED; }

int FK_GetUserName(int handle, int enroll, char **name)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    char id[ID_LEN]; id_text(enroll, id);
    /* Written in place: the caller's buffer holds at least 256 characters. */
    return get_name(d, id, *name, 256) >= 0 ? OK : fail(d, NO_DATA);
}

int FK_SetUserName(int handle, int enroll, const char *name)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    char id[ID_LEN]; id_text(enroll, id);
    set_name(d, id, name);
    return OK;
}

int FK_GetEnrollPhoto(int handle, int enroll, unsigned char *image, int *length)
{
    char id[ID_LEN]; id_text(enroll, id);
    *length = 1004000;
    return get_photo(handle, id, image, length);
}

int FK_SetEnrollPhoto(int handle, int enroll, const unsigned char *image, int length)
{
    char id[ID_LEN]; id_text(enroll, id);
    return set_photo(handle, id, image, length);
}

int FK_DeleteEnrollData(int handle, int enroll, int backup)
{
    char id[ID_LEN]; id_text(enroll, id);
    return delete_enroll(handle, id, backup);
}

/* ---- ST family (ComMain.dll): string enroll ids, UTF-16 names ---- */

int ST_ConnectNet(int machine, const char *ip, int port, int timeout, int protocol, int password, int license) { return connect_net(ip, port, 1); }
int ST_ConnectUSB(int machine, int license) { return connect_usb(machine, 1); }
int ST_ConnectComm(int machine, int port, int baud, const char *tel, int wait, int license, int timeout) { return connect_comm(port, 1); }
void ST_DisConnect(int handle) { disconnect(handle); }
int ST_GetLastError(int handle) { return last_error(handle); }
int ST_EnableDevice(int handle, unsigned char flag) { return enable(handle, flag); }
int ST_GetDeviceTime(int handle, double *when) { return get_time(handle, when); }
int ST_SetDeviceTime(int handle, double when) { return set_time(handle, when); }
int ST_LoadGeneralLogData(int handle, int read_mark) { return load_logs(handle, read_mark); }
int ST_GetLogDataIsSupportStringID(int handle) { return dev(handle) ? OK : NOT_CONNECTED; }
int ST_GetIsSupportStringID(int handle) { return dev(handle) ? OK : NOT_CONNECTED; }

/* The enroll number buffers are the caller's, 32 characters long. */
int ST_GetGeneralLogData_SID(int handle, char *enroll, int *verify, int *inout, double *when)
{
    int rc; Punch *p = next_punch(handle, &rc);
    if (!p) return rc;
    snprintf(enroll, 32, "%s", p->id);
    *verify = p->verify; *inout = p->inout; *when = p->when;
    return OK;
}

int ST_ReadAllUserID(int handle) { return begin_list(handle); }

int ST_GetAllUserID_SID(int handle, char *enroll, int *backup, int *priv, int *enabled)
{
    int rc; Slot *s = next_listed(handle, &rc);
    if (!s) return rc;
    snprintf(enroll, 32, "%s", s->id);
    *backup = s->backup; *priv = s->priv; *enabled = s->enabled;
    return OK;
}

int ST_GetEnrollData_SID(int handle, const char *enroll, int backup, int *priv, unsigned char *data, int *password)
{ return get_enroll(handle, enroll, backup, priv, data, password); }

int ST_SetEnrollData_SID(int handle, const char *enroll, int backup, int priv, const unsigned char *data, int password)
{ return put_enroll(handle, enroll, backup, priv, data, password); }

int ST_IsSupportedEnrollData(int handle, int backup, int *flag)
{
    if (!dev(handle)) return NOT_CONNECTED;
    *flag = (backup >= 0 && backup <= 40) || backup == 50;
    return OK;
}

int ST_SaveEnrollData(int handle) { return dev(handle) ? OK : NOT_CONNECTED; }

/* Names are kept as UTF-8; the ST calls carry 128 bytes of NUL-padded UTF-16LE. */
int ST_GetOnlyUserName_SID(int handle, const char *enroll, unsigned char *name)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    char text[256];
    if (get_name(d, enroll, text, sizeof text) < 0) return fail(d, NO_DATA);
    memset(name, 0, 128);
    int out = 0;
    for (unsigned char *s = (unsigned char *)text; *s && out < 126;) {
        unsigned int c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        while (more-- > 0 && (*s & 0xC0) == 0x80) c = c << 6 | (*s++ & 0x3F);
        if (c >= 0x10000) {
            if (out + 4 > 126) break;
            unsigned int high = 0xD800 + ((c - 0x10000) >> 10), low = 0xDC00 + ((c - 0x10000) & 0x3FF);
            name[out++] = high & 0xFF; name[out++] = high >> 8; c = low;
        }
        name[out++] = c & 0xFF; name[out++] = c >> 8;
    }
    return OK;
}

int ST_SetOnlyUserName_SID(int handle, const char *enroll, const unsigned char *name)
{
    Device *d = dev(handle);
    if (!d) return NOT_CONNECTED;
    char text[256]; int out = 0;
    for (int i = 0; i + 1 < 128 && out < 250; i += 2) {
        unsigned int c = name[i] | name[i + 1] << 8;
        if (!c) break;
        if (c >= 0xD800 && c < 0xDC00 && i + 3 < 128) {
            c = 0x10000 + ((c - 0xD800) << 10) + ((name[i + 2] | name[i + 3] << 8) - 0xDC00);
            i += 2;
        }
        if (c < 0x80) text[out++] = c;
        else if (c < 0x800) { text[out++] = 0xC0 | c >> 6; text[out++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { text[out++] = 0xE0 | c >> 12; text[out++] = 0x80 | (c >> 6 & 0x3F); text[out++] = 0x80 | (c & 0x3F); }
        else { text[out++] = 0xF0 | c >> 18; text[out++] = 0x80 | (c >> 12 & 0x3F); text[out++] = 0x80 | (c >> 6 & 0x3F); text[out++] = 0x80 | (c & 0x3F); }
    }
    text[out] = 0;
    set_name(d, enroll, text);
    return OK;
}

int ST_GetEnrollPhoto_SID(int handle, const char *enroll, unsigned char *image, int *length)
{ return get_photo(handle, enroll, image, length); }

int ST_SetEnrollPhoto_SID(int handle, const char *enroll, const unsigned char *image, int length)
{ return set_photo(handle, enroll, image, length); }

int ST_DeleteEnrollData_SID(int handle, const char *enroll) { return delete_enroll(handle, enroll, -1); }
