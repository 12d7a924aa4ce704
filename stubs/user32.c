/* Stand-in for Windows' user32.dll, which Mono lacks: SetParent leaves the window where it is. */
void *SetParent(void *child, void *parent)
{
    return 0;
}
