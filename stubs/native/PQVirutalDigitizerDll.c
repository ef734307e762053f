/*
 * Stand-in for PQVirutalDigitizerDll.dll, the virtual touch driver that the client calls. The
 * driver is a device, so this is a plain stand-in that reports no digitizer; the client then
 * emulates the mouse.
 */

/// Returns 1: no virtual digitizer.
__declspec(dllexport) int fnInitPQVirutalDigitizerDll(void)
{
    return 1;
}

/// Returns -1: there is no digitizer to send the touch points to.
__declspec(dllexport) int fnActionWindowFormat(int tpsCount, const unsigned char* touchBuffer)
{
    return -1;
}
