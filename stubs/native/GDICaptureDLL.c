/*
 * Stand-in for GDICaptureDLL.dll, the GDI screen capture that the client calls: BitBlt from the
 * screen DC into a 24-bit top-down DIB section, then a copy of its rows.
 */
#include <windows.h>
#include <string.h>

static HDC screenDC;
static HDC memoryDC;
static HBITMAP dibBitmap;
static HGDIOBJ oldBitmap;
static void* dibBits;
static int dibWidth;
static int dibHeight;
static int dibStride;

/// Frees the DCs and the DIB section of the previous size.
static void FreeGDIResource(void)
{
    if (memoryDC != NULL)
    {
        SelectObject(memoryDC, oldBitmap);
        DeleteDC(memoryDC);
    }
    if (dibBitmap != NULL)
    {
        DeleteObject(dibBitmap);
    }
    if (screenDC != NULL)
    {
        ReleaseDC(NULL, screenDC);
    }
    screenDC = NULL;
    memoryDC = NULL;
    dibBitmap = NULL;
    oldBitmap = NULL;
    dibBits = NULL;
    dibWidth = dibHeight = dibStride = 0;
}

/// (Re)creates the screen DC, a memory DC and a 24-bit top-down DIB section of width x height.
__declspec(dllexport) void CreateGDIResource(int width, int height)
{
    BITMAPINFO info;

    FreeGDIResource();
    screenDC = GetDC(NULL);
    memoryDC = CreateCompatibleDC(screenDC);
    memset(&info, 0, sizeof(info));
    info.bmiHeader.biSize = sizeof(BITMAPINFOHEADER);
    info.bmiHeader.biWidth = width;
    info.bmiHeader.biHeight = -height;
    info.bmiHeader.biPlanes = 1;
    info.bmiHeader.biBitCount = 24;
    info.bmiHeader.biCompression = BI_RGB;
    dibBitmap = CreateDIBSection(memoryDC, &info, DIB_RGB_COLORS, &dibBits, NULL, 0);
    if (dibBitmap == NULL)
    {
        dibBits = NULL;
        return;
    }
    oldBitmap = SelectObject(memoryDC, dibBitmap);
    dibWidth = width;
    dibHeight = height;
    dibStride = ((width * 3) + 3) & ~3;
}

/// Copies the screen at (sx, sy) into the DIB; returns the row stride in bytes, 0 when the DIB is
/// not set up for that size.
__declspec(dllexport) int CaptureOneFrame(int width, int height, int sx, int sy)
{
    if (dibBits == NULL || width != dibWidth || height != dibHeight)
    {
        return 0;
    }
    // A failed BitBlt (secure desktop up) keeps the last frame in the DIB; the caller sizes its
    // buffer by the stride either way.
    BitBlt(memoryDC, 0, 0, width, height, screenDC, sx, sy, SRCCOPY | CAPTUREBLT);
    GdiFlush();
    return dibStride;
}

/// Copies stride * height bytes of the last capture (B,G,R rows, top row first) into data.
__declspec(dllexport) void GetData(unsigned char* data)
{
    if (dibBits != NULL)
    {
        memcpy(data, dibBits, (size_t)dibStride * dibHeight);
    }
}
