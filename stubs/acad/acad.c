/* Stand-in for AutoCAD (not Autodesk code): the C functions that the libraries import from acad.exe
   and acdb18.dll. It keeps what it is handed (drawn vectors, commands, LISP symbols, environment
   values, message filters) so that the managed stand-in can read it back. Strings are UTF-16. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;
struct resbuf
{
    struct resbuf *rbnext;
    short restype;
    union { double rreal; double rpoint[3]; short rint; wchar16 *rstring; int64_t rlname[2]; int32_t rlong; } resval;
};
enum { RTNONE = 5000, RTSHORT = 5003, RTSTR = 5005, RT3DPOINT = 5009, RTNORM = 5100, RTERROR = -5001 };

static size_t wlen(const wchar16 *s) { size_t n = 0; while (s && s[n]) n++; return n; }
static wchar16 *wdup(const wchar16 *s)
{
    size_t n = wlen(s);
    wchar16 *d = malloc((n + 1) * sizeof(wchar16));
    memcpy(d, s, n * sizeof(wchar16));
    d[n] = 0;
    return d;
}
static int wequal(const wchar16 *a, const wchar16 *b)
{
    size_t n = wlen(a);
    return n == wlen(b) && memcmp(a, b, n * sizeof(wchar16)) == 0;
}
/* The string group codes, from-to: the same as the 's' kinds of ResultBuffer in stubs/AutoCAD/DatabaseServices/Values.cs */
static const int _Strings[] = { -4, -4, 0, 9, 100, 109, 300, 309, 320, 329, 410, 419, 430, 439, 470, 479, 999, 1003, 1005, 1009, RTSTR, RTSTR };
static int isstring(int t)
{
    for (size_t i = 0; i < sizeof _Strings / sizeof *_Strings; i += 2)
        if (t >= _Strings[i] && t <= _Strings[i + 1]) return 1;
    return 0;
}

int acutRelRb(struct resbuf *rb)
{
    while (rb)
    {
        struct resbuf *next = rb->rbnext;
        if (isstring(rb->restype)) free(rb->resval.rstring);
        free(rb);
        rb = next;
    }
    return RTNORM;
}
static struct resbuf *copyrb(const struct resbuf *rb)
{
    struct resbuf *first = NULL, **last = &first;
    for (; rb; rb = rb->rbnext, last = &(*last)->rbnext)
    {
        *last = malloc(sizeof(struct resbuf));
        **last = *rb;
        (*last)->rbnext = NULL;
        if (isstring(rb->restype)) (*last)->resval.rstring = wdup(rb->resval.rstring);
    }
    return first;
}

/* A growing list of named entries: LISP symbols (resbuf chains), environment values, commands */
struct entry { wchar16 *name; void *value; };
struct list { struct entry *items; int count; };
static struct list _Symbols, _Env, _Commands, _Filters;
static struct entry *find(struct list *l, const wchar16 *name)
{
    for (int i = 0; i < l->count; i++)
        if (wequal(l->items[i].name, name)) return &l->items[i];
    return NULL;
}
static struct entry *add(struct list *l, const wchar16 *name)
{
    l->items = realloc(l->items, (l->count + 1) * sizeof(struct entry));
    l->items[l->count].name = name ? wdup(name) : NULL;
    l->items[l->count].value = NULL;
    return &l->items[l->count++];
}

/* LISP symbols */
int acedPutSym(const wchar16 *name, struct resbuf *value)
{
    struct entry *e = find(&_Symbols, name);
    if (!e) e = add(&_Symbols, name);
    acutRelRb(e->value);
    e->value = copyrb(value);
    return RTNORM;
}
int acedGetSym(const wchar16 *name, struct resbuf **value)
{
    struct entry *e = find(&_Symbols, name);
    *value = e && e->value ? copyrb(e->value) : NULL;
    return e && e->value ? RTNORM : RTERROR;
}

/* Environment values */
int acedSetEnv(const wchar16 *name, const wchar16 *value)
{
    struct entry *e = find(&_Env, name);
    if (!e) e = add(&_Env, name);
    free(e->value);
    e->value = wdup(value);
    return RTNORM;
}
int acedGetEnv(const wchar16 *name, wchar16 *value)
{
    struct entry *e = find(&_Env, name);
    size_t n = e ? wlen(e->value) : 0;
    if (n > 1023) n = 1023;
    if (e) memcpy(value, e->value, n * sizeof(wchar16));
    value[n] = 0;
    return e ? RTNORM : RTERROR;
}

