/* Stand-in for the FY4405 IO card's driver (FY4405.dll), which this machine lacks: the two
   functions FY4405Tool calls. Only device 0 is present; any other number gives the failure
   handle -1. The 24 input levels come from the environment variable FY4405_INPUT (the input
   word, e.g. 0x000008: bit n is the level of channel n); unset, every channel reads 2, which
   the driver's comment gives for an open (high-impedance) input. */
#include <stdint.h>
#include <stdlib.h>

void *FY4405_OpenDevice(int Devnum) { return (void *)(intptr_t)(Devnum == 0 ? 1 : -1); }

int FY4405_DI_Bit(void *hDevice, int dich)
{
    const char *s = getenv("FY4405_INPUT");
    return s ? (int)(strtol(s, NULL, 0) >> dich) & 1 : 2;
}
