/*
 * Packs a ValidatingMessage subclass for transport: before sending, it stamps the hash, serializes
 * the whole object to JSON and encrypts that text as a string or as bytes. Receiving is static.
 * DecryptMessage decrypts and parses the JSON directly. DecryptMessageV2 expects a checksum in the
 * first CONST_CHECKSUM_LENGTH bytes ahead of the JSON, recomputes it and parses only on a match.
 * Each failure branch shown logs and returns null.
 */
using System;
using JsonFx.Json;

public class EncryptedMessage : ValidatingMessage {
    public EncryptedMessage() {
    }

    public string GetEncryptedMessage() {
        // SetHash must run before Serialize so the hash property written into the JSON reflects
        // the current field values that ValidateMessage will recompute on the other side.
        SetHash();

        string json = JsonWriter.Serialize(this);
        string encMessage = SimpleEncryption.Encrypt(json);
        return encMessage;
    }

    public byte[] GetEncryptedMessageBytes() {
        // Same order as the string variant: hash first, then serialize.
        SetHash();

        string json = JsonWriter.Serialize(this);
        byte[] encMessage = SimpleEncryption.EncryptBytes(json);
        return encMessage;
    }

    public static string StaticGetDecryptedMessage(string msg) {
        string result = SimpleEncryption.Decrypt(msg, false);
        return result;
    }

    /// <summary>
    /// utf8 is passed straight to Decrypt. An empty or null decryption and a null ParseJson result
    /// both end in null, so callers must null-check.
    /// </summary>
    public static T DecryptMessage<T>(string msg, bool utf8=false) where T : class {
        string json = SimpleEncryption.Decrypt(msg, utf8);

        if (!string.IsNullOrEmpty(json)) {
            T dataMessage = HelperMethods.ParseJson<T>(json);
            if (dataMessage == null) {
                FC.Debug.Log("ValidatingMessage Decrypt: decrypt success but json parse failed");
                return null;
            }

            return dataMessage;
        } else {
            FC.Debug.Log("ValidatingMessage Decrypt: decrypt failed. " + msg);
        }

        return null;
    }

    public static T DecryptMessageV2<T>(string msg, bool utf8=false) where T : class {
        byte[] bytes = SimpleEncryption.DecryptBytes(msg);
        if (bytes == null) {
            FC.Debug.Log(string.Format("DecryptMessageV2: decryption: {0}, {1}", typeof(T), msg));
            return null;
        }

        string checksum = null;
        try {
            // Decrypted layout is checksum then JSON: a 40-byte payload gives bytes 0 to 11 as the
            // checksum and the remaining 28 as JSON.
            checksum = HelperMethods.GetStringUtf8(bytes, 0, CONST_CHECKSUM_LENGTH);
        } catch (System.Exception e) {
            FC.Debug.Log(string.Format("DecryptMessageV2: failed getting checksum: {0}, {1}, {2}, {3}",
                    e.GetType(), e.Message, typeof(T), msg));
            return null;
        }

        if (StringExtensions.IsEmpty(checksum)) {
            FC.Debug.Log(string.Format("DecryptMessageV2: failed getting checksum: {0}, {1}", typeof(T), msg));
            return null;
        }

        string json = null;
        try {
            // For payloads shorter than CONST_CHECKSUM_LENGTH the computed length would be
            // negative; decoding exceptions here are caught and turned into null.
            json = HelperMethods.GetStringUtf8(bytes, CONST_CHECKSUM_LENGTH, bytes.Length - CONST_CHECKSUM_LENGTH);
        } catch (System.Exception e) {
            FC.Debug.Log(string.Format("DecryptMessageV2: failed getting json: {0}, {1}, {2}, {3}",
                    e.GetType(), e.Message, typeof(T), msg));
            return null;
        }

        if (StringExtensions.IsEmpty(json)) {
            FC.Debug.Log(string.Format("DecryptMessageV2: failed getting json: {0}, {1}", typeof(T), msg));
            return null;
        }

        // ok cool, we have the json and the checksum, make sure they match
        string checksum2 = HelperMethods.GetValidatingMessageHash(json);
        // The checksum is recomputed from the decoded JSON text with the same
        // GetValidatingMessageHash used by the static ValidateMessage, and a mismatch rejects the
        // message before any parsing.
        if (checksum != checksum2) {
            FC.Debug.Log(string.Format("DecryptMessageV2: checksum doesnt match! cheater? {0}, {1}", typeof(T), json));
            return null;
        }

        // checksum matched, so deserialize the json
        T dataMessage = HelperMethods.ParseJson<T>(json);
        if (dataMessage == null) {
            FC.Debug.Log(string.Format("DecryptMessageV2: decrypt success but json parse failed: {0}, {1}", typeof(T), json));
            return null;
        }

        return dataMessage;
    }
}
