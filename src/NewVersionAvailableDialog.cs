/// <summary>
/// Tells the player that a newer version is in the store; a required update cannot be closed.
/// </summary>
public class NewVersionAvailableDialog : FullScreenWindow
{
    public static NewVersionAvailableDialog instance;

    public bool _required = true;

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (instance == this)
        {
            instance = null;
        }
    }

    protected override bool Advance()
    {
        return _required;
    }
}
