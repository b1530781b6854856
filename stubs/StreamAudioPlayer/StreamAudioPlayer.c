/*
 * Stand-in for StreamAudioPlayer.dll, the maker's native library (not available): the stream
 * buffer and its readers that 020's OutputBuffer and 010's player share, and the log callback
 * that 007's NativeLoggerWrapper sets; the player functions are in Player.c. Built with gcc into
 * libStreamAudioPlayer.dll.so, the name .NET probes on Linux for "StreamAudioPlayer.dll".
 *
 * A buffer is a byte ring of `size` bytes. Appended data goes after what was appended before;
 * each reader keeps its own position, starts at the buffer's end when created or reset, and
 * reads what was appended since. A reader that falls more than `size` bytes behind loses the
 * oldest data.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <sys/mman.h>

typedef void (*log_fn)(uint8_t level, const char *text);
static log_fn logger;

typedef struct {
    uint8_t *data;
    uint64_t size, block_size, written;
    pthread_mutex_t lock;
} stream_buffer;

typedef struct {
    stream_buffer *buffer;
    uint64_t position;
} stream_reader;

void log_text(uint8_t level, const char *text)
{
    if (logger)
        logger(level, text);
}

void SetLogger(log_fn fn)
{
    logger = fn;
    log_text(2, "StreamAudioPlayer: log callback set");
}

stream_buffer *CreateBuffer(uint32_t size, uint32_t blockSize)
{
    stream_buffer *b = calloc(1, sizeof *b);
    /* Pages are only taken when written, so a large ring costs what is used of it. */
    b->data = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE, -1, 0);
    if (b->data == MAP_FAILED) {
        log_text(4, "StreamAudioPlayer: buffer memory not available");
        free(b);
        return NULL;
    }
    b->size = size;
    b->block_size = blockSize;
    pthread_mutex_init(&b->lock, NULL);
    log_text(1, "StreamAudioPlayer: buffer created");
    return b;
}

void FreeBuffer(stream_buffer *b)
{
    if (!b)
        return;
    munmap(b->data, b->size);
    pthread_mutex_destroy(&b->lock);
    free(b);
}

int64_t AppendBufferData(stream_buffer *b, const uint8_t *data, uint32_t size)
{
    pthread_mutex_lock(&b->lock);
    for (uint32_t done = 0; done < size;) {
        uint64_t at = (b->written + done) % b->size;
        uint64_t n = b->size - at < size - done ? b->size - at : size - done;
        memcpy(b->data + at, data + done, n);
        done += n;
    }
    b->written += size;
    pthread_mutex_unlock(&b->lock);
    return size;
}

stream_reader *ResetReaderForBuffer(stream_reader *r, stream_buffer *b)
{
    pthread_mutex_lock(&b->lock);
    r->buffer = b;
    r->position = b->written;
    pthread_mutex_unlock(&b->lock);
    return r;
}

stream_reader *CreateReaderForBuffer(stream_buffer *b)
{
    return ResetReaderForBuffer(calloc(1, sizeof(stream_reader)), b);
}

void FreeReader(stream_reader *r)
{
    free(r);
}

/* Bytes the reader has not read yet; the caller holds the buffer's lock. */
static uint64_t unread(stream_reader *r)
{
    if (r->buffer->written - r->position > r->buffer->size)
        r->position = r->buffer->written - r->buffer->size;
    return r->buffer->written - r->position;
}

uint32_t getCountFor(stream_reader *r)
{
    pthread_mutex_lock(&r->buffer->lock);
    uint64_t n = unread(r);
    pthread_mutex_unlock(&r->buffer->lock);
    return (uint32_t)n;
}

uint8_t getLoadPercentsFor(stream_reader *r)
{
    pthread_mutex_lock(&r->buffer->lock);
    uint64_t n = unread(r) * 100 / r->buffer->size;
    pthread_mutex_unlock(&r->buffer->lock);
    return (uint8_t)n;
}

/* Copies up to size unread bytes into data and returns how many it copied. */
int64_t ReadDataBy(stream_reader *r, uint8_t *data, uint32_t size)
{
    stream_buffer *b = r->buffer;
    pthread_mutex_lock(&b->lock);
    uint64_t total = unread(r) < size ? unread(r) : size;
    for (uint64_t done = 0; done < total;) {
        uint64_t at = (r->position + done) % b->size;
        uint64_t n = b->size - at < total - done ? b->size - at : total - done;
        memcpy(data + done, b->data + at, n);
        done += n;
    }
    r->position += total;
    pthread_mutex_unlock(&b->lock);
    return (int64_t)total;
}
