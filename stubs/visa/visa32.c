/*
 * Stand-in for the VISA library (libvisa32.so), so that MiveVik.Communication.Visa runs where no
 * VISA is installed. It exports the functions that class Visa declares, with VISA's codes.
 *
 * Resources come from the environment variable ULTRASTATION_VISA_RESOURCES: entries separated by
 * ';', each "RESOURCE" or "RESOURCE=host:port", e.g.
 *   USB0::0x1AB1::0x0642::DG1::INSTR=127.0.0.1:5025;TCPIP0::127.0.0.1::5025::SOCKET
 * viFindRsrc lists them against a VISA search pattern (? * + [..] [^..], case-insensitive).
 * viOpen of a TCPIPn::host::port::SOCKET resource connects to that host and port; any other
 * resource connects to the host:port the setting maps it to, and is not found without one.
 * Reads end on a full buffer (VI_SUCCESS_MAX_CNT), on the termination character when enabled
 * (VI_SUCCESS_TERM_CHAR), or, as for VISA sockets, when received data is followed by none
 * (VI_SUCCESS); with nothing received within the timeout a read gives VI_ERROR_TMO. viClear
 * discards unread input; viReadSTB asks "*STB?".
 * Build: gcc -shared -fPIC -o libvisa32.so visa32.c -lpthread
 */
#include <ctype.h>
#include <netdb.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <unistd.h>

typedef int32_t ViStatus;
typedef uint32_t ViSession;
typedef uintptr_t ViAttrState;

#define VI_SUCCESS 0
#define VI_SUCCESS_TERM_CHAR 0x3FFF0005
#define VI_SUCCESS_MAX_CNT 0x3FFF0006
#define VI_ERROR_SYSTEM_ERROR ((ViStatus)0xBFFF0000)
#define VI_ERROR_INV_OBJECT ((ViStatus)0xBFFF000E)
#define VI_ERROR_RSRC_LOCKED ((ViStatus)0xBFFF000F)
#define VI_ERROR_RSRC_NFOUND ((ViStatus)0xBFFF0011)
#define VI_ERROR_INV_RSRC_NAME ((ViStatus)0xBFFF0012)
#define VI_ERROR_TMO ((ViStatus)0xBFFF0015)
#define VI_ERROR_NSUP_ATTR ((ViStatus)0xBFFF001D)
#define VI_ERROR_IO ((ViStatus)0xBFFF003E)
#define VI_ERROR_CONN_LOST ((ViStatus)0xBFFF00A6)
#define VI_EXCLUSIVE_LOCK 1
#define VI_ATTR_RSRC_CLASS 0xBFFF0001u
#define VI_ATTR_TERMCHAR 0x3FFF0018u
#define VI_ATTR_TMO_VALUE 0x3FFF001Au
#define VI_ATTR_TERMCHAR_EN 0x3FFF0038u
#define VI_TMO_INFINITE 0xFFFFFFFFu

#define MAX_SESSIONS 64
#define MAX_FOUND 64
#define NAME_LEN 256

enum kind { FREE, RM, FIND, INSTR };

struct session {
    enum kind kind;
    ViSession rm;                 /* owning resource manager */
    /* FIND */
    char (*found)[NAME_LEN];
    int count, next;
    /* INSTR */
    char name[NAME_LEN], rclass[16];
    int fd, exclusive, termchar_en;
    unsigned char termchar;
    uint32_t tmo;
    unsigned char in[4096];
    size_t in_pos, in_len;
};

static struct session sessions[MAX_SESSIONS];
static pthread_mutex_t table = PTHREAD_MUTEX_INITIALIZER;

static ViSession alloc_session(enum kind kind, ViSession rm)
{
    ViSession vi = 0;
    pthread_mutex_lock(&table);
    for (int i = 0; i < MAX_SESSIONS && !vi; i++) {
        if (sessions[i].kind == FREE) {
            memset(&sessions[i], 0, sizeof sessions[i]);
            sessions[i].kind = kind;
            sessions[i].rm = rm;
            sessions[i].fd = -1;
            vi = (ViSession)i + 1;
        }
    }
    pthread_mutex_unlock(&table);
    return vi;
}

static struct session *get(ViSession vi, enum kind kind)
{
    if (vi < 1 || vi > MAX_SESSIONS || sessions[vi - 1].kind != kind)
        return NULL;
    return &sessions[vi - 1];
}

/* --- the setting ------------------------------------------------------------------------- */

/* Calls back for each entry of the setting with its resource name and mapped host:port (or
 * NULL); stops when the callback returns non-zero. */
