/*
 * Holds a hash and a rid that subclasses protect by overriding GetHashMessage with the text to
 * hash. GetHash hashes that text, with rid appended when nonzero, and SetHash stores the result.
 * ValidateMessage later recomputes it and compares, optionally also checking rid. A static
 * overload checks raw JSON against a separately sent checksum.
 */
using JsonFx.Json;

public class ValidatingMessage {
    public const int CONST_CHECKSUM_LENGTH = 12;

    public ValidatingMessage() {
    }

    public string hash {
        get;
        set;
    }

    public int rid {
        get;
        set;
    }

    public virtual string GetHashMessage() {
        return string.Empty;
    }

    private string GetHashMessageInternal() {
        string queryMessage = null;
        // rid 0 is left out of the text: message "a" with rid 7 hashes "a,7", with rid 0 just "a".
        if (this.rid != 0) {
            queryMessage = string.Format("{0},{1}", this.GetHashMessage(), this.rid);
        } else {
            queryMessage = this.GetHashMessage();
        }

        return queryMessage;
    }

    public string GetHash() {
        string hashmessage = this.GetHashMessageInternal();
        // Encoding.Unicode is UTF-16LE, so the hashed bytes differ from a UTF-8 encoding of the
        // same text.
        byte[] bytes = System.Text.Encoding.Unicode.GetBytes(hashmessage);
        string hash = SimpleHash.Hash(bytes);
        return hash;
    }

    public void SetHash() {
        hash = GetHash();
    }

    public static bool ValidateMessage(string json, string checksum) {
        string jsonHash = HelperMethods.GetValidatingMessageHash(json);
        if (jsonHash != checksum) {
            FC.Debug.LogErrorFormat("ValidateMessage failed! static");
            return false;
        }

        return true;
    }

    public bool ValidateMessage(int expectedRandomId = 0) {
        string checkhash = GetHash();
        string failureReason = string.Empty;

        if (hash == checkhash) {
            // An expectedRandomId of 0 skips the rid check, so a matching hash alone passes.
            if (expectedRandomId == 0) {
                return true;
            } else if (expectedRandomId == rid) {
                return true;
            }

            failureReason = "rid";
        } else {
            failureReason = "hash";
        }

        FC.Debug.LogErrorFormat("ValidateMessage failed: type({0}), kind({1}), clientGameVersion({2}), rid(us:{4} vs them:{3}), hash(us:{6} vs them:{5}), internalHash({7})",
            GetType().Name,
            failureReason,
            GameConsts.GAME_CLIENT_VERSION,
            expectedRandomId, rid,
            hash, checkhash,
            GetHashMessageInternal());
        return false;
    }
}
