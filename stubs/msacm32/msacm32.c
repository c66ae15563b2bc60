/*
 * msacm32.c - a stand-in for Windows' audio compression manager (msacm32.dll).
 *
 * Written for this project so that NAudio 1.10.0's Mp3FileReader (through its
 * AcmMp3FrameDecompressor) and WaveFormatConversionStream run under Mono on
 * Linux. It is NOT the real library and implements only what those two
 * classes reach through NAudio's P/Invokes:
 *
 *   acmFormatSuggest, acmStreamOpen, acmStreamSize, acmStreamPrepareHeader,
 *   acmStreamConvert, acmStreamUnprepareHeader, acmStreamClose
 *
 * Conversions offered:
 *   - MP3 (WAVE_FORMAT_MPEGLAYER3) -> 16-bit PCM at the same rate and channel
 *     count, decoded by libmpg123 in feed mode;
 *   - PCM -> PCM: 8/16-bit, mono/stereo (channels averaged or duplicated),
 *     any sample rate (linear interpolation).
 *
 * Only synchronous, non-real-time streams without drivers or filters, as
 * NAudio opens them. Results are MMSYSERR / ACMERR codes (0 = success).
 *
 * Build: gcc -shared -fPIC -O2 -o libmsacm32.so msacm32.c -lmpg123
 * Mono finds it through NAudio.dll.config (a dllmap to libmsacm32.so).
 */
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <mpg123.h>

/* Result codes (mmsystem.h / msacm.h) */
#define MMSYSERR_NOERROR      0
#define MMSYSERR_INVALHANDLE  5
#define MMSYSERR_NOTSUPPORTED 8
#define MMSYSERR_NOMEM        7
#define MMSYSERR_INVALFLAG    10
#define MMSYSERR_INVALPARAM   11
#define ACMERR_NOTPOSSIBLE    512
#define ACMERR_UNPREPARED     514

/* Flags NAudio passes */
#define ACM_FORMATSUGGESTF_WFORMATTAG      0x00010000
#define ACM_FORMATSUGGESTF_NCHANNELS       0x00020000
#define ACM_FORMATSUGGESTF_NSAMPLESPERSEC  0x00040000
#define ACM_FORMATSUGGESTF_WBITSPERSAMPLE  0x00080000
#define ACM_STREAMOPENF_QUERY              0x00000001
#define ACM_STREAMSIZEF_SOURCE             0x00000000
#define ACM_STREAMCONVERTF_START           0x00000010
#define ACMSTREAMHEADER_STATUSF_DONE       0x00010000
#define ACMSTREAMHEADER_STATUSF_PREPARED   0x00020000

#define WAVE_FORMAT_PCM          1
#define WAVE_FORMAT_MPEGLAYER3   0x0055

#define MAX_CHANNELS 8