static int each_entry(int (*fn)(const char *name, const char *target, void *arg), void *arg)
{
    const char *env = getenv("ULTRASTATION_VISA_RESOURCES");
    if (!env)
        return 0;
    char *copy = strdup(env), *save = NULL;
    int stop = 0;
    for (char *entry = strtok_r(copy, ";", &save); entry && !stop; entry = strtok_r(NULL, ";", &save)) {
        while (isspace((unsigned char)*entry))
            entry++;
        char *target = strchr(entry, '=');
        if (target)
            *target++ = '\0';
        if (*entry)
            stop = fn(entry, target, arg);
    }
    free(copy);
    return stop;
}

/* --- VISA search patterns ------------------------------------------------------------------ */

static const char *atom_end(const char *p)
{
    if (*p != '[')
        return p + 1;
    const char *q = p + 1;
    if (*q == '^')
        q++;
    if (*q == ']')
        q++;
    while (*q && *q != ']')
        q++;
    return *q ? q + 1 : q;
}

static int atom_hit(const char *p, char c)
{
    c = (char)tolower((unsigned char)c);
    if (*p == '?')
        return 1;
    if (*p != '[')
        return tolower((unsigned char)*p) == c;
    int negate = p[1] == '^', hit = 0;
    const char *q = p + 1 + negate;
    do {
        if (q[1] == '-' && q[2] && q[2] != ']') {
            hit |= c >= tolower((unsigned char)q[0]) && c <= tolower((unsigned char)q[2]);
            q += 3;
        } else {
            hit |= tolower((unsigned char)*q) == c;
            q++;
        }
    } while (*q && *q != ']');
    return hit != negate;
}

static int match(const char *p, const char *s)
{
    if (!*p)
        return !*s;
    const char *e = atom_end(p);
    if (*e == '*' || *e == '+') {
        for (int n = 0;; n++, s++) {
            if (n >= (*e == '+') && match(e + 1, s))
                return 1;
            if (!*s || !atom_hit(p, *s))
                return 0;
        }
    }
    return *s && atom_hit(p, *s) && match(e, s + 1);
}

/* --- resource manager and find lists ------------------------------------------------------- */

ViStatus viOpenDefaultRM(ViSession *sesn)
{
    *sesn = alloc_session(RM, 0);
    return *sesn ? VI_SUCCESS : VI_ERROR_SYSTEM_ERROR;
}

struct find_arg { const char *expr; struct session *find; };

static int add_found(const char *name, const char *target, void *arg)
{
    struct find_arg *fa = arg;
    (void)target;
    if (fa->find->count < MAX_FOUND && match(fa->expr, name))
        snprintf(fa->find->found[fa->find->count++], NAME_LEN, "%s", name);
    return 0;
}

ViStatus viFindRsrc(ViSession sesn, const char *expr, ViSession *vi, uint32_t *retCnt, char *desc)
{
    *vi = 0;
    *retCnt = 0;
    if (!get(sesn, RM))
        return VI_ERROR_INV_OBJECT;
    ViSession list = alloc_session(FIND, sesn);
    if (!list)
        return VI_ERROR_SYSTEM_ERROR;
    struct session *find = get(list, FIND);
    find->found = calloc(MAX_FOUND, NAME_LEN);
    struct find_arg fa = { expr, find };
    each_entry(add_found, &fa);
    if (find->count == 0) {
        free(find->found);
        find->kind = FREE;
        return VI_ERROR_RSRC_NFOUND;
    }
    strcpy(desc, find->found[0]);
    find->next = 1;
    *vi = list;
    *retCnt = (uint32_t)find->count;
    return VI_SUCCESS;
}

ViStatus viFindNext(ViSession vi, char *desc)
{
    struct session *find = get(vi, FIND);
    if (!find)
        return VI_ERROR_INV_OBJECT;
    if (find->next >= find->count)
        return VI_ERROR_RSRC_NFOUND;
    strcpy(desc, find->found[find->next++]);
    return VI_SUCCESS;
}

ViStatus viParseRsrc(ViSession sesn, const char *desc, int16_t *intfType, int16_t *intfNum)
{
    static const struct { const char *prefix; int16_t type; } types[] = {
        { "GPIB-VXI", 3 }, { "GPIB", 1 }, { "VXI", 2 }, { "ASRL", 4 }, { "PXI", 5 }, { "TCPIP", 6 }, { "USB", 7 },
    };
    if (!get(sesn, RM))
        return VI_ERROR_INV_OBJECT;
    for (size_t i = 0; i < sizeof types / sizeof types[0]; i++) {
        size_t len = strlen(types[i].prefix);
        if (strncasecmp(desc, types[i].prefix, len) != 0)
            continue;
        const char *rest = desc + len;
        *intfNum = (int16_t)atoi(rest);
        while (isdigit((unsigned char)*rest))
            rest++;
        if (*rest && strncmp(rest, "::", 2) != 0)
            return VI_ERROR_INV_RSRC_NAME;
        *intfType = types[i].type;
        return VI_SUCCESS;
    }
    return VI_ERROR_INV_RSRC_NAME;
}

