using System;

/// <summary>
/// A setting's value; the concrete subclasses (AppConfig.cs) are what Unity serializes.
/// </summary>
[Serializable]
public class OverrideField<T>
{
    public T _value;

    public OverrideField()
    {
    }

    public OverrideField(T value)
    {
        _value = value;
    }
}
