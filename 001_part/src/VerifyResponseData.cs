using System;

/// <summary>
/// The data of an invoice verification response.
/// </summary>
public class VerifyResponseData : IConfigSerializable<VerifyResponseData>
{
    public VerifyResponseData Deserialize(Config configSource)
    {
        throw new NotImplementedException();
    }

    public Config Serialize(Config configTarget = null)
    {
        throw new NotImplementedException();
    }
}