/* --- instrument sessions ------------------------------------------------------------------- */

struct map_arg { const char *name; char target[NAME_LEN]; };

static int find_target(const char *name, const char *target, void *arg)
{
    struct map_arg *ma = arg;
    if (!target || strcasecmp(name, ma->name) != 0)
        return 0;
    snprintf(ma->target, NAME_LEN, "%s", target);
    return 1;
}

static int connect_to(const char *host, const char *port)
{
    struct addrinfo hints = { .ai_family = AF_INET, .ai_socktype = SOCK_STREAM }, *res;
    if (getaddrinfo(host, port, &hints, &res) != 0)
        return -1;
    int fd = socket(res->ai_family, res->ai_socktype, 0);
    if (fd >= 0 && connect(fd, res->ai_addr, res->ai_addrlen) != 0) {
        close(fd);
        fd = -1;
    }
    freeaddrinfo(res);
    if (fd >= 0)
        setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &(int){ 1 }, sizeof(int));
    return fd;
}

ViStatus viOpen(ViSession sesn, const char *name, uint32_t mode, uint32_t timeout, ViSession *vi)
{
    (void)timeout;
    *vi = 0;
    if (!get(sesn, RM))
        return VI_ERROR_INV_OBJECT;
    char host[NAME_LEN] = "", port[NAME_LEN] = "", rclass[16] = "INSTR";
    size_t len = strlen(name);
    if (len > 8 && strcasecmp(name + len - 8, "::SOCKET") == 0) {
        /* TCPIPn::host::port::SOCKET */
        if (sscanf(name, "%*[^:]::%255[^:]::%255[^:]::", host, port) != 2)
            return VI_ERROR_INV_RSRC_NAME;
        strcpy(rclass, "SOCKET");
    } else {
        struct map_arg ma = { name, "" };
        char *colon;
        if (!each_entry(find_target, &ma) || !(colon = strrchr(ma.target, ':')))
            return VI_ERROR_RSRC_NFOUND;
        *colon = '\0';
        strcpy(host, ma.target);
        strcpy(port, colon + 1);
        const char *last = strrchr(name, ':');
        snprintf(rclass, sizeof rclass, "%s", last ? last + 1 : "INSTR");
    }
    /* An exclusive lock, held or asked for, keeps a second session off the resource. */
    pthread_mutex_lock(&table);
    int locked = 0;
    for (int i = 0; i < MAX_SESSIONS; i++)
        if (sessions[i].kind == INSTR && strcasecmp(sessions[i].name, name) == 0)
            locked |= sessions[i].exclusive || mode == VI_EXCLUSIVE_LOCK;
    pthread_mutex_unlock(&table);
    if (locked)
        return VI_ERROR_RSRC_LOCKED;
    int fd = connect_to(host, port);
    if (fd < 0)
        return VI_ERROR_RSRC_NFOUND;
    ViSession id = alloc_session(INSTR, sesn);
    if (!id) {
        close(fd);
        return VI_ERROR_SYSTEM_ERROR;
    }
    struct session *s = &sessions[id - 1];
    snprintf(s->name, NAME_LEN, "%s", name);
    strcpy(s->rclass, rclass);
    s->fd = fd;
    s->exclusive = mode == VI_EXCLUSIVE_LOCK;
    s->termchar = '\n';
    s->tmo = 2000;
    *vi = id;
    return VI_SUCCESS;
}

static void release(struct session *s)
{
    if (s->fd >= 0)
        close(s->fd);
    free(s->found);
    s->found = NULL;
    s->kind = FREE;
}

ViStatus viClose(ViSession vi)
{
    if (vi < 1 || vi > MAX_SESSIONS || sessions[vi - 1].kind == FREE)
        return VI_ERROR_INV_OBJECT;
    pthread_mutex_lock(&table);
    /* Closing a resource manager closes every session it opened. */
    if (sessions[vi - 1].kind == RM)
        for (int i = 0; i < MAX_SESSIONS; i++)
            if (sessions[i].kind != FREE && sessions[i].rm == vi)
                release(&sessions[i]);
    release(&sessions[vi - 1]);
    pthread_mutex_unlock(&table);
    return VI_SUCCESS;
}

