/* Stand-in for Windows' user32: only SetProcessDPIAware, which FortLauncher calls; there is no DPI setting to change here. */
int SetProcessDPIAware(void) { return 1; }
