/// <summary>
/// Carries one Google purchase with its receipt JSON and signature through server-side
/// verification. Callers attach the purchase and signature, then call Verify with callbacks. Verify
/// writes the order id into the tracking event and hands this object to RemoteSaves for checking.
/// Success and Error forward the outcome to the stored callbacks.
/// </summary>
public class IapSignatureCheck {
    // objects
    private Prime31.GooglePurchase _purchase;
    private string _json;
    private string _signature;

    // callbacks
    private System.Action<IapSignatureCheck> _successCb;
    private System.Action<string, int> _failCb;

    // analytics
    private TrackingEvent _tracking;

    // test purchase orderId
    private string _orderId;


    public IapSignatureCheck(TrackingEvent tracking) {
        _tracking = tracking;
    }

    public IapSignatureCheck(Prime31.GooglePurchase purchase, TrackingEvent tracking) {
        _purchase = purchase;
        _tracking = tracking;
    }

    public string json {
        get { return _json; }
    }

    public string signature {
        get { return _signature; }
    }

    public string sku {
        get { return _purchase == null ? string.Empty : _purchase.productId; }
    }

    public string token {
        get { return _purchase == null ? string.Empty : _purchase.purchaseToken; }
    }

    public string orderId {
        get {
            if( _purchase == null ) {
                return string.Empty;
            }

            if( _purchase.orderId.IsNotEmpty() ) {
                return _purchase.orderId;
            }

            // The test id is built from the persisted purchase count on first read and then
            // cached, so later reads return the same id even if the count changes.
            if( _orderId == null ) {
                _orderId = string.Format( "test-{0}", DataPersister.instance._data.numPurchases );
            }

            return _orderId;
        }
    }

    public TrackingEvent tracking {
        get { return _tracking; }
    }

    public void AddSignature( string json, string signature ) {
        _json = json;
        _signature = signature;
    }

    public void AddGooglePurchase( Prime31.GooglePurchase purchase ) {
        _purchase = purchase;
    }

    /// <summary>
    /// Stores the callbacks and copies the order id into the tracking event before handing off, so
    /// the purchase must be attached before this call.
    /// </summary>
    public bool Verify( System.Action<IapSignatureCheck> successCb, System.Action<string, int> failCb ) {
        _successCb = successCb;
        _failCb = failCb;

        // before verification we need to store the order id
        if( _tracking != null ) {
            _tracking.txt_val = orderId;
        }

        return Verify();
    }

    public override string ToString() {
        return string.Format("sig({0}) sku({1}) json({2}) tracking({3}) orderId({4})",
            _signature == null ? "null" : "set", sku,
            _json == null ? "null" : "set", _tracking == null ? "null" : "set", orderId );
    }

    public bool Verify() {
        // When the JSON, signature or purchase is missing, this returns false and calls neither
        // callback; true only means verification was started.
        if( !string.IsNullOrEmpty( _json ) && !string.IsNullOrEmpty( _signature ) && _purchase != null ) {
            RemoteSaves.instance.VerifyReceipt( this );
            return true;
        }
        return false;
    }

    public void Success() {
        // Does nothing unless Verify(successCb, failCb) has stored a callback; the parameterless
        // Verify leaves the stored callbacks unchanged.
        if( _successCb != null ) {
            _successCb.Invoke( this );
        }
    }

    public void Error( string msg ) {
        if( _failCb != null ) {
            // Always reports code 0 along with the message.
            _failCb.Invoke( msg, 0 );
        }
    }
}
