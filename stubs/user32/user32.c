/* Stand-in for Windows' user32.dll, built as libuser32.so where Mono looks for "user32.dll".
   Only ShowWindow, which ProtocolUpdate calls: there is no console window to show here. */
int ShowWindow(void *hwnd, int nCmdShow)
{
    return 0;
}
