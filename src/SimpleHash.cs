using System;
using System.Security.Cryptography;

/// <summary>
/// Checksum of the game's own messages and save files: the first 9 bytes of the SHA-256 of the
/// data, as 12 Base64 characters (ValidatingMessage.CONST_CHECKSUM_LENGTH). The characters are
/// ASCII, so the checksum is also 12 bytes in UTF-8.
/// </summary>
public static class SimpleHash
{
    private const int HASH_BYTES = 9;

    public static string Hash(byte[] bytes)
    {
        byte[] digest = SHA256.HashData(bytes);
        return Convert.ToBase64String(digest, 0, HASH_BYTES);
    }
}