/* Commands and expressions handed to the command line, kept in the order they came */
static int command(const char *kind, const wchar16 *text)
{
    size_t k = strlen(kind), n = wlen(text);
    wchar16 *line = malloc((k + n + 1) * sizeof(wchar16));
    for (size_t i = 0; i < k; i++) line[i] = (wchar16)kind[i];
    memcpy(line + k, text, n * sizeof(wchar16));
    line[k + n] = 0;
    add(&_Commands, NULL)->name = line;
    return RTNORM;
}
int acedPostCommand(const wchar16 *cmd) { return command("POST ", cmd); }
int ads_queueexpr(const wchar16 *expr) { return command("EXPR ", expr); }
int acedInitDialog(int useDialog) { return command(useDialog ? "DIALOG 1" : "DIALOG 0", NULL); }
int acedCmd(const struct resbuf *rb)
{
    for (; rb; rb = rb->rbnext)
        if (rb->restype == RTSTR) command("CMD ", rb->resval.rstring);
    return RTNORM;
}
const wchar16 *acadstub_command(int i) { return i >= 0 && i < _Commands.count ? _Commands.items[i].name : NULL; }

/* Temporary vectors: from, to, color, highlight */
static double *_Vectors;
static int _VectorCount;
int acedGrDraw(const double *from, const double *to, int color, int highlight)
{
    _Vectors = realloc(_Vectors, (_VectorCount + 1) * 8 * sizeof(double));
    double *v = _Vectors + _VectorCount++ * 8;
    memcpy(v, from, 3 * sizeof(double));
    memcpy(v + 3, to, 3 * sizeof(double));
    v[6] = color;
    v[7] = highlight;
    return RTNORM;
}
/* A vector list: RTSHORT color, then pairs of points; a negative color highlights */
int acedGrVecs(const struct resbuf *vlist, const double *matrix)
{
    int color = 7;
    for (; vlist; vlist = vlist->rbnext)
        if (vlist->restype == RTSHORT) color = vlist->resval.rint;
        else if (vlist->restype == RT3DPOINT && vlist->rbnext)
        {
            acedGrDraw(vlist->resval.rpoint, vlist->rbnext->resval.rpoint, color < 0 ? -color : color, color < 0);
            vlist = vlist->rbnext;
        }
    return RTNORM;
}
/* Redrawing the whole screen (no entity) takes the temporary vectors away */
int acedRedraw(const int64_t *name, int mode)
{
    if (!name) _VectorCount = 0;
    return RTNORM;
}
int acadstub_vectors(double *out, int max)
{
    if (out) memcpy(out, _Vectors, (max < _VectorCount ? max : _VectorCount) * 8 * sizeof(double));
    return _VectorCount;
}

/* Window message filters */
typedef int (*filter)(void *msg);
int acedRegisterFilterWinMsg(filter f) { add(&_Filters, NULL)->value = (void *)f; return 1; }
int acedRemoveFilterWinMsg(filter f)
{
    for (int i = 0; i < _Filters.count; i++)
        if (_Filters.items[i].value == (void *)f)
        {
            _Filters.items[i] = _Filters.items[--_Filters.count];
            return 1;
        }
    return 0;
}
int acadstub_filter_message(void *msg)
{
    for (int i = 0; i < _Filters.count; i++) ((filter)_Filters.items[i].value)(msg);
    return _Filters.count;
}

/* Entity data: ads names carry the object id; the managed drawing answers acdbEntGet */
static struct resbuf *(*_EntGet)(int64_t id);
void acadstub_set_entget(struct resbuf *(*entget)(int64_t id)) { _EntGet = entget; }
int acdbGetAdsName(int64_t *name, int64_t id)
{
    name[0] = id;
    name[1] = 0;
    return 0;
}
struct resbuf *acdbEntGet(const int64_t *name) { return _EntGet && name[0] ? _EntGet(name[0]) : NULL; }
