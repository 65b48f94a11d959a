/*
 * Stands in for the licensed native JalraRix.dll (TAS indicator library) that
 * JalraRix.NET calls through References/JalraRix.dll. The real library checks
 * its licence through a separate launcher (TAS LaunchPad); that check cannot be
 * had here, so this stand-in always refuses authentication: TAS_IndicatorInit
 * answers -3 (E_NO_AUT) and no indicator ever exists, so the other entry points
 * answer -3 or NaN.
 * Built by tests/DordeRo.Tests/DordeRo.Tests.csproj:
 *   gcc -shared -fPIC jalrarix.c -o References/JalraRix.dll
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>

#define E_NO_AUT -3

int TAS_IndicatorInit(const char *platform, const char *indicator, const char *symbol)
{
    return E_NO_AUT;
}

int TAS_IndicatorSetBar(int id, int bar, int date, int time, double open, double high,
                        double low, double close, double volume, double flag)
{
    return E_NO_AUT;
}

double TAS_IndicatorValue(int id, int slot)
{
    return NAN;
}

/* The caller frees the returned text (the marshaller), so it is a heap copy. */
char *TAS_IndicatorError(int id)
{
    return strdup("not authenticated");
}

int TAS_IndicatorSetParameter(int id, int slot, double value)
{
    return E_NO_AUT;
}

double TAS_IndicatorTest(int id)
{
    return NAN;
}