ViStatus viSetAttribute(ViSession vi, uint32_t attr, ViAttrState value)
{
    struct session *s = get(vi, INSTR);
    if (!s)
        return VI_ERROR_INV_OBJECT;
    switch (attr) {
    case VI_ATTR_TMO_VALUE: s->tmo = (uint32_t)value; return VI_SUCCESS;
    case VI_ATTR_TERMCHAR: s->termchar = (unsigned char)value; return VI_SUCCESS;
    case VI_ATTR_TERMCHAR_EN: s->termchar_en = value != 0; return VI_SUCCESS;
    default: return VI_ERROR_NSUP_ATTR;
    }
}

ViStatus viGetAttribute(ViSession vi, uint32_t attr, void *value)
{
    struct session *s = get(vi, INSTR);
    if (!s)
        return VI_ERROR_INV_OBJECT;
    if (attr != VI_ATTR_RSRC_CLASS)
        return VI_ERROR_NSUP_ATTR;
    strcpy(value, s->rclass);
    return VI_SUCCESS;
}

/* Fills the input buffer, waiting at most wait_ms (-1: no limit); 0 when nothing came. */
static ViStatus fill(struct session *s, int wait_ms, int *got)
{
    struct pollfd pfd = { .fd = s->fd, .events = POLLIN };
    *got = 0;
    int ready = poll(&pfd, 1, wait_ms);
    if (ready < 0)
        return VI_ERROR_IO;
    if (ready == 0)
        return VI_SUCCESS;
    ssize_t n = recv(s->fd, s->in, sizeof s->in, 0);
    if (n <= 0)
        return VI_ERROR_CONN_LOST;
    s->in_pos = 0;
    s->in_len = (size_t)n;
    *got = 1;
    return VI_SUCCESS;
}

static ViStatus read_into(struct session *s, unsigned char *buf, uint32_t count, uint32_t *retCnt,
                          int termchar_en, unsigned char termchar)
{
    uint32_t n = 0;
    *retCnt = 0;
    while (n < count) {
        if (s->in_pos == s->in_len) {
            int got, wait = n > 0 ? 0 : s->tmo == VI_TMO_INFINITE ? -1 : (int)s->tmo;
            ViStatus status = fill(s, wait, &got);
            if (status < 0)
                return status;
            if (!got)
                return n > 0 ? VI_SUCCESS : VI_ERROR_TMO;
        }
        unsigned char c = s->in[s->in_pos++];
        buf[n++] = c;
        *retCnt = n;
        if (termchar_en && c == termchar)
            return VI_SUCCESS_TERM_CHAR;
    }
    return VI_SUCCESS_MAX_CNT;
}

ViStatus viRead(ViSession vi, unsigned char *buf, uint32_t count, uint32_t *retCnt)
{
    struct session *s = get(vi, INSTR);
    if (!s)
        return VI_ERROR_INV_OBJECT;
    return read_into(s, buf, count, retCnt, s->termchar_en, s->termchar);
}

ViStatus viWrite(ViSession vi, const unsigned char *buf, uint32_t count, uint32_t *retCnt)
{
    struct session *s = get(vi, INSTR);
    uint32_t n = 0;
    if (retCnt)
        *retCnt = 0;
    if (!s)
        return VI_ERROR_INV_OBJECT;
    while (n < count) {
        struct pollfd pfd = { .fd = s->fd, .events = POLLOUT };
        int ready = poll(&pfd, 1, s->tmo == VI_TMO_INFINITE ? -1 : (int)s->tmo);
        if (ready == 0)
            return VI_ERROR_TMO;
        ssize_t sent = ready < 0 ? -1 : send(s->fd, buf + n, count - n, MSG_NOSIGNAL);
        if (sent < 0)
            return VI_ERROR_CONN_LOST;
        n += (uint32_t)sent;
        if (retCnt)
            *retCnt = n;
    }
    return VI_SUCCESS;
}

ViStatus viClear(ViSession vi)
{
    struct session *s = get(vi, INSTR);
    if (!s)
        return VI_ERROR_INV_OBJECT;
    int got = 1;
    ViStatus status = VI_SUCCESS;
    while (got && status >= 0)
        status = fill(s, 0, &got);
    s->in_pos = s->in_len = 0;
    return status;
}

ViStatus viReadSTB(ViSession vi, uint16_t *stb)
{
    struct session *s = get(vi, INSTR);
    unsigned char reply[64];
    uint32_t n;
    if (!s)
        return VI_ERROR_INV_OBJECT;
    ViStatus status = viWrite(vi, (const unsigned char *)"*STB?\n", 6, &n);
    if (status >= 0)
        status = read_into(s, reply, sizeof reply - 1, &n, 1, '\n');
    if (status < 0)
        return status;
    reply[n] = '\0';
    *stb = (uint16_t)atoi((char *)reply);
    return VI_SUCCESS;
}
