/* Stand-in for the audio driver's SoundTracker overlay renderer, SMDisplayClient.dll (not rebuilt here).
 * It exports, cdecl, the nine functions SoundTrackerDisplay.cs declares, and draws nothing: a client
 * keeps its running flag, its target size and a copy of the background it is given, and the current
 * image is that background. Built with mingw-w64 beside GardeRel.exe (see GardeRel/GardeRel.csproj). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __declspec(dllexport)

typedef struct Client
{
    int fitToClient;
    int running;
    int32_t targetWidth, targetHeight;
    int32_t width, height; /* of the background */
    unsigned char *pixels; /* BGRA, 4 bytes a pixel */
} Client;

EXPORT intptr_t Init(int bFitToClient)
{
    Client *client = calloc(1, sizeof(Client));
    if (client)
        client->fitToClient = bFitToClient;
    return (intptr_t)client;
}

EXPORT intptr_t Uninit(Client *client)
{
    if (client)
    {
        free(client->pixels);
        free(client);
    }
    return 0;
}

EXPORT intptr_t Start(Client *client)
{
    if (!client)
        return -1;
    client->running = 1;
    return 0;
}

EXPORT intptr_t Stop(Client *client)
{
    if (!client)
        return -1;
    client->running = 0;
    return 0;
}

EXPORT intptr_t OnPaint(void)
{
    return 0;
}

EXPORT intptr_t SetTarget(Client *client, void *hWnd, void *parentHWnd, int32_t width, int32_t height)
{
    if (!client)
        return -1;
    client->targetWidth = width;
    client->targetHeight = height;
    return 0;
}

EXPORT intptr_t SetBackground(Client *client, const void *imageData, int32_t width, int32_t height)
{
    size_t size;
    unsigned char *copy;
    if (!client || !imageData || width <= 0 || height <= 0)
        return -1;
    size = (size_t)width * (size_t)height * 4;
    copy = realloc(client->pixels, size);
    if (!copy)
        return -1;
    memcpy(copy, imageData, size);
    client->pixels = copy;
    client->width = width;
    client->height = height;
    return 0;
}

EXPORT intptr_t GetCurrentImageBytes(Client *client, int32_t *puBytes)
{
    *puBytes = client && client->pixels ? client->width * client->height * 4 : 0;
    return 0;
}

EXPORT intptr_t GetCurrentImage(Client *client, int32_t *puWidth, int32_t *puHeight, void *imageData)
{
    if (!client || !client->pixels)
    {
        *puWidth = *puHeight = 0;
        return -1;
    }
    *puWidth = client->width;
    *puHeight = client->height;
    if (imageData)
        memcpy(imageData, client->pixels, (size_t)client->width * (size_t)client->height * 4);
    return 0;
}
