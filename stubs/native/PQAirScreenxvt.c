/*
 * Stand-in for PQAirScreenxvt.dll, the hardware H.264 encoder and image helpers that the client
 * calls. The encoder is a device, so PQEntry0/1/4 are plain stand-ins (the encoded frame is one
 * access unit delimiter); the pixel conversions and the fingerprint do the real work.
 */
#include <stdint.h>

static int encoderWidth;
static int encoderHeight;

/// InitQuickSync: remembers the frame size; there is no hardware to open.
__declspec(dllexport) int PQEntry0(int width, int height, int fps, int bitratekb, int encodetype)
{
    encoderWidth = width;
    encoderHeight = height;
    return 0;
}

/// DeinitQuickSync: nothing to release.
__declspec(dllexport) void PQEntry1(void)
{
    encoderWidth = 0;
    encoderHeight = 0;
}

/// EncodeH264FrameQuickSync: writes one Annex-B access unit delimiter NAL and returns its length.
__declspec(dllexport) int PQEntry4(const unsigned char* nv12, unsigned char* out, double imageDifference,
    double avgImageDifference, int forceIType)
{
    static const unsigned char aud[6] = { 0x00, 0x00, 0x00, 0x01, 0x09, 0xF0 };
    int i;

    for (i = 0; i < 6; i++)
    {
        out[i] = aud[i];
    }
    return 6;
}

/// ConvertBGRtoYUV420: 24-bit B,G,R rows of stride bytes into NV12 (BT.601 limited range);
/// the U,V of each 2x2 block come from its top-left pixel.
__declspec(dllexport) int PQEntry5(const unsigned char* bgr, int width, int height, unsigned char* nv12, int stride)
{
    unsigned char* uv = nv12 + width * height;
    int x, y;

    for (y = 0; y < height; y++)
    {
        const unsigned char* p = bgr + y * stride;
        for (x = 0; x < width; x++, p += 3)
        {
            int b = p[0], g = p[1], r = p[2];
            nv12[y * width + x] = (unsigned char)(((66 * r + 129 * g + 25 * b + 128) >> 8) + 16);
            if ((y & 1) == 0 && (x & 1) == 0 && x < (width & ~1) && y < (height & ~1))
            {
                *uv++ = (unsigned char)(((-38 * r - 74 * g + 112 * b + 128) >> 8) + 128);
                *uv++ = (unsigned char)(((112 * r - 94 * g - 18 * b + 128) >> 8) + 128);
            }
        }
    }
    return 0;
}

/// RGBAtoRGB: 4-byte B,G,R,A rows of rgbaStride bytes into 3-byte B,G,R rows of rgbStride bytes.
__declspec(dllexport) void PQEntry7(const unsigned char* rgba, unsigned char* rgb, int width, int height,
    int rgbaStride, int rgbStride)
{
    int x, y;

    for (y = 0; y < height; y++)
    {
        const unsigned char* src = rgba + y * rgbaStride;
        unsigned char* dst = rgb + y * rgbStride;
        for (x = 0; x < width; x++, src += 4, dst += 3)
        {
            dst[0] = src[0];
            dst[1] = src[1];
            dst[2] = src[2];
        }
    }
}

/// GetImageFingerPrint: 64-bit FNV-1a hash of dataLength bytes sampled over the whole buffer, every
/// fourth byte (the caller passes a quarter of its length).
__declspec(dllexport) long long GetImageFingerPrint(const unsigned char* data, int dataLength)
{
    uint64_t hash = 14695981039346656037ULL;
    int i;

    for (i = 0; i < dataLength; i++)
    {
        hash ^= data[(size_t)i * 4];
        hash *= 1099511628211ULL;
    }
    return (long long)hash;
}
