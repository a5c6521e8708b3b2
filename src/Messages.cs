/*
 * Defines the messages and data records exchanged with the game server and with Facebook requests.
 * Most classes derive from ValidatingMessage and override GetHashMessage, which joins chosen
 * fields with fixed separators into the string that gets hashed. A hash only matches if the same
 * string is rebuilt in the same order. FacebookRequestData packs prize type, quantity, sender id
 * and hash into one pipe-separated string. FacebookRequest parses a request's JSON dictionary,
 * decodes and checks that string, and only then marks itself valid. FreeGifts carries a server
 * gift and, once claimed, records it locally, reports it and uploads a tracking event.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class FacebookPost  : ValidatingMessage
{
    public FacebookPost()
    {

    }

    /// <summary>
    /// Builds a post from the currently persisted player. postGuid joins the player guid and
    /// postTime.Ticks with an underscore, so guid "abc" at 42 ticks gives "abc_42", and each tick
    /// value gives a different id for the same player.
    /// </summary>
    public FacebookPost(TreasurePrizeType prize, ulong prizeAmount, string trackingEvent, DateTime postTime)
    {
        this.postGuid = DataPersister.instance._data.guid + "_" + postTime.Ticks.ToString();
        this.postDate = postTime;
        this.prizeId = (int)prize;
        this.prizeAmount = prizeAmount;
        this.playerFbId = DataPersister.instance._FacebookUserId;
        this.playerGuid = DataPersister.instance._data.guid;
        this.playerFN = DataPersister.instance._FirstName;
        // With no stored first name, playerFN takes the Facebook id instead, so it is empty only
        // when both values are.
        if (string.IsNullOrEmpty(this.playerFN))
        {
            this.playerFN = this.playerFbId;
        }
        this.postTrackingEvent = trackingEvent;
    }

    public string postGuid { get; set; }        // our internal guid for this post. to be sent to facebook
    public string playerGuid { get; set; }      // our internal guid. to identify player
    public string playerFbId { get; set; }      // fb id of player. not sent to fb, but used our internal sharing analytics
    public string playerFN { get; set; }        // first name of player. not sent to fb, but used our internal sharing analytics and for dev debugging
    public DateTime postDate { get; set; }      // date of prize send off or post
    public int prizeId { get; set; }            // prize id
    public ObscuredULong prizeAmount { get; set; }    // how much of that prize was included in the post        
    public string postTrackingEvent { get; set; }

    public override string ToString()
    {
        return string.Format("postGuid({0}) fbName({1}) fbId({2}) prizeAmt({3:N0}) prizeId({4})", postGuid, playerFN, playerFbId, prizeAmount, prizeId);
    }

    // it is a required method for ValidatingMessage and defines what data will be hashed and sent to server
    public override string GetHashMessage()
    {
        // The layout is guid-fbId,date|prizeId,amount.event. Changing any field's order or any
        // separator changes every hash this produces.
        StringBuilder hashMessage = new StringBuilder();
        
        hashMessage.Append(playerGuid);
        hashMessage.Append("-");
        hashMessage.Append(playerFbId);
        hashMessage.Append(",");
        hashMessage.AppendSpecial(postDate);
        hashMessage.Append("|");
        hashMessage.Append(prizeId);
        hashMessage.Append(",");
        // The cast turns the obscured property back into a plain ulong, so the number is appended.
        hashMessage.Append((ulong)prizeAmount);
        hashMessage.Append(".");
        hashMessage.Append(postTrackingEvent);

        return hashMessage.ToString();
    }    
}

/// <summary>
/// Result of a receipt check. Its hash covers the receipt id, the validity flag, the player guid,
/// the device id and, when set, the sandbox flag.
/// </summary>
public class ReceiptVerificationResponse : ValidatingMessage
{
    public string guid;
    public bool valid;
    public string deviceId;
    public string receiptId;
    public bool sandbox;

    public ReceiptVerificationResponse()
    {
    }

    /// <summary>
    /// One buffer is shared by all instances. Each call resets its Length to zero first, so no
    /// earlier text leaks into the result.
    /// </summary>
    static public StringBuilder sb = new StringBuilder();
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(this.receiptId);
        sb.Append(",");
        sb.Append(this.valid);
        sb.Append(",");
        sb.Append(this.guid);
        sb.Append(",");
        sb.Append(this.deviceId);
        // sandbox is appended only when true, straight after deviceId with no separator. For
        // example, deviceId "d1" ends the message as "d1True", while a non-sandbox message ends at
        // "d1".
        if (this.sandbox)
        {
            sb.Append(this.sandbox);
        }
        return sb.ToString();
    }
}

public class FriendRequest : ValidatingMessage
{
    public FriendRequest()
    {

    }
    public string senderGuid { get; set; }
    public string receiverIpOrId { get; set; }
    public string userData { get; set; }
    public int friendRequestType { get; set; }
    public DateTime createdDate { get; set; }

    public static StringBuilder sb = new StringBuilder();
    /// <summary>
    /// Hashes sender, receiver, user data, request type and creation date in that order, separated
    /// by commas, with the same buffer-reset pattern as the other messages.
    /// </summary>
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(this.senderGuid);
        sb.Append(",");
        sb.Append(this.receiverIpOrId);
        sb.Append(",");
        sb.Append(this.userData);
        sb.Append(",");
        sb.Append(this.friendRequestType);
        sb.Append(",");
        sb.AppendSpecial(this.createdDate);
        return sb.ToString();
    }
}

/// <summary>
/// Holds a count and a device id and declares no methods of its own.
/// </summary>
public class FriendCount : ValidatingMessage
{
    public int cnt;
    public string deviceId;
    public FriendCount() { }
};

public class GuidResponse : ValidatingMessage
{
    public string guid;
    public bool hasData;
    public string deviceId;
    public string pdJson;           
    public DateTime date;     // even if hash and deviceid are the same, just lack of date freshness can make it invalid

    public GuidResponse()
    {
    }

    static public StringBuilder sb = new StringBuilder();
    /// <summary>
    /// The message always ends with the date. Only when pdJson is not empty are a comma and the
    /// JSON added after it, so a response with data hashes differently from one without.
    /// </summary>
    public override string GetHashMessage()
    {        
        sb.Length = 0;
        sb.Append(this.guid);
        sb.Append(",");
        sb.Append(this.hasData);
        sb.Append(",");
        sb.Append(this.deviceId);
        sb.Append(",");
        sb.AppendSpecial(this.date);
        if (this.pdJson.IsNotEmpty())
        {
            sb.Append(",");
            sb.Append(this.pdJson);
        }
        return sb.ToString();

    }
}

public class FreeGiftResponse
{
    public List<FreeGifts> freeGifts;
    public string json;

    public FreeGiftResponse()
    {
    }
    /// <summary>
    /// Parses the json field as a map from string keys to TournamentUserScore. Returns null without
    /// parsing when json is null or empty.
    /// </summary>
    public Dictionary<string, TournamentUserScore> ParseTournamentUserScore()
    {
        if (!string.IsNullOrEmpty(json))
        {
            return HelperMethods.ParseJson<Dictionary<string, TournamentUserScore>>(json);
        }

        return null;
    }
}

public class FreeGifts
{
    public string sku;
    public int realPrizeId;
    public ObscuredULong realQuantity;

    /// <summary>
    /// ToString prints this value under the label playerGuid.
    /// </summary>
    public string guid { get; set; }
    // unique id for this gift from the server. our local PersistedData.claimedGifts uses this value
    public string giftGuid { get; set; }
    public int? versionNumber { get; set; }

    // when the gift was created
    public DateTime createdDate { get; set; }

    // prize id
    public int prizeId { get; set; }

    // prize quantity
    public ObscuredULong quantity { get; set; }

    // description of gift. could be used in messaging.
    public string giftDescription { get; set; }

    // has gift been claimed by player?
    public bool claimed { get; set; }

    // is the gift an admin gift?
    public bool isAdmin { get; set; }

    public bool isPermanent { get; set; }

    // is the gift a tournament gift?
    public bool isTournament { get; set; }

    public bool isProgressive { get; set; }

    // where did the gift come from? some valid sources. gift-facebook, gift-lootbox. 
    public string giftSource { get; set; }

    // sender facebook first name
    public string senderFirstName { get; set; }

    // sender facebook last name
    public string senderLastName { get; set; }

    // sender facebook id
    public string senderSnId { get; set; }

    //sender avatar url.  better to load on client than add an extra fb call
    public string senderAvatarUrl { get; set; }

    /// <summary>
    /// When true, ClaimGiftComplete takes the gift off the manager's pending client list. It then
    /// neither adds it to claimedGifts nor calls the server.
    /// </summary>
    public bool isClientOnly { get; set; }

    // if the gift should give more prizes then the previous one for this type is giving. so don't apply cap.
    public bool bypassGiftLimits { get; set; }

    /// <summary>
    /// A new gift starts as created at the current UTC time and unclaimed. Property values assigned
    /// after construction replace these.
    /// </summary>
    public FreeGifts()
    {
        createdDate = DateTime.UtcNow;
        claimed = false;
    }

    public override string ToString()
    {
        // Prints quantity before the prize type name, as in "prize(quantity x type)".
        return string.Format("playerGuid({0}) giftGuid({1}) prize({2} x {3}) admin({4}) tourney({5}) giftSource({6}) desc({7}) claimed({8}) progressive({9})", guid, giftGuid, quantity, (TreasurePrizeType)prizeId, isAdmin, isTournament, giftSource, giftDescription, claimed, isProgressive);
    }

    /// <summary>
    /// Marks the gift claimed, stores its giftGuid locally and reports it to the server with amount
    /// 0 and the tag "new". Unlike ClaimGiftComplete it sends no tracking event and does not save.
    /// </summary>
    public void ClaimPromoGift()
    {
        claimed = true;
        Brain.instance._pd.claimedGifts.Add(giftGuid);        
        FreeGiftManager.instance.ClaimFreeGiftOnServer(giftGuid, 0, "new");
    }
    // if mulitple gifts, you may want to preform gift actions all at once, then save instead of after each gift.
    public void ClaimGiftComplete(bool claimSuccess, bool save = true)
    {
        FC.Debug.Log(string.Format("FreeGifts.ClaimGiftComplete: {0}, success={1}", giftGuid, claimSuccess));
        // Passes the global singletons to the overload below, so that overload can also be run
        // with other instances.
        ClaimGiftComplete(claimSuccess, FreeGiftManager.instance, Brain.instance, save);
    }

    /// <summary>
    /// claimed is set, and the server or pending-list step runs, whatever claimSuccess is. Only the
    /// tracking event and the save depend on success.
    /// </summary>
    public void ClaimGiftComplete(bool claimSuccess, FreeGiftManager freeGiftManager, Brain brain, bool save)
    {
        claimed = true;
        // A tournament gift also goes through the tournament claim path. That call does not
        // replace the client-only or server step below.
        if (isTournament)
        {
            freeGiftManager.ClaimTournamentGift(this);
        }
        if (isClientOnly)
        {
            freeGiftManager.RemovePendingClientGift(this);
        }
        else
        {
            brain._pd.claimedGifts.Add(giftGuid);
            // let the server know we claimed the gift.  when claiming a non progressive gift then the amount to store on server is 0.
            freeGiftManager.ClaimFreeGiftOnServer(giftGuid, isProgressive ? (ulong)quantity : 0, null);
        }
        if (claimSuccess)
        {
            // Admin takes precedence over tournament, which takes precedence over "facebook".
            // Progressive then overrides all three, so an admin progressive gift is tracked as
            // progressive.
            var eventSource = isAdmin ? TrackingEventSub5.admin.ToString() : isTournament ? TrackingEventSub5.tournament.ToString() : "facebook";
            if (isProgressive)
            {
                eventSource = TrackingEventSub5.progressive.ToString();
            }
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
             {
                 sub2 = TrackingEventSub2.gift,
                 sub3 = ((TreasurePrizeType)prizeId).ToString(),
                 sub5 = eventSource,
                 sub4 = "client",
                 sub6 = TrackingEventSub6.claim.ToString(),
                 val = quantity,
                 txt_val = giftGuid + ", " + giftDescription,
                 target_fbId = senderSnId,
                 cnt = 1
             }, true);
            // Saving happens only when the claim succeeded and save is true.
            if (save)
            {
                DataPersister.instance.SaveData();
            }
        }
    }
}

/// <summary>
/// Profile and device snapshot for tracking. UpdateData fills it from persisted player data and
/// from Unity's SystemInfo and Screen.
/// </summary>
public class UserTrackingData
{
     public string gameId;          
     public string snid;            //Social network id (Facebook, Google+, …)
     public string guid;
     public string gender;
     public string first_name;
     public string locale;  
     public string location;        //Country
     public DateTime birthday;
     public List<string> pushTokens { get; set; }
     public string email;
     public string avatarUrl;
     public DateTime created;       //registration time
     public string device;          // Mobile device used to play this title
     public string os;                       //Operating system
     public string osVersion;					//Operating system version
     public string screenRes;

     /// <summary>
     /// The attribute tells the JsonFx serializer to skip this shared instance.
     /// </summary>
     [JsonIgnore]
     static public UserTrackingData _instance=new UserTrackingData();
     /// <summary>
     /// Refreshes identity, device, OS, screen and registration fields. gender, locale, location,
     /// birthday, email and avatarUrl are left as they were.
     /// </summary>
     public void UpdateData()
     {
         gameId = "dwn";
         guid = DataPersister.instance._data.guid;
         snid = DataPersister.instance._FacebookUserId;
         first_name = DataPersister.instance._FirstName;
         device = SystemInfo.deviceModel;
         osVersion = SystemInfo.operatingSystem; 
         os = HelperMethods.OperatingSystem;
         // Width and height joined by "x", so a 1080 by 1920 screen gives "1080x1920".
         screenRes = Screen.width.ToString() + "x" + Screen.height.ToString();
         created = DataPersister.instance._data.startedDate;
         // pushTokens is replaced only when a token exists. Otherwise any earlier list, or null,
         // stays.
         if(DeviceNotifs._pushToken.IsNotEmpty())
         {
             pushTokens = new List<string> {
                 DeviceNotifs._pushToken
             };
         }
     }	
}

public class FacebookRequestData : ValidatingMessage
{    
    public TreasurePrizeType _prizeType;
    public ulong _quantity;
    public string _senderFbId;
    
    public FacebookRequestData()
    {
    
    }

    /// <summary>
    /// Shared buffer, cleared at the start of each GetHashMessage call.
    /// </summary>
    static public StringBuilder sb = new StringBuilder();
    
    public override string ToString()
    {
        return string.Format("{0}-{1}", _prizeType, _senderFbId);
    }
    /// <summary>
    /// The layout is prize type as an integer, then quantity, then sender id, separated by pipes,
    /// for example "3|500|12345". HashAndSerializeToCsv adds the hash as a fourth field.
    /// </summary>
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append((int)_prizeType);
        sb.Append("|");
        sb.Append(_quantity);
        sb.Append("|");
        sb.Append(_senderFbId);        
        return sb.ToString();
    }
    
    /// <summary>
    /// Expects at least four pipe-separated fields: prize type integer, quantity, sender id and
    /// hash. Fields past the fourth are ignored. It logs and returns null when there are too few
    /// fields or either number fails to parse.
    /// </summary>
    static public FacebookRequestData CreateFromCsv(string csv)
    {
        string[] item = csv.Split('|');
        if (item.Length < 4)
        {
            FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 1: " + csv);
            return null;
        }
        
        FacebookRequestData request = new FacebookRequestData();
        
        int prizeType = 0;        
        if (Int32.TryParse(item[0], out prizeType))
        {
            request._prizeType = (TreasurePrizeType)prizeType;
        }
        else
        {
            FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 2: " + csv);
            return null;
        }
        
        // Parses straight into the field. A negative, non-numeric or over-range quantity fails
        // here and returns null.
        if (UInt64.TryParse(item[1], out request._quantity))
        {
        }
        else
        {
            FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 3: " + csv);
            return null;
        }
        
        request._senderFbId = item[2];
        // The hash is stored as received, for ValidateMessage to compare against the rebuilt
        // message.
        request.hash = item[3];
        
        return request;
    }
    
    public string HashAndSerializeToCsv()
    {
        // SetHash must run before formatting so the hash matches the current fields. The result
        // has four pipe-separated fields, which CreateFromCsv reads back.
        SetHash();
        string data = string.Format("{0}|{1}", GetHashMessage(), hash);
        // When the result exceeds 255 characters, the literal "error" is returned instead of the
        // data.
        if (data.Length > 255)
        {
            FC.Debug.LogError("FacebookRequestData.HashAndSerializeToCsv: FB only supports 255 chars and we're " + data.Length + "! " + data);
            return "error";
        }
        return data;
    }
}

public class FacebookRequest
{    
    public SocialNetworkActionType actionType;
    public TreasurePrizeType prizeType;
    public ulong quantity;    
    public string fromUserName;
    public string fromUserId;
    public string requestId;
    public string objectId;
    public string message;
    public string data;
    public DateTime createdTime;
    public bool isValid;
    public bool dummyGift;
    

    public FacebookRequest()
    {
    }

    /// <summary>
    /// isValid starts false. Only the final else branch sets it true, after id and created_time are
    /// present, data parses, its hash validates and its sender matches from.id.
    /// </summary>
    public FacebookRequest(Dictionary<string, object> json)
    {        
        isValid = false;              
        requestId = json.SafeGet<string>("id");
        if (requestId == null)
        {
            FC.Debug.LogWarning("FacebookRequest: could not parse request id");
            isValid = false;
            return;
        }

        string actionTypeValue = json.SafeGet<string>("action_type");
        if (actionTypeValue != null)
        {
            // Capitalizes the first letter to match enum member names, so "abc" becomes "Abc".
            // Enum.Parse throws if no member has that name.
            actionType = (SocialNetworkActionType)Enum.Parse(typeof(SocialNetworkActionType), UppercaseFirstLetter(actionTypeValue));
        }

        Dictionary<string, object> from = json.SafeGet<Dictionary<string, object>>("from");
        if (from != null)
        {
            // Read through the indexer, which throws if the key is absent. A value that is not a
            // string becomes null through "as".
            fromUserName = from["name"] as string;
            fromUserId = from["id"] as string;
        }

        message = json.SafeGet<string>("message");

        string createdDateStr = json.SafeGet<string>("created_time");
        // A parsed time is converted to UTC. A missing or unparseable created_time returns early
        // with isValid false, before data is read.
        if (!string.IsNullOrEmpty(createdDateStr) && DateTime.TryParse(createdDateStr, out createdTime))
        {
            createdTime = createdTime.ToUniversalTime();
        }
        else
        {
            isValid = false;
            FC.Debug.LogWarning("FacebookRequest: not a valid request because date is missing or invalid. " + requestId + ", " + createdDateStr);
            return;
        }

        data = json.SafeGet<string>("data");
        if (data != null)
        {
            FacebookRequestData request = FacebookRequestData.CreateFromCsv(data);
            if (request == null)
            {
                FC.Debug.LogWarning("FacebookRequest: not a valid request because data failed to parse. " + requestId + ", " + data);
            }
            else if (!request.ValidateMessage(0))
            {
                FC.Debug.LogWarning("FacebookRequest: not a valid request because data failed security check. " + requestId + ", " + data);
            }
            else if (request._senderFbId != this.fromUserId)
            {
                FC.Debug.LogWarning("FacebookRequest: not a valid request because request sender id's dont match. " + this.fromUserId + ", " + data);
            }
            else
            {
                this.prizeType = request._prizeType;                
                this.quantity = request._quantity;                
                this.isValid = true;
            }            
        }
        else
        {
            FC.Debug.LogWarning("FacebookRequest: not a valid request because data is missing. " + requestId);
        }
    }

    /// <summary>
    /// A variable coin amount shows its quantity, so 500 gives "gold x500". Any other type shows
    /// its enum name.
    /// </summary>
    public string prizeName
    {
        get
        {         
            switch (prizeType)
            {
                case TreasurePrizeType.CoinVariableAmount:
                    return string.Format("gold x{0}", quantity);
                default:
                    return prizeType.ToString();
            }
        }
    }

    /// <summary>
    /// Null or empty input gives an empty string. Otherwise only the first character is uppercased
    /// and the rest is kept as is.
    /// </summary>
    string UppercaseFirstLetter(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return string.Empty;
        }

        if (str.Length == 1)
        {
            return str.ToUpper();
        }

        return string.Format("{0}{1}", char.ToUpper(str[0]), str.Substring(1));
    }

    public override string ToString()
    {
        return string.Format("Request <{0}> of type {1} from {2} : {3} with data: {4}", requestId, actionType, fromUserName, message, data);
    }
    /// <summary>
    /// Only uploads a tracking event, and only on success. Unlike FreeGifts.ClaimGiftComplete, it
    /// does not record the claim, notify the server or save.
    /// </summary>
    public void ClaimGiftComplete(bool claimSuccess, TreasurePrizeType prizeId)
    {
        FC.Debug.Log(string.Format("FacebookRequest.ClaimGiftComplete: reqId({0}) success({1})", requestId, claimSuccess));
        if (claimSuccess)
        {
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
             {
                 sub2 = TrackingEventSub2.gift,
                 sub3 = prizeId.ToString(),
                 sub5 = "facebook",
                 sub4 = "client",
                 sub6 = TrackingEventSub6.claim.ToString(),
                 val = quantity,
                 cnt = 1,
                 txt_val = message,
                 target_fbId = fromUserId,
                 fb_req_id = requestId,
                 playerFbId = DataPersister.instance._FacebookUserId
             }, true);
        }
    }
}
