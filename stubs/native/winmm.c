/* Stand-in for Windows' winmm.dll waveOut calls made by NAudio's WaveOutEvent: there is no
   sound device; each written buffer is held for its real-time length (handed back FIFO
   seconds before its end, as a real device's own buffer would), then marked done. */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

typedef struct WH { char *data; int32_t len, rec; intptr_t user; int32_t flags, loops; struct WH *next; intptr_t res; } WH; /* WAVEHDR */
enum { DONE = 1, PREPARED = 2, INQUEUE = 0x10 };
typedef struct {
    pthread_t th; pthread_mutex_t mu; pthread_cond_t cv;
    WH *head, *tail; double bps, pos, played, busy, start; uint32_t vol; int paused, quit;
} DEV;
#define FIFO 0.02 /* seconds a buffer is handed back before its end, like a device's own buffer */

static double now(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec + t.tv_nsec * 1e-9; }

static void *run(void *p)
{
    DEV *d = p;
    pthread_mutex_lock(&d->mu);
    while (!d->quit) {
        WH *h = d->head;
        if (!h || d->paused) { pthread_cond_wait(&d->cv, &d->mu); continue; }
        double t = now(), start = t > d->busy ? t : d->busy, end = start + (h->len - d->pos) / d->bps, due = end - FIFO;
        d->start = start;
        struct timespec ts = { (time_t)due, (long)((due - (time_t)due) * 1e9) };
        int r = pthread_cond_timedwait(&d->cv, &d->mu, &ts);
        d->start = 1e30;                            /* nothing in flight until counted below */
        if (d->head != h) continue;                 /* reset took it away */
        if (r == ETIMEDOUT) {                       /* its last FIFO seconds still play on, as on real hardware */
            d->played += h->len - d->pos; d->busy = end; d->pos = 0; d->head = h->next;
            h->flags = (h->flags & ~INQUEUE) | DONE;
        } else if ((t = now()) > start) {           /* woken early by write/pause/close: count what played */
            d->pos += (t - start) * d->bps; d->played += (t - start) * d->bps;
        }
    }
    pthread_mutex_unlock(&d->mu);
    return NULL;
}

int waveOutOpen(DEV **out, intptr_t dev, const char *fmt, intptr_t cb, intptr_t inst, int flags)
{
    DEV *d = calloc(1, sizeof *d);
    d->start = 1e30;
    pthread_condattr_t a;
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_MONOTONIC);
    pthread_cond_init(&d->cv, &a);
    pthread_mutex_init(&d->mu, NULL);
    d->bps = *(const uint32_t *)(fmt + 8);          /* WAVEFORMATEX.nAvgBytesPerSec */
    d->vol = 0xFFFFFFFF;
    pthread_create(&d->th, NULL, run, d);
    *out = d;
    return 0;
}

int waveOutPrepareHeader(DEV *d, WH *h, int size) { h->flags |= PREPARED; return 0; }
int waveOutUnprepareHeader(DEV *d, WH *h, int size) { h->flags &= ~PREPARED; return 0; }

int waveOutWrite(DEV *d, WH *h, int size)
{
    pthread_mutex_lock(&d->mu);
    h->flags = (h->flags & ~DONE) | INQUEUE;
    h->next = NULL;
    if (d->head) d->tail->next = h; else d->head = h;
    d->tail = h;
    pthread_cond_signal(&d->cv);
    pthread_mutex_unlock(&d->mu);
    return 0;
}

static int set(DEV *d, int paused, int reset)
{
    pthread_mutex_lock(&d->mu);
    d->paused = paused;
    if (reset) {
        for (WH *h = d->head; h; h = h->next) h->flags = (h->flags & ~INQUEUE) | DONE;
        d->head = NULL; d->pos = d->played = d->busy = 0;
    }
    pthread_cond_signal(&d->cv);
    pthread_mutex_unlock(&d->mu);
    return 0;
}
int waveOutPause(DEV *d) { return set(d, 1, 0); }
int waveOutRestart(DEV *d) { return set(d, 0, 0); }
int waveOutReset(DEV *d) { return set(d, 0, 1); }

int waveOutClose(DEV *d)
{
    pthread_mutex_lock(&d->mu);
    d->quit = 1;
    pthread_cond_signal(&d->cv);
    pthread_mutex_unlock(&d->mu);
    pthread_join(d->th, NULL);
    pthread_cond_destroy(&d->cv);
    pthread_mutex_destroy(&d->mu);
    free(d);
    return 0;
}

int waveOutGetPosition(DEV *d, uint32_t *mmtime, int size)  /* MMTIME in TIME_BYTES */
{
    pthread_mutex_lock(&d->mu);
    double t = now() - d->start, p = d->played;
    if (d->head && t > 0) p += t * d->bps;
    pthread_mutex_unlock(&d->mu);
    mmtime[0] = 4; mmtime[1] = (uint32_t)p;
    return 0;
}
int waveOutGetVolume(DEV *d, uint32_t *vol) { *vol = d->vol; return 0; }
int waveOutSetVolume(DEV *d, uint32_t vol) { d->vol = vol; return 0; }
