using System;

/// <summary>
/// The body of an invoice verification request.
/// </summary>
public class VerifyRequestData : IConfigSerializable<VerifyRequestData>
{
    public VerifyRequestData Deserialize(Config configSource)
    {
        throw new NotImplementedException();
    }

    public Config Serialize(Config configTarget = null)
    {
        throw new NotImplementedException();
    }
}
