/*
 * Stand-in for PQAM.dll, the recording muxer that the client calls. Local recording only: the
 * Annex-B H.264 frames are written as they come into one raw stream file, with no container;
 * remote recording is not supported.
 */
#include <stdio.h>
#include <wchar.h>

static FILE* recordFile;

/// Opens directory\fileName (or fileName alone) for writing; 0 on success, -1 otherwise.
__declspec(dllexport) int Muxing_WriteHeader(int remote, const wchar_t* directory, const wchar_t* remoteName,
    const wchar_t* userName, const wchar_t* password, const wchar_t* fileName, int width, int height, int rate)
{
    wchar_t path[1024];

    if (remote != 0 || fileName == NULL)
    {
        return -1;
    }
    if (recordFile != NULL)
    {
        fclose(recordFile);
        recordFile = NULL;
    }
    if (directory != NULL && directory[0] != L'\0')
    {
        if (_snwprintf(path, 1024, L"%ls\\%ls", directory, fileName) < 0)
        {
            return -1;
        }
    }
    else
    {
        if (_snwprintf(path, 1024, L"%ls", fileName) < 0)
        {
            return -1;
        }
    }
    path[1023] = L'\0';
    recordFile = _wfopen(path, L"wb");
    return recordFile != NULL ? 0 : -1;
}

/// Appends one encoded frame; 0 on success, -1 when no file is open or the write fails.
__declspec(dllexport) int Muxing_WriteFrame(const unsigned char* data, int size, int timeInterval)
{
    if (recordFile == NULL || size < 0)
    {
        return -1;
    }
    return fwrite(data, 1, (size_t)size, recordFile) == (size_t)size ? 0 : -1;
}

/// Closes the file.
__declspec(dllexport) int Muxing_WriteTrailer(void)
{
    if (recordFile != NULL)
    {
        fclose(recordFile);
        recordFile = NULL;
    }
    return 0;
}
