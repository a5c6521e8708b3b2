/*
 * Combinable bit flags describing a download; each member is a distinct power of two.
 */
using System;

[Flags]
public enum DownloadFlags
{
    None = 0,
    AssetBundle = 1,
    Texture = 2,
    SpritePacking = 4,
    External = 8,
    CacheToDisk = 16,
    CacheToMemory = 32,
    DownloadOneAtATime = 64,
    Promo = 128,
    Theme = 256,
    Background = 512,
    LobbyCard = 1024
}
