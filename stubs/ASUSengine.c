/* Stand-in for the motion controller's driver, ASUSengine.dll, which can't run here; Mono finds it as
   libASUSengine.so. Only the functions src/EeePlay.cs calls. The controller is read from the text file
   named by the environment variable GMC_DEVICE (unset or missing file: no dongle), one setting a line:
     devices N | mode M | bind N | battery MASTER SLAVE | sample X Y ACTION1 [BUTTON...]
   Boolean results are 4-byte ints. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
	int lX, lY, lZ, lRx, lRy, lRz, rglSlider[2];
	unsigned int rgdwPOV[4];
	unsigned char rgbButtons[128];
	int lVX, lVY, lVZ, lVRx, lVRy, lVRz, rglVSlider[2];
	int lAX, lAY, lAZ, lARx, lARy, lARz, rglASlider[2];
	int lFX, lFY, lFZ, lFRx, lFRy, lFRz, rglFSlider[2];
} DIJOYSTATE2;

static int devices, startMode, bindNumber, battery[2], enabled, mode, samplesHandedOn;

static FILE *OpenDevice(void)
{
	const char *path = getenv("GMC_DEVICE");
	return path ? fopen(path, "r") : NULL;
}

/* A new scan: reads the device file anew. */
int Get_Joystick_Count(unsigned char *count)
{
	char line[512];
	FILE *file = OpenDevice();
	devices = startMode = bindNumber = battery[0] = battery[1] = 0;
	while (file && fgets(line, sizeof line, file)) {
		sscanf(line, "devices %d", &devices);
		sscanf(line, "mode %d", &startMode);
		sscanf(line, "bind %d", &bindNumber);
		sscanf(line, "battery %d %d", &battery[0], &battery[1]);
	}
	if (file)
		fclose(file);
	*count = devices;
	return 1;
}

int Enable_GMC(unsigned char index)
{
	enabled = index < devices;
	mode = startMode;
	return enabled;
}

int Disable_GMC(void)
{
	enabled = 0;
	return 1;
}

int GMC_Mode_SW(unsigned char index, int enable)
{
	return 1;
}

int Get_GMC_Mode(unsigned char index, unsigned char *current)
{
	if (!enabled)
		return 0;
	*current = mode;
	return 1;
}

/* Codes 1 to 3 ask for motion, pointer and tilt; the controller then reports 1, 2 and 4. */
unsigned char Set_GMC_Mode(unsigned char index, unsigned char code)
{
	if (!enabled || code < 1 || code > 3)
		return 0;
	mode = 1 << (code - 1);
	return 1;
}

int GMC_Check_Bind(unsigned char index, unsigned char *number)
{
	if (index >= devices)
		return 0;
	*number = bindNumber;
	return 1;
}

int Get_GMC_Status(unsigned char index, int master, unsigned char *level)
{
	if (index >= devices)
		return 0;
	*level = battery[master ? 0 : 1];
	return 1;
}

/* Hands on the next sample line not yet handed on, lines added to the file since included. */
unsigned char Get_GMCData(unsigned char index, DIJOYSTATE2 *data, unsigned int *action1, unsigned int *action2)
{
	char line[512], *word, *end;
	int seen = 0;
	unsigned char handedOn = 0;
	FILE *file = enabled ? OpenDevice() : NULL;
	if (!file)
		return 0;
	while (fgets(line, sizeof line, file)) {
		if (strncmp(line, "sample ", 7) != 0 || ++seen <= samplesHandedOn)
			continue;
		samplesHandedOn++;
		data->lX = strtol(line + 7, &word, 10);
		data->lY = strtol(word, &word, 10);
		*action1 = strtoul(word, &word, 0);
		memset(data->rgbButtons, 0, sizeof data->rgbButtons);
		for (long button = strtol(word, &end, 10); end != word; button = strtol(word, &end, 10)) {
			if (button >= 0 && button < 128)
				data->rgbButtons[button] = 0x80;
			word = end;
		}
		handedOn = 1;
		break;
	}
	fclose(file);
	return handedOn;
}
