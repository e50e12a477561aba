/* Stand-in for the FY5400L IO card's driver (FY5400L.dll), which this machine lacks: the two
   functions FY5400LTool calls. Only device 0 is present; any other number gives the failure
   handle -1. The 8 input levels come from the environment variable FY5400L_INPUT (the input
   word, e.g. 0x08: bit n is the level of channel n); unset, every channel reads 1, as nothing
   pulls an open input low (the driver's comments give no value for an open input). */
#include <stdint.h>
#include <stdlib.h>

void *FY5400L_OpenDevice(int Devnum) { return (void *)(intptr_t)(Devnum == 0 ? 1 : -1); }

int FY5400L_DI_Bit(void *hDevice, int dich)
{
    const char *s = getenv("FY5400L_INPUT");
    return s ? (int)(strtol(s, NULL, 0) >> dich) & 1 : 1;
}