#pragma pack(push, 1)
typedef struct {                 /* WAVEFORMATEX, the first 18 bytes of any format */
    uint16_t wFormatTag;
    uint16_t nChannels;
    uint32_t nSamplesPerSec;
    uint32_t nAvgBytesPerSec;
    uint16_t nBlockAlign;
    uint16_t wBitsPerSample;
    uint16_t cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct {                 /* ACMSTREAMHEADER without the driver's reserved tail */
    uint32_t  cbStruct;
    uint32_t  fdwStatus;
    uintptr_t dwUser;
    uint8_t  *pbSrc;
    uint32_t  cbSrcLength;
    uint32_t  cbSrcLengthUsed;
    uintptr_t dwSrcUser;
    uint8_t  *pbDst;
    uint32_t  cbDstLength;
    uint32_t  cbDstLengthUsed;
    uintptr_t dwDstUser;
} ACMSTREAMHEADER;

typedef struct {
    WAVEFORMATEX src, dst;
    mpg123_handle *mh;           /* MP3 streams only */
    /* PCM -> PCM resampling state */
    int64_t in_pos;              /* index of the next input frame */
    int64_t out_pos;             /* index of the next output frame */
    float prev[MAX_CHANNELS];    /* last input frame, already channel-mapped */
} AcmStream;

static int is_pcm(const WAVEFORMATEX *f)
{
    return f->wFormatTag == WAVE_FORMAT_PCM
        && (f->wBitsPerSample == 8 || f->wBitsPerSample == 16)
        && f->nChannels >= 1 && f->nChannels <= MAX_CHANNELS
        && f->nSamplesPerSec > 0
        && f->nBlockAlign == f->nChannels * f->wBitsPerSample / 8;
}

static int is_mp3(const WAVEFORMATEX *f)
{
    return f->wFormatTag == WAVE_FORMAT_MPEGLAYER3
        && (f->nChannels == 1 || f->nChannels == 2) && f->nSamplesPerSec > 0;
}

/* Can src be converted to dst in one step? */
static int supported(const WAVEFORMATEX *src, const WAVEFORMATEX *dst)
{
    if (!is_pcm(dst))
        return 0;
    if (is_mp3(src))
        return dst->wBitsPerSample == 16 && dst->nChannels == src->nChannels
            && dst->nSamplesPerSec == src->nSamplesPerSec;
    return is_pcm(src) && (src->nChannels == dst->nChannels
                           || src->nChannels == 1 || dst->nChannels == 1);
}

static void set_pcm(WAVEFORMATEX *f, unsigned channels, unsigned rate, unsigned bits)
{
    f->wFormatTag = WAVE_FORMAT_PCM;
    f->nChannels = (uint16_t)channels;
    f->nSamplesPerSec = rate;
    f->wBitsPerSample = (uint16_t)bits;
    f->nBlockAlign = (uint16_t)(channels * bits / 8);
    f->nAvgBytesPerSec = rate * f->nBlockAlign;
}

/* MMRESULT acmFormatSuggest(HACMDRIVER had, LPWAVEFORMATEX pwfxSrc,
 *                           LPWAVEFORMATEX pwfxDst, DWORD cbwfxDst, DWORD fdwSuggest)
 * NAudio asks for the PCM format an MP3 format decodes to (WFORMATTAG = PCM). */
int acmFormatSuggest(void *had, const WAVEFORMATEX *src, WAVEFORMATEX *dst,
                     uint32_t cbDst, uint32_t flags)
{
    WAVEFORMATEX out;
    (void)had;
    if (!src || !dst || cbDst < offsetof(WAVEFORMATEX, cbSize))
        return MMSYSERR_INVALPARAM;
    if (flags & ~(uint32_t)(ACM_FORMATSUGGESTF_WFORMATTAG | ACM_FORMATSUGGESTF_NCHANNELS
                            | ACM_FORMATSUGGESTF_NSAMPLESPERSEC | ACM_FORMATSUGGESTF_WBITSPERSAMPLE))
        return MMSYSERR_INVALFLAG;
    if ((flags & ACM_FORMATSUGGESTF_WFORMATTAG) && dst->wFormatTag != WAVE_FORMAT_PCM)
        return ACMERR_NOTPOSSIBLE;
    set_pcm(&out,
            (flags & ACM_FORMATSUGGESTF_NCHANNELS) ? dst->nChannels : src->nChannels,
            (flags & ACM_FORMATSUGGESTF_NSAMPLESPERSEC) ? dst->nSamplesPerSec : src->nSamplesPerSec,
            (flags & ACM_FORMATSUGGESTF_WBITSPERSAMPLE) ? dst->wBitsPerSample : 16);
    out.cbSize = 0;
    if (!supported(src, &out))
        return ACMERR_NOTPOSSIBLE;
    memcpy(dst, &out, cbDst < sizeof out ? cbDst : sizeof out);
    return MMSYSERR_NOERROR;
}

/* (Re)starts the MP3 decoder: a fresh feed, output fixed to the suggested PCM format. */
static int mp3_restart(AcmStream *s)
{
    mpg123_close(s->mh);
    return mpg123_format_none(s->mh) == MPG123_OK
        && mpg123_format(s->mh, s->dst.nSamplesPerSec, s->dst.nChannels, MPG123_ENC_SIGNED_16) == MPG123_OK
        && mpg123_open_feed(s->mh) == MPG123_OK;
}

/* MMRESULT acmStreamOpen(LPHACMSTREAM phas, HACMDRIVER had, LPWAVEFORMATEX pwfxSrc,
 *                        LPWAVEFORMATEX pwfxDst, LPWAVEFILTER pwfltr, DWORD_PTR dwCallback,
 *                        DWORD_PTR dwInstance, DWORD fdwOpen) */
int acmStreamOpen(AcmStream **phas, void *had, const WAVEFORMATEX *src, const WAVEFORMATEX *dst,
                  const void *filter, uintptr_t callback, uintptr_t instance, uint32_t flags)
{
    AcmStream *s;
    (void)had; (void)callback; (void)instance;
    if (phas)
        *phas = NULL;
    if (!src || !dst || filter)
        return MMSYSERR_INVALPARAM;
    if (!supported(src, dst))
        return ACMERR_NOTPOSSIBLE;
    if (flags & ACM_STREAMOPENF_QUERY)
        return MMSYSERR_NOERROR;
    if (!phas)
        return MMSYSERR_INVALPARAM;

    s = calloc(1, sizeof *s);
    if (!s)
        return MMSYSERR_NOMEM;
    memcpy(&s->src, src, offsetof(WAVEFORMATEX, cbSize));
    memcpy(&s->dst, dst, offsetof(WAVEFORMATEX, cbSize));
    if (is_mp3(src)) {
        static int initialised;
        if (!initialised) {          /* a no-op since libmpg123 1.27, needed before */
            mpg123_init();
            initialised = 1;
        }
        s->mh = mpg123_new(NULL, NULL);
        if (!s->mh || mpg123_param(s->mh, MPG123_ADD_FLAGS, MPG123_QUIET, 0) != MPG123_OK
            || !mp3_restart(s)) {
            if (s->mh)
                mpg123_delete(s->mh);
            free(s);
            return MMSYSERR_NOMEM;
        }
    }
    *phas = s;
    return MMSYSERR_NOERROR;
}

/* MMRESULT acmStreamSize(HACMSTREAM has, DWORD cbInput, LPDWORD pdwOutputBytes, DWORD fdwSize)
 * NAudio only asks how big the destination buffer must be for a source buffer
 * (ACM_STREAMSIZEF_SOURCE); the answer is an upper bound. */
int acmStreamSize(AcmStream *s, uint32_t cbInput, uint32_t *pOutput, uint32_t flags)
{
    uint64_t frames, bytes;
    if (!s)
        return MMSYSERR_INVALHANDLE;
    if (!pOutput || cbInput == 0)
        return MMSYSERR_INVALPARAM;
    if (flags != ACM_STREAMSIZEF_SOURCE)
        return MMSYSERR_NOTSUPPORTED;

    if (s->mh) {
        /* Most samples one MP3 byte can carry: MPEG-1 (>= 32 kHz) frames hold
         * 1152 samples in at least 144*32000/rate bytes, MPEG-2/2.5 frames 576
         * samples in at least 72*8000/rate bytes. Plus one frame of slack. */
        uint32_t rate = s->src.nSamplesPerSec;
        uint64_t per_byte = rate >= 32000 ? rate / 4000 + 1 : rate / 1000 + 1;
        frames = (uint64_t)cbInput * per_byte + 1152;
    } else {
        /* Whole input frames, resampled, plus one for rounding. */
        uint64_t in = cbInput / s->src.nBlockAlign;
        frames = (in * s->dst.nSamplesPerSec + s->src.nSamplesPerSec - 1) / s->src.nSamplesPerSec + 1;
    }
    bytes = frames * s->dst.nBlockAlign;
    if (bytes > UINT32_MAX / 2)
        return ACMERR_NOTPOSSIBLE;
    *pOutput = (uint32_t)bytes;
    return MMSYSERR_NOERROR;
}

/* The checks that preparing and unpreparing a header share. */
static int check_header(const AcmStream *s, const ACMSTREAMHEADER *h, uint32_t flags)
{
    if (!s)
        return MMSYSERR_INVALHANDLE;
    if (!h || h->cbStruct < sizeof *h)
        return MMSYSERR_INVALPARAM;
    return flags ? MMSYSERR_INVALFLAG : MMSYSERR_NOERROR;
}

/* MMRESULT acmStreamPrepareHeader(HACMSTREAM has, LPACMSTREAMHEADER pash, DWORD fdwPrepare) */
int acmStreamPrepareHeader(AcmStream *s, ACMSTREAMHEADER *h, uint32_t flags)
{
    int err = check_header(s, h, flags);
    if (err)
        return err;
    h->fdwStatus = ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

/* MMRESULT acmStreamUnprepareHeader(HACMSTREAM has, LPACMSTREAMHEADER pash, DWORD fdwUnprepare) */
int acmStreamUnprepareHeader(AcmStream *s, ACMSTREAMHEADER *h, uint32_t flags)
{
    int err = check_header(s, h, flags);
    if (err)
        return err;
    if (!(h->fdwStatus & ACMSTREAMHEADER_STATUSF_PREPARED))
        return ACMERR_UNPREPARED;
    h->fdwStatus &= ~(uint32_t)ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

/* MP3 -> PCM: feed the whole source buffer, take out what libmpg123 has ready.
 * Decoded samples that do not fit stay in libmpg123 for the next call. */
static int convert_mp3(AcmStream *s, ACMSTREAMHEADER *h)
{
    size_t done = 0, total = 0;
    int ret = mpg123_decode(s->mh, h->pbSrc, h->cbSrcLength, h->pbDst, h->cbDstLength, &done);
    total += done;
    while (ret == MPG123_OK || ret == MPG123_NEW_FORMAT) {
        if (total == h->cbDstLength || (ret == MPG123_OK && done == 0))
            break;
        ret = mpg123_decode(s->mh, NULL, 0, h->pbDst + total, h->cbDstLength - total, &done);
        total += done;
    }
    if (ret == MPG123_ERR)
        return ACMERR_NOTPOSSIBLE;
    h->cbSrcLengthUsed = h->cbSrcLength;   /* libmpg123 keeps any partial frame */
    h->cbDstLengthUsed = (uint32_t)total;
    return MMSYSERR_NOERROR;
}

static float read_sample(const uint8_t *p, int bits)
{
    if (bits == 8)
        return (float)((int)p[0] - 128) * 256.0f;
    return (float)(int16_t)(p[0] | p[1] << 8);
}

static void write_sample(uint8_t *p, int bits, float v)
{
    long x = v >= 0 ? (long)(v + 0.5f) : (long)(v - 0.5f);
    if (x > 32767) x = 32767;
    if (x < -32768) x = -32768;
    if (bits == 8) {
        p[0] = (uint8_t)((x >> 8) + 128);
    } else {
        p[0] = (uint8_t)(x & 0xff);
        p[1] = (uint8_t)((x >> 8) & 0xff);
    }
}

/* PCM -> PCM. Each input frame is mapped to the output channel count (average
 * down to mono, copy up from mono), then output frames are interpolated
 * linearly at positions k * srcRate / dstRate of the input. Output frame k is
 * written once input frame ceil(k * srcRate / dstRate) has arrived, so the
 * stream carries one frame of state between calls. */
static int convert_pcm(AcmStream *s, ACMSTREAMHEADER *h)
{
    const int in_ch = s->src.nChannels, out_ch = s->dst.nChannels;
    const int in_bits = s->src.wBitsPerSample, out_bits = s->dst.wBitsPerSample;
    const int64_t in_rate = s->src.nSamplesPerSec, out_rate = s->dst.nSamplesPerSec;
    const uint32_t in_frames = h->cbSrcLength / s->src.nBlockAlign;
    /* most output frames one input frame can produce */
    const uint32_t max_out = (uint32_t)((out_rate + in_rate - 1) / in_rate);
    uint32_t i, used = 0;
    int c;

    for (i = 0; i < in_frames; i++) {
        const uint8_t *p = h->pbSrc + (size_t)i * s->src.nBlockAlign;
        float cur[MAX_CHANNELS];

        if (h->cbDstLength - used < max_out * s->dst.nBlockAlign)
            break;                               /* leave the rest for the next call */

        if (out_ch == in_ch) {
            for (c = 0; c < in_ch; c++)
                cur[c] = read_sample(p + c * in_bits / 8, in_bits);
        } else if (out_ch == 1) {
            float sum = 0;
            for (c = 0; c < in_ch; c++)
                sum += read_sample(p + c * in_bits / 8, in_bits);
            cur[0] = sum / in_ch;
        } else {                                 /* mono source */
            for (c = 0; c < out_ch; c++)
                cur[c] = read_sample(p, in_bits);
        }
        if (s->in_pos == 0)
            memcpy(s->prev, cur, sizeof cur);

        /* outputs at positions (in_pos - 1, in_pos] of the input */
        while (s->out_pos * in_rate <= s->in_pos * out_rate) {
            float t = (float)(s->out_pos * in_rate - (s->in_pos - 1) * out_rate) / (float)out_rate;
            uint8_t *q = h->pbDst + used;
            for (c = 0; c < out_ch; c++)
                write_sample(q + c * out_bits / 8, out_bits, s->prev[c] + (cur[c] - s->prev[c]) * t);
            used += s->dst.nBlockAlign;
            s->out_pos++;
        }
        memcpy(s->prev, cur, sizeof cur);
        s->in_pos++;
    }
    h->cbSrcLengthUsed = i * s->src.nBlockAlign;
    h->cbDstLengthUsed = used;
    return MMSYSERR_NOERROR;
}

/* MMRESULT acmStreamConvert(HACMSTREAM has, LPACMSTREAMHEADER pash, DWORD fdwConvert)
 * NAudio passes BLOCKALIGN, plus START on the first call and after a reposition. */
int acmStreamConvert(AcmStream *s, ACMSTREAMHEADER *h, uint32_t flags)
{
    int r;
    if (!s)
        return MMSYSERR_INVALHANDLE;
    if (!h || h->cbStruct < sizeof *h || (h->cbSrcLength && !h->pbSrc) || (h->cbDstLength && !h->pbDst))
        return MMSYSERR_INVALPARAM;
    if (!(h->fdwStatus & ACMSTREAMHEADER_STATUSF_PREPARED))
        return ACMERR_UNPREPARED;

    if (flags & ACM_STREAMCONVERTF_START) {      /* start over: drop all carried state */
        s->in_pos = s->out_pos = 0;
        if (s->mh && !mp3_restart(s))
            return MMSYSERR_NOMEM;
    }
    h->fdwStatus &= ~(uint32_t)ACMSTREAMHEADER_STATUSF_DONE;
    r = s->mh ? convert_mp3(s, h) : convert_pcm(s, h);
    h->fdwStatus |= ACMSTREAMHEADER_STATUSF_DONE;
    return r;
}

/* MMRESULT acmStreamClose(HACMSTREAM has, DWORD fdwClose) */
int acmStreamClose(AcmStream *s, uint32_t flags)
{
    if (!s)
        return MMSYSERR_INVALHANDLE;
    if (flags)
        return MMSYSERR_INVALFLAG;
    if (s->mh)
        mpg123_delete(s->mh);
    free(s);
    return MMSYSERR_NOERROR;
}
