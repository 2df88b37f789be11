/*
 * Stand-in for the Windows and C++ runtime functions that Module1 imports for the host's calls
 * (kernel32's interlocked counters and the C++ library's wide string). The dll's dllmap points the
 * imported library names here.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* The wide string's own layout; it fits in the 28 bytes that Module1 gives a WideString. */
typedef struct
{
    uint16_t *text;
    size_t length;
} wide_string;

int32_t InterlockedIncrement(volatile int32_t *value)
{
    return __atomic_add_fetch(value, 1, __ATOMIC_SEQ_CST);
}

int32_t InterlockedDecrement(volatile int32_t *value)
{
    return __atomic_sub_fetch(value, 1, __ATOMIC_SEQ_CST);
}

/* Constructs the string from NUL-ended UTF-16 text, which it copies. */
wide_string *le(wide_string *self, const uint16_t *text)
{
    size_t length = 0;
    while (text[length] != 0)
        ++length;
    self->text = malloc((length + 1) * sizeof(uint16_t));
    memcpy(self->text, text, (length + 1) * sizeof(uint16_t));
    self->length = length;
    return self;
}

const uint16_t *lf(wide_string *self)
{
    return self->text;
}

/* Empty: one byte, 1 for a string without characters. */
uint8_t lg(wide_string *self)
{
    return self->length == 0;
}

void ld(wide_string *self)
{
    free(self->text);
    self->text = NULL;
    self->length = 0;
}
