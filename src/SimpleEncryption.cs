using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encryption of the game's own messages to and from its server: AES-128 (CBC, PKCS7) with a key
/// taken from the bundle id and a new random IV for every message, sent as Base64(IV + cipher).
/// Text is encrypted as UTF-16 (Decrypt with utf8 false reads it back); a message that does not
/// decrypt gives null.
/// </summary>
public static class SimpleEncryption
{
    private const int IV_LENGTH = 16;

    private static readonly byte[] _key = MakeKey();

    private static byte[] MakeKey()
    {
        byte[] digest = SHA256.HashData(Encoding.UTF8.GetBytes(GameConsts.BUNDLE_ID));
        byte[] key = new byte[16];
        Buffer.BlockCopy(digest, 0, key, 0, key.Length);
        return key;
    }

    public static string Encrypt(string text)
    {
        return Convert.ToBase64String(EncryptBytes(text));
    }

    public static byte[] EncryptBytes(string text)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = _key;
            aes.GenerateIV();
            byte[] cipher = aes.EncryptCbc(Encoding.Unicode.GetBytes(text), aes.IV);
            byte[] message = new byte[IV_LENGTH + cipher.Length];
            Buffer.BlockCopy(aes.IV, 0, message, 0, IV_LENGTH);
            Buffer.BlockCopy(cipher, 0, message, IV_LENGTH, cipher.Length);
            return message;
        }
    }

    public static string Decrypt(string message, bool utf8)
    {
        byte[] bytes = DecryptBytes(message);
        if (bytes == null)
        {
            return null;
        }

        return utf8 ? Encoding.UTF8.GetString(bytes) : Encoding.Unicode.GetString(bytes);
    }

    public static byte[] DecryptBytes(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return null;
        }

        try
        {
            byte[] bytes = Convert.FromBase64String(message);
            if (bytes.Length <= IV_LENGTH)
            {
                return null;
            }

            byte[] iv = new byte[IV_LENGTH];
            Buffer.BlockCopy(bytes, 0, iv, 0, IV_LENGTH);
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                return aes.DecryptCbc(new ReadOnlySpan<byte>(bytes, IV_LENGTH, bytes.Length - IV_LENGTH), iv);
            }
        }
        catch (FormatException e)
        {
            FC.Debug.LogWarning("SimpleEncryption.DecryptBytes: not Base64: " + e.Message);
        }
        catch (CryptographicException e)
        {
            FC.Debug.LogWarning("SimpleEncryption.DecryptBytes: does not decrypt: " + e.Message);
        }

        return null;
    }
}
