/* Stand-in for Windows' msacm32.dll: the ACM calls NAudio's Mp3FileReader makes,
   decoding MPEG audio frames to 16-bit PCM with libmpg123. */
#include <stdint.h>
#include <stdlib.h>
#include <mpg123.h>

typedef struct { uint16_t tag, ch; uint32_t rate, avg; uint16_t align, bits, cb; } WFX; /* WAVEFORMATEX, first 18 bytes */
typedef struct {                                   /* ACMSTREAMHEADER as NAudio marshals it: 128 bytes */
    int32_t cbStruct, status; intptr_t user;
    unsigned char *src; int32_t srcLen, srcUsed; intptr_t srcUser;
    unsigned char *dst; int32_t dstLen, dstUsed; intptr_t dstUser;
    int32_t reserved[16];
} HDR;
typedef struct { mpg123_handle *mh; int ratio; } STREAM;

int acmFormatSuggest(void *drv, WFX *src, WFX *dst, int size, int flags)
{
    dst->tag = 1; dst->ch = src->ch; dst->rate = src->rate; dst->bits = 16;
    dst->align = 2 * src->ch; dst->avg = dst->rate * dst->align; dst->cb = 0;
    return 0;
}

int acmStreamOpen(STREAM **h, void *drv, WFX *src, WFX *dst, void *filter, intptr_t cb, intptr_t inst, int flags)
{
    STREAM *s = malloc(sizeof *s);
    mpg123_init();
    s->mh = mpg123_new(NULL, NULL);
    mpg123_param(s->mh, MPG123_ADD_FLAGS, MPG123_NO_READAHEAD | MPG123_QUIET, 0); /* whole frames come in: decode each at once */
    mpg123_param(s->mh, MPG123_REMOVE_FLAGS, MPG123_GAPLESS, 0);
    mpg123_format_none(s->mh);
    mpg123_format(s->mh, dst->rate, dst->ch, MPG123_ENC_SIGNED_16);
    mpg123_open_feed(s->mh);
    s->ratio = dst->avg / (src->avg ? src->avg : 1) + 1;
    *h = s;
    return 0;
}

int acmStreamSize(STREAM *s, int in, int *out, int flags)
{
    *out = flags ? in / s->ratio : in * s->ratio + 9216; /* flags 1: destination bytes -> source bytes */
    return 0;
}

int acmStreamPrepareHeader(STREAM *s, HDR *hd, int flags) { hd->status |= 0x20000; return 0; }
int acmStreamUnprepareHeader(STREAM *s, HDR *hd, int flags) { hd->status &= ~0x20000; return 0; }

int acmStreamConvert(STREAM *s, HDR *hd, int flags)
{
    size_t n = 0, got;
    int r;
    if (flags & 0x10) mpg123_open_feed(s->mh);     /* ACM_STREAMCONVERTF_START: fresh decoder state */
    mpg123_feed(s->mh, hd->src, hd->srcLen);
    do {
        r = mpg123_read(s->mh, hd->dst + n, hd->dstLen - n, &got);
        n += got;
    } while (r == MPG123_NEW_FORMAT || (r == MPG123_OK && got && n < (size_t)hd->dstLen));
    hd->srcUsed = hd->srcLen;
    hd->dstUsed = n;
    hd->status |= 0x10000;
    return 0;
}

int acmStreamClose(STREAM *s, int flags)
{
    mpg123_delete(s->mh);
    free(s);
    return 0;
}
